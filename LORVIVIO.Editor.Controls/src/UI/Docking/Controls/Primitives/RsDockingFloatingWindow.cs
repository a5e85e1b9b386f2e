using System;
using System.Windows;
using System.Windows.Threading;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Controls.Actions;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Native;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Defines the base class that all floating windows inherit from.
    /// </summary>
    internal class RsDockingFloatingWindow : RsChromelessWindow
    {
        #region Fields

        /// <summary>
        /// Identifies the <see cref="HideTitleBar"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideTitleBarProperty;

        /// <summary>
        /// Identifies the <see cref="HideTitleBar"/> dependency property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsDockingFloatingWindow, bool> _hideTitleBar;

        /// <summary>
        /// A value indicating whether the content has been rendered for the first time.
        /// </summary>
        private bool _contentRendered;

        /// <summary>
        /// The service that is currently running to manage the drag of the window.
        /// </summary>
        private DragService _dragService;

        /// <summary>
        /// A value indicating whether a size move is to occur once the content has rendered.
        /// This is only one once. After the window is shown the enter size move is triggered.
        /// </summary>
        private bool _enterSizeMoveOnContentRendered;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes static members of the
        /// <see cref="RsDockingFloatingWindow"/> class.
        /// </summary>
        static RsDockingFloatingWindow()
        {
            // The DependencyProperty helper has to be initialised before its Property is read and
            // published.
            _hideTitleBar.Initialise(nameof(HideTitleBar));
            HideTitleBarProperty = _hideTitleBar.Property;

            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsDockingFloatingWindow>();
            // Floating windows default to collapsible, unlike the default value of the attached
            // property.
            DockingProperties.CanCollapseProperty.OverrideMetadata<RsDockingFloatingWindow, bool>(true);
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="RsDockingFloatingWindow"/> class.
        /// </summary>
        public RsDockingFloatingWindow()
        {
            CloseWindowAction.Bind(this);
            MaximizeWindowAction.Bind(this);
            MinimizeWindowAction.Bind(this);
            RestoreWindowAction.Bind(this);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the title bar is hidden.
        /// </summary>
        public bool HideTitleBar
        {
            get { return _hideTitleBar.GetValue(this); }
            set { _hideTitleBar.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the window manager that manages this window.
        /// </summary>
        public DockingWindowManager WindowManager { get; set; }

        /// <summary>
        /// Gets or sets the anchor the window should round the mouse with.
        /// </summary>
        internal FloatingMouseAnchor Anchor { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Enters size move mode for the window.
        /// </summary>
        public void EnterSizeMove()
        {
            // Before the first render there is nothing on screen to drag, so the request is stored
            // and run from OnContentRendered.
            if (this._contentRendered)
            {
                this.InvokeEnterSizeMode();
            }
            else
            {
                this._enterSizeMoveOnContentRendered = true;
            }
        }

        /// <summary>
        /// Updates the visibility of the window to match the visibility of its content.
        /// </summary>
        internal void RefreshIsHiddenState()
        {
            if (this.Content is UIElement element)
            {
                // The window follows its content's visibility, so collapsing the content also
                // hides the window.
                this.Visibility = element.Visibility;
            }
            else
            {
                this.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Intercepts the specified window message.
        /// </summary>
        /// <param name="hWnd">
        /// The handle to the window procedure that received the message.
        /// </param>
        /// <param name="msg">
        /// The message identifier that has been sent to the window procedure.
        /// </param>
        /// <param name="wParam">
        /// Additional message information.
        /// </param>
        /// <param name="lParam">
        /// Additional message information.
        /// </param>
        /// <param name="handled">A reference the whether this message has been handled.</param>
        /// <returns>
        /// A reference to a value that is specific to the particular message and depends
        /// on the particular message sent.
        /// </returns>
        protected override IntPtr MessageHook(
            IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            HandledWindowMessage message = (HandledWindowMessage)msg;
            // Moving and exit-size-move are handled here and return without reaching the base
            // hook, and handled is left unchanged.
            if (message == HandledWindowMessage.WM_MOVING)
            {
                return this.HandleWindowMovingEvent();
            }
            else if (message == HandledWindowMessage.WM_EXITSIZEMOVE)
            {
                return this.HandleWindowExitSizeMoveEvent();
            }

            return base.MessageHook(hWnd, msg, wParam, lParam, ref handled);
        }

        /// <summary>
        /// Called when the value of the <see cref="Window.Content"/> property changes.
        /// </summary>
        /// <param name="oldContent">
        /// The old value of the <see cref="Window.Content"/> property.
        /// </param>
        /// <param name="newContent">
        /// The new value of the <see cref="Window.Content"/> property.
        /// </param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            RsViewGroupControl oldGroup = oldContent as RsViewGroupControl;
            RsViewGroupControl newGroup = newContent as RsViewGroupControl;

            if (oldGroup != null)
            {
                oldGroup.ShowWindowTitleBar = false;
            }

            if (newGroup != null)
            {
                newGroup.ShowWindowTitleBar = true;
            }

            // The window's own title bar is hidden exactly when the content is a group, which then
            // draws its own title bar instead.
            this.HideTitleBar = newGroup != null;
            base.OnContentChanged(oldContent, newContent);
        }

        /// <summary>
        /// Called when the content under the window has been rendered.
        /// </summary>
        /// <param name="e">
        /// An <see cref="EventArgs" /> that contains the event data.
        /// </param>
        protected override void OnContentRendered(EventArgs e)
        {
            // The flag is set before any stored size move request is started, so any later
            // EnterSizeMove call starts the size move at once.
            this._contentRendered = true;
            base.OnContentRendered(e);

            if (this._enterSizeMoveOnContentRendered)
            {
                this._enterSizeMoveOnContentRendered = false;
                this.InvokeEnterSizeMode();
            }

            if (this.Anchor != null)
            {
                // The window is positioned so that the anchor point sits under the cursor; the
                // anchor is applied once and then cleared.
                POINT cursor = NativeMethods.GetCursorPos();
                double dpiScale = this.GetInverseDpiScale();

                Point location = this.Anchor.GetLocation(this);
                // The cursor is in device pixels and is scaled to units; for example, at 125%
                // scaling with the cursor at 500 and the anchor at 100, Top becomes 500 × 0.8 -
                // 100 = 300.
                this.Top = (cursor.Y * dpiScale) - location.Y;
                this.Left = (cursor.X * dpiScale) - location.X;
                this.Anchor = null;
            }
        }

        /// <summary>
        /// Enters the size mode on the specific window.
        /// </summary>
        private void EnterSizeMoveCore()
        {
            POINT cursor = NativeMethods.GetCursorPos();
            // The cursor position is packed into lParam with x in the low 16 bits and y in the
            // high 16 bits, so that Windows handles it as a press on the caption.
            int loword = (cursor.X & 0xffff);
            int hiword = (cursor.Y << 16);

            IntPtr lparam = new IntPtr(loword | hiword);
            IntPtr wparam = new IntPtr((int)WindowHitTestValues.HTCAPTION);

            // Sending this message with a caption hit-test code starts the system's modal move
            // loop, which is what produces the moving and exit-size-move messages.
            NativeMethods.SendMessage(this.Handle, 0x00A1, wparam, lparam);
        }

        /// <summary>
        /// The enter size move when activated delegate.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments that are being passed.</param>
        private void EnterSizeMoveOnActivated(object sender, EventArgs e)
        {
            ((RsChromelessWindow)sender).Activated -= this.EnterSizeMoveOnActivated;
            // This runs through EnterSizeMove again, so the window must be active before the drag
            // begins.
            this.EnterSizeMove();
        }

        /// <summary>
        /// Enters the size move operation on the window once activated.
        /// </summary>
        private void EnterSizeMoveWhenActivated()
        {
            // The drag starts only once the window is active; otherwise it waits for the next
            // Activated event.
            if (!this.IsActive)
            {
                this.Activated += this.EnterSizeMoveOnActivated;
            }
            else
            {
                this.EnterSizeMoveCore();
            }
        }

        /// <summary>
        /// Handles the exiting size move event for the current window.
        /// </summary>
        /// <returns>
        /// Always returns zero.
        /// </returns>
        private IntPtr HandleWindowExitSizeMoveEvent()
        {
            // Releasing the window ends the drag: a drop is attempted once and the service is
            // discarded, so the next move builds a new one.
            if (this._dragService != null)
            {
                this._dragService.AttemptDropAndAbort();
                this._dragService = null;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the moving event for the current window.
        /// </summary>
        /// <returns>
        /// Always returns zero.
        /// </returns>
        private IntPtr HandleWindowMovingEvent()
        {
            if (this.Content is RsViewGroupControl group)
            {
                // A drag service is built lazily on the first move of a window that holds a group,
                // taking a snapshot of the targets at that moment.
                if (this._dragService == null)
                {
                    this._dragService = new DragService(this, group, this.WindowManager);
                }

                this._dragService.UpdateDragPosition();
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Invokes the start of the enter size mode operation for the window.
        /// </summary>
        private void InvokeEnterSizeMode()
        {
            Action action = this.EnterSizeMoveWhenActivated;
            // Render priority defers the start of the drag until layout and rendering that are
            // already queued have run.
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.Render);
        }

        #endregion Methods

        #region Enum

        /// <summary>
        /// An enum listing the window messages this window is interested in.
        /// </summary>
        private enum HandledWindowMessage : uint
        {
            WM_MOVING = 0x0216,
            WM_EXITSIZEMOVE = 0x0232,
        }

        #endregion Enum
    }
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives
