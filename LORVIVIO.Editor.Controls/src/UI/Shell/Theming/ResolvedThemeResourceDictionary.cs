using System.IO.Packaging;
using System.Windows;
using System.Windows.Markup;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
	/// <summary>
	/// Represents a resource dictionary that is associated with a specific theme.
	/// </summary>
	internal class ResolvedThemeResourceDictionary : ResourceDictionary
	{
		#region Constructors
		/// <summary>
		/// Initialises a new instance of the <see cref="ResolvedThemeResourceDictionary"/>
		/// class using the specified theme.
		/// </summary>
		/// <param name="theme">
		/// The theme which this dictionary represents.
		/// </param>
		public ResolvedThemeResourceDictionary(Theme theme)
		{
			// The theme is set once and read-only afterwards, so the dictionary stays linked to
			// the theme it was built for.
			this.Theme = theme;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the theme that this resource dictionary represents.
		/// </summary>
		public Theme Theme { get; }
		#endregion
	}
}
