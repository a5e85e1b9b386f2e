using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// An icon in the notification area of the taskbar, showing the application's icon with
    /// <see cref="ToolTipText"/> as its tool tip, opening its context menu on a right
    /// click and calling <see cref="OnDoubleClick"/> on a double click. The icon is added when
    /// the element is created and removed when the application exits or the element is disposed.
    /// </summary>
    public class RsTaskbarIcon : FrameworkElement, IDisposable
    {
        #region Constants
        /// <summary>
        /// The message the shell sends to the icon's window for mouse events on the icon.
        /// </summary>
        private const int CallbackMessage = 0x8000 + 1;

        /// <summary>
        /// The mouse message of a right button release.
        /// </summary>
        private const int RightButtonUp = 0x0205;

        /// <summary>
        /// The mouse message of a left button double click.
        /// </summary>
        private const int LeftButtonDoubleClick = 0x0203;

        /// <summary>
        /// The flags that say the message, icon and tip fields are set.
        /// </summary>
        private const uint MessageIconTipFlags = 0x1 | 0x2 | 0x4;

        /// <summary>
        /// The id of the stock application icon.
        /// </summary>
        private static readonly IntPtr ApplicationIconId = new IntPtr(32512);
        #endregion // Constants

        #region Fields
        /// <summary>
        /// Identifies the <see cref="ToolTipText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register(
                "ToolTipText",
                typeof(string),
                typeof(RsTaskbarIcon),
                new FrameworkPropertyMetadata(String.Empty, OnToolTipTextChanged));

        /// <summary>
        /// The hidden window that receives the icon's mouse messages.
        /// </summary>
        private HwndSource _messageWindow;

        /// <summary>
        /// The data that identifies the icon to the shell.
        /// </summary>
        private NOTIFYICONDATA _data;

        /// <summary>
        /// A value indicating whether the icon has been added to the notification area.
        /// </summary>
        private bool _added;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsTaskbarIcon"/> class and adds the
        /// icon to the notification area.
        /// </summary>
        public RsTaskbarIcon()
        {
            HwndSourceParameters parameters = new HwndSourceParameters("RsTaskbarIcon")
            {
                Width = 0,
                Height = 0,
                WindowStyle = 0,
                ParentWindow = new IntPtr(-3),
            };
            this._messageWindow = new HwndSource(parameters);
            this._messageWindow.AddHook(this.OnMessage);

            this._data = new NOTIFYICONDATA
            {
                cbSize = (uint)Marshal.SizeOf(typeof(NOTIFYICONDATA)),
                hWnd = this._messageWindow.Handle,
                uID = 1,
                uFlags = MessageIconTipFlags,
                uCallbackMessage = CallbackMessage,
                hIcon = LoadIcon(IntPtr.Zero, ApplicationIconId),
                szTip = String.Empty,
            };
            this._added = Shell32.NotifyIcon(NotifyIconMessage.Add, ref this._data);

            if (Application.Current != null)
            {
                Application.Current.Exit += (sender, e) => this.Dispose();
            }
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the tool tip of the icon; the shell shows at most 127 characters.
        /// </summary>
        public string ToolTipText
        {
            get { return (string)this.GetValue(ToolTipTextProperty); }
            set { this.SetValue(ToolTipTextProperty, value); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Removes the icon from the notification area.
        /// </summary>
        public void Dispose()
        {
            if (this._added)
            {
                Shell32.NotifyIcon(NotifyIconMessage.Delete, ref this._data);
                this._added = false;
            }

            if (this._messageWindow != null)
            {
                this._messageWindow.RemoveHook(this.OnMessage);
                this._messageWindow.Dispose();
                this._messageWindow = null;
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr LoadIcon(IntPtr instance, IntPtr iconName);

        /// <summary>
        /// Sends the new tool tip to the shell.
        /// </summary>
        private static void OnToolTipTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RsTaskbarIcon icon = (RsTaskbarIcon)d;
            string text = (string)e.NewValue ?? String.Empty;
            icon._data.szTip = text.Length > 127 ? text.Substring(0, 127) : text;
            if (icon._added)
            {
                Shell32.NotifyIcon(NotifyIconMessage.Modify, ref icon._data);
            }
        }

        /// <summary>
        /// Called when the icon is double clicked.
        /// </summary>
        protected virtual void OnDoubleClick()
        {
        }

        /// <summary>
        /// Opens the context menu at the mouse when the icon is right clicked, and calls
        /// <see cref="OnDoubleClick"/> when it is double clicked.
        /// </summary>
        private IntPtr OnMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == CallbackMessage && (lParam.ToInt64() & 0xFFFF) == RightButtonUp && this.ContextMenu != null)
            {
                this.ContextMenu.Placement = PlacementMode.MousePoint;
                this.ContextMenu.IsOpen = true;
                handled = true;
            }
            else if (msg == CallbackMessage && (lParam.ToInt64() & 0xFFFF) == LeftButtonDoubleClick)
            {
                this.OnDoubleClick();
                handled = true;
            }

            return IntPtr.Zero;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsTaskbarIcon {Class}
} // LORVIVIO.Editor.Controls {Namespace}
