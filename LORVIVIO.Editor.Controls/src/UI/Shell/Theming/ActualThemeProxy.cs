using System.Windows;
using System.Windows.Data;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
	/// <summary>
	/// Represents an object that acts as a proxy for the attached
	/// <see cref="UIEnvironment.ActualThemeProperty"/> property. This exposes a standard <see cref="Theme"/>
	/// property so that bindings become more readable.
	/// </summary>
	public class ActualThemeProxy : Freezable
	{
		#region Fields
		/// <summary>
		/// The dependency property that represents the actual theme of the given object.
		/// </summary>
		public static readonly DependencyProperty ThemeProperty;

		/// <summary>
		/// A backing variable representing the <see cref="ThemeProperty"/> dependency
		/// property.
		/// </summary>
		private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<ActualThemeProxy, Theme> _theme;
		#endregion

		#region Type Construction
		/// <summary>
		/// Initializes the static members of the <see cref="ActualThemeProxy"/> class.
		/// </summary>
		static ActualThemeProxy()
		{
			Data.DependencyPropertyInitialiseExtensions.Initialise(ref _theme, "Theme");
			ThemeProperty = _theme.Property;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initialises a new instance of the <see cref="ActualThemeProxy"/> class.
		/// </summary>
		public ActualThemeProxy()
		{
			// Ancestor level 1 binds to the nearest FrameworkElement above the proxy, so the proxy
			// reads that element's inherited ActualTheme.
			const RelativeSourceMode relMode = RelativeSourceMode.FindAncestor;
			RelativeSource relSource = new RelativeSource(relMode, typeof(FrameworkElement), 1);
			Binding binding = new Binding()
			{
				RelativeSource = relSource,
				Path = new PropertyPath(UIEnvironment.ActualThemeProperty)
			};
			// The binding is set in every instance, including clones made by CreateInstanceCore.
			this.Bind(ThemeProperty, binding);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the theme that this proxy is pointing to.
		/// </summary>
		public Theme Theme
		{
			get { return _theme.GetValue(this); }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Creates a new instance of the <see cref="ActualThemeProxy"/> class.
		/// </summary>
		/// <returns>
		/// The <see cref="ActualThemeProxy"/> that was created.
		/// </returns>
		protected override Freezable CreateInstanceCore()
		{
			// Freezable cloning calls this, and the new instance builds its own binding in the
			// constructor.
			return new ActualThemeProxy();
		}
		#endregion
	}
}
