using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Native;
using LORVIVIO.Editor.UI.Shell;
using LORVIVIO.Editor.UI.Shell.Theming;
using Key = System.Windows.Input.Key;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents the window that displays no non-client decorations and associates it with an
    /// environment.
    /// </summary>
    [TemplatePart(Name = TitleBarPartName, Type = typeof(RsWindowTitleBar))]
    public class RsChromelessWindow : Window
    {
        #region Fields
        /// <summary>
        /// The name of the template part that represents the title bar of this window.
        /// </summary>
        private const string TitleBarPartName = "PART_TitleBar";

        /// <summary>
        /// The private reference to the <see cref="ActiveGlowColour"/> property.
        /// </summary>
        public static readonly DependencyProperty ActiveGlowColourProperty;

        /// <summary>
        /// The private reference to the <see cref="CanCloseWindowWithButton"/> property.
        /// </summary>
        public static readonly DependencyProperty CanCloseWindowWithButtonProperty;

        /// <summary>
        /// The private reference to the <see cref="CanMaximiseWindow"/> property.
        /// </summary>
        public static readonly DependencyProperty CanMaximiseWindowProperty;

        /// <summary>
        /// The private reference to the <see cref="CanMinimiseWindow"/> property.
        /// </summary>
        public static readonly DependencyProperty CanMinimiseWindowProperty;

        /// <summary>
        /// The private reference to the <see cref="ContextHelp"/> property.
        /// </summary>
        public static readonly DependencyProperty ContextHelpProperty;

        /// <summary>
        /// The private reference to the <see cref="DeveloperMenuItems"/> property.
        /// </summary>
        public static readonly DependencyProperty DeveloperMenuItemsProperty;

        /// <summary>
        /// The private reference to the <see cref="DeveloperMenuVisibility"/> property.
        /// </summary>
        public static readonly DependencyProperty DeveloperMenuVisibilityProperty;

        /// <summary>
        /// The private reference to the <see cref="HideIcon"/> property.
        /// </summary>
        public static readonly DependencyProperty HideIconProperty;

        /// <summary>
        /// The private reference to the <see cref="InactiveGlowColour"/> property.
        /// </summary>
        public static readonly DependencyProperty InactiveGlowColourProperty;

        /// <summary>
        /// The private reference to the <see cref="NonClientFillColour"/> property.
        /// </summary>
        public static readonly DependencyProperty NonClientFillColourProperty;

        /// <summary>
        /// The private reference to the <see cref="ShowDeveloperMenuInDebug"/> property.
        /// </summary>
        public static readonly DependencyProperty ShowDeveloperMenuInDebugProperty;

        /// <summary>
        /// The private reference to the <see cref="ShowGlow"/> property.
        /// </summary>
        public static readonly DependencyProperty ShowGlowProperty;

        /// <summary>
        /// The private reference to the <see cref="ShowHelpButton"/> property.
        /// </summary>
        public static readonly DependencyProperty ShowHelpButtonProperty;

        /// <summary>
        /// The private reference to the <see cref="TitleBarContent"/> property.
        /// </summary>
        public static readonly DependencyProperty TitleBarContentProperty;

        /// <summary>
        /// The private reference to the <see cref="TitleBarContentTemplate"/> property.
        /// </summary>
        public static readonly DependencyProperty TitleBarContentTemplateProperty;

        /// <summary>
        /// The private reference to the <see cref="TitleBarContentTemplateSelector"/> property.
        /// </summary>
        public static readonly DependencyProperty TitleBarContentTemplateSelectorProperty;

        /// <summary>
        /// The private reference to the <see cref="ActiveGlowColour"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, System.Windows.Media.Color> _activeGlowColour;

        /// <summary>
        /// The private reference to the <see cref="CanCloseWindowWithButton"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, bool> _canCloseWindowWithButton;

        /// <summary>
        /// The private reference to the <see cref="CanMaximiseWindow"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, bool> _canMaximiseWindow;

        /// <summary>
        /// The private reference to the <see cref="CanMinimiseWindow"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, bool> _canMinimiseWindow;

        /// <summary>
        /// The private reference to the <see cref="ContextHelp"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, WindowContextHelpHandler>
            _contextHelp;

        /// <summary>
        /// The private reference to the <see cref="DeveloperMenuItems"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, IList<DeveloperMenuItem>>
            _developerMenuItems;

        /// <summary>
        /// The private reference to the <see cref="DeveloperMenuVisibility"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, Visibility>
            _developerMenuVisibility;

        /// <summary>
        /// The private reference to the <see cref="HideIcon"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, bool> _hideIcon;

        /// <summary>
        /// The private reference to the <see cref="InactiveGlowColour"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, System.Windows.Media.Color>
            _inactiveGlowColour;

        /// <summary>
        /// The private reference to the <see cref="NonClientFillColour"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, System.Windows.Media.Color>
            _nonClientFillColour;

        /// <summary>
        /// The private reference to the <see cref="ShowDeveloperMenuInDebug"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, bool> _showDeveloperMenuInDebug;

        /// <summary>
        /// The private reference to the <see cref="ShowGlow"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, bool> _showGlow;

        /// <summary>
        /// The private reference to the <see cref="ShowHelpButton"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, bool> _showHelpButton;

        /// <summary>
        /// The private reference to the <see cref="TitleBarContent"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, object> _titleBarContent;

        /// <summary>
        /// The private reference to the <see cref="TitleBarContentTemplate"/> metadata object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, DataTemplate>
            _titleBarContentTemplate;

        /// <summary>
        /// The private reference to the <see cref="TitleBarContentTemplateSelector"/> metadata
        /// object.
        /// </summary>
        private static readonly DependencyProperty<RsChromelessWindow, DataTemplateSelector>
            _titleBarContentTemplateSelector;

        /// <summary>
        /// The private field used for the <see cref="NotifyOwnerActivateCode"/> property.
        /// </summary>
        private static uint _notifyOwnerActivateCode;

        /// <summary>
        /// The private reference to the <see cref="UIEnvironment"/> associated with this window.
        /// </summary>
        private static readonly UIEnvironment _environment;

        /// <summary>
        /// The chrome to use for rendering this window.
        /// </summary>
        private readonly RsWindowChromeBorder _border;

        /// <summary>
        /// The clip manager that is being replaced.
        /// </summary>
        private RsWindowChromeClipper _clipper;

        /// <summary>
        /// A value indicating whether the content of this window has been fully rendered.
        /// </summary>
        private bool _contentRendered;

        /// <summary>
        /// A value indicating whether the window is currently being destroyed.
        /// </summary>
        private bool _isBeingDestroyed;

        /// <summary>
        /// A value indicating whether the window should be maximized when the source is initialized.
        /// </summary>
        private bool _maximizeOnSourceInitialised;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsChromelessWindow"/> class.
        /// </summary>
        static RsChromelessWindow()
        {
            DependencyPropertyExtensions.Initialise(
                ref _activeGlowColour,
                "ActiveGlowColour",
                System.Windows.Media.Colors.Transparent,
                OnActiveGlowColourChanged);
            ActiveGlowColourProperty = _activeGlowColour.Property;

            DependencyPropertyExtensions.Initialise(
                ref _canCloseWindowWithButton,
                "CanCloseWindowWithButton",
                true,
                OnCanCloseWindowWithButtonChanged);
            CanCloseWindowWithButtonProperty = _canCloseWindowWithButton.Property;

            DependencyPropertyExtensions.Initialise(
                ref _canMaximiseWindow,
                "CanMaximiseWindow",
                true,
                OnChromeOptionPropertyChanged);
            CanMaximiseWindowProperty = _canMaximiseWindow.Property;

            DependencyPropertyExtensions.Initialise(
                ref _canMinimiseWindow,
                "CanMinimiseWindow",
                true,
                OnChromeOptionPropertyChanged);
            CanMinimiseWindowProperty = _canMinimiseWindow.Property;

            DependencyPropertyExtensions.Initialise(
                ref _contextHelp,
                "ContextHelp",
                OnContextHelpChanged);
            ContextHelpProperty = _contextHelp.Property;

            DependencyPropertyExtensions.Initialise(
                ref _developerMenuItems,
                "DeveloperMenuItems",
                PropertyOptions.ReadOnly);
            DeveloperMenuItemsProperty = _developerMenuItems.Property;

            DependencyPropertyExtensions.Initialise(
                ref _developerMenuVisibility,
                "DeveloperMenuVisibility",
                CoerceDeveloperMenuVisibility,
                PropertyOptions.ReadOnly);
            DeveloperMenuVisibilityProperty = _developerMenuVisibility.Property;

            DependencyPropertyExtensions.Initialise(ref _hideIcon, "HideIcon");
            HideIconProperty = _hideIcon.Property;

            DependencyPropertyExtensions.Initialise(
                ref _inactiveGlowColour,
                "InactiveGlowColour",
                System.Windows.Media.Colors.Transparent,
                OnInactiveGlowColourChanged);
            InactiveGlowColourProperty = _inactiveGlowColour.Property;

            DependencyPropertyExtensions.Initialise(
                ref _nonClientFillColour,
                "NonClientFillColour",
                System.Windows.Media.Colors.Black,
                OnNonClientFillColourChanged);
            NonClientFillColourProperty = _nonClientFillColour.Property;

            DependencyPropertyExtensions.Initialise(
                ref _showDeveloperMenuInDebug,
                "ShowDeveloperMenuInDebug",
                OnShowDeveloperMenuInDebugChanged);
            ShowDeveloperMenuInDebugProperty = _showDeveloperMenuInDebug.Property;

            DependencyPropertyExtensions.Initialise(
                ref _showGlow,
                "ShowGlow",
                true,
                OnShowGlowChanged);
            ShowGlowProperty = _showGlow.Property;

            DependencyPropertyExtensions.Initialise(
                ref _showHelpButton,
                "ShowHelpButton",
                OnChromeOptionPropertyChanged);
            ShowHelpButtonProperty = _showHelpButton.Property;

            DependencyPropertyExtensions.Initialise(ref _titleBarContent, "TitleBarContent");
            TitleBarContentProperty = _titleBarContent.Property;

            DependencyPropertyExtensions.Initialise(
                ref _titleBarContentTemplate,
                "TitleBarContentTemplate");
            TitleBarContentTemplateProperty = _titleBarContentTemplate.Property;

            DependencyPropertyExtensions.Initialise(
                ref _titleBarContentTemplateSelector,
                "TitleBarContentTemplateSelector");
            TitleBarContentTemplateSelectorProperty = _titleBarContentTemplateSelector.Property;

            // The environment is shared by every window in the process, and each window reports
            // creation, showing and destruction to it.
            _environment = UIEnvironment.EnsureEnvironment();
            DefaultStyleKeyProperty.OverrideDefaultValue<RsChromelessWindow>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsChromelessWindow"/> class.
        /// </summary>
        public RsChromelessWindow()
        {
            // EnsureHandle creates the native window before Show, so the hook, chrome and style
            // changes below all have a valid handle. Handle is fixed for the window's lifetime.
            this.Handle = new WindowInteropHelper(this).EnsureHandle();
            _environment.OnWindowCreated(this);
            // The hook must be added before any message handling is relied on. It is added only if
            // an HwndSource exists for the handle.
            HwndSource.FromHwnd(this.Handle)?.AddHook(MessageHook);

            _border = RsWindowChromeBorder.CreateAndAttach(this);
            // The border and clipper depend on the handle. NonClientFillColour's change callback
            // uses _clipper, so the clipper must exist before that property changes.
            _clipper = RsWindowChromeClipper.CreateAndAttach(this);
            // Copy the current fill colour, because the change callback fires only when the value
            // changes and not for the default value.
            _clipper.NonClientFillColor = this.NonClientFillColour;

            this.SetValue(FocusManager.IsFocusScopeProperty, true);
            this.SetValue(UseLayoutRoundingProperty, true);
            this.SetValue(
                TextOptions.TextFormattingModeProperty,
                TextFormattingMode.Display);

            // The list is assigned per instance so that windows never share one mutable list.
            this.DeveloperMenuItems = new List<DeveloperMenuItem>
                                      {
                                          new ThemeSwitchDeveloperMenuItem(
                                              UIEnvironment.Current.AvailableThemes.LightTheme),
                                          new ThemeSwitchDeveloperMenuItem(
                                              UIEnvironment.Current.AvailableThemes.DarkTheme)
                                      };
            // Coerce once so the read-only visibility takes its coerced value from the start.
            this.CoerceValue(DeveloperMenuVisibilityProperty);
        }
        #endregion Constructors

        #region Enumerations
        /// <summary>
        /// Represents the different messages that can be processed by this chromeless window.
        /// </summary>
        private enum HandledWindowMessage : uint
        {
            WM_ACTIVATE = 0x000006,

            WM_DESTROY = 0x000002,

            WM_GETMINMAXINFO = 0x000024,

            WM_NCCREATE = 0x000081,

            WM_NCDESTROY = 0x000082,

            WM_SHOWWINDOW = 0x000018,

            WM_SYSCOMMAND = 0x000112,

            WM_THEMECHANGED = 0x00031a,

            WM_WINDOWPOSCHANGED = 0x000047,
        }
        #endregion Enumerations

        #region Properties
        /// <summary>
        /// Gets or sets the colour of the glow strips surrounding this window when the window is
        /// active.
        /// </summary>
        public System.Windows.Media.Color ActiveGlowColour
        {
            get { return _activeGlowColour.GetValue(this); }
            set { _activeGlowColour.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the window can be closed using the close button.
        /// </summary>
        public bool CanCloseWindowWithButton
        {
            get { return _canCloseWindowWithButton.GetValue(this); }
            set { _canCloseWindowWithButton.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the window can be maximized.
        /// </summary>
        public bool CanMaximiseWindow
        {
            get { return _canMaximiseWindow.GetValue(this); }
            set { _canMaximiseWindow.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the window can be minimized.
        /// </summary>
        public bool CanMinimiseWindow
        {
            get { return _canMinimiseWindow.GetValue(this); }
            set { _canMinimiseWindow.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a reference to the  object to use  when a context sensitive help operation
        /// has been requested for this window.
        /// </summary>
        public WindowContextHelpHandler ContextHelp
        {
            get { return _contextHelp.GetValue(this); }
            set { _contextHelp.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the list of items that are currently available on the developer menu.
        /// </summary>
        public IList<DeveloperMenuItem> DeveloperMenuItems
        {
            get { return _developerMenuItems.GetValue(this); }
            private set { _developerMenuItems.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the value used to determine whether the developer menu should be visible.
        /// </summary>
        public Visibility DeveloperMenuVisibility
        {
            get { return _developerMenuVisibility.GetValue(this); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the glow effect should occur immediately
        /// regardless of whats currently on the screen.
        /// </summary>
        public bool DontDelayGlow
        {
            get { return _border.DontDelayGlow; }
            set { _border.DontDelayGlow = value; }
        }

        /// <summary>
        /// Gets the handle to this window.
        /// </summary>
        public IntPtr Handle { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the icon that is normally shown on the left hand
        /// side of the title bar is shown or not.
        /// </summary>
        public bool HideIcon
        {
            get { return _hideIcon.GetValue(this); }
            set { _hideIcon.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the colour of the glow strips surrounding this window when the window is
        /// not active.
        /// </summary>
        public System.Windows.Media.Color InactiveGlowColour
        {
            get { return _inactiveGlowColour.GetValue(this); }
            set { _inactiveGlowColour.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the colour to that is used to fill the non-client area of this window.
        /// </summary>
        public System.Windows.Media.Color NonClientFillColour
        {
            get { return _nonClientFillColour.GetValue(this); }
            set { _nonClientFillColour.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the developer menu will be shown outside of the
        /// debug configuration.
        /// </summary>
        public bool ShowDeveloperMenuInDebug
        {
            get { return _showDeveloperMenuInDebug.GetValue(this); }
            set { _showDeveloperMenuInDebug.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the glow effect should be displayed in this
        /// window.
        /// </summary>
        public bool ShowGlow
        {
            get { return _showGlow.GetValue(this); }
            set { _showGlow.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the help button should be shown in the title bar
        /// of this window.
        /// </summary>
        public bool ShowHelpButton
        {
            get { return _showHelpButton.GetValue(this); }
            set { _showHelpButton.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the title bar for the window.
        /// </summary>
        public RsWindowTitleBar TitleBar { get; private set; }

        /// <summary>
        /// Gets or sets the object providing the content for the title bar.
        /// </summary>
        public object TitleBarContent
        {
            get { return _titleBarContent.GetValue(this); }
            set { _titleBarContent.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the template to use for the content that is displayed in the title bar.
        /// </summary>
        public DataTemplate TitleBarContentTemplate
        {
            get { return _titleBarContentTemplate.GetValue(this); }
            set { _titleBarContentTemplate.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the template selected that is used to select the template to use for the
        /// content that is displayed in the title bar.
        /// </summary>
        public DataTemplateSelector TitleBarContentTemplateSelector
        {
            get { return _titleBarContentTemplateSelector.GetValue(this); }
            set { _titleBarContentTemplateSelector.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value registered with Windows to indicate A inter-window activation notification
        /// code.
        /// </summary>
        protected static uint NotifyOwnerActivateCode => GetNotifyOwnerActivateCode();
        #endregion Properties

        #region Methods
        /// <summary>
        /// Gets the data for this window to use when persisting the windows configuration.
        /// </summary>
        /// <returns>
        /// A new <see cref="XElement"/> that represents the persistence data for this window.
        /// </returns>
        public virtual XElement GetDataForPersistence()
        {
            XElement element = new XElement("Window");
            GetDataForPersistence(element);
            return element;
        }

        /// <summary>
        /// Add the data for this window to use when persisting the windows configuration to the
        /// specified node.
        /// </summary>
        /// <param name="element">
        /// The element that the new element data is added to.
        /// </param>
        public void GetDataForPersistence(XElement element)
        {
            // The "R" round-trip format lets TryParse restore the exact double. Values are written
            // with the current culture and read back with the current culture.
            element.Add(new XElement("Width", new XAttribute("value", this.Width.ToString("R"))));
            element.Add(new XElement("Height", new XAttribute("value", this.Height.ToString("R"))));
            element.Add(new XElement("Top", new XAttribute("value", this.Top.ToString("R"))));
            element.Add(new XElement("Left", new XAttribute("value", this.Left.ToString("R"))));

            // Only the maximised flag is stored. A minimised window is restored as normal.
            bool startState = this.WindowState == WindowState.Maximized;
            element.Add(new XElement("State", new XAttribute("value", startState.ToString())));
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal
        /// processes (such as a rebuilding layout pass) call
        /// <see cref="System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this
        /// means the method is called just before a UI element displays in an application. For
        /// more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The title bar part is optional, so TitleBar is null when the template does not
            // supply one.
            this.TitleBar = this.GetTemplateChild(TitleBarPartName) as RsWindowTitleBar;
        }

        /// <summary>
        /// Sets the data for this window to use for the windows configuration using the given data
        /// element.
        /// </summary>
        /// <param name="element">
        /// The element that contains the data to use for the window that is being persisted.
        /// </param>
        public virtual void SetDataFromPersistence(XElement element)
        {
            if (element == null)
            {
                return;
            }

            // Each entry is optional. A missing or unparsable value leaves that property at its
            // current value.
            string widthString = element.XPathSelectElement("Width")?.Attribute("value")?.Value;
            if (widthString != null && Double.TryParse(widthString, out double width))
            {
                this.Width = width;
            }

            string heightString = element.XPathSelectElement("Height")?.Attribute("value")?.Value;
            if (heightString != null && Double.TryParse(heightString, out double height))
            {
                this.Height = height;
            }

            string topString = element.XPathSelectElement("Top")?.Attribute("value")?.Value;
            if (topString != null && Double.TryParse(topString, out double top))
            {
                this.Top = top;
            }

            string leftString = element.XPathSelectElement("Left")?.Attribute("value")?.Value;
            if (leftString != null && Double.TryParse(leftString, out double left))
            {
                this.Left = left;
            }

            string stateString = element.XPathSelectElement("State")?.Attribute("value")?.Value;
            // A false or unparsable state leaves the window state unchanged. The window is never
            // un-maximised here.
            if (stateString != null && Boolean.TryParse(stateString, out bool state) && state)
            {
                this.MaximizeWindowWhenInitialised();
            }
        }

        /// <summary>
        /// Provides the base implementation of the ArrangeOverride method to perform content
        /// layout within this window.
        /// </summary>
        /// <param name="arrangeBounds">
        /// The size that this element should use to arrange its child elements.
        /// </param>
        /// <returns>
        /// A <see cref="System.Windows.Size"/> that represents the actual size that is used after
        /// the element is arranged in layout.
        /// </returns>
        /// <remarks>
        /// This mirrors the .NET implementation but this makes sure that the 'SizeToContent' passed
        /// is correct to the window.
        /// </remarks>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size toReturn = base.ArrangeOverride(arrangeBounds);
            // When sizing to content on both axes, the first visual child is arranged into the
            // full bounds rather than the base's clipped size.
            if (SizeToContent != System.Windows.SizeToContent.WidthAndHeight)
            {
                return toReturn;
            }

            try
            {
                // GetVisualChild(0) throws when the template has not produced a child yet. That
                // case is caught and the base result is kept.
                if (this.GetVisualChild(0) is UIElement child)
                {
                    child.Arrange(new Rect(arrangeBounds));
                }
            }
            catch
            {
                return toReturn;
            }

            return toReturn;
        }

        /// <summary>
        /// Provides the base implementation of the MeasureOverride method to measure the content of
        /// this window.
        /// </summary>
        /// <param name="availableSize">
        /// The size that this window should use to measure its content.
        /// </param>
        /// <returns>
        /// A <see cref="System.Windows.Size"/> that represents the size that is required to arrange
        /// child content.
        /// </returns>
        /// <remarks>
        /// This mirrors the .NET implementation but makes sure that the 'SizeToContent' passed is
        /// correct to the window.
        /// </remarks>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size toReturn = base.MeasureOverride(availableSize);
            // An empty base result is returned unchanged. Otherwise, when sizing to content, the
            // child's desired size replaces the base measure.
            if (toReturn.IsEmpty || SizeToContent != System.Windows.SizeToContent.WidthAndHeight)
            {
                return toReturn;
            }

            try
            {
                if (this.GetVisualChild(0) is UIElement child)
                {
                    child.Measure(availableSize);
                    return child.DesiredSize;
                }
            }
            catch
            {
                return toReturn;
            }

            return toReturn;
        }

        /// <summary>
        /// Processes Windows messages that are posted to this window.
        /// </summary>
        /// <param name="hWnd">
        /// The handle to the window whose window procedure receives the message.
        /// </param>
        /// <param name="msg">The message.</param>
        /// <param name="wParam">
        /// Additional message-specific information. The contents of this parameter depend on the  value
        /// of the Msg parameter.
        /// </param>
        /// <param name="lParam">
        /// Additional message-specific information. The contents of this parameter depend on the  value
        /// of the Msg parameter.
        /// </param>
        /// <param name="handled">
        /// A value indicating whether this message has been fully handled.
        /// </param>
        /// <returns>
        /// A <see cref="System.IntPtr"/> that represents the result of the Windows message.
        /// </returns>
        protected virtual IntPtr MessageHook(
            IntPtr hWnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam,
            ref bool handled)
        {
            switch ((HandledWindowMessage)msg)
            {
                case HandledWindowMessage.WM_ACTIVATE:
                    return this.HandleWindowActivateEvent(wParam, lParam);
                case HandledWindowMessage.WM_DESTROY:
                    return this.HandleWindowDestroyEvent();
                case HandledWindowMessage.WM_GETMINMAXINFO:
                    return this.HandleWindowGetMinMaxInfoEvent(hWnd, lParam, ref handled);
                case HandledWindowMessage.WM_NCCREATE:
                    return this.HandleWindowNonClientCreateEvent();
                case HandledWindowMessage.WM_NCDESTROY:
                    return this.HandleWindowNonClientDestroyEvent();
                case HandledWindowMessage.WM_SHOWWINDOW:
                    return this.HandleWindowShowEvent(hWnd, wParam);
                case HandledWindowMessage.WM_SYSCOMMAND:
                    return this.HandleWindowSystemCommandEvent(hWnd, wParam, ref handled);
                case HandledWindowMessage.WM_THEMECHANGED:
                    return this.HandleWindowThemeChangedEvent(ref handled);
                case HandledWindowMessage.WM_WINDOWPOSCHANGED:
                    return this.HandleWindowPosChangedEvent();
                default:
                    return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Raises the <see cref="Window.ContentRendered"/> event when content is rendered within
        /// this window.
        /// </summary>
        /// <param name="e">The event data reported in to the event handler.</param>
        protected override void OnContentRendered(EventArgs e)
        {
            _contentRendered = true;
            base.OnContentRendered(e);
            if (!_isBeingDestroyed)
            {
                this.UpdateDepthOrderOfThisAndOwner();
            }
        }

        /// <summary>
        /// Invoked just before <see cref="UIElement.PreviewKeyDown"/> is raised in this window.
        /// </summary>
        /// <param name="e">The event data for the key that was pressed.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // When closing with the button is disallowed, Alt+F4 is consumed as well. F4 arrives
            // as SystemKey while Alt is held.
            if (!this.CanCloseWindowWithButton &&
                (Keyboard.IsKeyDown(Key.LeftAlt) ||
                 Keyboard.IsKeyDown(Key.RightAlt)))
            {
                if (e.SystemKey == Key.F4)
                {
                    e.Handled = true;
                    return;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Raises the <see cref="System.Windows.Window.SourceInitialized"/> event when source is
        /// initialized for his window.
        /// </summary>
        /// <param name="e">The event data reported to the event handler.</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Styles must be applied before the base raises SourceInitialized, so handlers of that
            // event see the final caption buttons.
            this.SyncStyleToChromeOptions();

            base.OnSourceInitialized(e);

            // A maximise requested by restoring persisted state before the handle existed is
            // applied here.
            if (_maximizeOnSourceInitialised)
            {
                this.WindowState = WindowState.Maximized;
            }

            // Force the frame to be recalculated so the style changes made above take effect.
            NativeMethods.DrawMenuBar(this.Handle);
            NativeMethods.SetWindowPos(
                this.Handle,
                WindowPosFlags.SWP_DRAWFRAME | WindowPosFlags.SWP_NOMOVE | WindowPosFlags.SWP_NOSIZE);
        }

        /// <summary>
        /// Resets the clip manager being used for this window.
        /// </summary>
        protected void ResetWindowClipManager()
        {
            // Once destruction has begun, the window is not given a new clipper.
            if (!_isBeingDestroyed)
            {
                this.ChangeClipManager(null);
            }
        }

        /// <summary>
        /// Sets the clip manager being used for this window.
        /// </summary>
        /// <param name="clipManager">The clip manager to replace this window clip manager.</param>
        protected void SetWindowClipManager(RsWindowChromeClipper clipManager)
        {
            if (!_isBeingDestroyed)
            {
                this.ChangeClipManager(clipManager);
            }
        }

        /// <summary>
        /// Called whenever the value for the <see cref="DeveloperMenuVisibilityProperty"/> dependency
        /// property needs to be recalculated.
        /// </summary>
        /// <param name="source">The dependency object whose value is being calculated.</param>
        /// <param name="baseValue">The value to display.</param>
        /// <returns>
        /// The coerced value, which is always collapsed.
        /// </returns>
        private static Visibility CoerceDeveloperMenuVisibility(
            DependencyObject source,
            Visibility baseValue)
        {
            // Whatever the base value or ShowDeveloperMenuInDebug, the coerced result is always
            // Collapsed.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Gets a value registered with Windows to indicate A inter-window activation notification
        /// code.
        /// </summary>
        /// <returns>
        /// A value registered with Windows to indicate A inter-window activation notification code.
        /// </returns>
        private static uint GetNotifyOwnerActivateCode()
        {
            // Register lazily on first use and cache the result. Zero means unregistered here,
            // because RegisterWindowMessage returns zero only on failure, and a failed
            // registration will be retried on the next call.
            if (_notifyOwnerActivateCode == 0)
            {
                return _notifyOwnerActivateCode = RegisterActivateMessage();
            }

            return _notifyOwnerActivateCode;
        }

        /// <summary>
        /// Invoked whenever the effective value of <see cref="ActiveGlowColourProperty"/> has been
        /// modified.
        /// </summary>
        /// <param name="source">The object that the property has been changed on.</param>
        /// <param name="oldValue">The previously assigned value.</param>
        /// <param name="newValue">The new effective value.</param>
        private static void OnActiveGlowColourChanged(
            DependencyObject source,
            System.Windows.Media.Color oldValue,
            System.Windows.Media.Color newValue)
        {
            ((RsChromelessWindow)source)._border.ActiveGlowColour = newValue;
        }

        /// <summary>
        /// Invoked whenever the effective value of <see cref="CanCloseWindowWithButtonProperty"/>
        /// has been modified.
        /// </summary>
        /// <param name="source">The object that the property has been changed on.</param>
        /// <param name="oldValue">The previously assigned value.</param>
        /// <param name="newValue">The new effective value.</param>
        private static void OnCanCloseWindowWithButtonChanged(
            DependencyObject source,
            bool oldValue,
            bool newValue)
        {
            // The close button is enabled or disabled through the system menu. Alt+F4 is blocked
            // separately in OnPreviewKeyDown.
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
        /// Invoked whenever the effective value of the one of the chrome options properties has been
        /// modified.
        /// </summary>
        /// <param name="source">The object that the property has been changed on.</param>
        /// <param name="oldValue">The previously assigned value.</param>
        /// <param name="newValue">The new effective value.</param>
        private static void OnChromeOptionPropertyChanged(
            DependencyObject source,
            bool oldValue,
            bool newValue)
        {
            ((RsChromelessWindow)source).SyncStyleToChromeOptions();
        }

        /// <summary>
        /// Invoked whenever the effective value of <see cref="ContextHelpProperty"/> has been
        /// modified.
        /// </summary>
        /// <param name="source">The object that the property has been changed on.</param>
        /// <param name="oldValue">The previously assigned value.</param>
        /// <param name="newValue">The new effective value.</param>
        private static void OnContextHelpChanged(
            DependencyObject source,
            WindowContextHelpHandler oldValue,
            WindowContextHelpHandler newValue)
        {
            ((RsChromelessWindow)source).ShowHelpButton = newValue != null;
        }

        /// <summary>
        /// Invoked whenever the effective value of <see cref="InactiveGlowColourProperty"/> has been
        /// modified.
        /// </summary>
        /// <param name="source">The object that the property has been changed on.</param>
        /// <param name="oldValue">The previously assigned value.</param>
        /// <param name="newValue">The new effective value.</param>
        private static void OnInactiveGlowColourChanged(
            DependencyObject source,
            System.Windows.Media.Color oldValue,
            System.Windows.Media.Color newValue)
        {
            ((RsChromelessWindow)source)._border.InactiveGlowColour = newValue;
        }

        /// <summary>
        /// Invoked whenever the effective value of <see cref="NonClientFillColourProperty"/> has
        /// been modified.
        /// </summary>
        /// <param name="source">The object that the property has been changed on.</param>
        /// <param name="oldValue">The previously assigned value.</param>
        /// <param name="newValue">The new effective value.</param>
        private static void OnNonClientFillColourChanged(
            DependencyObject source,
            System.Windows.Media.Color oldValue,
            System.Windows.Media.Color newValue)
        {
            ((RsChromelessWindow)source)._clipper.NonClientFillColor = newValue;
        }

        /// <summary>
        /// Invoked whenever the effective value of <see cref="ShowDeveloperMenuInDebugProperty"/>
        /// has been modified.
        /// </summary>
        /// <param name="source">The object that the property has been changed on.</param>
        /// <param name="oldValue">The previously assigned value.</param>
        /// <param name="newValue">The new effective value.</param>
        private static void OnShowDeveloperMenuInDebugChanged(
            DependencyObject source,
            bool oldValue,
            bool newValue)
        {
            source.CoerceValue(DeveloperMenuVisibilityProperty);
        }

        /// <summary>
        /// Invoked whenever the effective value of <see cref="ShowGlowProperty"/> has been
        /// modified.
        /// </summary>
        /// <param name="source">The object that the property has been changed on.</param>
        /// <param name="oldValue">The previously assigned value.</param>
        /// <param name="newValue">The new effective value.</param>
        private static void OnShowGlowChanged(
            DependencyObject source,
            bool oldValue,
            bool newValue)
        {
            ((RsChromelessWindow)source)._border.ShowGlow = newValue;
        }

        /// <summary>
        /// Registers the window message defined by NOTIFYOWNERACTIVATE that should be used for other
        /// windows to let this window know that they should be ordered in front of it.
        /// </summary>
        /// <returns>
        /// The <see cref="uint"/> that represents the registered window message.
        /// </returns>
        private static uint RegisterActivateMessage()
        {
            // Every process that registers the same string receives the same message number, so
            // windows in separate processes can agree on the notification.
            return NativeMethods.RegisterWindowMessage(
                "NOTIFYOWNERACTIVATE{B13980D7-5BA0-4B52-8B4D-F4DB548DF8AB}");
        }

        /// <summary>
        /// Orders the specified owner window directly behind the last window on the current
        /// thread that it owns.
        /// </summary>
        /// <param name="owner">The handle to the owner window.</param>
        private static void UpdateDepthOrderOfOwner(IntPtr owner)
        {
            IntPtr topWindow = IntPtr.Zero;
            IntPtr[] windows = NativeMethods.CurrentThreadWindows();
            // The last owned window in the enumeration wins. The owner is placed directly behind
            // it.
            for (int i = 0; i < windows.Length; i++)
            {
                IntPtr window = windows[i];
                if (NativeMethods.GetOwner(window) != owner)
                {
                    continue;
                }

                topWindow = window;
            }

            // Reorder only when the owner is not already directly behind the chosen owned window.
            // This avoids a redundant SetWindowPos call, which would raise another
            // WM_WINDOWPOSCHANGED.
            IntPtr previousOrder = NativeMethods.GetPreviousWindow(owner);
            // A zero topWindow means this thread has no owned windows, so the owner is left where
            // it is.
            if (topWindow != IntPtr.Zero && previousOrder != topWindow)
            {
                NativeMethods.SetWindowPos(owner, topWindow, WindowPosFlags.SWP_NOACTION);
            }
        }

        /// <summary>
        /// Changes the clip manager being used by this window.
        /// </summary>
        /// <param name="clipManager">The clip manager to replace this window clip manager.</param>
        private void ChangeClipManager(RsWindowChromeClipper clipManager)
        {
            // Passing null creates a default clipper. The fill colour is copied again because the
            // new clipper starts without it.
            _clipper = RsWindowChromeClipper.CreateAndAttach(this, clipManager);
            _clipper.NonClientFillColor = this.NonClientFillColour;

            // Only the frame is redrawn, so position, size, z-order and activation stay unchanged.
            NativeMethods.SetWindowPos(
                this.Handle,
                WindowPosFlags.SWP_DRAWFRAME | WindowPosFlags.SWP_NOACTIVATE
                | WindowPosFlags.SWP_NOMOVE | WindowPosFlags.SWP_NOOWNERZORDER
                | WindowPosFlags.SWP_NOSENDCHANGING | WindowPosFlags.SWP_NOSIZE
                | WindowPosFlags.SWP_NOZORDER);
        }

        /// <summary>
        /// Invokes the <see cref="ContextHelp"/> object for this window for the specified handle
        /// to the word that has generated the context sensitive help message.
        /// </summary>
        /// <param name="hWnd">The handle to the window that the message has been generated for.</param>
        private void HandleContextHelp(IntPtr hWnd)
        {
            this.ContextHelp?.Handle(hWnd);
        }

        /// <summary>
        /// Handles the processing of Window Message 'WM_ACTIVATE' for this window to ensure that
        /// the owner window is always in front of the window.
        /// </summary>
        /// <param name="wParam">
        /// Additional message-specific information. The contents of this parameter depend on the
        /// value of the Msg parameter.
        /// </param>
        /// <param name="lParam">
        /// Additional message-specific information. The contents of this parameter depend on the
        /// value of the Msg parameter.
        /// </param>
        /// <returns>The result of the message processing.</returns>
        private IntPtr HandleWindowActivateEvent(IntPtr wParam, IntPtr lParam)
        {
            // The owner is read on every message because Owner can change after construction.
            WindowInteropHelper interopHelper = new WindowInteropHelper(this);
            if (interopHelper.Owner != IntPtr.Zero)
            {
                // The owner is notified synchronously, passing the original activation parameters,
                // so it can reorder itself behind this window.
                NativeMethods.SendMessage(
                    interopHelper.Owner,
                    NotifyOwnerActivateCode,
                    wParam,
                    lParam);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the processing of Window Message 'WM_DESTROY' for this window.
        /// </summary>
        /// <returns>The result of the message processing.</returns>
        private IntPtr HandleWindowDestroyEvent()
        {
            _isBeingDestroyed = true;
            _environment.OnWindowDestroyed(this);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the processing of Window Message 'WM_NCCREATE' for this
        /// window.
        /// </summary>
        /// <returns>The result of the message processing.</returns>
        private IntPtr HandleWindowNonClientCreateEvent()
        {
            // This is set on WM_NCCREATE as well as on destroy. The handle is created in the
            // constructor, so clip manager changes and depth reordering are skipped for any window
            // whose flag is set here.
            _isBeingDestroyed = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the processing of Window Message 'WM_NCDESTROY' for this
        /// window.
        /// </summary>
        /// <returns>The result of the message processing.</returns>
        private IntPtr HandleWindowNonClientDestroyEvent()
        {
            _isBeingDestroyed = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the processing of Window Message 'WM_WINDOWPOSCHANGED' for this window to ensure
        /// that the owner window is always in front of the window.
        /// </summary>
        /// <returns>The result of the message processing.</returns>
        private IntPtr HandleWindowPosChangedEvent()
        {
            // Depth order is updated only after the first render, or at once for a window with no
            // content. This avoids reordering the owner before the content has been drawn.
            if (_contentRendered || this.Content == null)
            {
                this.UpdateDepthOrderOfThisAndOwner();
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the processing of Window Message 'WM_SHOWWINDOW' for this window.
        /// </summary>
        /// <param name="hWnd">The handle to the window receiving the message.</param>
        /// <param name="wParam">
        /// Additional message-specific information. The contents of this parameter depend on the
        /// value of the Msg parameter.
        /// </param>
        /// <returns>The result of the message processing.</returns>
        private IntPtr HandleWindowShowEvent(IntPtr hWnd, IntPtr wParam)
        {
            // A wParam of 1 means the window is being shown, and a hide is ignored.
            if (wParam.ToInt32() == 1)
            {
                _environment.OnWindowShown(this, hWnd);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the processing of Window Message 'WM_SYSCOMMAND' for this window.
        /// </summary>
        /// <param name="hWnd">The handle to the window receiving the message.</param>
        /// <param name="wParam">
        /// Additional message-specific information. The contents of this parameter depend on the
        /// value of the Msg parameter.
        /// </param>
        /// <param name="handled">The value specifying whether the window message has been handled.</param>
        /// <returns>The result of the message processing.</returns>
        private IntPtr HandleWindowSystemCommandEvent(
            IntPtr hWnd,
            IntPtr wParam,
            ref bool handled)
        {
            // 0xF180 is the system command raised by the caption's context help button. It is
            // routed to ContextHelp and consumed so the default help cursor mode does not start.
            if (wParam.ToInt32() == 0xF180)
            {
                this.HandleContextHelp(hWnd);
                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the processing of Window Message 'WM_THEMECHANGED' for this window to prevent
        /// the frame switching weirdly under Visual Style.
        /// </summary>
        /// <param name="handled">The value used to determine whether the event has been handled.</param>
        /// <returns>The result of the message processing.</returns>
        private IntPtr HandleWindowThemeChangedEvent(ref bool handled)
        {
            // Theme changes are swallowed so the default handler does not redraw a standard frame
            // over the custom chrome.
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the processing of Window Message for this window.
        /// </summary>
        /// <param name="hWnd">The handle to the window receiving the message.</param>
        /// <param name="lParam">
        /// Additional message-specific information. The contents of this parameter depend on the
        /// value of the Msg parameter.
        /// </param>
        /// <param name="handled">The value used to determine whether the event has been handled.</param>
        /// <returns>The result of the message processing.</returns>
        private IntPtr HandleWindowGetMinMaxInfoEvent(
            IntPtr hWnd,
            IntPtr lParam,
            ref bool handled)
        {
            // Adjust the maximized size and position to fit the work area of the correct monitor
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            // Fit the maximised rectangle to the work area of the monitor nearest the window, so a
            // maximised window does not cover the taskbar. When no monitor is found, the structure
            // is written back unchanged and the message is still marked handled.
            IntPtr monitor = NativeMethods.GetNearestMonitorFromWindow(hWnd);
            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = NativeMethods.GetMonitorInfo(monitor);
                RECT rcWorkArea = monitorInfo.Work;
                RECT rcMonitorArea = monitorInfo.Monitor;
                // MaxPosition is relative to the monitor's origin, so the offset is the distance
                // from the monitor's edge to the work area's edge. For example, a taskbar 40
                // pixels tall docked at the top gives a work area top of 40 and a monitor top of
                // 0, so the maximised top is 40.
                int maximisedLeft = Math.Abs(rcWorkArea.Left - rcMonitorArea.Left);
                int mamiimisedTop = Math.Abs(rcWorkArea.Top - rcMonitorArea.Top);
                // The maximised size is the full work-area size. For example, a work area running
                // from 0 to 1920 across and 40 to 1080 down gives a maximised size of 1920 by
                // 1040.
                int maximisedWidth = Math.Abs(rcWorkArea.Right - rcWorkArea.Left);
                int maximisedHeight = Math.Abs(rcWorkArea.Bottom - rcWorkArea.Top);
                // This correction applies only when the window has the full WS_CAPTION bits.
                // Windows without a caption are maximised to the exact work area.
                if ((NativeMethods.GetWindowStyle(hWnd) & WindowStyles.WS_CAPTION) ==
                    WindowStyles.WS_CAPTION)
                {
                    // This is to compensate for the fact that the glow effect is usually displayed
                    // outside the confines of the window. DWM automatically inflates a windowed
                    // window to accomodate the glow.
                    maximisedLeft += mmi.MaxPosition.X;
                    mamiimisedTop += mmi.MaxPosition.Y;
                    // The incoming MaxPosition is negative by the frame thickness, so adding it
                    // moves the origin outward and subtracting twice its value enlarges the size.
                    // For example, with MaxPosition (-8, -8) and a work area of 1920 by 1040, the
                    // result is position (-8, 32) and size 1936 by 1056.
                    maximisedWidth -= mmi.MaxPosition.X * 2;
                    maximisedHeight -= mmi.MaxPosition.Y * 2;
                }

                mmi.MaxPosition = new POINT(maximisedLeft, mamiimisedTop);
                mmi.MaxSize = new POINT(maximisedWidth, maximisedHeight);
            }

            // Write the adjusted structure back into the buffer the system passed, because the
            // system reads the result from lParam. Returning a value is not how the result is
            // reported.
            Marshal.StructureToPtr(mmi, lParam, true);
            // Marking the message handled stops WPF's default processing from overwriting these
            // values.
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Maximises this window, or marks it to be maximised once its source has been
        /// initialised if it has no handle yet.
        /// </summary>
        private void MaximizeWindowWhenInitialised()
        {
            WindowInteropHelper interopHelper = new WindowInteropHelper(this);
            // Without a handle, setting WindowState would be applied too early, so the maximise is
            // deferred to OnSourceInitialized.
            if (interopHelper.Handle == IntPtr.Zero)
            {
                _maximizeOnSourceInitialised = true;
                return;
            }

            this.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Syncronises the style of this window to match the current settings in the chrome
        /// options properties.
        /// </summary>
        private void SyncStyleToChromeOptions()
        {
            if (this.ShowHelpButton)
            {
                this.SyncStyleToChromeOptionsWithHelp();
                return;
            }

            this.SyncStyleToChromeOptionsWithoutHelp();
        }

        /// <summary>
        /// Syncronises the style of this window to match the current settings in the chrome
        /// options properties to message extended styles.
        /// </summary>
        private void SyncStyleToChromeOptionsWithHelp()
        {
            // The help button and the minimise and maximise boxes cannot be shown together, so
            // both boxes are removed when help is shown. WS_GROUP shares its bit value with
            // WS_MINIMIZEBOX.
            NativeMethods.ModifyWindowStyle(
                this.Handle,
                WindowStyles.WS_GROUP | WindowStyles.WS_MAXIMIZEBOX,
                WindowStyles.WS_NONE);
            NativeMethods.ModifyWindowExStyle(
                this.Handle,
                WindowExStyles.WS_EX_LEFT,
                WindowExStyles.WS_EX_CONTEXTHELP);
            // Posting SC_RESTORE takes the window out of a maximised state, because the maximise
            // box has just been removed.
            NativeMethods.PostSystemCommand(
                this.Handle,
                SystemCommandType.SC_RESTORE);
        }

        /// <summary>
        /// Syncronises the style of this window to match the current settings in the chrome
        /// options properties to regular window styles.
        /// </summary>
        private void SyncStyleToChromeOptionsWithoutHelp()
        {
            NativeMethods.ModifyWindowExStyle(
                this.Handle,
                WindowExStyles.WS_EX_CONTEXTHELP,
                WindowExStyles.WS_EX_LEFT);

            WindowStyles toSet = WindowStyles.WS_NONE;
            WindowStyles toRemove = WindowStyles.WS_NONE;
            if (this.CanMaximiseWindow)
            {
                toSet |= WindowStyles.WS_MAXIMIZEBOX;
            }
            else
            {
                toRemove |= WindowStyles.WS_MAXIMIZEBOX;
            }

            if (this.CanMinimiseWindow)
            {
                // WS_GROUP and WS_MINIMIZEBOX have the same value, so this toggles the minimise
                // box.
                toSet |= WindowStyles.WS_GROUP;
            }
            else
            {
                toRemove |= WindowStyles.WS_GROUP;
            }

            // The help extended style is cleared first, so the minimise and maximise boxes can be
            // shown again.
            NativeMethods.ModifyWindowStyle(this.Handle, toRemove, toSet);
        }

        /// <summary>
        /// Attempts to update the depth order of this window and the owning window so that this
        /// window is displayed in front of the owning window.
        /// </summary>
        private void UpdateDepthOrderOfThisAndOwner()
        {
            WindowInteropHelper interopHelper = new WindowInteropHelper(this);
            IntPtr owner = interopHelper.Owner;
            if (owner != IntPtr.Zero)
            {
                UpdateDepthOrderOfOwner(owner);
            }
        }
        #endregion Methods

        #region Classes
        /// <summary>
        /// Represents a developer menu item that toggles the UI theme.
        /// </summary>
        private class ThemeSwitchDeveloperMenuItem : DeveloperMenuItem
        {
            /// <summary>
            /// The theme that will be selected if this item is selected.
            /// </summary>
            private readonly Theme _theme;

            /// <summary>
            /// Initializes a new instance of the <see cref="ThemeSwitchDeveloperMenuItem"/> class.
            /// </summary>
            /// <param name="theme">The theme that this menu item will switch to when selected.</param>
            public ThemeSwitchDeveloperMenuItem(Theme theme)
                : base("Apply " + theme.ColourName + " Theme")
            {
                _theme = theme;
            }

            /// <summary>
            /// Executes the behaviour for this menu item when the user selects it.
            /// </summary>
            public override void Execute()
            {
                // This applies the theme captured when the item was created to the whole
                // environment.
                UIEnvironment.Current.ActivateTheme(_theme);
            }
        }
        #endregion Classes
    }
} // LORVIVIO.Editor.UI.Controls {Namespace}
