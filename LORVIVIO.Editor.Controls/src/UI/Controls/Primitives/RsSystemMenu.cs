using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a <see cref="Control"/> which is used to display the window menu for a window that is using
    /// a custom chrome style and it needs to have this functionality accessible in some way for the user.
    /// </summary>
    public sealed class RsSystemMenu : Control
    {
        #region Dependency Properties
        /// <summary>
        /// Identifies the <see cref="GlyphFill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GlyphFillProperty;

        /// <summary>
        /// Identifies the <see cref="IconSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty;

        /// <summary>
        /// Identifies the <see cref="MenuPlacement"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MenuPlacementProperty;

        /// <summary>
        /// Provides type safe access to the <see cref="GlyphFill"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsSystemMenu, Brush> _glyphFill;

        /// <summary>
        /// Provides type safe access to the <see cref="IconSource"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsSystemMenu, IconSource> _iconSource;

        /// <summary>
        /// Provides type safe access to the <see cref="MenuPlacement"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsSystemMenu, FrameworkElement> _menuPlacement;
        #endregion Dependency Properties

        #region Constructors
        static RsSystemMenu()
        {
            DependencyPropertyInitialiseExtensions.Initialise(ref _glyphFill, "GlyphFill");
            GlyphFillProperty = _glyphFill.Property;

            // Changing the icon source causes the control to redraw.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _iconSource, "IconSource", PropertyOptions.AffectsRender);
            IconSourceProperty = _iconSource.Property;

            DependencyPropertyInitialiseExtensions.Initialise(ref _menuPlacement, "MenuPlacement");
            MenuPlacementProperty = _menuPlacement.Property;

            DependencyPropertyOverrideExtensions.OverrideDefaultValue<RsSystemMenu>(DefaultStyleKeyProperty);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsSystemMenu"/> class.
        /// </summary>
        public RsSystemMenu()
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the brush used to fill the glyph of the system menu.
        /// This is a dependency property.
        /// </summary>
        public Brush GlyphFill
        {
            get { return _glyphFill.GetValue(this); }
            set { _glyphFill.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the factory object responsible for creating the geometry for the system menu
        /// icon. This is a dependency property.
        /// </summary>
        public IconSource IconSource
        {
            get { return _iconSource.GetValue(this); }
            set { _iconSource.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the specific <see cref="FrameworkElement" /> that the popup window should
        /// be placed at the bottom of when it is shown. This is a dependency property.
        /// </summary>
        public FrameworkElement MenuPlacement
        {
            get { return (FrameworkElement)GetValue(MenuPlacementProperty); }
            set { SetValue(MenuPlacementProperty, value); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Raises the <see cref="Control.MouseDoubleClick"/> routed event to this specific object.
        /// </summary>
        /// <param name="e">
        /// A <see cref="MouseButtonEventArgs"/> that contains the event data.
        /// </param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // The control is passed as the command target, and the command parameter is null.
            WindowCommands.CloseWindowCmd.Execute(null, this);
        }

        /// <summary>
        /// Raises the <see cref="UIElement.MouseLeftButtonDown"/> routed event to this specific object.
        /// </summary>
        /// <param name="e">
        /// A <see cref="MouseButtonEventArgs"/> that contains the event data.
        /// </param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The second press of a double click arrives here with a click count of 2 and is
            // ignored, so OnMouseDoubleClick closes the window instead of the menu opening again.
            // Without a placement element no menu is shown and the event is left unhandled.
            if (e.ClickCount != 1 || MenuPlacement == null)
            {
                return;
            }

            Window window = Window.GetWindow(this);
            // The control may not be inside a Window, for example while detached from the visual
            // tree; nothing is shown then.
            if (window == null)
            {
                return;
            }

            IntPtr hwnd = NativeMethods.GetHandle(window);
            // Bottom-left corner of the placement element in its own coordinates; for an element
            // 24 high this is (0, 24), so the menu opens directly below it.
            Point point = new Point(0, MenuPlacement.ActualHeight);
            // The point is made relative to the window, not the screen.
            Point loc = MenuPlacement.TranslatePoint(point, window);
            WindowSystemMenu.Show(hwnd, window, loc);
            // Marked handled so handlers further up the route, such as a title bar, do not also
            // react to this click.
            e.Handled = true;
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsSystemMenu {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
