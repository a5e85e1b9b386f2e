using System.Xml.Linq;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Configuration.Implementation
{
	internal class AssetPrefix : IAssetPrefix
	{
		#region Properties
		/// <summary>
		/// Readonly string that has the specified map prefix for the project. 
		/// This is the real value if it is set.
		/// If it doesn't have one the MapPrefix for the AssetPrefix property will be worked out from the other defaults.
		/// </summary>
		private readonly string _mapPrefix;
		#endregion

		#region Properties
		/// <summary>
		/// The name for the project.
		/// </summary>
		public string Name { get; private set; }
		
		/// <summary>
		/// States if the name is representative of a DLC project
		/// </summary>
		public bool IsDLC { get; private set; }

		/// <summary>
		/// The map prefix for the project. We work this out on get.
		/// If the specified _mapPrefix is null this will be the name of the project if its a dlc project
		/// </summary>
		public string MapPrefix
		{
			get
			{
				// A null prefix falls back to the project name for DLC projects and to empty
				// otherwise. Any non-null value, even empty, is returned as it is.
				if (_mapPrefix == null && IsDLC)
					return Name;
				else if (_mapPrefix == null && !IsDLC)
					return string.Empty;
				return _mapPrefix;
			}
		}
		#endregion

		/// <summary>
		/// Initialises a new instance of the <see cref="AssetPrefix"/> class.
		/// </summary>
		public AssetPrefix(IProject project)
		{
			Name = project.Name;
			IsDLC = project is IProjectDLC;
			_mapPrefix = null;
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="AssetPrefix"/> class.
		/// </summary>
		public AssetPrefix(IProject project, string mapPrefix)
			: this(project)
		{
			// Runs after the chained constructor has set _mapPrefix to null, so this value wins.
			_mapPrefix = mapPrefix;
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="AssetPrefix"/> class.
		/// </summary>
		public AssetPrefix(IProjectCore project, XElement xmlElem)
			: this(project)
		{
			XElement mapPrefixElem = xmlElem.Element("MapPrefix");
			// Without a MapPrefix element, the prefix stays null and MapPrefix uses the fallback.
			if (mapPrefixElem != null)
			{
				_mapPrefix = mapPrefixElem.Value;
			}
		}
	}
}
