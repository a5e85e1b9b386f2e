using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Editor;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media.Imaging;
using LORVIVIO.Editor.UI.Native;
using LORVIVIO.Editor.UI.Shell;
using LORVIVIO.Editor.UI.Shell.Theming;
using DependencyPropertyValueSource = System.Windows.ValueSource;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    // This is the equivalent of the native Window class, but it does not support the standard non-client area.  Instead it
    // renders the client area within the non-client area of the window.

    /// <summary>
    /// Represents a <see cref="Window"/> that has no native border on the title bar and is instead replaced with a custom
    /// <see cref="RsWindowTitleBar"/>.
    /// </summary>
    [TemplatePart(Name = "PART_TitleBar", Type = typeof(RsWindowTitleBar))]
    public class RsChromelessWindow : Window
    {
        /// <summary>
        /// The wParam value of the WM_SIZE message that indicates the window has been maximized.
        /// </summary>
        private const int SIZE_MAXIMIZED = 2;

        /// <summary>
        /// The private name of the template part associated with the title bar control.
        /// </summary>
        private const String TitleBarPartName = "PART_TitleBar";

        /// <summary>
        /// Identifies the <see cref="ActiveGlowColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActiveGlowColourProperty;

        /// <summary>
        /// Identifies the String:CanCloseWindowWithButton dependency property.
        /// </summary>
        public static readonly DependencyProperty CanCloseWindowWithButtonProperty;

        /// <summary>
        /// Identifies the String:CanMaximizeWindow dependency property.
        /// </summary>
        public static readonly DependencyProperty CanMaximizeWindowProperty;

        /// <summary>
        /// Identifies the String:CanMinimizeWindow dependency property.
        /// </summary>
        public static readonly DependencyProperty CanMinimizeWindowProperty;

        /// <summary>
        /// Identifies the String:Caption dependency property.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty;

        /// <summary>
        /// Identifies the String:ContextHelp dependency property.
        /// </summary>
        public static readonly DependencyProperty ContextHelpProperty;

        /// <summary>
        /// Identifies the <see cref="HideIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideIconProperty;

        /// <summary>
        /// Identifies the String:HideTitle dependency property.
        /// </summary>
        public static readonly DependencyProperty HideTitleProperty;

        /// <summary>
        /// Identifies the String:IconSource dependency property.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty;

        /// <summary>
        /// Identifies the <see cref="InactiveGlowColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InactiveGlowColourProperty;

        /// <summary>
        /// Identifies the String:NonClientFillColour dependency property.
        /// </summary>
        public static readonly DependencyProperty NonClientFillColourProperty;

        /// <summary>
        /// Identifies the String:RequestedTheme dependency property.
        /// </summary>
        public static readonly DependencyProperty RequestedThemeProperty;

        /// <summary>
        /// Identifies the String:ShowGlow dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowGlowProperty;

        /// <summary>
        /// Identifies the String:ShowHelpButton dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowHelpButtonProperty;

        /// <summary>
        /// Identifies the <see cref="ShowWindowIconOnTitleBar"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowWindowIconOnTitleBarProperty;

        /// <summary>
        /// Identifies the String:ThemeIcon dependency property.
        /// </summary>
        public static readonly DependencyProperty ThemeIconProperty;

        /// <summary>
        /// Identifies the <see cref="TitleBarContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleBarContentProperty;

        /// <summary>
        /// Identifies the <see cref="TitleBarContentTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleBarContentTemplateProperty;

        /// <summary>
        /// Identifies the <see cref="TitleBarContentTemplateSelector"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleBarContentTemplateSelectorProperty;

        /// <summary>
        /// Identifies the <see cref="TitleBarHorizontalContentAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleBarHorizontalContentAlignmentProperty;

        /// <summary>
        /// Identifies the <see cref="TitleBarIconSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleBarIconSourceProperty;

        /// <summary>
        /// Identifies the <see cref="TitleBarVerticalContentAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleBarVerticalContentAlignmentProperty;

        /// <summary>
        /// The dependency property that is associated with the <see cref="ActiveGlowColour"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Color> _activeGlowColour;

        /// <summary>
        /// The dependency property that is associated with the <see cref="CanCloseWindowWithButton"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Boolean> _canCloseWindowWithButton;

        /// <summary>
        /// The dependency property that is associated with the <see cref="CanMaximizeWindow"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Boolean> _canMaximizeWindow;

        /// <summary>
        /// The dependency property that is associated with the <see cref="CanMinimizeWindow"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Boolean> _canMinimizeWindow;

        /// <summary>
        /// The dependency property that is associated with the <see cref="Caption"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, String> _caption;

        /// <summary>
        /// The dependency property that is associated with the <see cref="ContextHelp"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, WindowContextHelpHandler> _contextHelp;

        /// <summary>
        /// The UI environment that created this instance.
        /// </summary>
        private static readonly UIEnvironment _environment;

        /// <summary>
        /// The dependency property that is associated with the <see cref="HideIcon"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Boolean> _hideIcon;

        /// <summary>
        /// The dependency property that is associated with the <see cref="HideTitle"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Boolean> _hideTitle;

        /// <summary>
        /// The dependency property that is associated with the <see cref="IconSource"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, IconSource> _iconSource;

        /// <summary>
        /// The dependency property that is associated with the <see cref="InactiveGlowColour"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Color> _inactiveGlowColour;

        /// <summary>
        /// The dependency property that is associated with the <see cref="NonClientFillColour"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Color> _nonClientFillColour;

        /// <summary>
        /// The dependency property that is associated with the <see cref="ShowGlow"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Boolean> _showGlow;

        /// <summary>
        /// The dependency property that is associated with the <see cref="ShowHelpButton"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Boolean> _showHelpButton;

        /// <summary>
        /// The dependency property that is associated with the <see cref="ShowWindowIconOnTitleBar"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Boolean> _showWindowIconOnTitleBar;

        /// <summary>
        /// The dependency property that is associated with the <see cref="ThemeIcon"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Boolean> _themeIcon;

        /// <summary>
        /// The dependency property that is associated with the <see cref="TitleBarContent"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, Object> _titleBarContent;

        /// <summary>
        /// The dependency property that is associated with the <see cref="TitleBarContentTemplate"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, DataTemplate> _titleBarContentTemplate;

        /// <summary>
        /// The dependency property that is associated with the <see cref="TitleBarContentTemplateSelector"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, DataTemplateSelector> _titleBarContentTemplateSelector;

        /// <summary>
        /// The dependency property that is associated with the <see cref="TitleBarHorizontalContentAlignment"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, HorizontalAlignment> _titleBarHorizontalContentAlignment;

        /// <summary>
        /// The dependency property that is associated with the <see cref="TitleBarIconSource"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, IconSource> _titleBarIconSource;

        /// <summary>
        /// The dependency property that is associated with the <see cref="TitleBarVerticalContentAlignment"/> property.
        /// </summary>
        private static readonly global::LORVIVIO.Editor.UI.Data.DependencyProperty<RsChromelessWindow, VerticalAlignment> _titleBarVerticalContentAlignment;

        /// <summary>
        /// The message id for this window.
        /// </summary>
        private static uint _notifyOwnerActivateCode;

        /// <summary>
        /// The border that is wrapped around the whole window.
        /// </summary>
        private readonly RsWindowChromeBorder _border;

        /// <summary>
        /// The clipping manager that is used to handle resizing a window and possibly clipping some of the content while
        /// doing so.
        /// </summary>
        private RsWindowChromeClipper _clipper;

        /// <summary>
        /// A value indicating whether the window has had the content rendered at least once.
        /// </summary>
        private Boolean _contentRendered;

        /// <summary>
        /// A value indicating whether the window is currently being destroyed.
        /// </summary>
        private Boolean _isBeingDestroyed;

        /// <summary>
        /// A value indicating whether the window should be maximized when the source has been initialised.
        /// </summary>
        private Boolean _maximizeOnSourceInitialised;

        /// <summary>
        /// Initializes static members of the <see cref="RsChromelessWindow"/> class.
        /// </summary>
        static RsChromelessWindow()
        {
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _activeGlowColour, "ActiveGlowColour", Colors.Transparent, OnActiveGlowColourChanged);
            ActiveGlowColourProperty = _activeGlowColour.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _canCloseWindowWithButton, "CanCloseWindowWithButton", true, OnCanCloseWindowWithButtonChanged);
            CanCloseWindowWithButtonProperty = _canCloseWindowWithButton.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _canMaximizeWindow, "CanMaximizeWindow", true, OnChromeOptionPropertyChanged);
            CanMaximizeWindowProperty = _canMaximizeWindow.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _canMinimizeWindow, "CanMinimizeWindow", true, OnChromeOptionPropertyChanged);
            CanMinimizeWindowProperty = _canMinimizeWindow.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _caption, "Caption", OnCaptionChanged);
            CaptionProperty = _caption.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _contextHelp, "ContextHelp", OnContextHelpChanged);
            ContextHelpProperty = _contextHelp.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _hideIcon, "HideIcon");
            HideIconProperty = _hideIcon.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _hideTitle, "HideTitle");
            HideTitleProperty = _hideTitle.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _iconSource, "IconSource", PropertyOptions.ReadOnly);
            IconSourceProperty = _iconSource.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _inactiveGlowColour, "InactiveGlowColour", Colors.Transparent, OnInactiveGlowColourChanged);
            InactiveGlowColourProperty = _inactiveGlowColour.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _nonClientFillColour, "NonClientFillColour", Colors.Black, OnNonClientFillColourChanged);
            NonClientFillColourProperty = _nonClientFillColour.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _showGlow, "ShowGlow", true, OnShowGlowChanged);
            ShowGlowProperty = _showGlow.Property;

            // ShowHelpButton is read-only and can only be driven by ContextHelp, through
            // OnContextHelpChanged. Changing it resyncs the window style so that the help and
            // maximize/minimize buttons swap.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _showHelpButton, "ShowHelpButton", OnChromeOptionPropertyChanged, PropertyOptions.ReadOnly);
            ShowHelpButtonProperty = _showHelpButton.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _showWindowIconOnTitleBar, "ShowWindowIconOnTitleBar", true, OnIconSourcePropertyChanged);
            ShowWindowIconOnTitleBarProperty = _showWindowIconOnTitleBar.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _themeIcon, "ThemeIcon", false, OnThemeIconChanged);
            ThemeIconProperty = _themeIcon.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _titleBarContent, "TitleBarContent");
            TitleBarContentProperty = _titleBarContent.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _titleBarContentTemplate, "TitleBarContentTemplate");
            TitleBarContentTemplateProperty = _titleBarContentTemplate.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _titleBarContentTemplateSelector, "TitleBarContentTemplateSelector");
            TitleBarContentTemplateSelectorProperty = _titleBarContentTemplateSelector.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _titleBarHorizontalContentAlignment, "TitleBarHorizontalContentAlignment", HorizontalAlignment.Right);
            TitleBarHorizontalContentAlignmentProperty = _titleBarHorizontalContentAlignment.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _titleBarIconSource, "TitleBarIconSource", OnIconSourcePropertyChanged);
            TitleBarIconSourceProperty = _titleBarIconSource.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _titleBarVerticalContentAlignment, "TitleBarVerticalContentAlignment", VerticalAlignment.Top);
            TitleBarVerticalContentAlignmentProperty = _titleBarVerticalContentAlignment.Property;

            // The UI environment has to exist before any instance is built, because the
            // constructor notifies it of every new window.
            _environment = UIEnvironment.EnsureEnvironment();
            // Changes to ResizeMode resync the native style bits in the same way as the chrome
            // options do.
            DependencyPropertyOverrideExtensions.OverrideMetadata<RsChromelessWindow>(
                ResizeModeProperty, OnResizeModeChanged);
            // Icon changes re-resolve the title-bar icon, and the coercion makes sure a null Icon
            // is never stored.
            DependencyPropertyOverrideExtensions.OverrideMetadata<RsChromelessWindow, ImageSource>(
                IconProperty, OnIconSourcePropertyChanged, CoerceIcon);
            DependencyPropertyOverrideExtensions.OverrideDefaultValue<RsChromelessWindow>(
                FrameworkElement.DefaultStyleKeyProperty);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsChromelessWindow"/> class.
        /// </summary>
        public RsChromelessWindow()
        {
            // The native handle is created right away in the constructor, so the hook, the border,
            // the clipper and the style changes can all use it before the window is shown.
            this.Handle = NativeMethods.EnsureHandle(this);
            _environment.OnWindowCreated(this);
            // The maximized flag is set once from WindowState now, and after that only updated by
            // WM_SIZE.
            this.UpdateInMaximizedWindow();
            UIEnvironment.SetWindow(this);

            // The hook is added before the border and clipper are attached, so their setup
            // messages already pass through MessageHook.
            NativeMethods.AddHook(this.Handle, this.MessageHook);
            _border = RsWindowChromeBorder.CreateAndAttach(this);
            _clipper = RsWindowChromeClipper.CreateAndAttach(this);
            // The clipper starts from the current fill colour, because the property-changed
            // callback only fires on later changes.
            _clipper.NonClientFillColor = NonClientFillColour;

            this.SetValue(FocusManager.IsFocusScopeProperty, true);
            this.SetValue(FrameworkElement.UseLayoutRoundingProperty, true);
            this.SetValue(TextOptions.TextFormattingModeProperty, TextFormattingMode.Display);
            // Coercing the Icon here makes CoerceIcon supply the application icon even when Icon
            // is never assigned.
            this.CoerceValue(IconProperty);
        }

        #region Enums

        /// <summary>
        /// Enumerates the window messages that are handled by this class.
        /// </summary>
        private enum HandledWindowMessage : uint
        {
            /// <summary>
            /// Occurs when a window is being activated or deactivated.
            /// </summary>
            WM_ACTIVATE = 0x0006,

            /// <summary>
            /// Occurs when a window is being destroyed.
            /// </summary>
            WM_DESTROY = 0x0002,

            /// <summary>
            /// Handle to get min max info about this window.
            /// </summary>
            WM_GETMINMAXINFO = 0x0024,

            /// <summary>
            /// A message that is sent to a window during the stack of creation before the window is created; this
            /// is the first message received by a new window.
            /// </summary>
            WM_NCCREATE = 0x0081,

            /// <summary>
            /// However, WM_NCDESTROY is the final message a window receives. At this point, all resources have been
            /// deallocated. Applications can use this message to free memory used for extra bytes and other bytes
            /// associated with the window.
            /// </summary>
            WM_NCDESTROY = 0x0082,

            /// <summary>
            /// Indicates that the window is about to be hidden or shown.
            /// </summary>
            WM_SHOWWINDOW = 0x0018,

            /// <summary>
            /// A window receives this message when the user chooses a command from the Window menu, formerly
            /// known as the system or control menu or when the user chooses the maximize button, minimize
            /// button, restore button, or close button.
            /// </summary>
            WM_SYSCOMMAND = 0x0112,

            /// <summary>
            /// Sent when the theme for a window has changed.
            /// </summary>
            WM_THEMECHANGED = 0x031A,

            /// <summary>
            /// Sent to the window whose size, position, or place in the Z order is about to change as a result
            /// of a call to the SetWindowPos function or another window-management function.
            /// </summary>
            WM_WINDOWPOSCHANGED = 0x0047,

            /// <summary>
            /// The WM_SIZE message is sent to a window after its size has changed.
            /// </summary>
            WM_SIZE = 0x0005
        }

        #endregion Enums

        #region Properties

        /// <summary>
        /// Gets or sets the colour to use to fill the glow border (around the window) when the window is considered be active
        /// by the window manager.
        /// </summary>
        public Color ActiveGlowColour
        {
            get { return _activeGlowColour.GetValue(this); }
            set { _activeGlowColour.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the window can be closed using the close button.
        /// </summary>
        public Boolean CanCloseWindowWithButton
        {
            get { return _canCloseWindowWithButton.GetValue(this); }
            set { _canCloseWindowWithButton.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the window can be maximized using the maximize button.
        /// </summary>
        public Boolean CanMaximizeWindow
        {
            get { return _canMaximizeWindow.GetValue(this); }
            set { _canMaximizeWindow.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the window can be minimized using the minimize button.
        /// </summary>
        public Boolean CanMinimizeWindow
        {
            get { return _canMinimizeWindow.GetValue(this); }
            set { _canMinimizeWindow.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the text that is to be shown in the title bar for this window. As the title bar is hidden this
        /// text is not actually visible to the user but rather is used with the LORVIVIO.Editor.UI.Automation library for testing
        /// purposes.
        /// </summary>
        public String Caption
        {
            get { return _caption.GetValue(this); }
            set { _caption.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="WindowContextHelpHandler"/> that is to call when the context help button has been
        /// pressed on the title bar.
        /// </summary>
        public WindowContextHelpHandler ContextHelp
        {
            get { return _contextHelp.GetValue(this); }
            set { _contextHelp.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the delay on the glow animation should be removed.
        /// </summary>
        public Boolean DontDelayGlow
        {
            get { return _border.DontDelayGlow; }
            set { _border.DontDelayGlow = value; }
        }

        /// <summary>
        /// Gets an unmanaged window handle to the underlying <see cref="RsChromelessWindow"/>.
        /// </summary>
        public IntPtr Handle { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the icon should not be shown on the title bar.
        /// </summary>
        public Boolean HideIcon
        {
            get { return _hideIcon.GetValue(this); }
            set { _hideIcon.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the title text should not be shown on the title bar.
        /// </summary>
        public Boolean HideTitle
        {
            get { return _hideTitle.GetValue(this); }
            set { _hideTitle.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the source data for the icon that is shown in the title bar.
        /// </summary>
        public IconSource IconSource
        {
            get { return _iconSource.GetValue(this); }
            private set { _iconSource.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the colour to use to fill the glow border (around the window) when the window is considered not to be
        /// active by the window manager.
        /// </summary>
        public Color InactiveGlowColour
        {
            get { return _inactiveGlowColour.GetValue(this); }
            set { _inactiveGlowColour.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the colour that is used to fill in the non client area.
        /// </summary>
        public Color NonClientFillColour
        {
            get { return _nonClientFillColour.GetValue(this); }
            set { _nonClientFillColour.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the requested base <see cref="Theme"/> that should be used for objects in this instance's visual
        /// tree.
        /// </summary>
        [TypeConverter(typeof(ThemeFromBaseThemeConverter))]
        public Theme RequestedTheme
        {
            get { return UIEnvironment.GetRequestedTheme(this); }
            set { UIEnvironment.SetRequestedTheme(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the glow effect is shown around the window.
        /// </summary>
        public Boolean ShowGlow
        {
            get { return _showGlow.GetValue(this); }
            set { _showGlow.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the help button is visible on the title bar.
        /// </summary>
        public Boolean ShowHelpButton
        {
            get { return _showHelpButton.GetValue(this); }
            private set { _showHelpButton.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the icon of this window should be shown in the title bar.
        /// </summary>
        public Boolean ShowWindowIconOnTitleBar
        {
            get { return _showWindowIconOnTitleBar.GetValue(this); }
            set { _showWindowIconOnTitleBar.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the icon should be themed to get a monochrome version of the icon.
        /// </summary>
        public Boolean ThemeIcon
        {
            get { return _themeIcon.GetValue(this); }
            set { _themeIcon.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the title bar that lives just below the non client area.
        /// </summary>
        public RsWindowTitleBar TitleBar { get; private set; }

        /// <summary>
        /// Gets or sets the content for the title bar.
        /// </summary>
        public Object TitleBarContent
        {
            get { return _titleBarContent.GetValue(this); }
            set { _titleBarContent.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the template that can be applied to the title bar content.
        /// </summary>
        public DataTemplate TitleBarContentTemplate
        {
            get { return _titleBarContentTemplate.GetValue(this); }
            set { _titleBarContentTemplate.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplateSelector"/> that can be used to select the template that is applied to the
        /// title bar content dependent on the type of content.
        /// </summary>
        public DataTemplateSelector TitleBarContentTemplateSelector
        {
            get { return _titleBarContentTemplateSelector.GetValue(this); }
            set { _titleBarContentTemplateSelector.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of the title bar content.
        /// </summary>
        public HorizontalAlignment TitleBarHorizontalContentAlignment
        {
            get { return _titleBarHorizontalContentAlignment.GetValue(this); }
            set { _titleBarHorizontalContentAlignment.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the source for the image shown next to the title bar content.
        /// </summary>
        public IconSource TitleBarIconSource
        {
            get { return _titleBarIconSource.GetValue(this); }
            set { _titleBarIconSource.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the vertical alignment of the title bar content.
        /// </summary>
        public VerticalAlignment TitleBarVerticalContentAlignment
        {
            get { return _titleBarVerticalContentAlignment.GetValue(this); }
            set { _titleBarVerticalContentAlignment.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value that indicates the message type associated with the system activate
        /// event, for use by child windows.
        /// </summary>
        protected static uint NotifyOwnerActivateCode
        {
            get { return GetNotifyOwnerActivateCode(); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the <see cref="XElement"/> that represents the data to store in persistence.
        /// </summary>
        /// <returns>
        /// A new instance of the <see cref="XElement"/> class that represents the data to store in persistence.
        /// </returns>
        public virtual XElement GetDataForPersistence()
        {
            XElement persistenceElement = new XElement("Window");
            this.GetDataForPersistence(persistenceElement);
            return persistenceElement;
        }

        /// <summary>
        /// Gets the data from this instance needed for persistence.
        /// </summary>
        /// <param name="element">
        /// The element that data should be added to.
        /// </param>
        public void GetDataForPersistence(XElement element)
        {
            // The "R" round-trip format writes each double so that it parses back to the same
            // value. Unset sizes are NaN and are written as such.
            element.Add(new XElement("Width", new XAttribute("value", this.Width.ToString("R"))));
            element.Add(new XElement("Height", new XAttribute("value", this.Height.ToString("R"))));
            element.Add(new XElement("Top", new XAttribute("value", this.Top.ToString("R"))));
            element.Add(new XElement("Left", new XAttribute("value", this.Left.ToString("R"))));

            // Only a maximized state is stored. A minimized window is saved as "False", just like
            // a normal one.
            Boolean isMaximized = this.WindowState == WindowState.Maximized;
            element.Add(new XElement("State", new XAttribute("value", isMaximized.ToString())));
        }

        /// <summary>
        /// Called after the template has been applied to the window and the visual tree has been generated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.TitleBar = this.GetTemplateChild(TitleBarPartName) as RsWindowTitleBar;
        }

        /// <summary>
        /// Gets the data from this instance needed for persistence.
        /// </summary>
        /// <param name="element">
        /// The element that data should be retrieved from.
        /// </param>
        public virtual void SetDataFromPersistence(XElement element)
        {
            // A null element is ignored, and so is each missing child or attribute, so partial
            // data restores only what is present.
            if (element != null)
            {
                String width = element.XPathSelectElement("Width")?.Attribute("value")?.Value;
                if (width != null)
                {
                    Double newWidth;
                    // TryParse uses the current culture, while the values above were written with
                    // ToString, which also uses the current culture. Data saved under one culture
                    // may therefore fail to parse under another, and any value that fails to parse
                    // is silently skipped.
                    if (Double.TryParse(width, out newWidth))
                    {
                        this.Width = newWidth;
                    }
                }

                String height = element.XPathSelectElement("Height")?.Attribute("value")?.Value;
                if (height != null)
                {
                    Double newHeight;
                    if (Double.TryParse(height, out newHeight))
                    {
                        this.Height = newHeight;
                    }
                }

                String top = element.XPathSelectElement("Top")?.Attribute("value")?.Value;
                if (top != null)
                {
                    Double newTop;
                    if (Double.TryParse(top, out newTop))
                    {
                        this.Top = newTop;
                    }
                }

                String left = element.XPathSelectElement("Left")?.Attribute("value")?.Value;
                if (left != null)
                {
                    Double newLeft;
                    if (Double.TryParse(left, out newLeft))
                    {
                        this.Left = newLeft;
                    }
                }

                String maximized = element.XPathSelectElement("State")?.Attribute("value")?.Value;
                if (maximized != null)
                {
                    // Only a "True" state triggers a maximize. A missing, false or unparsable
                    // state leaves WindowState untouched rather than restoring it.
                    if (Boolean.TryParse(maximized, out Boolean isMax) && isMax)
                    {
                        this.MaximizeWindowWhenInitialised();
                    }
                }
            }
        }

        /// <summary>
        /// Changes the owner of this window to the specified new owner.
        /// </summary>
        /// <param name="newOwner">
        /// A handle to the new owner window.
        /// </param>
        public void SetOwner(IntPtr newOwner)
        {
            // After the owner changes, the depth order is fixed up right away so the owner sits
            // just below this thread's window.
            NativeMethods.SetOwner(this, newOwner);
            this.UpdateDepthOrderOfThisAndOwner();
        }

        /// <summary>
        /// Provides the behaviour for the Arrange pass of layout. Classes
        /// can override this method to define their own Arrange pass behaviour.
        /// </summary>
        /// <param name="arrangeBounds">
        /// The final area within the parent that this object should use to arrange itself
        /// and its children.
        /// </param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size size = base.ArrangeOverride(arrangeBounds);
            // Custom arrange is only done when sizing to both width and height. In that case the
            // first visual child is arranged to the full bounds.
            if (this.SizeToContent != SizeToContent.WidthAndHeight)
            {
                return size;
            }

            // Any exception from the child lookup or arrange is swallowed, and the base size is
            // returned.
            try
            {
                UIElement visualChild = this.GetVisualChild(0) as UIElement;
                if (visualChild != null)
                {
                    visualChild.Arrange(new Rect(arrangeBounds));
                }
            }
            catch
            {
                return size;
            }

            return size;
        }

        /// <summary>
        /// Provides the behaviour for the Measure pass of layout. Classes
        /// can override this method to define their own Measure pass behaviour.
        /// </summary>
        /// <param name="availableSize">
        /// The available size that has been given by the parent.
        /// </param>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its
        /// calculations of child element sizes.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = base.MeasureOverride(availableSize);
            // An empty base size, or any SizeToContent other than WidthAndHeight, returns the base
            // result unchanged.
            if (size.IsEmpty || this.SizeToContent != SizeToContent.WidthAndHeight)
            {
                return size;
            }

            try
            {
                UIElement visualChild = this.GetVisualChild(0) as UIElement;
                if (visualChild != null)
                {
                    // When sizing to content, the window's desired size is the first visual
                    // child's desired size, measured against the full available size.
                    visualChild.Measure(availableSize);
                    return visualChild.DesiredSize;
                }
            }
            catch
            {
                return size;
            }

            return size;
        }

        /// <summary>
        /// Occurs each time a window message is processed within the message queue for this window.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <param name="msg">The window message.</param>
        /// <param name="wParam">The message's wParam value.</param>
        /// <param name="lParam">The message's lParam value.</param>
        /// <param name="handled">Determines whether not the message has been handled or not.</param>
        /// <returns>A <see cref="IntPtr"/> value containing the native message result.</returns>
        protected virtual IntPtr MessageHook(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Any message not listed in HandledWindowMessage falls through and returns zero
            // without setting handled, so it still reaches default processing.
            HandledWindowMessage message = (HandledWindowMessage)msg;
            switch (message)
            {
                case HandledWindowMessage.WM_ACTIVATE:
                    {
                        return this.HandleWindowActivateEvent(wParam, lParam);
                    }

                case HandledWindowMessage.WM_DESTROY:
                    {
                        return this.HandleWindowDestroyEvent();
                    }

                case HandledWindowMessage.WM_GETMINMAXINFO:
                    {
                        return this.HandleWindowGetMinMaxInfoEvent(hWnd, lParam, ref handled);
                    }

                case HandledWindowMessage.WM_NCCREATE:
                    {
                        return this.HandleWindowNonClientCreateEvent();
                    }

                case HandledWindowMessage.WM_NCDESTROY:
                    {
                        return this.HandleWindowNonClientDestroyEvent();
                    }

                case HandledWindowMessage.WM_SIZE:
                    {
                        return this.HandleWindowSizeEvent(wParam);
                    }

                case HandledWindowMessage.WM_SHOWWINDOW:
                    {
                        return this.HandleWindowShowEvent(hWnd, wParam);
                    }

                case HandledWindowMessage.WM_SYSCOMMAND:
                    {
                        return this.HandleWindowSystemCommandEvent(hWnd, wParam, ref handled);
                    }

                case HandledWindowMessage.WM_THEMECHANGED:
                    {
                        return this.HandleWindowThemeChangedEvent(ref handled);
                    }

                case HandledWindowMessage.WM_WINDOWPOSCHANGED:
                    {
                        return this.HandleWindowPosChangedEvent();
                    }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Occurs once the content has been rendered for the first time.
        /// </summary>
        /// <param name="e">
        /// The arguments associated with this event.
        /// </param>
        protected override void OnContentRendered(EventArgs e)
        {
            // The flag is set before the base call so that WM_WINDOWPOSCHANGED raised during
            // content rendering already fixes the depth order.
            this._contentRendered = true;
            base.OnContentRendered(e);
            // Once the window is being destroyed, the depth order is no longer touched.
            if (this._isBeingDestroyed)
            {
                return;
            }

            this.UpdateDepthOrderOfThisAndOwner();
        }

        /// <summary>
        /// Called before the KeyDown event occurs.
        /// </summary>
        /// <param name="e">
        /// The event data for the System.Windows.Input.Keyboard.KeyDown event.
        /// </param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // When closing with the button is disabled, Alt+F4 is also swallowed, so the keyboard
            // cannot close the window either. Alt shows up as SystemKey, which is why F4 is read
            // from there.
            if (!this.CanCloseWindowWithButton)
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    if (e.SystemKey == Key.F4)
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Called once the source of this window has been initialised.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Style bits are synced before base.OnSourceInitialized. This uses the handle created
            // in the constructor, so the minimize, maximize and help buttons are already right
            // when the source becomes usable.
            this.SyncStyleToChromeOptions();
            base.OnSourceInitialized(e);
            // A maximize requested through persistence before the handle existed is applied only
            // now, once the source has been initialized.
            if (this._maximizeOnSourceInitialised)
            {
                this.WindowState = WindowState.Maximized;
            }

            // These calls force the non-client frame to be redrawn, with no move or resize, so
            // that the style changes made above take effect.
            NativeMethods.DrawMenuBar(this.Handle);
            NativeMethods.SetWindowPos(
                this.Handle,
                WindowPosFlags.SWP_DRAWFRAME | WindowPosFlags.SWP_NOMOVE | WindowPosFlags.SWP_NOSIZE);
        }

        /// <summary>
        /// Resets the window clip manager to the default one.
        /// </summary>
        protected void ResetWindowClipManager()
        {
            // Clip managers are not replaced once destruction has begun, because the handle may no
            // longer be usable.
            if (this._isBeingDestroyed)
            {
                return;
            }

            this.ChangeClipManager(null);
        }

        /// <summary>
        /// Sets the window clip manager to the one specified., unless this is the last one then it resets
        /// to the default one.
        /// </summary>
        /// <param name="clipManager">
        /// The window clip manager that should be used.
        /// </param>
        protected void SetWindowClipManager(RsWindowChromeClipper clipManager)
        {
            if (this._isBeingDestroyed)
            {
                return;
            }

            this.ChangeClipManager(clipManager);
        }

        /// <summary>
        /// Coerces the <see cref="Icon"/> property.
        /// </summary>
        /// <param name="source">
        /// The dependency object on which the property is being coerced.
        /// </param>
        /// <param name="baseValue">
        /// The base value of the dependency property before coercion.
        /// </param>
        /// <returns>
        /// The coerced version of the <paramref name="baseValue"/>.
        /// </returns>
        private static ImageSource CoerceIcon(DependencyObject source, ImageSource baseValue)
        {
            return ((RsChromelessWindow)source).CoerceIcon(baseValue);
        }

        /// <summary>
        /// Gets the message type associated with the system activate event, for use by child windows.
        /// </summary>
        /// <returns>
        /// A value that indicates the message type associated with the system activate
        /// event, for use by child windows.
        /// </returns>
        private static uint GetNotifyOwnerActivateCode()
        {
            // The registered message id is cached lazily in a static on the first request. Zero
            // means "not yet registered", because RegisterWindowMessage returns zero when it
            // fails, so a failed registration is simply tried again on the next access.
            if (_notifyOwnerActivateCode == 0)
            {
                return _notifyOwnerActivateCode = RegisterActivateMessage();
            }

            return _notifyOwnerActivateCode;
        }

        /// <summary>
        /// Called when the value of the <see cref="ActiveGlowColour"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The object that the property value has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The value of the property before it was changed.
        /// </param>
        /// <param name="newValue">
        /// The value of the property after it was changed.
        /// </param>
        private static void OnActiveGlowColourChanged(DependencyObject source, Color oldValue, Color newValue)
        {
            ((RsChromelessWindow)source)._border.ActiveGlowColour = newValue;
        }

        /// <summary>
        /// Called when the value of the <see cref="CanCloseWindowWithButton"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The object that the property value has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The value of the property before it was changed.
        /// </param>
        /// <param name="newValue">
        /// The value of the property after it was changed.
        /// </param>
        private static void OnCanCloseWindowWithButtonChanged(DependencyObject source, Boolean oldValue, Boolean newValue)
        {
            // Enabling or disabling the native close command keeps the system menu and the close
            // button in step with the property.
            if (newValue)
            {
                NativeMethods.EnableClose(((RsChromelessWindow)source).Handle);
            }
            else
            {
                NativeMethods.DisableClose(((RsChromelessWindow)source).Handle);
            }
        }

        /// <summary>
        /// Called when the value of the <see cref="Caption"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The object that the property value has changed for.
        /// </param>
        private static void OnCaptionChanged(DependencyObject source)
        {
            // Caption changes re-coerce Title, so the Title value follows Caption.
            source.CoerceValue(TitleProperty);
        }

        /// <summary>
        /// Called when the value of the <see cref="CanMaximizeWindow"/> or
        /// <see cref="CanMinimizeWindow"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The object that the property value has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The value of the property before it was changed.
        /// </param>
        /// <param name="newValue">
        /// The value of the property after it was changed.
        /// </param>
        private static void OnChromeOptionPropertyChanged(DependencyObject source, Boolean oldValue, Boolean newValue)
        {
            ((RsChromelessWindow)source).SyncStyleToChromeOptions();
        }

        /// <summary>
        /// Called when the value of the <see cref="ContextHelp"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The object that the property value has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The value of the property before it was changed.
        /// </param>
        /// <param name="newValue">
        /// The value of the property after it was changed.
        /// </param>
        private static void OnContextHelpChanged(
            DependencyObject source,
            WindowContextHelpHandler oldValue,
            WindowContextHelpHandler newValue)
        {
            ((RsChromelessWindow)source).ShowHelpButton = newValue != null;
        }

        /// <summary>
        /// Called when the value of the <see cref="TitleBarIconSource"/> or
        /// <see cref="ShowWindowIconOnTitleBar"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The object that the property value has changed for.
        /// </param>
        private static void OnIconSourcePropertyChanged(DependencyObject source)
        {
            ((RsChromelessWindow)source).ResolveIconSource();
        }

        /// <summary>
        /// Called when the value of the <see cref="InactiveGlowColour"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The object that the property value has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The value of the property before it was changed.
        /// </param>
        /// <param name="newValue">
        /// The value of the property after it was changed.
        /// </param>
        private static void OnInactiveGlowColourChanged(DependencyObject source, Color oldValue, Color newValue)
        {
            ((RsChromelessWindow)source)._border.InactiveGlowColour = newValue;
        }

        /// <summary>
        /// Called when the value of the <see cref="NonClientFillColour"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The object that the property value has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The value of the property before it was changed.
        /// </param>
        /// <param name="newValue">
        /// The value of the property after it was changed.
        /// </param>
        private static void OnNonClientFillColourChanged(DependencyObject source, Color oldValue, Color newValue)
        {
            ((RsChromelessWindow)source)._clipper.NonClientFillColor = newValue;
        }

        /// <summary>
        /// Called when the value of the <see cref="ResizeMode"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The object that the property value has changed for.
        /// </param>
        private static void OnResizeModeChanged(DependencyObject source)
        {
            ((RsChromelessWindow)source).SyncStyleToChromeOptions();
        }

        /// <summary>
        /// Called when the value of the <see cref="ShowGlow"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The object that the property value has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The value of the property before it was changed.
        /// </param>
        /// <param name="newValue">
        /// The value of the property after it was changed.
        /// </param>
        private static void OnShowGlowChanged(DependencyObject source, Boolean oldValue, Boolean newValue)
        {
            ((RsChromelessWindow)source)._border.ShowGlow = newValue;
        }

        /// <summary>
        /// Called when the value of the <see cref="ThemeIcon"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The object that the property value has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The value of the property before it was changed.
        /// </param>
        /// <param name="newValue">
        /// The value of the property after it was changed.
        /// </param>
        private static void OnThemeIconChanged(DependencyObject source, Boolean oldValue, Boolean newValue)
        {
            ((RsChromelessWindow)source).ResolveIconSource();
        }

        /// <summary>
        /// Registers this window message against the windows system.
        /// </summary>
        private static uint RegisterActivateMessage()
        {
            // The registered message name is a fixed string, so every window, and any other
            // process that registers the same name, gets the same message id for the
            // owner-activation notification.
            string guid = "{B13980D7-5BA0-4B52-8B4D-F4DB548DF8AB}";
            string message = string.Concat("NOTIFYOWNERACTIVATE", guid);
            return NativeMethods.RegisterWindowMessage(message);
        }

        /// <summary>
        /// Travels up the window hierarchy from the window matching the specified handle, until a window
        /// which has this thread as its parent is found.  Once it is found, ensures that this windows z
        /// order is directly above window, adjusting the z order if necessary.
        /// </summary>
        /// <param name="owner">
        /// The start window to travel through.
        /// </param>
        private static void UpdateDepthOrderOfOwner(IntPtr owner)
        {
            IntPtr ownerThreadWindow = IntPtr.Zero;
            IntPtr[] threadWindows = NativeMethods.CurrentThreadWindows();
            // The loop keeps the last window on this thread whose owner matches, not the first
            // one. That window is the one the owner is then placed directly below.
            for (int i = 0; i < threadWindows.Length; i++)
            {
                IntPtr child = threadWindows[i];
                if (NativeMethods.GetOwner(child) == owner)
                {
                    ownerThreadWindow = child;
                }
            }

            IntPtr previousWindow = NativeMethods.GetPreviousWindow(owner);
            // SetWindowPos is only called when the owner is not already directly after that thread
            // window. This avoids extra repositioning, and any WM_WINDOWPOSCHANGED it would cause,
            // on every pass.
            if (ownerThreadWindow != IntPtr.Zero && previousWindow != ownerThreadWindow)
            {
                NativeMethods.SetWindowPos(owner, ownerThreadWindow, WindowPosFlags.SWP_NOACTION);
            }
        }

        /// <summary>
        /// Changes the window clip manager to the one that is specified or the default one if the specified
        /// value is null.
        /// </summary>
        /// <param name="clipManager">
        /// The new window clip manager that should be used.
        /// </param>
        private void ChangeClipManager(RsWindowChromeClipper clipManager)
        {
            // The old clipper is replaced by a newly attached one built from the given clip
            // manager, or from the default when it is null. The fill colour has to be copied
            // across again because the new instance starts without it.
            this._clipper = RsWindowChromeClipper.CreateAndAttach(this, clipManager);
            this._clipper.NonClientFillColor = this.NonClientFillColour;

            // Changing the clip manager causes the NCPAINT message to be invoked which redraws the border
            // before the frame has changed causing just a player non client colour to be drawn which causes
            // the 'bouncy' effect. To stop this we now call the SetWindowPos with the SWP_NOZORDER,
            // SWP_NOMOVE, SWP_NOSIZE & SWP_NOACTIVATE. The SWP_NOSENDCHANGING stops WM_WINDOWPOSCHANGING being
            // sent which is not needed.
            NativeMethods.SetWindowPos(
                this.Handle,
                WindowPosFlags.SWP_DRAWFRAME
                | WindowPosFlags.SWP_NOACTIVATE
                | WindowPosFlags.SWP_NOMOVE
                | WindowPosFlags.SWP_NOOWNERZORDER
                | WindowPosFlags.SWP_NOSENDCHANGING
                | WindowPosFlags.SWP_NOSIZE
                | WindowPosFlags.SWP_NOZORDER);
        }

        /// <summary>
        /// Coerces the icon frame value so that a default icon will be resolved for the window if one does not get
        /// set.
        /// </summary>
        /// <param name="baseValue">
        /// The base value of the dependency property before coercion.
        /// </param>
        /// <returns>
        /// The coerced version of the <paramref name="baseValue"/> that has the default icon inside.
        /// </returns>
        private ImageSource CoerceIcon(ImageSource baseValue)
        {
            // A null Icon is coerced to every frame of the application icon, encoded as one
            // multi-frame icon. The window therefore always has an icon even when none is
            // assigned.
            if (baseValue == null)
            {
                IconBitmapEncoder encoder = new IconBitmapEncoder();
                foreach (BitmapSource bitmapSource in NativeMethods.ExtractApplicationIcon())
                {
                    encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                }

                return encoder.Encode();
            }

            return baseValue;
        }

        /// <summary>
        /// Handles the context help system command.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        private void HandleContextHelp(IntPtr hWnd)
        {
            // ContextHelp is not checked for null here. This path relies on the help button, and
            // the WS_EX_CONTEXTHELP style, existing only while ContextHelp is set (see
            // OnContextHelpChanged).
            this.ContextHelp.Handle(hWnd);
        }

        /// <summary>
        /// Handles the WM_ACTIVATE message that is recieved when the window's parent is activated or
        /// deactivated.
        /// </summary>
        /// <param name="wParam">
        /// A value indicating whether the window parent is being activated or deactivated.
        /// </param>
        /// <param name="lParam">Additional activation information.</param>
        /// <returns>A <see cref="IntPtr"/> value containing the native message result.</returns>
        private IntPtr HandleWindowActivateEvent(IntPtr wParam, IntPtr lParam)
        {
            // A non-zero wParam means the window is being activated, whether by mouse or
            // otherwise. Zero means it is being deactivated.
            this.UpdateInActiveWindow(wParam.ToInt32() != 0);
            IntPtr owner = NativeMethods.GetOwner(this.Handle);
            if (owner != IntPtr.Zero)
            {
                // The activation state is forwarded unchanged to the owner as the registered
                // NotifyOwnerActivateCode message. SendMessage is synchronous, so the owner has
                // handled it before this method returns.
                NativeMethods.SendMessage(owner, RsChromelessWindow.NotifyOwnerActivateCode, wParam, lParam);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the WM_DESTROY message.
        /// </summary>
        /// <returns>A <see cref="IntPtr"/> value containing the native message result.</returns>
        private IntPtr HandleWindowDestroyEvent()
        {
            this._isBeingDestroyed = true;
            _environment.OnWindowDestroyed(this);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the WM_GETMINMAXINFO message.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <param name="lParam">The additional information</param>
        /// <param name="handled">Determines whether not the message has been handled or not.</param>
        /// <returns>A <see cref="IntPtr"/> value containing the native message result.</returns>
        private IntPtr HandleWindowGetMinMaxInfoEvent(IntPtr hWnd, IntPtr lParam, ref Boolean handled)
        {
            // Reads the native MINMAXINFO that Windows passed by pointer, edits it and writes it
            // back with StructureToPtr below, so the values set here are the ones the system uses
            // when it maximizes the window.
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            IntPtr monitor = NativeMethods.GetNearestMonitorFromWindow(hWnd);
            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = NativeMethods.GetMonitorInfo(monitor);

                RECT workArea = monitorInfo.Work;
                RECT fullArea = monitorInfo.Monitor;

                // The maximized position is taken relative to the monitor's own origin rather than
                // the virtual screen. Only the offset of the work area inside the monitor is used,
                // so a taskbar docked at the top or left pushes the window past it. For example, a
                // work area starting at Top 40 on a monitor starting at Top 0 gives posY 40.
                int posX = Math.Abs(workArea.Left - fullArea.Left);
                int posY = Math.Abs(workArea.Top - fullArea.Top);
                // The maximized size is the work area, not the whole monitor, so a maximized
                // chromeless window never covers the taskbar. A work area spanning 0 to 1040
                // vertically gives sizeY 1040.
                int sizeX = Math.Abs(workArea.Right - workArea.Left);
                int sizeY = Math.Abs(workArea.Bottom - workArea.Top);

                // Only windows that still carry the full WS_CAPTION style get the system's default
                // maximize offset. When a window is maximized, Windows pushes its frame off-screen
                // by MaxPosition on each side, so that offset is added to the position and removed
                // twice from the size. For example, MaxPosition.X of -8 gives posX 8 less and
                // sizeX 16 more.
                if ((NativeMethods.GetWindowStyle(hWnd) & WindowStyles.WS_CAPTION) == WindowStyles.WS_CAPTION)
                {
                    // Window case
                    posX += mmi.MaxPosition.X;
                    posY += mmi.MaxPosition.Y;
                    sizeX -= mmi.MaxPosition.X * 2;
                    sizeY -= mmi.MaxPosition.Y * 2;
                }

                // Set the maximized position
                mmi.MaxPosition = new POINT(posX, posY);
                mmi.MaxSize = new POINT(sizeX, sizeY);
            }

            // The struct is written back and marked handled even when no monitor is found. In that
            // case the system's own values are returned unchanged, and no other handler gets this
            // message.
            Marshal.StructureToPtr(mmi, lParam, true);
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the WM_NCCREATE message.
        /// </summary>
        /// <returns>A <see cref="IntPtr"/> value containing the native message result.</returns>
        private IntPtr HandleWindowNonClientCreateEvent()
        {
            // WM_NCCREATE is the first message a window gets, and this line clears the destroying
            // flag at that point, so a newly created window is never treated as being destroyed.
            this._isBeingDestroyed = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the WM_NCDESTROY message.
        /// </summary>
        /// <returns>A <see cref="IntPtr"/> value containing the native message result.</returns>
        private IntPtr HandleWindowNonClientDestroyEvent()
        {
            this._isBeingDestroyed = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the WM_WINDOWPOSCHANGED message.
        /// </summary>
        /// <returns>A <see cref="IntPtr"/> value containing the native message result.</returns>
        private IntPtr HandleWindowPosChangedEvent()
        {
            // The owner's depth order is only fixed up once the content has rendered or when there
            // is no content at all. This stops z-order changes during the first layout passes
            // before the window is visible.
            if (this._contentRendered || this.Content == null)
            {
                this.UpdateDepthOrderOfThisAndOwner();
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the WM_SHOWWINDOW message.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <param name="wParam">A value indicating whether the window is being shown or not.</param>
        /// <returns>A <see cref="IntPtr"/> value containing the native message result.</returns>
        private IntPtr HandleWindowShowEvent(IntPtr hWnd, IntPtr wParam)
        {
            // A wParam of 1 means the window is being shown. The environment is notified only on
            // show, never on hide.
            if (wParam.ToInt32() == 1)
            {
                _environment.OnWindowShown(this, hWnd);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the WM_SIZE message.
        /// </summary>
        /// <param name="wParam">The size parameters.</param>
        /// <returns>A <see cref="IntPtr"/> value containing the native message result.</returns>
        private IntPtr HandleWindowSizeEvent(IntPtr wParam)
        {
            // The maximized flag is only true for SIZE_MAXIMIZED. Minimizing or restoring both
            // clear it.
            this.UpdateInMaximizedWindow(wParam.ToInt32() == SIZE_MAXIMIZED);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the WM_SYSCOMMAND message.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <param name="wParam">The additional information</param>
        /// <param name="handled">Determines whether not the message has been handled or not.</param>
        /// <returns>A <see cref="IntPtr"/> value containing the native message result.</returns>
        private IntPtr HandleWindowSystemCommandEvent(IntPtr hWnd, IntPtr wParam, ref Boolean handled)
        {
            // 0xF180 is the SC_CONTEXTHELP system command, sent when the title-bar help button is
            // pressed. It is only marked handled when it is this command, so all other system
            // commands go on to default processing.
            if (wParam.ToInt32() == 0xF180)
            {
                this.HandleContextHelp(hWnd);
                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the WM_THEMECHANGED window message.
        /// </summary>
        /// <param name="handled">Determines whether not the message has been handled or not.</param>
        /// <returns>A <see cref="IntPtr"/> value containing the native message result.</returns>
        private IntPtr HandleWindowThemeChangedEvent(ref Boolean handled)
        {
            // Marking WM_THEMECHANGED as handled keeps default processing from reacting to a
            // system theme change for this window.
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Window.Icon"/> property has been set or not.
        /// </summary>
        /// <returns>
        /// True if the <see cref="Window.Icon"/> property has been set; otherwise false.
        /// </returns>
        private Boolean IsIconSet()
        {
            // Only the base value source is checked. A coerced value, such as the default icon
            // produced by CoerceIcon, still counts as not set.
            DependencyPropertyValueSource valueSource = DependencyPropertyHelper.GetValueSource(this, Window.IconProperty);
            return !(valueSource.BaseValueSource == BaseValueSource.Default);
        }

        /// <summary>
        /// Maximizes this window once it has been initialised to ensure the maximize
        /// works correctly.
        /// </summary>
        private void MaximizeWindowWhenInitialised()
        {
            // A zero handle means the native window does not exist yet. Setting WindowState at
            // that point would not maximize correctly, so the request is deferred to
            // OnSourceInitialized.
            if (NativeMethods.GetHandle(this) == IntPtr.Zero)
            {
                this._maximizeOnSourceInitialised = true;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Resolves the source of the icon that should be displayed within the title bar.
        /// </summary>
        private void ResolveIconSource()
        {
            if (this.ShowWindowIconOnTitleBar)
            {
                ImageSource icon;
                // When no Icon has been set, meaning its value source is still Default, a 24-pixel
                // application icon is extracted for the title bar. This is needed because the
                // coerced default Icon is not treated as set.
                if (!this.IsIconSet())
                {
                    icon = NativeMethods.ExtractApplicationIcon(24);
                }
                else
                {
                    icon = this.Icon;
                }

                this.IconSource = IconSource.Create(icon, this.ThemeIcon);
            }
            else
            {
                // When the window icon is not shown, the title bar uses TitleBarIconSource
                // instead, which may be null.
                this.IconSource = this.TitleBarIconSource;
            }
        }

        /// <summary>
        /// Syncs the style of the window with the chrome options that have been set (e.g. CanMinimizeWindow...).
        /// </summary>
        private void SyncStyleToChromeOptions()
        {
            if (this.ShowHelpButton)
            {
                this.SyncStyleToChromeOptionsWithHelp();
            }
            else
            {
                this.SyncStyleToChromeOptionsWithoutHelp();
            }
        }

        /// <summary>
        /// Syncs the style of the window with the chrome options that have been set (e.g. CanMinimizeWindow...).
        /// This is the case when the help button is set to be visible.
        /// </summary>
        private void SyncStyleToChromeOptionsWithHelp()
        {
            // With help shown, the maximize box and WS_GROUP are always removed, whatever
            // CanMaximizeWindow and CanMinimizeWindow say. WS_GROUP shares its bit value with
            // WS_MINIMIZEBOX.
            NativeMethods.ModifyWindowStyle(
                this.Handle,
                WindowStyles.WS_GROUP | WindowStyles.WS_MAXIMIZEBOX,
                WindowStyles.WS_NONE);
            NativeMethods.ModifyWindowExStyle(
                this.Handle,
                WindowExStyles.WS_EX_LEFT,
                WindowExStyles.WS_EX_CONTEXTHELP);
            // A restore is posted, not sent, after switching to the help style, so a maximized
            // window leaves the maximized state asynchronously.
            NativeMethods.PostSystemCommand(this.Handle, SystemCommandType.SC_RESTORE);
        }

        /// <summary>
        /// Syncs the style of the window with the chrome options that have been set (e.g. CanMinimizeWindow...).
        /// This is the case when the help button is not set to be visible.
        /// </summary>
        private void SyncStyleToChromeOptionsWithoutHelp()
        {
            NativeMethods.ModifyWindowExStyle(
                this.Handle,
                WindowExStyles.WS_EX_CONTEXTHELP,
                WindowExStyles.WS_EX_LEFT);
            // The add and remove masks are built separately so that a single style change applies
            // both buttons. ModifyWindowStyle takes the bits to remove first, then the bits to
            // add.
            WindowStyles add = WindowStyles.WS_NONE;
            WindowStyles remove = WindowStyles.WS_NONE;
            if (this.CanMaximizeWindow)
            {
                add |= WindowStyles.WS_MAXIMIZEBOX;
            }
            else
            {
                remove |= WindowStyles.WS_MAXIMIZEBOX;
            }

            if (this.CanMinimizeWindow)
            {
                // WS_GROUP has the same bit value as WS_MINIMIZEBOX, so this controls the minimize
                // button.
                add |= WindowStyles.WS_GROUP;
            }
            else
            {
                remove |= WindowStyles.WS_GROUP;
            }

            NativeMethods.ModifyWindowStyle(this.Handle, remove, add);
        }

        /// <summary>
        /// Travels up the window hierarchy from the window matching the specified handle, until a window
        /// which has this thread as its parent is found.  Once it is found, ensures that this windows z
        /// order is directly above window, adjusting the z order if necessary.
        /// </summary>
        private void UpdateDepthOrderOfThisAndOwner()
        {
            IntPtr owner = NativeMethods.GetOwner(this.Handle);
            if (owner != IntPtr.Zero)
            {
                UpdateDepthOrderOfOwner(owner);
            }
        }

        /// <summary>
        /// Updates the <see cref="RsChromelessWindow"/> to be active or not.
        /// </summary>
        /// <param name="value">
        /// A value indicating whether the window that is tied to this window is active or not.
        /// </param>
        private void UpdateInActiveWindow(Boolean value)
        {
            UIEnvironment.SetInActiveWindow(this, value);
        }

        /// <summary>
        /// Updates the <see cref="RsChromelessWindow"/> to be maximized or not.
        /// </summary>
        private void UpdateInMaximizedWindow()
        {
            Boolean value = this.WindowState == WindowState.Maximized;
            this.UpdateInMaximizedWindow(value);
        }

        /// <summary>
        /// Updates the <see cref="RsChromelessWindow"/> to be maximized or not.
        /// </summary>
        /// <param name="value">A value indicating whether the window is maximized or not.</param>
        private void UpdateInMaximizedWindow(bool value)
        {
            UIEnvironment.SetInMaximizedWindow(this, value);
        }

        #endregion Methods
    }
}
