using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.Controls.Resources;
using LORVIVIO.Editor.SharedCommands;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Native;
using RsWindowNativeMethods = LORVIVIO.Editor.UI.Native.NativeMethods;
using LORVIVIO.Editor.UI.Shell;
using LORVIVIO.Interop.Microsoft.Windows;
using POINT = LORVIVIO.Interop.Microsoft.Windows.POINT;
using RECT = LORVIVIO.Interop.Microsoft.Windows.RECT;
using WindowExStyles = LORVIVIO.Interop.Microsoft.Windows.WindowExStyles;
using WindowShowState = LORVIVIO.Interop.Microsoft.Windows.WindowShowState;
using WindowStyles = LORVIVIO.Interop.Microsoft.Windows.WindowStyles;
using WINDOWPLACEMENT = LORVIVIO.Interop.Microsoft.Windows.WINDOWPLACEMENT;
using MONITORINFO = LORVIVIO.Interop.Microsoft.Windows.MONITORINFO;
using TrackPopupMenuFlags = LORVIVIO.Interop.Microsoft.Windows.TrackPopupMenuFlags;
using DeviceCreationFlags = LORVIVIO.Editor.UI.Native.DeviceCreationFlags;
using WindowPosFlags = LORVIVIO.Interop.Microsoft.Windows.WindowPosFlags;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A custom <see cref="Window"/> that includes support for the custom glow and non-client
    /// drawing that is required by the standard UI guidelines.
    /// </summary>
    public class RsWindow : Window
    {
        #region Constants
        /// <summary>
        /// The identifier for the close item in the system menu.
        /// </summary>
        private const uint CloseMenuItem = 0xF060;

        /// <summary>
        /// The identifier for the maximize item in the system menu.
        /// </summary>
        private const uint MaximiseMenuItem = 0xF030;

        /// <summary>
        /// The identifier for the minimize item in the system menu.
        /// </summary>
        private const uint MinimiseMenuItem = 0xF020;

        /// <summary>
        /// The identifier for the move item in the system menu.
        /// </summary>
        private const uint MoveMenuItem = 0xF010;

        /// <summary>
        /// The identifier for the restore item in the system menu.
        /// </summary>
        private const uint RestoreMenuItem = 0xF120;

        /// <summary>
        /// The identifier for the size item in the system menu.
        /// </summary>
        private const uint SizeMenuItem = 0xF000;
        #endregion Constants

        #region Fields
        /// <summary>
        /// The <see cref="DependencyProperty"/> that controls the
        /// <see cref="ActiveGlowColour"/> property.
        /// </summary>
        public static readonly DependencyProperty ActiveGlowColourProperty =
            DependencyProperty.Register(
                "ActiveGlowColour",
                typeof(Color),
                typeof(RsWindow),
                new FrameworkPropertyMetadata(Colors.Transparent, OnActiveGlowColourChanged));

        /// <summary>
        /// The <see cref="DependencyProperty"/> that controls the
        /// <see cref="CanCloseWindowWithButton"/> property.
        /// </summary>
        public static readonly DependencyProperty CanCloseWindowWithButtonProperty =
            DependencyProperty.Register(
                "CanCloseWindowWithButton",
                typeof(bool),
                typeof(RsWindow),
                new FrameworkPropertyMetadata(true, OnCanCloseWindowWithButtonChanged));

        /// <summary>
        /// The <see cref="DependencyProperty"/> that controls the
        /// <see cref="CanMaximiseWindow"/> property.
        /// </summary>
        public static readonly DependencyProperty CanMaximiseWindowProperty =
            DependencyProperty.Register(
                "CanMaximiseWindow",
                typeof(bool),
                typeof(RsWindow),
                new FrameworkPropertyMetadata(true, OnChromeStylePropertyChanged));

        /// <summary>
        /// The <see cref="DependencyProperty"/> that controls the
        /// <see cref="CanMinimiseWindow"/> property.
        /// </summary>
        public static readonly DependencyProperty CanMinimiseWindowProperty =
            DependencyProperty.Register(
                "CanMinimiseWindow",
                typeof(bool),
                typeof(RsWindow),
                new FrameworkPropertyMetadata(true, OnChromeStylePropertyChanged));

        /// <summary>
        /// The <see cref="DependencyProperty"/> that controls the
        /// <see cref="InactiveGlowColour"/> property.
        /// </summary>
        public static readonly DependencyProperty InactiveGlowColourProperty =
            DependencyProperty.Register(
                "InactiveGlowColour",
                typeof(Color),
                typeof(RsWindow),
                new FrameworkPropertyMetadata(Colors.Transparent, OnInactiveGlowColourChanged));

        /// <summary>
        /// The <see cref="DependencyProperty"/> that controls the
        /// <see cref="NonClientFillColour"/> property.
        /// </summary>
        public static readonly DependencyProperty NonClientFillColourProperty =
            DependencyProperty.Register(
                "NonClientFillColor",
                typeof(Color),
                typeof(RsWindow),
                new FrameworkPropertyMetadata(Colors.Black));

        /// <summary>
        /// The <see cref="DependencyProperty"/> that controls the
        /// <see cref="ShowHelpButton"/> property.
        /// </summary>
        public static readonly DependencyProperty ShowHelpButtonProperty =
            DependencyProperty.Register(
                "ShowHelpButton",
                typeof(bool),
                typeof(RsWindow),
                new FrameworkPropertyMetadata(false, OnChromeStylePropertyChanged));

        /// <summary>
        /// The dependency property object that represents the
        /// <see cref="CustomTitleBarContent"/> property.
        /// </summary>
        public static readonly DependencyProperty CustomTitleBarContentProperty =
            DependencyProperty.Register("CustomTitleBarContent", typeof(object), typeof(RsWindow));

        /// <summary>
        /// The dependency property object that represents the
        /// <see cref="CustomTitleBarContentTemplate"/> property.
        /// </summary>
        public static readonly DependencyProperty CustomTitleBarContentTemplateProperty =
            DependencyProperty.Register("CustomTitleBarContentTemplate", typeof(DataTemplate), typeof(RsWindow));

        /// <summary>
        /// The dependency property object that represents the
        /// <see cref="CustomTitleBarContentTemplateSelector"/> property.
        /// </summary>
        public static readonly DependencyProperty CustomTitleBarContentTemplateSelectorProperty =
            DependencyProperty.Register(
                "CustomTitleBarContentTemplateSelector", typeof(DataTemplateSelector), typeof(RsWindow));

        /// <summary>
        /// The code for the action representing bringing a window to the forefront.
        /// </summary>
        private static int _notifyOwnerActivateCode;

        /// <summary>
        /// A object that represents the main border surrounding the window content.
        /// </summary>
        private readonly RsWindowChromeBorder _border;

        /// <summary>
        /// A value indicating whether the content has been rendered at least once.
        /// </summary>
        private bool _contentRendered;

        /// <summary>
        /// A value indicating whether the 'title' property of this window can be coerced.
        /// </summary>
        private bool _supportCoerceTitle;

        /// <summary>
        /// The hook used to convert WPF messages into a form that makes more sense.
        /// </summary>
        private HwndSourceHook _hwndSourceHook;

        /// <summary>
        /// A value indicating whether the invisible stripe that is supposed to hold the
        /// window glow is currently visible. (When this is visible the user is unable to
        /// perform certain actions on the window).
        /// </summary>
        private bool _isNonClientStripVisible;

        /// <summary>
        /// The type of the last window show that was recieved.
        /// </summary>
        private WindowShowState _lastWindowShowState;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsWindow"/> class.
        /// </summary>
        static RsWindow()
        {
            // Coercion of the title is hooked here. It does nothing until SupportCoerceTitle is
            // set.
            TitleProperty.OverrideMetadata(
                    typeof(RsWindow),
                    new FrameworkPropertyMetadata(null, CoerceTitle));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsWindow),
                new FrameworkPropertyMetadata(typeof(RsWindow)));

            // The environment must exist before any instance is built, since the constructor calls
            // UIEnvironment.Current.
            UIEnvironment.EnsureEnvironment();
            Keyboard.DefaultRestoreFocusMode = RestoreFocusMode.Auto;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsWindow"/> class.
        /// </summary>
        public RsWindow()
        {
            // The border is built before any property callback can reach it, because the glow
            // colour callbacks write into it.
            this._border = new ChromeBorder(this);
            this.SetValue(FocusManager.IsFocusScopeProperty, true);
            this.SetValue(UseLayoutRoundingProperty, true);
            this.SetValue(
                TextOptions.TextFormattingModeProperty, TextFormattingMode.Display);
            SolvitraCommandManager.AddBinding(
                this, SolvitraViewCommands.ShowHelpFromTitleBar, this.ShowHelpFromTitleBar);
            SolvitraCommandManager.AddBinding(
                this,
                SolvitraViewCommands.MinimiseWindow,
                this.MinimiseWindow,
                this.DetermineMinimiseWindow);
            SolvitraCommandManager.AddBinding(
                this,
                SolvitraViewCommands.MaximiseWindow,
                this.MaximiseWindow,
                this.DetermineMaximiseWindow);
            SolvitraCommandManager.AddBinding(
                this, SolvitraViewCommands.RestoreWindow, this.RestoreWindow);
            SolvitraCommandManager.AddBinding(
                this, SolvitraViewCommands.CloseWindow, this.CloseWindow);
            SolvitraCommandManager.AddBinding(
                this, SolvitraCommands.CloseWindowInsteadOfExit, this.CloseWindow);
            SolvitraCommandManager.AddBinding(
                this,
                SolvitraViewCommands.CancelDialog,
                this.CancelDialog,
                this.CanCancelDialog);
            SolvitraCommandManager.AddBinding(
                this,
                SolvitraViewCommands.ConfirmDialog,
                this.ConfirmDialog,
                this.CanConfirmDialog);
            SolvitraCommandManager.AddBinding(this, SolvitraCommands.Exit, this.OnExit);
            SolvitraCommandManager.AddBinding<string>(
                this,
                SolvitraCommands.ShellExecute,
                this.OnShellExecute,
                this.CanShellExecute);

            // Theme dictionaries are merged only when neither application type hosts this window.
            // Otherwise the application supplies the themes.
            RsApplication rsApp = Application.Current as RsApplication;
            RsBasicApplication basicApp = Application.Current as RsBasicApplication;
            if (rsApp == null && basicApp == null)
            {
                this.HandleDisconnectedApplication();
            }

            UIEnvironment.Current.EnableTheming();
            UIEnvironment.Current.OnWindowCreated(this);
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Occurs when a key is pressed down on the keyboard or otherwise notified to the system.
        /// </summary>
        public event EventHandler<NativeKeyDownEventArgs> NativeKeyDown;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating the glow colour to use when that window is active.
        /// </summary>
        /// <value>
        /// The default value for this property is <see cref="Colors.Transparent"/>.
        /// </value>
        public Color ActiveGlowColour
        {
            get { return (Color)this.GetValue(RsWindow.ActiveGlowColourProperty); }
            set { this.SetValue(RsWindow.ActiveGlowColourProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user can close the window using normal
        /// interaction. (Whether the close button is visible).
        /// </summary>
        public bool CanCloseWindowWithButton
        {
            get { return (bool)this.GetValue(CanCloseWindowWithButtonProperty); }
            set { this.SetValue(CanCloseWindowWithButtonProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user can maximise the window using
        /// normal interaction. (Whether the maximise button is visible).
        /// </summary>
        public bool CanMaximiseWindow
        {
            get { return (bool)this.GetValue(CanMaximiseWindowProperty); }
            set { this.SetValue(CanMaximiseWindowProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user can minimise the window using
        /// normal interaction. (Whether the minimise button is visible).
        /// </summary>
        public bool CanMinimiseWindow
        {
            get { return (bool)this.GetValue(CanMinimiseWindowProperty); }
            set { this.SetValue(CanMinimiseWindowProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the glow changes should be toggled don't be
        /// delayed even if the window is in the maximized state.
        /// </summary>
        public bool DontDelayGlow
        {
            get { return this._border.DontDelayGlow; }
            set { this._border.DontDelayGlow = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating the glow colour to use when that window is inactive.
        /// </summary>
        /// <value>
        /// The default value for this property is <see cref="Colors.Transparent"/>.
        /// </value>
        public Color InactiveGlowColour
        {
            get { return (Color)this.GetValue(RsWindow.InactiveGlowColourProperty); }
            set { this.SetValue(RsWindow.InactiveGlowColourProperty, value); }
        }

        /// <summary>
        /// Gets or sets the colour that will be used to fill the enlarged non client part of
        /// a maximized window behind the window border.
        /// </summary>
        public Color NonClientFillColour
        {
            get { return (Color)this.GetValue(NonClientFillColourProperty); }
            set { this.SetValue(NonClientFillColourProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the help button should be shown or not.
        /// </summary>
        public bool ShowHelpButton
        {
            get { return (bool)this.GetValue(ShowHelpButtonProperty); }
            set { this.SetValue(ShowHelpButtonProperty, value); }
        }

        /// <summary>
        /// Gets or sets the contents of the custom title bar.
        /// </summary>
        public object CustomTitleBarContent
        {
            get { return this.GetValue(CustomTitleBarContentProperty); }
            set { this.SetValue(CustomTitleBarContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the data template used to display the all of the content of the
        /// custom title bar.
        /// </summary>
        public DataTemplate CustomTitleBarContentTemplate
        {
            get { return (DataTemplate)this.GetValue(CustomTitleBarContentTemplateProperty); }
            set { this.SetValue(CustomTitleBarContentTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets custom style-selection logic for a Style that decides between styles
        /// or templates that are based up the data context of the custom title bar.
        /// </summary>
        public DataTemplateSelector CustomTitleBarContentTemplateSelector
        {
            get { return (DataTemplateSelector)this.GetValue(CustomTitleBarContentTemplateSelectorProperty); }
            set { this.SetValue(CustomTitleBarContentTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the 'title' property of this window can be
        /// coerced with the information the LORVIVIO editor has.
        /// </summary>
        public bool SupportCoerceTitle
        {
            get { return this._supportCoerceTitle; }

            set
            {
                if (this._supportCoerceTitle == value)
                {
                    return;
                }

                this._supportCoerceTitle = value;
                // Re-coerces the current title at once so the product suffix appears or disappears
                // without waiting for a new title.
                this.CoerceValue(TitleProperty);
            }
        }

        /// <summary>
        /// Gets a value indicating how many add in operations outstanding have been requested
        /// by windows within the application to defer glow changes.
        /// </summary>
        internal int DeferGlowChangesCount { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the system icon menu is currently being
        /// shown for this window.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this windows system icon menu is being shown to the user right
        ///   now. Otherwise, <c>false</c>.
        /// </value>
        internal bool ShowingSystemIconMenu { get; set; }

        /// <summary>
        /// Gets the message code to use for the action that represents bringing a window to
        /// the forefront.
        /// </summary>
        /// <returns>
        /// The unique identifier to use for the action of bringing a window to the forefront.
        /// </returns>
        protected static int NotifyOwnerActivateCode
        {
            get
            {
                // The message id is registered lazily and cached. Zero is the unregistered marker,
                // and RegisterWindowMessage returns zero on failure, so a failed registration is
                // tried again on the next read.
                if (_notifyOwnerActivateCode == 0)
                {
                    string text = WindowResources.NotifyOwnerActivate;

                    // The same string always gives the same id system-wide, so owners that
                    // register the same string in any process receive this message.
                    int value = User32.RegisterWindowMessage(text);
                    _notifyOwnerActivateCode = value;
                }

                return _notifyOwnerActivateCode;
            }
        }

        /// <summary>
        /// Gets the handle to this window.
        /// </summary>
        /// <returns>
        /// The handle to this window if it has a valid one or <c>IntPtr.Zero</c> if it is invalid.
        /// </returns>
        protected IntPtr Handle { get; private set; }

        /// <summary>
        /// Gets the name of the application that this window belongs to.
        /// </summary>
        protected virtual string ProductName
        {
            get
            {
                RsApplication app = Application.Current as RsApplication;
                if (app == null)
                {
                    return null;
                }

                return app.ProductName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the window glow should be visible or not.
        /// </summary>
        protected virtual bool ShouldShowGlow
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating which mouse buttons are currently being pressed.
        /// </summary>
        private static int PressedMouseButtons
        {
            get
            {
                // The bits follow the MK_* key-state flags that client mouse messages carry in
                // wParam: 1 left, 2 right, 0x10 middle, 0x20 and 0x40 the two X buttons. Example:
                // left and middle held together gives 0x11.
                int result = 0;
                if (User32.IsKeyPressed(VirtualKey.LeftButton))
                {
                    result |= 1;
                }

                if (User32.IsKeyPressed(VirtualKey.RightButton))
                {
                    result |= 2;
                }

                if (User32.IsKeyPressed(VirtualKey.MiddleButton))
                {
                    result |= 16;
                }

                if (User32.IsKeyPressed(VirtualKey.XButton1))
                {
                    result |= 32;
                }

                if (User32.IsKeyPressed(VirtualKey.XButton2))
                {
                    result |= 64;
                }

                return result;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Creates a IntPtr representing an encode to a ulong value.
        /// </summary>
        /// <param name="point">
        /// The screen coordinates of the cursor.
        /// </param>
        /// <returns>
        /// The pointer representing the encoded ulong.
        /// </returns>
        public static IntPtr MakeParam(POINT point)
        {
            // Packs X into the low word and Y into the high word, as mouse lParams do. Example: X
            // = -5 and Y = 10 give 0x000AFFFB. Masking X stops its sign bits from overwriting Y.
            return new IntPtr((point.X & 0xFFFF) | (point.Y << 0x10));
        }

        /// <summary>
        /// Changes the owner of this window to the newly supplied pointer.
        /// </summary>
        /// <param name="newOwner">
        /// The window handle of the new owner.
        /// </param>
        public void ChangeOwner(IntPtr newOwner)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = newOwner;

            this.UpdateDepthOrderOfThisAndOwner();
        }

        /// <summary>
        /// Deserialises the layout state from the specified source.
        /// </summary>
        /// <param name="reader">
        /// The reader that should be used to deserialise the state.
        /// </param>
        /// <param name="provider">
        /// The object that should be used to provide the values the reader has given as xml
        /// attribute values.
        /// </param>
        public virtual void DeserialiseLayout(XmlReader reader, IFormatProvider provider)
        {
            double left;
            // The Width and Height values are applied before position. Reading from the current
            // element's attributes must finish before ReadStartElement moves the reader.
            if (Double.TryParse(reader.GetAttribute("width"), NumberStyles.Float | NumberStyles.AllowThousands, provider, out left))
            {
                this.Width = left;
            }

            double top;
            if (Double.TryParse(reader.GetAttribute("height"), NumberStyles.Float | NumberStyles.AllowThousands, provider, out top))
            {
                this.Height = top;
            }

            if (Double.TryParse(reader.GetAttribute("top"), NumberStyles.Float | NumberStyles.AllowThousands, provider, out top))
            {
                // A coordinate that lies on no monitor falls back to 8 pixels, so a saved layout
                // from a removed monitor still opens on screen. Top is tested at x = 0 and left at
                // y = 0.
                if (User32.GetMonitorFromPoint(new POINT(0, (int)top), GetMonitorFlag.None) != IntPtr.Zero)
                {
                    this.Top = top;
                }
                else
                {
                    this.Top = 8;
                }
            }

            if (Double.TryParse(reader.GetAttribute("left"), NumberStyles.Float | NumberStyles.AllowThousands, provider, out left))
            {
                if (User32.GetMonitorFromPoint(new POINT((int)left, 0), GetMonitorFlag.None) != IntPtr.Zero)
                {
                    this.Left = left;
                }
                else
                {
                    this.Left = 8;
                }
            }

            bool isMaxed;
            if (Boolean.TryParse(reader.GetAttribute("max"), out isMaxed))
            {
                if (isMaxed)
                {
                    this.WindowState = WindowState.Maximized;
                }
                else
                {
                    this.WindowState = WindowState.Normal;
                }
            }

            // Consumes the layout element only after all its attributes have been read.
            reader.ReadStartElement();
        }

        /// <summary>
        /// Serialises the layout state to a specified output.
        /// </summary>
        /// <param name="writer">
        /// The writer that should be used to serialise the state.
        /// </param>
        /// <param name="provider">
        /// The object that should be used to provide the values that should be put into the
        /// xml attributes.
        /// </param>
        public virtual void SerialiseLayout(XmlWriter writer, IFormatProvider provider)
        {
            writer.WriteAttributeString("width", this.Width.ToString(provider));
            writer.WriteAttributeString("height", this.Height.ToString(provider));
            writer.WriteAttributeString("top", this.Top.ToString(provider));
            writer.WriteAttributeString("left", this.Left.ToString(provider));

            bool isMax = this.WindowState == WindowState.Maximized;
            // Only the maximised flag is stored. Minimised windows are saved as not maximised.
            writer.WriteAttributeString("max", isMax.ToString(provider));
        }

        /// <summary>
        /// Show the context menu for this window.
        /// </summary>
        /// <param name="element">
        /// The element that caused the menu to be shown.
        /// </param>
        /// <param name="elementPoint">
        /// The point in the element coordinate space where the context menu was requested.
        /// Menu is not shown if point is negative.
        /// </param>
        /// <param name="elementSize">
        /// The size of the element space where the context menu was requested.
        /// </param>
        public void ShowWindowMenu(Visual element, Point elementPoint, Size elementSize)
        {
            // Requests from outside the element's own bounds, or with negative coordinates, are
            // ignored.
            if (element == null ||
                elementPoint.X < 0 ||
                elementPoint.Y < 0 ||
                elementPoint.X > elementSize.Width ||
                elementPoint.Y > elementSize.Height)
            {
                return;
            }

            Point clientPoint = element.PointToScreen(elementPoint);

            IntPtr hwnd = this.Handle;
            // WS_VISIBLE is hidden while the system menu items are changed, to stop the default
            // frame being repainted for each change. It is put back further down only if it was
            // removed here.
            bool appIconMenuShown = this.ModifyStyle(WindowStyles.WS_VISIBLE, WindowStyles.None);

            IntPtr sysMenu = User32.GetSystemMenu(this.Handle);
            WINDOWPLACEMENT wPlacement = User32.GetWindowPlacement(hwnd);
            // Menu items are set only for the normal and maximised states. In any other state,
            // only the close item below is updated.
            if (wPlacement.ShowCmd == WindowShowState.SW_SHOWNORMAL)
            {
                User32.GreyOutMenuItem(sysMenu, RsWindow.RestoreMenuItem);
                User32.EnableMenuItem(sysMenu, RsWindow.MoveMenuItem);
                if (this.ResizeMode != ResizeMode.NoResize)
                {
                    // A window with the help button never offers minimise or maximise, matching
                    // UpdateWindowStyle.
                    if (this.ShowHelpButton)
                    {
                        User32.EnableMenuItem(sysMenu, RsWindow.SizeMenuItem);
                        User32.GreyOutMenuItem(sysMenu, RsWindow.MaximiseMenuItem);
                        User32.GreyOutMenuItem(sysMenu, RsWindow.MinimiseMenuItem);
                    }
                    else
                    {
                        if (this.CanMaximiseWindow)
                        {
                            User32.EnableMenuItem(sysMenu, RsWindow.MaximiseMenuItem);
                        }
                        else
                        {
                            User32.GreyOutMenuItem(sysMenu, RsWindow.MaximiseMenuItem);
                        }

                        if (this.CanMinimiseWindow)
                        {
                            User32.EnableMenuItem(sysMenu, RsWindow.MinimiseMenuItem);
                        }
                        else
                        {
                            User32.GreyOutMenuItem(sysMenu, RsWindow.MinimiseMenuItem);
                        }

                        User32.EnableMenuItem(sysMenu, RsWindow.SizeMenuItem);
                    }
                }
                else
                {
                    // NoResize windows grey out sizing, minimise and maximise whatever the Can
                    // properties say.
                    User32.GreyOutMenuItem(sysMenu, RsWindow.MinimiseMenuItem);
                    User32.GreyOutMenuItem(sysMenu, RsWindow.SizeMenuItem);
                    User32.GreyOutMenuItem(sysMenu, RsWindow.MaximiseMenuItem);
                }
            }
            else if (wPlacement.ShowCmd == WindowShowState.SW_SHOWMAXIMIZED)
            {
                User32.GreyOutMenuItem(sysMenu, RsWindow.MoveMenuItem);
                User32.GreyOutMenuItem(sysMenu, RsWindow.SizeMenuItem);
                User32.GreyOutMenuItem(sysMenu, RsWindow.MaximiseMenuItem);

                if (this.ShowHelpButton)
                {
                    User32.EnableMenuItem(sysMenu, RsWindow.RestoreMenuItem);
                    User32.GreyOutMenuItem(sysMenu, RsWindow.MinimiseMenuItem);
                }
                else
                {
                    if (this.CanMaximiseWindow)
                    {
                        User32.EnableMenuItem(sysMenu, RsWindow.RestoreMenuItem);
                        User32.EnableMenuItem(sysMenu, RsWindow.MaximiseMenuItem);
                    }
                    else
                    {
                        User32.GreyOutMenuItem(sysMenu, RsWindow.RestoreMenuItem);
                        User32.GreyOutMenuItem(sysMenu, RsWindow.MaximiseMenuItem);
                    }

                    if (this.CanMinimiseWindow)
                    {
                        User32.EnableMenuItem(sysMenu, RsWindow.MinimiseMenuItem);
                    }
                    else
                    {
                        User32.GreyOutMenuItem(sysMenu, RsWindow.MinimiseMenuItem);
                    }
                }
            }

            if (this.CanCloseWindowWithButton)
            {
                User32.EnableMenuItem(sysMenu, RsWindow.CloseMenuItem);
            }
            else
            {
                User32.GreyOutMenuItem(sysMenu, RsWindow.CloseMenuItem);
            }

            // Restore visibility before the menu is tracked, so the window is visible while the
            // popup is open.
            if (appIconMenuShown)
            {
                this.ModifyStyle(WindowStyles.None, WindowStyles.WS_VISIBLE);
            }

            // SM_MENUDROPALIGNMENT is zero when menus open left-aligned. A non-zero value means
            // right-to-left alignment.
            int systemMenuAlign = User32.GetSystemMetrics(SystemMetric.SM_MENUDROPALIGNMENT);
            TrackPopupMenuFlags flags = TrackPopupMenuFlags.TPM_RIGHTBUTTON |
                                            TrackPopupMenuFlags.TPM_NONOTIFY |
                                            TrackPopupMenuFlags.TPM_RETURNCMD;
            if (systemMenuAlign == 0)
            {
                flags |= TrackPopupMenuFlags.TPM_LEFTALIGN;
            }
            else
            {
                flags |= TrackPopupMenuFlags.TPM_RIGHTALIGN;
            }

            int x = (int)clientPoint.X;
            int y = (int)clientPoint.Y;

            // TPM_RETURNCMD returns the chosen command id instead of posting it, and returns zero
            // when the menu is dismissed.
            int retValue = User32.TrackPopupMenuEx(sysMenu, flags, x, y, hwnd);
            if (retValue == 0)
            {
                return;
            }

            // The command is posted, not sent, so it runs after the menu has fully closed.
            User32.PostMessage(hwnd, WindowMessage.WM_SYSCOMMAND, new IntPtr(retValue), IntPtr.Zero);
        }

        /// <summary>
        /// Captures a screenshot of this window.
        /// </summary>
        /// <returns>
        /// A object representing the screenshot of this window.
        /// </returns>
        public BitmapSource CaptureScreenshot()
        {
            return ScreenCapture.CaptureWindow(this.Handle);
        }

        /// <summary>
        /// When overridden allows the ability to control whether the <c>Cancel</c> command can
        /// run or not.
        /// </summary>
        /// <param name="e">
        /// The command data.
        /// </param>
        /// <returns>
        /// A value indicating whether the command can execute or not on this window.
        /// </returns>
        protected virtual bool CanCancelDialog(CanExecuteCommandData e)
        {
            return true;
        }

        /// <summary>
        /// Performs the action of cancelling this dialog. This is called when the user has
        /// pressed the <c>Cancel</c> button.
        /// </summary>
        /// <param name="e">
        /// The command data.
        /// </param>
        /// <remarks>
        /// The default implementation for this method closes a window as non-dialog. Derived
        /// classes need only apply there custom logic and either allow the base execution to
        /// run or force the window to close themselves.
        /// </remarks>
        protected virtual void CancelDialog(ExecuteCommandData e)
        {
            // Setting DialogResult on a modal window closes it. A non-modal window cannot take
            // DialogResult, so it is closed directly.
            if (ComponentDispatcher.IsThreadModal)
            {
                this.DialogResult = false;
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// When overridden allows the ability to control whether the <c>Confirm</c> command can
        /// run or not.
        /// </summary>
        /// <param name="e">
        /// The command data.
        /// </param>
        /// <returns>
        /// A value indicating whether the command can execute or not on this window.
        /// </returns>
        protected virtual bool CanConfirmDialog(CanExecuteCommandData e)
        {
            return true;
        }

        /// <summary>
        /// Performs the action of confirming this dialog. This is called when the user has
        /// pressed the <c>Confirm</c> button.
        /// </summary>
        /// <param name="e">
        /// The command data.
        /// </param>
        /// <remarks>
        /// The default implementation for this method closes a window as non-dialog. Derived
        /// classes need only apply there custom logic and either allow the base execution to
        /// run or force the window to close themselves.
        /// </remarks>
        protected virtual void ConfirmDialog(ExecuteCommandData e)
        {
            if (ComponentDispatcher.IsThreadModal)
            {
                this.DialogResult = true;
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// When overridden in a derived class, this method handles the context based help by
        /// showing the help page for the current selection.
        /// </summary>
        protected virtual void HandleContextHelp()
        {
        }

        /// <summary>
        /// Handles the intercepted messages that have been sent to this window.
        /// </summary>
        /// <param name="window">
        /// The window that received the current message.
        /// </param>
        /// <param name="msg">
        /// The current message code integer.
        /// </param>
        /// <param name="wordParam">
        /// The parameter describing additional message-dependent information for the message.
        /// </param>
        /// <param name="longParam">
        /// The parameter describing additional message-dependent information for the message.
        /// </param>
        /// <param name="handled">
        /// A value indicating whether the handling of the message has completed or not.
        /// </param>
        /// <returns>
        /// A pointer that returns the result of the message processing and depends on the
        /// message sent.
        /// </returns>
        protected virtual IntPtr MessageHook(
            IntPtr window, int msg, IntPtr wordParam, IntPtr longParam, ref bool handled)
        {
            WindowMessage message = (WindowMessage)msg;
            Key keyPress = Key.None;
            if (message == WindowMessage.WM_KEYDOWN ||
                message == WindowMessage.WM_SYSKEYDOWN)
            {
                keyPress = KeyInterop.KeyFromVirtualKey(wordParam.ToInt32());
            }
            else if (message == WindowMessage.WM_KEYUP)
            {
                keyPress = KeyInterop.KeyFromVirtualKey(wordParam.ToInt32());
                // On key-up, only Escape is reported. Every other key is reported on its down
                // message.
                if (keyPress != Key.Escape)
                {
                    keyPress = Key.None;
                }
            }

            if (keyPress != Key.None)
            {
                this.NativeKeyDown?.Invoke(
                    this, new NativeKeyDownEventArgs(keyPress));
            }

            // SC_CONTEXTHELP
            if (message == WindowMessage.WM_SYSCOMMAND &&
                wordParam.ToInt32() == 0xF180)
            {
                this.HandleContextHelp();
                handled = true;
                return IntPtr.Zero;
            }

            switch ((int)msg)
            {
                // These codes are WM_ACTIVATE (0x6), WM_SIZE (0x5) and WM_SHOWWINDOW (0x18). They
                // are observed but left unhandled, so WPF still processes them.
                case 0x6:
                    this.WmActivate(wordParam, longParam);
                    return IntPtr.Zero;
                case 0x5:
                    this.WmSize(wordParam);
                    return IntPtr.Zero;
                // WM_SETTEXT
                case 0xC:
                    // WM_SETTEXT goes through the hidden-visibility default procedure so that
                    // changing the title does not draw the system caption.
                    handled = true;
                    return CallDefWindowProc(window, message, wordParam, longParam);
                case 0x18:
                    this.WmShow(window, wordParam);
                    return IntPtr.Zero;
                // WM_WINDOWPOSCHANGING
                case 0x46:
                    this.WmWindowPosChanging(longParam);
                    return IntPtr.Zero;
                // WM_WINDOWPOSCHANGED
                case 0x47:
                    // Position changes are ignored until content has rendered once, unless there
                    // is no content at all. OnContentRendered then performs the first clip and
                    // Z-order pass.
                    if (this._contentRendered || this.Content == null)
                    {
                        this.WmWindowPosChanged(longParam);
                    }

                    return IntPtr.Zero;
                default:
                    break;
            }

            switch (message)
            {
                // WM_NCRBUTTONDOWN
                case WindowMessage.WM_NCRBUTTONDOWN:
                // WM_NCRBUTTONUP
                case WindowMessage.WM_NCRBUTTONUP:
                // WM_NCRBUTTONDBLCLK
                case WindowMessage.WM_NCRBUTTONDBLCLK:
                    // Right-button actions in the non-client area are re-sent as client messages,
                    // so WPF content such as the custom title bar receives them instead of the
                    // system menu opening.
                    ReRaiseMouseMessage(msg, longParam);
                    handled = true;
                    return IntPtr.Zero;
                // WM_NCCREATE
                case WindowMessage.WM_NCCREATE:
                    return IntPtr.Zero;
                // WM_NCDESTROY
                case WindowMessage.WM_NCDESTROY:
                    this.WmNcDestroy();
                    return IntPtr.Zero;
                // WM_NCCALCSIZE
                case WindowMessage.WM_NCCALCSIZE:
                    handled = true;
                    this.WmNcCalcSize(window, wordParam, longParam);
                    return IntPtr.Zero;
                // WM_NCPAINT
                case WindowMessage.WM_NCPAINT:
                    handled = true;
                    this.WmNcPaint(wordParam, longParam);
                    return IntPtr.Zero;
                // WM_NCACTIVATE
                case WindowMessage.WM_NCACTIVATE:
                    return WmNcActivate(window, wordParam, ref handled);
                // WM_NCUAHDRAWCAPTION, WM_NCUAHDRAWFRAME
                case WindowMessage.WM_NCUAHDRAWCAPTION:
                case WindowMessage.WM_NCUAHDRAWFRAME:
                    // These undocumented non-client drawing messages are swallowed so that themed
                    // caption drawing never appears over the custom chrome.
                    handled = true;
                    return IntPtr.Zero;
                // WM_SETICON
                case WindowMessage.WM_SETICON:
                    // WM_SETICON uses the same path as WM_SETTEXT, for the same reason.
                    handled = true;
                    return CallDefWindowProc(window, message, wordParam, longParam);
                default:
                    // Every other message returns with handled unchanged, which leaves it to WPF.
                    return IntPtr.Zero;
            }
        }

        /// <inheritdoc/>
        protected sealed override void OnClosing(CancelEventArgs e)
        {
            // With no application there is no shell to consult, so closing goes ahead without
            // raising Closing.
            if (Application.Current == null)
            {
                return;
            }

            bool isMainWindow = object.Equals(Application.Current.MainWindow, this);
            bool isLastWindow = false;
            IRsUserInterfaceApplication rsOwner =
                Application.Current as IRsUserInterfaceApplication;
            if (rsOwner != null && !rsOwner.Exiting)
            {
                ISet<Window> removeWindows;
                if (isMainWindow &&
                    Application.Current.ShutdownMode == ShutdownMode.OnMainWindowClose)
                {
                    // With shutdown on main-window close, closing the main window takes every
                    // application window with it, so all of them are checked.
                    IEnumerable<Window> windows = rsOwner.Windows.OfType<Window>();
                    removeWindows = new HashSet<Window>(windows);
                }
                else
                {
                    removeWindows = new HashSet<Window>(new[] { this });
                }

                // If any of the windows needs user interaction, the application decides and can
                // cancel the close.
                if (!rsOwner.CanCloseWithoutInteraction(removeWindows))
                {
                    CancelEventArgs args = new CancelEventArgs();
                    rsOwner.HandleWindowsClosing(removeWindows, args);
                    if (args.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    CancelEventArgs args = new CancelEventArgs();
                    // The Closing event is raised only when no interaction is needed. The
                    // interactive path leaves it to HandleWindowsClosing.
                    base.OnClosing(args);

                    if (args.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                if ((Application.Current.ShutdownMode ==
                    ShutdownMode.OnMainWindowClose) && isMainWindow)
                {
                    isLastWindow = true;
                }
                else if (Application.Current.ShutdownMode == ShutdownMode.OnLastWindowClose)
                {
                    IEnumerable<Window> windows = rsOwner.Windows.OfType<Window>();
                    // The closing set is removed from the open windows. If nothing remains, this
                    // close ends the application.
                    IEnumerable<Window> modifiedWindows = windows.Except(removeWindows);
                    if (!modifiedWindows.Any())
                    {
                        isLastWindow = true;
                    }
                }
            }

            if (isLastWindow && rsOwner != null)
            {
                // Exit handling runs only once the close is certain, after every cancel path has
                // returned. It is skipped while the application is already exiting.
                rsOwner.HandleOnExiting();
            }
        }

        /// <summary>
        /// Raises the <see cref="FrameworkElement.ContentRendered"/> event. This method is invoked
        /// whenever the <see cref="FrameworkElement.ContentRendered"/> event is raised on this element.
        /// </summary>
        /// <param name="e">
        /// The arguments that have been sent with the content rendered event.
        /// </param>
        protected override void OnContentRendered(EventArgs e)
        {
            this._contentRendered = true;
            base.OnContentRendered(e);
            this.UpdateDepthOrderOfThisAndOwner();

            try
            {
                // This can fail while the window is being torn down. The error is swallowed unless
                // the window is still loaded, and rethrown in that case.
                this.UpdateClipRegion(RegionChangeType.FromSize);
            }
            catch (Win32Exception)
            {
                if (this.IsLoaded)
                {
                    throw;
                }
            }
        }

        /// <inheritdoc/>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!this.CanCloseWindowWithButton)
            {
                // Alt+F4 arrives as a system key, so SystemKey is checked, not Key. Marking it
                // handled stops the close when the close button is disabled.
                if ((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) &&
                    e.SystemKey == Key.F4)
                {
                    e.Handled = true;
                    return;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        /// <inheritdoc/>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size frameworkSize = base.MeasureOverride(availableSize);
            // Only SizeToContent.WidthAndHeight measures the first visual child directly. Any
            // failure falls back to the framework size.
            if (frameworkSize.IsEmpty || this.SizeToContent != SizeToContent.WidthAndHeight)
            {
                return frameworkSize;
            }

            try
            {
                UIElement contentAsUIElement = this.GetVisualChild(0) as UIElement;
                if (contentAsUIElement != null)
                {
                    contentAsUIElement.Measure(availableSize);
                    return contentAsUIElement.DesiredSize;
                }
            }
            catch
            {
                return frameworkSize;
            }

            return frameworkSize;
        }

        /// <inheritdoc/>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size frameworkSize = base.ArrangeOverride(arrangeBounds);
            if (this.SizeToContent != SizeToContent.WidthAndHeight)
            {
                return frameworkSize;
            }

            try
            {
                UIElement contentAsUIElement = this.GetVisualChild(0) as UIElement;
                if (contentAsUIElement != null)
                {
                    // The child is arranged at the full bounds, but the framework size is still
                    // what gets returned.
                    contentAsUIElement.Arrange(new Rect(arrangeBounds));
                }
            }
            catch
            {
                return frameworkSize;
            }

            return frameworkSize;
        }

        /// <inheritdoc/>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The handle must be stored before any style or region call, because those calls all
            // read it and return early while it is zero.
            this.Handle = new WindowInteropHelper(this).Handle;
            UIEnvironment.SetWindow(this);

            HwndSource source = HwndSource.FromHwnd(this.Handle);
            // FromHwnd can return null if the handle has no WPF source. The hook and border are
            // then left unattached.
            if (source != null)
            {
                this._hwndSourceHook = new HwndSourceHook(this.MessageHook);
                source.AddHook(this._hwndSourceHook);

                this._border.Attach(this);
            }

            base.OnSourceInitialized(e);

            // Applies the initial region before the first frame is drawn.
            this.UpdateClipRegion(RegionChangeType.FromPropertyChange);

            IntPtr sysMenu = User32.GetSystemMenu(this.Handle);
            // Making close the default item means a double-click on the system icon closes the
            // window.
            User32.SetMenuDefaultItem(sysMenu, RsWindow.CloseMenuItem);
            User32.DrawMenuBar(this.Handle);

            this.UpdateWindowStyle();
            this.UpdateCanCloseWindowStyle();

            // SWP_FRAMECHANGED forces a new WM_NCCALCSIZE so that the style changes above and the
            // custom client area take effect immediately.
            User32.SetWindowPos(
                this.Handle,
                WindowPosFlags.SWP_FRAMECHANGED |
                WindowPosFlags.SWP_NOMOVE |
                WindowPosFlags.SWP_NOSIZE);
        }

        /// <summary>
        /// Called when the value of the <see cref="ActiveGlowColour"/> property has changed.
        /// </summary>
        /// <param name="args">
        /// The event data.
        /// </param>
        /// <param name="s">
        /// The dependency Object on which the property has changed value.
        /// </param>
        private static void OnActiveGlowColourChanged(
            DependencyObject s, DependencyPropertyChangedEventArgs args)
        {
            RsWindow window = s as RsWindow;
            if (window != null)
            {
                window._border.ActiveGlowColour = (Color)args.NewValue;
            }
        }

        /// <summary>
        /// Coerces the title value to include the product name and coerce title is enabled.
        /// </summary>
        /// <param name="s">
        /// The window that owns the title property.
        /// </param>
        /// <param name="baseValue">
        /// The value that is to be coerced.
        /// </param>
        /// <returns>
        /// The value that has been coerced.
        /// </returns>
        private static object CoerceTitle(DependencyObject s, object baseValue)
        {
            RsWindow window = s as RsWindow;
            if (window == null)
            {
                return baseValue;
            }

            if (!window.SupportCoerceTitle)
            {
                return baseValue;
            }

            string titleValue = baseValue as string;
            RsApplication app = Application.Current as RsApplication;
            if (app == null)
            {
                return baseValue;
            }

            string appName = app.ProductName;
            if (appName == null)
            {
                return baseValue;
            }

            // An empty title becomes the bare product name. Otherwise the result looks like "Scene
            // - Product".
            if (string.IsNullOrEmpty(titleValue))
            {
                return appName;
            }

            return "{0} - {1}".FormatInvariant(titleValue, appName);
        }

        /// <summary>
        /// Creates a region by the given height and width.
        /// </summary>
        /// <param name="width">
        /// The width of the rectangle to create.
        /// </param>
        /// <param name="height">
        /// The height of the rectangle to create.
        /// </param>
        /// <returns>
        /// An IntPtr representing the newly created region handle.
        /// </returns>
        private static IntPtr CreateRegion(int width, int height)
        {
            // Expanding right and bottom to reach outer edge.
            int right = width + 1;
            // GDI rectangle regions exclude their right and bottom edges, so one pixel is added to
            // reach the outer edge. Example: 800 by 600 gives a region from (0,0) to (801,601).
            int bottom = height + 1;

            return Gdi32.CreateRectRgn(0, 0, right, bottom);
        }

        /// <summary>
        /// Gets the hi word of the given 32 bit integer.
        /// </summary>
        /// <param name="value">
        /// A 32 bit integer value.
        /// </param>
        /// <returns>
        /// The hi word part of the given 32 bit integer.
        /// </returns>
        private static int GetHiWord(int value)
        {
            // The arithmetic shift followed by a short cast keeps the sign of the high word.
            // Example: 0xFFFB0000 gives -5.
            return (short)(value >> 16);
        }

        /// <summary>
        /// Gets the HI word of the given 64 bit integer.
        /// </summary>
        /// <param name="value">
        /// A 64 bit integer value.
        /// </param>
        /// <returns>
        /// The hi word part of the given 64 bit integer.
        /// </returns>
        private static int GetHiWord(long value)
        {
            // Masking to 16 bits before the short cast gives the same signed result for a 64-bit
            // value, whatever its upper bits hold.
            return (short)((ushort)((value >> 16) & 65535L));
        }

        /// <summary>
        /// Gets the low word of a given integer value.
        /// </summary>
        /// <param name="value">
        /// A 32 bit integer value.
        /// </param>
        /// <returns>
        /// The low word part of the given 32 bit integer.
        /// </returns>
        private static int GetLowWord(int value)
        {
            // The short cast sign-extends the low word. Example: 0x0000FFFB gives -5, not 65531.
            return (short)(value & 65535);
        }

        /// <summary>
        /// Gets the low word of a given 64 bit integer value.
        /// </summary>
        /// <param name="value">
        /// A 64 bit integer value.
        /// </param>
        /// <returns>
        /// The low word part of the given 64 bit integer value.
        /// </returns>
        private static int GetLowWord(long value)
        {
            // Mirrors the 32-bit overload: mask, read as unsigned, then reinterpret as signed.
            // Example: 0xFFFB gives -5.
            return (short)((long)((ushort)(value & 65535L)));
        }

        /// <summary>
        /// Called when the value of the <see cref="CanCloseWindowWithButton"/> property has
        /// changed.
        /// </summary>
        /// <param name="d">
        /// The dependency Object on which the property has changed value.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private static void OnCanCloseWindowWithButtonChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RsWindow window = (RsWindow)d;
            window.UpdateCanCloseWindowStyle();
        }

        /// <summary>
        /// Called when a property has changed on this window that changes the visible chrome
        /// style.
        /// </summary>
        /// <param name="d">
        /// The dependency Object on which the property has changed value.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private static void OnChromeStylePropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RsWindow window = (RsWindow)d;
            window.UpdateWindowStyle();
        }

        /// <summary>
        /// Updates the close window style of this window based on the value of the
        /// <see cref="CanCloseWindowWithButton"/> property.
        /// </summary>
        private void UpdateCanCloseWindowStyle()
        {
            if (this.CanCloseWindowWithButton)
            {
                // The close button's state follows CanCloseWindowWithButton. OnPreviewKeyDown also
                // blocks Alt+F4 when it is false.
                RsWindowNativeMethods.EnableClose(this.Handle);
            }
            else
            {
                RsWindowNativeMethods.DisableClose(this.Handle);
            }
        }

        /// <summary>
        /// Updates the window style of this window based on the value of the
        /// <see cref="CanMaximiseWindow"/>, <see cref="CanMinimiseWindow"/>,
        /// <see cref="ShowHelpButton"/> properties.
        /// </summary>
        private void UpdateWindowStyle()
        {
            if (this.CanMaximiseWindow)
            {
                // Each flag is added or removed on its own, so a disabled button does not depend
                // on the other button's setting.
                this.ModifyStyle(WindowStyles.None, WindowStyles.WS_MAXIMIZEBOX);
            }
            else
            {
                this.ModifyStyle(WindowStyles.WS_MAXIMIZEBOX, WindowStyles.None);
            }

            if (this.CanMinimiseWindow)
            {
                this.ModifyStyle(WindowStyles.None, WindowStyles.WS_MINIMIZEBOX);
            }
            else
            {
                this.ModifyStyle(WindowStyles.WS_MINIMIZEBOX, WindowStyles.None);
            }

            IntPtr handle;
            if (this.ShowHelpButton)
            {
                ModifyStyle(
                    WindowStyles.WS_MINIMIZEBOX | WindowStyles.WS_MAXIMIZEBOX, WindowStyles.None);
                ModifyStyle(WindowExStyles.None, WindowExStyles.WS_EX_CONTEXTHELP);
                // With the help button shown, minimise and maximise are removed and the window is
                // sent SC_RESTORE, so it never stays maximised without a maximise box.
                handle = new IntPtr(RsWindow.RestoreMenuItem);
                User32.SendMessage(
                    this.Handle, WindowMessage.WM_SYSCOMMAND, handle, IntPtr.Zero);
                return;
            }

            // When help is off, the context-help extended style is cleared and the boxes are
            // reapplied from the two Can properties.
            ModifyStyle(WindowExStyles.WS_EX_CONTEXTHELP, WindowExStyles.None);
            WindowStyles style = WindowStyles.None;
            if (this.CanMaximiseWindow)
            {
                style |= WindowStyles.WS_MAXIMIZEBOX;
            }

            if (this.CanMinimiseWindow)
            {
                style |= WindowStyles.WS_MINIMIZEBOX;
            }

            this.ModifyStyle(WindowStyles.None, style);
        }

        /// <summary>
        /// Called when the value of the <see cref="InactiveGlowColour"/> property has changed.
        /// </summary>
        /// <param name="args">
        /// The event data.
        /// </param>
        /// <param name="s">
        /// The dependency Object on which the property has changed value.
        /// </param>
        private static void OnInactiveGlowColourChanged(
            DependencyObject s, DependencyPropertyChangedEventArgs args)
        {
            RsWindow window = s as RsWindow;
            if (window != null)
            {
                window._border.InactiveGlowColour = (Color)args.NewValue;
            }
        }

        /// <summary>
        /// Forces the depth order to reflect the new Z-order.
        /// </summary>
        /// <param name="owner">
        /// The handle to the window whom's depth order is to be changed.
        /// </param>
        private static void UpdateDepthOrderOfOwner(IntPtr owner)
        {
            // First see if there is a window on this thread that is owned by the owner
            // that we want to stay with us under the owner.
            IntPtr windowUnderneath = IntPtr.Zero;
            // Finds a window on this thread owned by the same owner. When more than one matches,
            // the last one in the list wins.
            IntPtr[] currentWindows = User32.CurrentThreadWindows();
            for (int i = 0; i < currentWindows.Length; i++)
            {
                IntPtr otherWindow = currentWindows[i];
                if (User32.GetWindow(otherWindow, GetWindowFlag.GW_OWNER) == owner)
                {
                    windowUnderneath = otherWindow;
                }
            }

            // GW_HWNDPREV returns the window directly above the owner in Z order. If that is
            // already the owned window, nothing needs to move.
            IntPtr ownerWindowAbove = User32.GetWindow(owner, GetWindowFlag.GW_HWNDPREV);

            // Make sure that we are in the correct position under the owner.
            if (windowUnderneath != IntPtr.Zero && ownerWindowAbove != windowUnderneath)
            {
                // Inserting the owner after the owned window puts it directly underneath without
                // activating it or changing its bounds.
                User32.SetWindowPos(
                    owner,
                    windowUnderneath,
                    WindowPosFlags.SWP_NOACTIVATE |
                    WindowPosFlags.SWP_NOMOVE |
                    WindowPosFlags.SWP_NOSIZE);
            }
        }

        /// <summary>
        /// Handles the 'WM_NCACTIVATE' message.
        /// </summary>
        /// <param name="window">
        /// A pointer to the window that will receives the message.
        /// </param>
        /// <param name="wordParam">
        /// The parameter that describes the active state.
        /// </param>
        /// <param name="handled">
        /// A value indicating whether the message has been handled by the invoker method or not.
        /// </param>
        /// <returns>
        /// The result of the message processing and depends on the message sent.
        /// </returns>
        private static IntPtr WmNcActivate(IntPtr window, IntPtr wordParam, ref bool handled)
        {
            handled = true;
            // Passing -1 as lParam makes the default WM_NCACTIVATE processing update the
            // activation state without repainting the non-client area, which the custom chrome
            // draws itself.
            return User32.DefaultWindowProc(window, WindowMessage.WM_NCACTIVATE, wordParam, new IntPtr(-1));
        }

        private IntPtr CallDefWindowProc(
            IntPtr window, WindowMessage msg, IntPtr wordParam, IntPtr longParam)
        {
            // WS_VISIBLE is cleared for the duration of the default call so that DefWindowProc
            // does not paint the standard caption over the custom chrome. The style is restored
            // only if this call was the one that removed it.
            bool descended = this.ModifyStyle(WindowStyles.WS_VISIBLE, 0);
            IntPtr retValue = User32.DefaultWindowProc(window, msg, wordParam, longParam);
            if (descended)
            {
                this.ModifyStyle(0, WindowStyles.WS_VISIBLE);
            }

            return retValue;
        }

        /// <summary>
        /// The can execute delegate used to determine if the shell execute command should be allowed to
        /// execute.
        /// </summary>
        /// <param name="data">
        /// The command data that contains the url to navigate the browser to.
        /// </param>
        /// <returns>
        /// A value indicating whether the command can proceed.
        /// </returns>
        private bool CanShellExecute(CanExecuteCommandData<string> data)
        {
            // Blank parameters disable the command, so Process.Start never receives an empty
            // string.
            return !string.IsNullOrWhiteSpace(data.Parameter);
        }

        private void CloseWindow(ExecuteCommandData e)
        {
            IntPtr wParam = new IntPtr(RsWindow.CloseMenuItem);
            // Closing through SC_CLOSE goes through the normal close path, so OnClosing can still
            // cancel it.
            User32.SendMessage(
                this.Handle, WindowMessage.WM_SYSCOMMAND, wParam, IntPtr.Zero);
        }

        /// <summary>
        /// The can execute delegate for the maximise window command.
        /// </summary>
        /// <param name="e">
        /// The command event data that has caused this command to execute.
        /// </param>
        /// <returns>
        /// A value stating whether this command can execute or not.
        /// </returns>
        private bool DetermineMaximiseWindow(CanExecuteCommandData e)
        {
            return this.CanMaximiseWindow;
        }

        /// <summary>
        /// The can execute delegate for the minimise window command.
        /// </summary>
        /// <param name="e">
        /// The command event data that has caused this command to execute.
        /// </param>
        /// <returns>
        /// A value stating whether this command can execute or not.
        /// </returns>
        private bool DetermineMinimiseWindow(CanExecuteCommandData e)
        {
            return this.CanMinimiseWindow;
        }

        /// <summary>
        /// Handles the case where this window gets show when there is no attached Solvitra
        /// application object.
        /// </summary>
        protected virtual void HandleDisconnectedApplication()
        {
            // Themes added per window would clash with those of an RsApplication, which loads its
            // own.
            if (Application.Current is RsApplication)
            {
                throw new NotSupportedException(
                    "Only add themes to individual windows when no app is present.");
            }

            Collection<ResourceDictionary> mergedResources = this.Resources.MergedDictionaries;
            if (mergedResources == null)
            {
                return;
            }

            string uriText = "Themes/theme.standard.xaml";
            Uri uri = new Uri(
                "pack://application:,,,/LORVIVIO.Editor.Controls;component/{0}".FormatInvariant(uriText),
                UriKind.RelativeOrAbsolute);
            ResourceDictionary resourceDictionary = new ResourceDictionary();

            try
            {
                // If the base theme fails to load, the method returns quietly and the window keeps
                // its default look.
                resourceDictionary.Source = uri;
            }
            catch (Exception)
            {
                return;
            }

            mergedResources.Add(resourceDictionary);

            string filepath = RsApplicationBase.GetEditorSettingsPath(false);
            ApplicationTheme defaultTheme = ApplicationTheme.Light;
            ApplicationTheme theme =
                RsApplicationThemeEngine.ReadThemeFromSettingsFile(filepath, defaultTheme);

            string themeUri;
            if (!RsApplicationThemeEngine.AvailableThemeLookup.TryGetValue(theme, out themeUri))
            {
                return;
            }

            Uri chosenThemeUri = new Uri(themeUri, UriKind.RelativeOrAbsolute);
            ResourceDictionary themeDictionary = new ResourceDictionary();

            try
            {
                themeDictionary.Source = chosenThemeUri;
            }
            catch (Exception)
            {
                return;
            }

            // The chosen theme is merged after the standard dictionary, so its keys take
            // precedence.
            mergedResources.Add(themeDictionary);
        }

        /// <summary>
        /// The filter callback method called by
        /// <see cref="VisualTreeHelper.HitTest(Visual, HitTestFilterCallback, HitTestResultCallback, HitTestParameters)"/>,
        /// to produce a hit test filter. This filter checks that the current visible instance doesn't represent
        /// the minimised version of the window and can be shown if it does.
        /// </summary>
        /// <param name="potentialTarget">
        /// The object to evaluate.
        /// </param>
        /// <returns>
        /// Instructions for the hit test, telling it whether to continue, skip self,
        /// skip children, or skip self and children.
        /// </returns>
        private HitTestFilterBehavior HitTestFilter(DependencyObject potentialTarget)
        {
            // Non-visual objects and hidden elements, together with their children, are skipped by
            // the hit test.
            if (!(potentialTarget is Visual))
            {
                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            }

            UIElement element = potentialTarget as UIElement;
            if (element != null && !element.IsVisible)
            {
                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            }

            return HitTestFilterBehavior.Continue;
        }

        /// <summary>
        /// Performs the action for the 'Maximise' command.
        /// </summary>
        /// <param name="e">
        /// The event arguments that are associated with the command firing.
        /// </param>
        private void MaximiseWindow(ExecuteCommandData e)
        {
            IntPtr wParam = new IntPtr(RsWindow.MaximiseMenuItem);
            User32.SendMessage(
                this.Handle, WindowMessage.WM_SYSCOMMAND, wParam, IntPtr.Zero);
        }

        /// <summary>
        /// Performs the action for the 'Minimise' command.
        /// </summary>
        /// <param name="e">
        /// The event arguments that are associated with the command firing.
        /// </param>
        private void MinimiseWindow(ExecuteCommandData e)
        {
            IntPtr wParam = new IntPtr(RsWindow.MinimiseMenuItem);
            User32.SendMessage(
                this.Handle, WindowMessage.WM_SYSCOMMAND, wParam, IntPtr.Zero);
        }

        /// <summary>
        /// Removes the given style from this window and adds the given one.
        /// </summary>
        /// <param name="styleToRemove">
        /// The styles that should be removed.
        /// </param>
        /// <param name="styleToAdd">
        /// The styles that should be added in.
        /// </param>
        /// <returns>
        /// A value indicating whether the styles where changed or not.
        /// </returns>
        private bool ModifyStyle(WindowStyles styleToRemove, WindowStyles styleToAdd)
        {
            WindowStyles style = User32.GetWindowStyle(this.Handle);
            WindowStyles newStyle = (style & ~styleToRemove) | styleToAdd;
            if (newStyle == style)
            {
                return false;
            }

            User32.SetWindowStyle(this.Handle, newStyle);
            return true;
        }

        /// <summary>
        /// Removes the given ex style from this window and adds the given one.
        /// </summary>
        /// <param name="styleToRemove">
        /// The styles that should be removed.
        /// </param>
        /// <param name="styleToAdd">
        /// The styles that should be added in.
        /// </param>
        /// <returns>
        /// A value indicating whether the styles where changed or not.
        /// </returns>
        private bool ModifyStyle(WindowExStyles styleToRemove, WindowExStyles styleToAdd)
        {
            WindowExStyles style = User32.GetWindowExStyle(this.Handle);
            WindowExStyles newStyle = (style & ~styleToRemove) | styleToAdd;
            if (newStyle == style)
            {
                return false;
            }

            User32.SetWindowExStyle(this.Handle, newStyle);
            return true;
        }

        /// <summary>
        /// Performs the action for the 'Exit' command.
        /// </summary>
        /// <param name="data">
        /// The command event arguments.
        /// </param>
        private void OnExit(ExecuteCommandData data)
        {
            IRsUserInterfaceApplication app = Application.Current as IRsUserInterfaceApplication;
            if (app == null)
            {
                return;
            }

            app.OnExit(data);
        }

        /// <summary>
        /// Executes the given string, equivalent to using 'ShellExecute' api function.
        /// </summary>
        /// <param name="data">
        /// The command event arguments.
        /// </param>
        private void OnShellExecute(ExecuteCommandData<string> data)
        {
            Process.Start(new ProcessStartInfo(data.Parameter));
        }

        /// <summary>
        /// Re raises the mouse message from the windows root coordinate space to the local client
        /// coordinate space.
        /// </summary>
        /// <param name="msg">
        /// The message code.
        /// </param>
        /// <param name="longParam">
        /// The parameter describing the position.
        /// </param>
        private void ReRaiseMouseMessage(int msg, IntPtr longParam)
        {
            // The packed coordinates are signed 16-bit screen values, so positions on monitors
            // left of or above the primary one stay negative.
            POINT screenPoint = new POINT
            {
                X = RsWindow.GetLowWord(longParam.ToInt64()),
                Y = RsWindow.GetHiWord(longParam.ToInt64()),
            };

            // The offset between WM_LBUTTONDOWN (0x201) and WM_NCLBUTTONDOWN (0xA1) is 0x160, and
            // it turns each non-client message into its client equivalent. Example:
            // WM_NCRBUTTONDOWN 0xA4 becomes 0x204, which is WM_RBUTTONDOWN.
            msg = msg + (int)WindowMessage.WM_LBUTTONDOWN - (int)WindowMessage.WM_NCLBUTTONDOWN;
            // The converted point must be in client coordinates, because client mouse messages
            // expect it there.
            User32.ScreenToClient(this.Handle, ref screenPoint);
            User32.SendMessage(
                this.Handle,
                (WindowMessage)msg,
                new IntPtr(PressedMouseButtons),
                RsWindow.MakeParam(screenPoint));
        }

        /// <summary>
        /// Restores the window from its maximised state.
        /// </summary>
        /// <param name="e">
        /// The event arguments that are associated with the command firing.
        /// </param>
        private void RestoreWindow(ExecuteCommandData e)
        {
            IntPtr wParam = new IntPtr(RsWindow.RestoreMenuItem);
            User32.SendMessage(
                this.Handle, WindowMessage.WM_SYSCOMMAND, wParam, IntPtr.Zero);
        }

        /// <summary>
        /// Shows the help.
        /// </summary>
        /// <param name="e">
        /// The execute data.
        /// </param>
        private void ShowHelpFromTitleBar(ExecuteCommandData e)
        {
            // SC_CONTEXTHELP
            IntPtr wParam = new IntPtr(0xF180);
            User32.SendMessage(
                this.Handle, WindowMessage.WM_SYSCOMMAND, wParam, IntPtr.Zero);
        }

        /// <summary>
        /// Updates the clipping region using the windows size.
        /// </summary>
        /// <param name="regionChangeType">
        /// The reason why the clp region could have been changed.
        /// </param>
        private void UpdateClipRegion(RegionChangeType regionChangeType)
        {
            if (this.Handle == IntPtr.Zero)
            {
                return;
            }

            RECT bounds = User32.GetWindowNativeRect(this.Handle);
            this.UpdateClipRegion(regionChangeType, bounds);
        }

        /// <summary>
        /// Updates the clipping region using the windows size.
        /// </summary>
        /// <param name="changeType">
        /// The reason why the clp region could have been changed.
        /// </param>
        /// <param name="bounds">
        /// The windows bounds to use when creating the clipping region.
        /// </param>
        private void UpdateClipRegion(RegionChangeType changeType, RECT bounds)
        {
            if (this.Handle == IntPtr.Zero)
            {
                return;
            }

            try
            {
                WINDOWPLACEMENT placement = User32.GetWindowPlacement(this.Handle);
                WindowShowState showCmd = placement.ShowCmd;
                this.UpdateClipRegion(showCmd, changeType, bounds);
                // Recorded after the region update so the comparison above sees the state from the
                // previous update.
                this._lastWindowShowState = showCmd;
            }
            catch (Win32Exception)
            {
            }
        }

        /// <summary>
        /// Updates the clipping region using the windows size.
        /// </summary>
        /// <param name="showCmd">
        /// The current state of the window.
        /// </param>
        /// <param name="changeType">
        /// The reason why the clip region could have been changed.
        /// </param>
        /// <param name="bounds">
        /// The windows bounds to use when creating the clipping region.
        /// </param>
        private void UpdateClipRegion(WindowShowState showCmd, RegionChangeType changeType, RECT bounds)
        {
            try
            {
                if (this.Handle == IntPtr.Zero)
                {
                    return;
                }

                // Maximised windows always get the client-based region, whatever the change
                // reason.
                if (showCmd == WindowShowState.SW_SHOWMAXIMIZED)
                {
                    this.UpdateMaximisedClipRegion();
                    return;
                }

                bool execute = false;
                if (changeType == RegionChangeType.FromSize)
                {
                    execute = true;
                }
                else if (changeType == RegionChangeType.FromPropertyChange)
                {
                    execute = true;
                }
                else if (this._lastWindowShowState != showCmd)
                {
                    execute = true;
                }

                if (!execute)
                {
                    return;
                }

                Int32Rect size = new Int32Rect(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
                IntPtr region = CreateRegion(size.Width, size.Height);
                bool redraw = User32.IsWindowVisible(this.Handle);
                User32.SetWindowRgn(this.Handle, region, redraw);
            }
            catch (Win32Exception)
            {
            }
        }

        private void UpdateDepthOrderOfThisAndOwner()
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            IntPtr owner = helper.Owner;
            if (owner != IntPtr.Zero)
            {
                RsWindow.UpdateDepthOrderOfOwner(owner);
            }
        }

        /// <summary>
        /// Updates the clipping region for this window to work when the window is maximised
        /// making sure that the glow for the window shows up in the right place.
        /// </summary>
        private void UpdateMaximisedClipRegion()
        {
            Rect windowRect = User32.GetWindowRect(this.Handle);
            Rect clientRect = User32.GetClientRect(this.Handle);
            POINT clientScreenPoint = User32.ClientToScreen(this.Handle, new POINT(0, 0));
            // Moves the client rectangle from client coordinates into window-relative coordinates,
            // which is what SetWindowRgn expects. Example: a window at (-8,-8) with its client
            // area at screen (0,0) is offset by (8,8).
            clientRect.Offset(clientScreenPoint.X - windowRect.Left, clientScreenPoint.Y - windowRect.Top);

            RECT bounds = new RECT(clientRect);
            if (this._isNonClientStripVisible)
            {
                // Adds back the pixel that WmNcCalcSize took off the bottom, so the painted strip
                // stays inside the window region.
                bounds.Bottom++;
            }

            bool redraw = User32.IsWindowVisible(this.Handle);
            // After SetWindowRgn succeeds, the system owns the region handle, so it is not deleted
            // here.
            IntPtr region = Gdi32.CreateRectRgnIndirect(ref bounds);
            User32.SetWindowRgn(this.Handle, region, redraw);
        }

        /// <summary>
        /// Handles the 'WM_ACTIVATE' message.
        /// </summary>
        /// <param name="wordParam">
        /// The parameter that describes the active state.
        /// </param>
        /// <param name="longParam">
        /// The parameter that describe the windows handle to a window being activated or deactivated.
        /// </param>
        private void WmActivate(IntPtr wordParam, IntPtr longParam)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            if (helper.Owner == IntPtr.Zero)
            {
                return;
            }

            // Forwards the activation state to the owner through the registered message. Windows
            // without an owner skip this and the in-active-window update below.
            User32.SendMessage(
                helper.Owner, RsWindow.NotifyOwnerActivateCode, wordParam, longParam);
            // Passes whether the window is becoming active: zero in wParam means deactivation.
            UIEnvironment.SetInActiveWindow(this, wordParam.ToInt32() != 0);
        }

        /// <summary>
        /// Handles the 'WM_NCCALCSIZE' message.
        /// </summary>
        /// <param name="window">
        /// A pointer to the window that receives the message.
        /// </param>
        /// <param name="wordParam">
        /// The parameter that specifies whether the window procedure should return 0.
        /// </param>
        /// <param name="longParam">
        /// The parameter that contains the size and position values for the client area of the window.
        /// </param>
        private void WmNcCalcSize(IntPtr window, IntPtr wordParam, IntPtr longParam)
        {
            // Reset on every calculation so that a non-maximised window never keeps the strip flag
            // from an earlier maximised layout.
            this._isNonClientStripVisible = false;
            WINDOWPLACEMENT windowPlacement = User32.GetWindowPlacement(window);
            if (windowPlacement.ShowCmd != WindowShowState.SW_SHOWMAXIMIZED)
            {
                return;
            }

            // Read the proposed client rectangle before DefWindowProc overwrites the same buffer,
            // because its top edge is needed after the default calculation has run.
            RECT requestedClientRectangle = (RECT)Marshal.PtrToStructure(longParam, typeof(RECT));
            // Let the default procedure compute the maximised client area first. The code below
            // then adjusts only the bottom and top edges.
            User32.DefaultWindowProc(window, WindowMessage.WM_NCCALCSIZE, wordParam, longParam);
            RECT clientRectangle = (RECT)Marshal.PtrToStructure(longParam, typeof(RECT));

            MONITORINFO mi = User32.GetMonitorInfo(User32.GetMonitorFromWindow(window));
            // If the monitor rectangle equals the work area, no space is reserved on that monitor,
            // so the client area is one pixel short of the bottom. That leaves a one-pixel
            // non-client strip, which WmNcPaint fills and UpdateMaximisedClipRegion adds back to
            // the region.
            if (mi.Monitor.Height == mi.Work.Height && mi.Monitor.Width == mi.Work.Width)
            {
                this._isNonClientStripVisible = true;
                clientRectangle.Bottom--;
            }

            // The top is rebuilt from the requested rectangle plus the border height, so the
            // default caption height is dropped. Example: a requested top of -8 with a border
            // height of 8 gives a client top of 0.
            clientRectangle.Top = requestedClientRectangle.Top +
                (int)User32.GetWindowInfo(window).BorderHeight;

            // Write the result
            Marshal.StructureToPtr(clientRectangle, longParam, true);
        }

        /// <summary>
        /// Handles the 'WM_NCPAINT' message.
        /// </summary>
        /// <param name="window">
        /// The window handle.
        /// </param>
        /// <param name="wordParam">
        /// An update region of the window frame.
        /// </param>
        private void WmNcPaint(IntPtr window, IntPtr wordParam)
        {
            // Only the one-pixel strip left by WmNcCalcSize needs manual painting. In every other
            // state the chrome covers the frame.
            if (!this._isNonClientStripVisible)
            {
                return;
            }

            // A wParam of 1 means the whole frame needs painting. GetDCEx is then given no update
            // region instead of the value 1 as a handle.
            IntPtr update = wordParam == new IntPtr(1) ? IntPtr.Zero : wordParam;
            DeviceCreationFlags flags =
                DeviceCreationFlags.DCX_WINDOW |
                DeviceCreationFlags.DCX_CACHE |
                DeviceCreationFlags.DCX_CLIPCHILDREN |
                DeviceCreationFlags.DCX_CLIPSIBLINGS |
                DeviceCreationFlags.DCX_INTERSECTRGN;
            IntPtr windowDeviceContext = User32.GetDCEx(window, update, (LORVIVIO.Interop.Microsoft.Windows.DeviceCreationFlags)flags);
            if (windowDeviceContext == IntPtr.Zero)
            {
                return;
            }

            try
            {
                Color windowColor = this.NonClientFillColour;
                // GDI expects a COLORREF laid out as 0x00BBGGRR, so the channels are packed in
                // reverse order. Example: R=0x10, G=0x20, B=0x30 gives 0x00302010. Alpha is
                // ignored.
                IntPtr clientBrush = Gdi32.CreateSolidBrush(
                    (windowColor.B << 16) | (windowColor.G << 8) | windowColor.R);
                try
                {
                    Rect ncClientWindow = User32.GetWindowRect(window);
                    User32.FillRect(windowDeviceContext, ref ncClientWindow, clientBrush);
                }
                finally
                {
                    // The brush is deleted in a finally block so it is freed even if FillRect
                    // throws. The DC is released in the outer finally for the same reason.
                    Gdi32.DeleteObject(clientBrush);
                }
            }
            finally
            {
                User32.ReleaseDC(window, windowDeviceContext);
            }
        }

        /// <summary>
        /// Handles the 'WM_WINDOWPOSCHANGED' message.
        /// </summary>
        /// <param name="newPosition">
        /// The pointer to a WINDOWPOS struct that contains information about the window's new size and position.
        /// </param>
        private void WmWindowPosChanged(IntPtr newPosition)
        {
            object position = Marshal.PtrToStructure(newPosition, typeof(WINDOWPOS));
            if (!(position is WINDOWPOS))
            {
                return;
            }

            WINDOWPOS pos = (WINDOWPOS)position;
            RegionChangeType reason = RegionChangeType.None;
            // A size change takes precedence over a move when both happen in the same message.
            if ((pos.Flags & UI.Native.WindowPosFlags.SWP_NOSIZE) != UI.Native.WindowPosFlags.SWP_NOSIZE)
            {
                reason = RegionChangeType.FromSize;
            }
            else if ((pos.Flags & UI.Native.WindowPosFlags.SWP_NOMOVE) != UI.Native.WindowPosFlags.SWP_NOMOVE)
            {
                reason = RegionChangeType.FromPosition;
            }

            if (reason != RegionChangeType.None)
            {
                RECT windowRect = new RECT(pos.Left, pos.Top, pos.Left + pos.Width, pos.Top + pos.Height);
                this.UpdateClipRegion(reason, windowRect);
            }

            // Runs on every position change, even when the region is unchanged, so that an owner
            // stays directly under its owned window.
            this.UpdateDepthOrderOfThisAndOwner();
        }

        /// <summary>
        /// Handles the 'WM_WINDOWPOSCHANGING' message.
        /// </summary>
        /// <param name="newPosition">
        /// The pointer to a WINDOWPOS struct that contains information about the window's new size and position.
        /// </param>
        private void WmWindowPosChanging(IntPtr newPosition)
        {
            object position = Marshal.PtrToStructure(newPosition, typeof(WINDOWPOS));
            if (!(position is WINDOWPOS))
            {
                return;
            }

            WINDOWPOS pos = (WINDOWPOS)position;
            // Only a change that both moves and resizes the window is placed onto a screen. Pure
            // moves and pure resizes pass through untouched.
            if ((pos.Flags & UI.Native.WindowPosFlags.SWP_NOSIZE) != 0)
            {
                return;
            }

            if ((pos.Flags & UI.Native.WindowPosFlags.SWP_NOMOVE) != 0)
            {
                return;
            }

            // Zero or negative sizes are left alone, since no screen position can be worked out
            // for them.
            if (pos.Width <= 0 || pos.Height <= 0)
            {
                return;
            }

            // The on-screen position is worked out in logical units and converted back to device
            // units, because WINDOWPOS holds device pixels.
            Screen currentScreen = new Screen(
                DpiHelper.DeviceToLogicalUnits(new Rect(pos.Left, pos.Top, pos.Width, pos.Height)),
                User32.GetCursorPos());
            Rect onScreen = currentScreen.OnScreenPosition;
            onScreen = DpiHelper.LogicalToDeviceUnits(onScreen);
            pos.Left = (int)onScreen.X;
            pos.Top = (int)onScreen.Y;

            // Writing the structure back into lParam is what makes the adjusted position take
            // effect.
            Marshal.StructureToPtr(pos, newPosition, true);
        }

        /// <summary>
        /// Handles the 'WM_SIZE' message.
        /// </summary>
        /// <param name="wParam">
        /// The parameter that determines what the new size is.
        /// </param>
        private void WmSize(IntPtr wParam)
        {
            // SIZE_MAXIMIZED
            UIEnvironment.SetInMaximizedWindow(this, wParam.ToInt32() == 2);
        }

        /// <summary>
        /// Handles the 'WM_SHOWWINDOW' message.
        /// </summary>
        /// <param name="window">
        /// The window handle of the window that made this method run.
        /// </param>
        /// <param name="wParam">
        /// The parameter that determines whether the window is being shown.
        /// </param>
        private void WmShow(IntPtr window, IntPtr wParam)
        {
            // A wParam of 1 means the window is being shown. Hide notifications are ignored.
            if (wParam.ToInt32() == 1)
            {
                UIEnvironment.Current.OnWindowShown(this, window);
            }
        }

        /// <summary>
        /// Handles the WM_NCDESTROY message.
        /// </summary>
        private void WmNcDestroy()
        {
            UIEnvironment.Current.OnWindowDestroyed(this);
        }
        #endregion Methods

        #region Classes
        /// <summary>
        /// Defines the chrome border that will be used by the window to give the user the feeling of
        /// the glow effect telling them whether the window is currently active or not.
        /// </summary>
        /// <seealso cref="LORVIVIO.Editor.UI.Controls.Primitives.RsWindowChromeBorder" />
        private class ChromeBorder : RsWindowChromeBorder
        {
            /// <summary>
            /// The window that this window chrome is for.
            /// </summary>
            private readonly RsWindow _window;

            /// <summary>
            /// Initialises a new instance of the <see cref="ChromeBorder"/> class.
            /// </summary>
            /// <param name="window">The window.</param>
            public ChromeBorder(RsWindow window)
            {
                this._window = window;
            }

            /// <inheritdoc/>
            protected override bool ShouldShowGlow
            {
                get { return this._window.ShouldShowGlow; }
            }
        }

        /// <summary>
        /// Enumerates the list of reasons that the region might change.
        /// </summary>
        private enum RegionChangeType
        {
            /// <summary>
            /// There is not region to change.
            /// </summary>
            None,
            
            /// <summary>
            /// The only change was to the size.
            /// </summary>
            FromSize,
            
            /// <summary>
            /// The only change was to the position.
            /// </summary>
            FromPosition,
            
            /// <summary>
            /// There has been a change in a property that changes the chrome.
            /// </summary>
            FromPropertyChange
        }
        #endregion
    } // LORVIVIO.Editor.Controls.RsWindow {Class}
} // LORVIVIO.Editor.Controls {Namespace}
