using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a control that straddles the top border of the windows allowing the user to
    /// control the window and make it look like the modern windows titlebars as close as
    /// possible. This extends the <see cref="RsCaptionControl"/> so that it can track the
    /// parent window and update the title.
    /// </summary>
    public sealed class RsWindowTitleBar : RsCaptionControl
    {
        /// <summary>
        /// Only these two messages are intercepted. Every other message value falls through the
        /// switch to the base procedure unchanged.
        /// </summary>
        private enum HandledWindowMessage : uint
        {
            /// <summary>
            /// Sent when the window text changes. Its lParam points to the new text, so the title
            /// is refreshed without polling.
            /// </summary>
            WM_SETTEXT = 0x000C,
            /// <summary>
            /// Sent after a window style changes, so the button visibilities are recomputed from
            /// the new style bits.
            /// </summary>
            WM_STYLECHANGED = 0x007D,
        }

        #region Properties
        /// <summary>
        /// Identifies the <see cref="Caption"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty;

        /// <summary>
        /// Identifies the <see cref="HasMenuItems"/> dependency property.
        /// </summary>

        public static readonly DependencyProperty HasMenuItemsProperty;

        /// <summary>
        /// Identifies the <see cref="HelpButtonVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HelpButtonVisibilityProperty;

        /// <summary>
        /// Identifies the <see cref="HideButtons"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideButtonsProperty;

        /// <summary>
        /// Identifies the <see cref="HideIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideIconProperty;

        /// <summary>
        /// Identifies the <see cref="HideTitle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideTitleProperty;

        /// <summary>
        /// Identifies the <see cref="IconSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty;

        /// <summary>
        /// Identifies the <see cref="IconVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconVisibilityProperty;

        /// <summary>
        /// Identifies the <see cref="InactiveForeground"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InactiveForegroundProperty;

        /// <summary>
        /// Identifies the <see cref="MaximizeButtonVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximizeButtonVisibilityProperty;

        /// <summary>
        /// Identifies the <see cref="MenuItems"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MenuItemsProperty;

        /// <summary>
        /// Identifies the <see cref="MenuStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MenuStyleProperty;

        /// <summary>
        /// Identifies the <see cref="MinimizeButtonVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimizeButtonVisibilityProperty;

        /// <summary>
        /// Identifies the <see cref="ShowSystemMenu"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowSystemMenuProperty;

        /// <summary>
        /// Identifies the <see cref="Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty;

        /// <summary>
        /// Identifies the <see cref="TitleVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleVisibilityProperty;

        /// <summary>
        /// Defines the caption property that can be used to override what is displayed as the
        /// title in the title bar (replacing the actual windows title).
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, string> _caption;

        /// <summary>
        /// Defines the <see cref="HasMenuItems"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, bool> _hasMenuItems;

        /// <summary>
        /// Defines the <see cref="HelpButtonVisibility"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, Visibility> _helpButtonVisibility;

        /// <summary>
        /// Defines the <see cref="HideButtons"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, bool> _hideButtons;

        /// <summary>
        /// Defines the <see cref="HideIcon"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, bool> _hideIcon;

        /// <summary>
        /// Defines the <see cref="HideTitle"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, bool> _hideTitle;

        /// <summary>
        /// Defines the <see cref="IconSource"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, IconSource> _iconSource;

        /// <summary>
        /// Defines the <see cref="IconVisibility"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, Visibility> _iconVisibility;

        /// <summary>
        /// Defines the <see cref="InactiveForeground"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, Brush> _inactiveForeground;

        /// <summary>
        /// Defines the <see cref="MaximizeButtonVisibility"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, Visibility> _maximizeButtonVisibility;

        /// <summary>
        /// Defines the <see cref="MenuItems"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, ItemsSourceCollection> _menuItems;

        /// <summary>
        /// Defines the <see cref="MenuStyle"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, Style> _menuStyle;

        /// <summary>
        /// Defines the <see cref="MinimizeButtonVisibility"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, Visibility> _minimizeButtonVisibility;

        /// <summary>
        /// Defines the <see cref="ShowSystemMenu"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, bool> _showSystemMenu;

        /// <summary>
        /// Defines the <see cref="Title"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, string> _title;

        /// <summary>
        /// Defines the <see cref="TitleVisibility"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleBar, Visibility> _titleVisibility;
        #endregion

        #region Fields
        /// <summary>
        /// The handle to the window this title bar is in, if known.
        /// </summary>
        private IntPtr _handle;
        #endregion Fields

        #region Initialisers
        /// <summary>
        /// Initializes static members of the <see cref="RsWindowTitleBar"/> class.
        /// </summary>
        static RsWindowTitleBar()
        {
            // Changing the caption only triggers a coercion of Title. Title itself stays read-only
            // and is never set from outside.
            _caption.Initialise("Caption", OnCaptionChanged);
            CaptionProperty = _caption.Property;

            // Starts collapsed. It becomes visible only once a window with the context-help
            // extended style is attached.
            _helpButtonVisibility.Initialise("HelpButtonVisibility", VisibilityBoxes.Collapsed, PropertyOptions.ReadOnly);
            HelpButtonVisibilityProperty = _helpButtonVisibility.Property;

            _hideButtons.Initialise("HideButtons", BooleanBoxes.False);
            HideButtonsProperty = _hideButtons.Property;

            _hideIcon.Initialise("HideIcon", BooleanBoxes.False, OnHideIconChanged);
            HideIconProperty = _hideIcon.Property;

            _hideTitle.Initialise("HideTitle", BooleanBoxes.False, OnHideTitleChanged);
            HideTitleProperty = _hideTitle.Property;

            _iconSource.Initialise("IconSource");
            IconSourceProperty = _iconSource.Property;

            _iconVisibility.Initialise("IconVisibility", VisibilityBoxes.Visible, PropertyOptions.ReadOnly);
            IconVisibilityProperty = _iconVisibility.Property;

            _inactiveForeground.Initialise("InactiveForeground");
            InactiveForegroundProperty = _inactiveForeground.Property;

            _maximizeButtonVisibility.Initialise("MaximizeButtonVisibility", VisibilityBoxes.Visible, PropertyOptions.ReadOnly);
            MaximizeButtonVisibilityProperty = _maximizeButtonVisibility.Property;

            _minimizeButtonVisibility.Initialise("MinimizeButtonVisibility", VisibilityBoxes.Visible, PropertyOptions.ReadOnly);
            MinimizeButtonVisibilityProperty = _minimizeButtonVisibility.Property;

            // On by default, so a right-click shows the system menu unless a consumer turns it
            // off.
            _showSystemMenu.Initialise("ShowSystemMenu", BooleanBoxes.True);
            ShowSystemMenuProperty = _showSystemMenu.Property;

            // CoerceTitle lets a non-blank Caption replace the window text that is stored as
            // Title.
            _title.Initialise("Title", CoerceTitle, PropertyOptions.ReadOnly);
            TitleProperty = _title.Property;

            _titleVisibility.Initialise("TitleVisibility", VisibilityBoxes.Visible, PropertyOptions.ReadOnly);
            TitleVisibilityProperty = _titleVisibility.Property;

            // The change callback moves the CollectionChanged subscription from the old collection
            // to the new one, so HasMenuItems follows later adds and removes.
            _menuItems.Initialise("MenuItems", OnMenuItemsChanged);
            MenuItemsProperty = _menuItems.Property;

            // A derived read-only flag that is kept in step by UpdateHasMenuItems. It is never set
            // directly.
            _hasMenuItems.Initialise("HasMenuItems", BooleanBoxes.False, PropertyOptions.ReadOnly);
            HasMenuItemsProperty = _hasMenuItems.Property;

            _menuStyle.Initialise("MenuStyle");
            MenuStyleProperty = _menuStyle.Property;

            // Without this override the control would pick up its base class's default style and
            // not its own template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsWindowTitleBar>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsWindowTitleBar"/> class.
        /// </summary>
        public RsWindowTitleBar()
        {
            // The window commands are bound per instance, so each title bar routes them from its
            // own element to its own parent window.
            Actions.MinimizeWindowAction.Bind(this);
            Actions.MaximizeWindowAction.Bind(this);
            Actions.RestoreWindowAction.Bind(this);
            Actions.CloseWindowAction.Bind(this);
            Actions.ShowWindowHelpAction.Bind(this);
        }
        #endregion Initialisers

        #region Properties
        /// <summary>
        /// Gets or sets the text that will be show as the title (used to override the actual
        /// windows title).
        /// </summary>
        public string Caption
        {
            get { return _caption.GetValue(this); }
            set { _caption.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether there are menu items defined.
        /// </summary>
        public bool HasMenuItems
        {
            get { return _hasMenuItems.GetValue(this); }
            private set { _hasMenuItems.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the visibility that is applicable to the help command button.
        /// </summary>
        public Visibility HelpButtonVisibility
        {
            get { return _helpButtonVisibility.GetValue(this); }
            private set { _helpButtonVisibility.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the window buttons are hidden. This can still
        /// be shown with the override command.
        /// </summary>
        public bool HideButtons
        {
            get { return _hideButtons.GetValue(this); }
            set { _hideButtons.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the title icon is hidden.
        /// </summary>
        public bool HideIcon
        {
            get { return _hideIcon.GetValue(this); }
            set { _hideIcon.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the title text is hidden.
        /// </summary>
        public bool HideTitle
        {
            get { return _hideTitle.GetValue(this); }
            set { _hideTitle.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the source used for the title icon image.
        /// </summary>
        public IconSource IconSource
        {
            get { return _iconSource.GetValue(this); }
            set { _iconSource.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the visibility that is applicable to the title icon.
        /// </summary>
        public Visibility IconVisibility
        {
            get { return _iconVisibility.GetValue(this); }
            private set { _iconVisibility.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the brush that is applied as the foreground when the parent window is in
        /// deactivated state.
        /// </summary>
        public Brush InactiveForeground
        {
            get { return _inactiveForeground.GetValue(this); }
            set { _inactiveForeground.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the visibility that is applicable to the maximize command button.
        /// </summary>
        public Visibility MaximizeButtonVisibility
        {
            get { return _maximizeButtonVisibility.GetValue(this); }
            private set { _maximizeButtonVisibility.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the collection that represents the menu items of this title bar.
        /// </summary>
        public ItemsSourceCollection MenuItems
        {
            get { return _menuItems.GetValue(this); }
            set { _menuItems.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the style of the header menu.
        /// </summary>
        public Style MenuStyle
        {
            get { return _menuStyle.GetValue(this); }
            set { _menuStyle.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the visibility that is applicable to the minimize command button.
        /// </summary>
        public Visibility MinimizeButtonVisibility
        {
            get { return _minimizeButtonVisibility.GetValue(this); }
            private set { _minimizeButtonVisibility.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a right click on the title bar should cause
        /// the default system menu to be shown.
        /// </summary>
        public bool ShowSystemMenu
        {
            get { return _showSystemMenu.GetValue(this); }
            set { _showSystemMenu.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the title of the parent window which should be shown as this titles title.
        /// </summary>
        public string Title
        {
            get { return _title.GetValue(this); }
            private set { _title.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the visibility that is applicable to the title text.
        /// </summary>
        public Visibility TitleVisibility
        {
            get { return _titleVisibility.GetValue(this); }
            private set { _titleVisibility.SetValue(this, value); }
        }
        #endregion

        /// <summary>
        /// Called when the right mouse button is released over the title bar.
        /// </summary>
        /// <param name="e">
        /// The event arguments associated with the input event.
        /// </param>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // When the system menu is turned off, the event goes to the base handler and is left
            // unhandled.
            if (!this.ShowSystemMenu)
            {
                base.OnMouseRightButtonUp(e);
                return;
            }

            // A right-click that lands on a child control inside the bar is left alone here and
            // gets no system menu.
            if (this.IsInsideControl(e.OriginalSource as DependencyObject))
            {
                return;
            }

            // If no window has been attached yet, _handle is still zero and Show returns without
            // doing anything.
            WindowSystemMenu.Show(_handle, this, e.GetPosition(this));
            e.Handled = true;
        }

        /// <summary>
        /// Called by the base when a parent window has been attached allowing inherited classes
        /// to extend that to the attached window.
        /// </summary>
        /// <param name="handle">
        /// A pointer to the parent window handle.
        /// </param>
        protected override void OnParentWindowAttachedOverride(IntPtr handle)
        {
            // The handle is stored first because the visibility step below reads the window styles
            // through it.
            this._handle = handle;
            // The title is read once here. After that, WM_SETTEXT messages keep it current.
            this.Title = NativeMethods.GetWindowTitle(handle);
            this.SetVisibilitiesBasedOnWindowStyle();
        }

        /// <summary>
        /// Called by the base when a windows message is handled for this titlebar.
        /// </summary>
        /// <param name="hWnd">
        /// The window pointer handle for the window that was passed in our window procedure.
        /// </param>
        /// <param name="msg">
        /// The window message we are responding to.
        /// </param>
        /// <param name="wParam">
        /// The message parameter.
        /// </param>
        /// <param name="lParam">
        /// The message parameter.
        /// </param>
        /// <param name="handled">
        /// True if the message was handled; otherwise false. The caller should always mark this
        /// as true if they have handled the message and don't want it to reach the default
        /// windows procedure.
        /// </param>
        /// <returns>
        /// The result of the message processing.
        /// </returns>
        protected override IntPtr WindowProcedureOverride(
            IntPtr hWnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam,
            ref Boolean handled)
        {
            // The casts let any int through. Values other than the two named cases go to the
            // default path below.
            switch ((HandledWindowMessage)msg)
            {
                case HandledWindowMessage.WM_SETTEXT:
                    // Returns zero and does not set handled, so the default procedure still
                    // applies the text.
                    return HandleWindowSetTextEvent(lParam);
                case HandledWindowMessage.WM_STYLECHANGED:
                    return HandleWindowStyleChangedEvent();
            }

            return base.WindowProcedureOverride(hWnd, msg, wParam, lParam, ref handled);
        }

        private static string CoerceTitle(DependencyObject source, string baseValue)
        {
            return ((RsWindowTitleBar)source).CoerceTitle(baseValue);
        }

        private static bool HasExStyle(WindowExStyles style, WindowExStyles flag)
        {
            // All bits of flag must be set. If flag is zero, the result is always true.
            return (style & flag) == flag;
        }

        private static bool HasStyle(WindowStyles style, WindowStyles flag)
        {
            return (style & flag) == flag;
        }

        /// <summary>
        /// Called when the <see cref="Caption"/> dependency property has changed. This needs to
        /// coerce the title so that its value will be used.
        /// </summary>
        /// <param name="source">
        /// The source of the event.
        /// </param>
        private static void OnCaptionChanged(DependencyObject source)
        {
            // Re-running the coercion makes a new or cleared caption take effect straight away.
            source.CoerceValue(TitleProperty);
        }

        /// <summary>
        /// Called when the <see cref="HideIcon"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The source of the event.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property.
        /// </param>
        private static void OnHideIconChanged(DependencyObject source, bool oldValue, bool newValue)
        {
            RsWindowTitleBar titleBar = (RsWindowTitleBar)source;
            titleBar.IconVisibility = newValue ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Called when the <see cref="HideTitle"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The source of the event.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property.
        /// </param>
        private static void OnHideTitleChanged(DependencyObject source, bool oldValue, bool newValue)
        {
            RsWindowTitleBar titleBar = (RsWindowTitleBar)source;
            titleBar.TitleVisibility = newValue ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Called when the <see cref="MenuItems"/> dependency property has changed. This needs to
        /// update the tracked changed events on the old and new value collections.
        /// </summary>
        /// <param name="source">
        /// The source of the event.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property.
        /// </param>
        private static void OnMenuItemsChanged(
            DependencyObject source,
            ItemsSourceCollection oldValue,
            ItemsSourceCollection newValue)
        {
            RsWindowTitleBar titleBar = (RsWindowTitleBar)source;
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= titleBar.MenuItemsCollectionChanged;
            }

            if (newValue != null)
            {
                newValue.CollectionChanged += titleBar.MenuItemsCollectionChanged;
            }

            titleBar.UpdateHasMenuItems();
        }

        /// <summary>
        /// Coerces the given title (parent windows title) to the value that need to be shown on
        /// the title bar.
        /// </summary>
        /// <param name="baseValue">
        /// The local value to coerce.
        /// </param>
        /// <returns>
        /// The coerced title value.
        /// </returns>
        private string CoerceTitle(string baseValue)
        {
            // A null, empty or whitespace-only caption falls back to the window's own title.
            if (String.IsNullOrWhiteSpace(this.Caption))
            {
                return baseValue;
            }

            return this.Caption;
        }

        private Visibility GetHelpButtonVisibility()
        {
            WindowExStyles style = NativeMethods.GetWindowExStyle(_handle);
            if (HasExStyle(style, WindowExStyles.WS_EX_CONTEXTHELP))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        private IntPtr HandleWindowSetTextEvent(IntPtr lParam)
        {
            // lParam is read as a native string in the platform's default character set.
            this.Title = Marshal.PtrToStringAuto(lParam);
            return IntPtr.Zero;
        }

        private IntPtr HandleWindowStyleChangedEvent()
        {
            this.SetVisibilitiesBasedOnWindowStyle();
            return IntPtr.Zero;
        }

        /// <summary>
        /// Called when the <see cref="MenuItems"/> collection has changed.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void MenuItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateHasMenuItems();
        }

        private void SetVisibilitiesBasedOnWindowStyle()
        {
            Visibility helpVisibility = this.GetHelpButtonVisibility();
            // The help button and the minimize/maximize pair are exclusive. When help is visible,
            // both of the others collapse.
            Visibility visibility = Visibility.Collapsed;
            if (helpVisibility == Visibility.Collapsed)
            {
                WindowStyles styles = NativeMethods.GetWindowStyle(this._handle);
                bool hasMaximize = HasStyle(styles, WindowStyles.WS_MAXIMIZEBOX);
                // The minimize check uses WS_GROUP. This matches the minimize state that is set in
                // WindowSystemMenu.
                bool hasMinimize = HasStyle(styles, WindowStyles.WS_GROUP);
                // Minimize and maximize always share one visibility. Example: a window that has
                // only a maximize box shows both buttons.
                visibility = (hasMaximize || hasMinimize)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }

            this.MinimizeButtonVisibility = visibility;
            this.MaximizeButtonVisibility = visibility;
            this.HelpButtonVisibility = helpVisibility;
        }

        /// <summary>
        /// Updates the <see cref="HasMenuItems"/> property value.
        /// </summary>
        private void UpdateHasMenuItems()
        {
            // A null collection and an empty collection both count as having no items.
            this.HasMenuItems = this.MenuItems != null && !this.MenuItems.IsEmpty;
        }
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsWindowTitleBar {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
