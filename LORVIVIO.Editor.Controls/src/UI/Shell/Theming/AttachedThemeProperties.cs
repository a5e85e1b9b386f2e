using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
	/// <summary>
	/// Provides a class that represents a number of attached properties that help with
	/// managing the theming for the framework.
	/// </summary>
	public class AttachedThemeProperties
	{
		#region Fields
		/// <summary>
		/// The dependency property that represents the base theme that is applied to the visual
		/// this property is registered against. This is the base theme that of the theme that is
		/// shown. This will be dark or light depending on the colour theme it is based off.
		/// </summary>
		public static readonly DependencyProperty CurrentBaseThemeProperty;

		/// <summary>
		/// The dependency property that represents the background colour of a given theme.
		/// </summary>
		public static readonly DependencyProperty ThemeBackgroundProperty;

		/// <summary>
		/// A backing variable representing the <see cref="CurrentBaseThemeProperty"/> dependency
		/// property.
		/// </summary>
		private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<AttachedThemeProperties, BaseTheme> _currentBaseTheme;

		/// <summary>
		/// A backing variable representing the <see cref="ThemeBackgroundProperty"/> dependency
		/// property.
		/// </summary>
		private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<AttachedThemeProperties, Color> _themeBackground;
		#endregion

		#region Type Construction
		/// <summary>
		/// Initializes the static members of the <see cref="AttachedThemeProperties"/> class.
		/// </summary>
		static AttachedThemeProperties()
		{
			// Read-only and inheritable: the internal setters below are the only writers, and
			// descendants inherit the value.
			Data.DependencyPropertyInitialiseExtensions.Initialise(
				ref _currentBaseTheme,
				"CurrentBaseTheme",
				UI.Data.PropertyOptions.Inheritable | UI.Data.PropertyOptions.ReadOnly);
			CurrentBaseThemeProperty = _currentBaseTheme.Property;
			// ThemeBackground is inheritable but publicly settable, unlike CurrentBaseTheme.
			Data.DependencyPropertyInitialiseExtensions.Initialise(
				ref _themeBackground,
				"ThemeBackground",
				UI.Data.PropertyOptions.Inheritable);
			ThemeBackgroundProperty = _themeBackground.Property;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets the <see cref="BaseTheme"/> for the specified target object.
		/// </summary>
		/// <param name="target">
		/// The target to retrieve the current base theme from.
		/// </param>
		/// <returns>
		/// The base theme for the specified target object.
		/// </returns>
		public static BaseTheme GetCurrentBaseTheme(DependencyObject target)
		{
			return _currentBaseTheme.GetValue(target);
		}

		/// <summary>
		/// Gets the theme background for the specified target object.
		/// </summary>
		/// <param name="target">
		/// The target to retrieve the theme background from.
		/// </param>
		/// <returns>
		/// The theme background for the specified target object.
		/// </returns>
		public static Color GetThemeBackground(DependencyObject target)
		{
			return _themeBackground.GetValue(target);
		}

		/// <summary>
		/// Sets the <see cref="ThemeBackgroundProperty"/> on the specified dependency object.
		/// </summary>
		/// <param name="target">
		/// The dependency object to set the property on.
		/// </param>
		/// <param name="value">
		/// The value to assign this property.
		/// </param>
		public static void SetThemeBackground(DependencyObject target, Color value)
		{
			_themeBackground.SetValue(target, value);
		}

		/// <summary>
		/// Clears the <see cref="CurrentBaseThemeProperty"/> on the specified dependency object.
		/// </summary>
		/// <param name="target">
		/// The dependency object to clear the property on.
		/// </param>
		internal static void ClearCurrentBaseTheme(DependencyObject target)
		{
			// Clearing removes the local value, so the target inherits the base theme from its
			// parent again.
			_currentBaseTheme.ClearValue(target);
		}

		/// <summary>
		/// Sets the <see cref="CurrentBaseThemeProperty"/> on the specified dependency object.
		/// </summary>
		/// <param name="target">
		/// The dependency object to set the property on.
		/// </param>
		/// <param name="value">
		/// The value to assign this property.
		/// </param>
		internal static void SetCurrentBaseTheme(DependencyObject target, BaseTheme value)
		{
			_currentBaseTheme.SetValue(target, value);
		}
		#endregion
	}
}
