using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
	/// <summary>
	/// Defines an icon source that uses enumerated icons from the 'Studio' icon set as a source.
	/// </summary>
	public class StudioIconSource : SetIconSource<StudioIcon>
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="StudioIconSource"/> class.
		/// </summary>
		public StudioIconSource()
		{
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="StudioIconSource"/> class with the specified
		/// source set.
		/// </summary>
		/// <param name="value">
		/// The icon the icon resource is retrieved from.
		/// </param>
		public StudioIconSource(StudioIcon value)
			: base(value)
		{
		}
	}
}
