using System;
using System.Collections;
using System.Collections.Generic;
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
	/// <summary>
	/// Represents the a collection of themes that are available within the framework.
	/// </summary>
	public class AvailableThemes : IReadOnlyCollection<Theme>
	{
		#region Fields
		/// <summary>
		/// The list of themes that this object represents.
		/// </summary>
		private readonly List<Theme> _themes;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="AvailableThemes"/> class.
		/// </summary>
		internal AvailableThemes()
		{
			// Both themes share one style instance, so switching between them changes only the
			// colours.
			ThemeStyle editorStyle = new EditorFrameworkThemeStyle();

			List<Theme> themes = new List<Theme>(2);
			// The light theme is added first, so enumeration yields Light and then Dark.
			themes.Add(this.LightTheme = new CoreLightTheme(editorStyle));
			themes.Add(this.DarkTheme = new CoreDarkTheme(editorStyle));

			_themes = themes;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the number of themes in the collection.
		/// </summary>
		public int Count
		{
			get { return _themes.Count; }
		}

		/// <summary>
		/// Gets the theme that represents the dark theme in this collection.
		/// </summary>
		public Theme DarkTheme { get; }

		/// <summary>
		/// Gets the theme that represents the light theme in this collection.
		/// </summary>
		public Theme LightTheme { get; }
		#endregion

		#region Methods
		/// <summary>
		/// Gets an enumerator that can be used to enumerate through this collection.
		/// </summary>
		/// <returns>
		/// An enumerator that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<Theme> GetEnumerator()
		{
			return _themes.GetEnumerator();
		}

		/// <summary>
		/// Creates a new colour resources using the specified attributes.
		/// </summary>
		/// <param name="path">
		/// The path to the resource dictionary that represents the collection of brushes to
		/// use in this resources.
		/// </param>
		/// <param name="core">
		/// A value indicating whether the brushes will be applied core elements only.
		/// </param>
		/// <returns>
		/// The instance of the <see cref="ColourResources"/> created.
		/// </returns>
		private static ColourResources CreateResources(string path, bool core)
		{
			// The path argument must begin with a slash, because it is joined directly after
			// "component".
			string dictionaryPath = "pack://application:,,,/LORVIVIO.Editor.Controls;component" + path;
			return new ColourResources(new Uri(dictionaryPath), core);
		}

		/// <summary>
		/// Creates a new style resources using the specified attributes.
		/// </summary>
		/// <param name="path">
		/// The path to the resource dictionary that represents the collection of styles to use
		/// in this resources.
		/// </param>
		/// <returns>
		/// The instance of the <see cref="ThemeStyleResources"/> created.
		/// </returns>
		private static ThemeStyleResources CreateStyleResources(string path)
		{
			// Follows the same rule: the path must begin with a slash.
			string dictionaryPath = "pack://application:,,,/LORVIVIO.Editor.Controls;component" + path;
			return new ThemeStyleResources(new Uri(dictionaryPath));
		}

		/// <summary>
		/// Gets an enumerator that can be used to enumerate through this collection.
		/// </summary>
		/// <returns>
		/// A non-generic enumerator that can be used to iterate through the collection.
		/// </returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return _themes.GetEnumerator();
		}
		#endregion

		#region Nested Types
		/// <summary>
		/// Represents the UI framework dark theme instance.
		/// </summary>
		private class CoreDarkTheme : Theme
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="CoreDarkTheme"/> class.
			/// </summary>
			/// <param name="style">
			/// The style for this theme.
			/// </param>
			public CoreDarkTheme(ThemeStyle style)
				: base(style)
			{
			}

			/// <summary>
			/// Gets the name that represents the colour associated with this theme.
			/// </summary>
			/// <remarks>
			/// This relates to the UI framework colour resources dictionaries so they can be
			/// identified and applied properly.
			/// </remarks>
			public override string ColourName
			{
				get { return "Dark"; }
			}

			/// <summary>
			/// Gets an alternative <see cref="BaseTheme"/> that the parent window it applied to should
			/// be set to when this theme is applied.
			/// </summary>
			/// <remarks>
			/// This theme will always set it's parent windows base theme to be dark.
			/// </remarks>
			internal override BaseTheme BaseThemeOverride
			{
				// Fixed, whatever the brushes provide.
				get { return BaseTheme.Dark; }
			}

			/// <summary>
			/// When overridden in a derived class, gets the colour resources object that
			/// represents the brush resources to apply to elements in the dark theme.
			/// </summary>
			/// <returns>
			/// The <see cref="ColourResources"/> object that represents the dark theme's
			/// resources.
			/// </returns>
			protected override ColourResources CreateColourResources()
			{
				// The true argument marks the brushes as applying to core elements only.
				return AvailableThemes.CreateResources("/UI/Media/Brushes/dark.xaml", true);
			}
		}

		/// <summary>
		/// Represents the UI framework light theme instance.
		/// </summary>
		private class CoreLightTheme : Theme
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="CoreLightTheme"/> class.
			/// </summary>
			/// <param name="style">
			/// The style for this theme.
			/// </param>
			public CoreLightTheme(ThemeStyle style)
				: base(style)
			{
			}

			/// <summary>
			/// Gets the name that represents the colour associated with this theme.
			/// </summary>
			/// <remarks>
			/// This relates to the UI framework colour resources dictionaries so they can be
			/// identified and applied properly.
			/// </remarks>
			public override string ColourName
			{
				get { return "Light"; }
			}

			/// <summary>
			/// Gets an alternative <see cref="BaseTheme"/> that the parent window it applied to should
			/// be set to when this theme is applied.
			/// </summary>
			/// <remarks>
			/// This theme will always set it's parent windows base theme to be light.
			/// </remarks>
			internal override BaseTheme BaseThemeOverride
			{
				// Fixed, whatever the brushes provide.
				get { return BaseTheme.Light; }
			}

			/// <summary>
			/// When overridden in a derived class, gets the colour resources object that
			/// represents the brush resources to apply to elements in the light theme.
			/// </summary>
			/// <returns>
			/// The <see cref="ColourResources"/> object that represents the light theme's
			/// resources.
			/// </returns>
			protected override ColourResources CreateColourResources()
			{
				return AvailableThemes.CreateResources("/UI/Media/Brushes/light.xaml", true);
			}
		}

		/// <summary>
		/// Represents the Editor framework theme instance.
		/// </summary>
		private class EditorFrameworkThemeStyle : ThemeStyle
		{
			/// <summary>
			/// Gets the name that represents this style.
			/// </summary>
			public override string Name
			{
				// This name is shared by both core themes, since each gets the same style
				// instance.
				get { return "editor"; }
			}

			/// <summary>
			/// Creates the resources object that represents the styles in this theme style.
			/// </summary>
			/// <returns>
			/// The <see cref="ThemeStyleResources"/> object that represents the styles in this
			/// theme style.
			/// </returns>
			internal override ThemeStyleResources CreateResources()
			{
				return AvailableThemes.CreateStyleResources("/UI/Themes/editor.xaml");
			}
		}
		#endregion
	}
}
