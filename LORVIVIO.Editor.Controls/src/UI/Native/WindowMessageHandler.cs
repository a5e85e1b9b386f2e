using System;
using System.Windows;
using System.Windows.Interop;

namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// Provides the basic behaviour allowing a message pate to be created attached onto the windows
    /// message pump that can handle messages before the <see cref="Window"/> itself. This is useful
    /// for the situation when the <see cref="Window"/> needs to handle a message that it normally
    /// wouldn't forward onto it's own message handling.
    /// </summary>
    public abstract class WindowMessageHandler
    {
        #region Private Constants

        /// <summary>
        /// The message code for the window destory message.
        /// </summary>
        private const int WM_DESTROY = 0x0002;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="WindowMessageHandler"/> class.
        /// </summary>
        /// <param name="window">
        /// The window whose messages we want to intercept.
        /// </param>
        protected WindowMessageHandler(Window window)
        {
            // Window must be set before InitialiseSource, because both the source lookup and the
            // source-changed handler registration use it.
            this.Window = window;
            this.InitialiseSource();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the window source being affected by this instance.
        /// </summary>
        public HwndSource Source { get; private set; }

        /// <summary>
        /// Gets the window which is currently being managed by this instance.
        /// </summary>
        public Window Window { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// A convenience method that breaks the connection between this class and the window
        /// so that the window no longer receives special message treatment.
        /// </summary>
        protected void DisconnectFromWindow()
        {
            // The hook is removed through Source, so this must run before Clear nulls Source; the
            // other order would leave FilterMessage attached to the window.
            this.RemoveHooksToHwndSource();
            if (this.Window != null)
            {
                PresentationSource.RemoveSourceChangedHandler(
                    this.Window, this.OnPresentationSourceChanged);
            }

            this.Clear();
        }

        /// <summary>
        /// Overridden by derived classes to intercept messages being sent to the window that would
        /// normally not appear as <see cref="Window"/> is unable to handle it.
        /// </summary>
        /// <param name="hwnd">
        /// The handle to the window that the message was sent to.
        /// </param>
        /// <param name="msg">
        /// The message that is being processed.
        /// </param>
        /// <param name="wParam">
        /// Additional message-specific information.
        /// </param>
        /// <param name="lParam">
        /// Additional message-specific information.
        /// </param>
        /// <param name="handled">
        /// Indicates whether the message was handled. Set to true if the message was handled;
        /// otherwise, false.
        /// </param>
        /// <returns>
        /// The result of processing the message, which depends on the message; zero by default.
        /// </returns>
        protected virtual IntPtr FilterMessageOverride(
            IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Leaving handled untouched lets the window process the message as normal.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Overridden by derived classes to react to a <see cref="Source"/> being set. They
        /// shouldn't normally react unless a new source is set as unlikely this will happen
        /// during the developers lifetime.
        /// </summary>
        protected virtual void OnHwndSourceSet()
        {
        }

        /// <summary>
        /// Overridden by derived classes to react to the window being destroyed.
        /// </summary>
        /// <returns>
        /// Zero if the message was processed.
        /// </returns>
        protected virtual IntPtr OnWindowDestoryedOverride()
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Connects our custom message pump filter to the source.
        /// </summary>
        private void AddHooksToHwndSource()
        {
            // FilterMessage will now run for every message sent to the window, ahead of the
            // window's own handling.
            this.Source.AddHook(this.FilterMessage);
        }

        /// <summary>
        /// Clears all the settings currently in this instance so it no longer
        /// has access to the source or the window,
        /// </summary>
        private void Clear()
        {
            this.Window = null;
            if (this.Source != null)
            {
                this.Source = null;
            }
        }

        /// <summary>
        /// The method that is called by the window to let us pre-process a message before the
        /// window has a chance to handle it.
        /// </summary>
        /// <param name="hwnd">
        /// The handle to the window that the message was sent to.
        /// </param>
        /// <param name="msg">
        /// The message that is being processed.
        /// </param>
        /// <param name="wParam">
        /// Additional message-specific information.
        /// </param>
        /// <param name="lParam">
        /// Additional message-specific information.
        /// </param>
        /// <param name="handled">
        /// A value that indicates whether the message was handled. Set the value to true if the
        /// message was handled; otherwise, false.
        /// </param>
        /// <returns>
        /// The result of processing the message, which depends on the message.
        /// </returns>
        private IntPtr FilterMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_DESTROY is never passed to FilterMessageOverride; derived classes see it only
            // through OnWindowDestoryedOverride. handled is not set, so the window still processes
            // the message.
            if (msg == WM_DESTROY)
            {
                return this.HandleDestoryMessage();
            }

            return this.FilterMessageOverride(hwnd, msg, wParam, lParam, ref handled);
        }

        /// <summary>
        /// Handles the destroy message by ensuring have all hooks and references cleared.
        /// </summary>
        /// <returns>
        /// The resultant handle from the derived class.
        /// </returns>
        private IntPtr HandleDestoryMessage()
        {
            // By the time OnWindowDestoryedOverride runs, both Window and Source are already null,
            // so overrides cannot reach them.
            this.RemoveHooksToHwndSource();
            this.Clear();
            return this.OnWindowDestoryedOverride();
        }

        /// <summary>
        /// Initialises the source if possible or sets up a handler so that it will be set
        /// later on.
        /// </summary>
        private void InitialiseSource()
        {
            // FromVisual returns null while the window has no presentation source yet, for example
            // before it is shown; the source-changed handler below covers that case.
            PresentationSource visualSource =
                PresentationSource.FromVisual(this.Window) as PresentationSource;
            // A presentation source that is not an HwndSource gives null here, so no hook is
            // attached.
            HwndSource source = visualSource as HwndSource;
            this.SetHwndSource(source);

            // The handler is registered only when no source was found now; with a source already
            // present, no later source change is tracked.
            if (this.Source == null)
            {
                PresentationSource.AddSourceChangedHandler(
                    this.Window, this.OnPresentationSourceChanged);
            }
        }

        /// <summary>
        /// The event handler for the presentation source changed event that is used to initialise
        /// the <see cref="Source"/> if it is due to become available.
        /// </summary>
        /// <param name="sender">
        /// The sender of this event.
        /// </param>
        /// <param name="args">
        /// The arguments provided by the event.
        /// </param>
        private void OnPresentationSourceChanged(object sender, SourceChangedEventArgs args)
        {
            // A change to no source, or to a source that is not an HwndSource, sets Source to null
            // and keeps this handler registered.
            PresentationSource visualSource =
                args.NewSource as PresentationSource;
            HwndSource source = visualSource as HwndSource;
            this.SetHwndSource(source);

            // The handler is removed only once a usable HwndSource has been hooked, so it fires at
            // most until the first successful attach.
            if (this.Source != null)
            {
                PresentationSource.RemoveSourceChangedHandler(
                    this.Window, this.OnPresentationSourceChanged);
            }
        }

        /// <summary>
        /// Disconnect our custom message pump filter from the <see cref="Source"/>.
        /// </summary>
        private void RemoveHooksToHwndSource()
        {
            this.Source?.RemoveHook(this.FilterMessage);
        }

        /// <summary>
        /// Sets the window source to the specified value.
        /// </summary>
        /// <param name="source">
        /// The source to set to.
        /// </param>
        private void SetHwndSource(HwndSource source)
        {
            // Every non-null source passed here gets its own hook. OnHwndSourceSet runs after the
            // hook is added, so overrides can rely on Source being non-null.
            this.Source = source;
            if (this.Source != null)
            {
                this.AddHooksToHwndSource();

                // Take the opportunity to change some state based on it's value.
                this.OnHwndSourceSet();
            }
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Native
