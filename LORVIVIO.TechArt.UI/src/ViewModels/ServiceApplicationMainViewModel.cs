namespace LORVIVIO.TechArt.UI.ViewModels
{
    /// <summary>
    /// The main window state of a service application: its log, status strings and the pending
    /// shutdown or restart request.
    /// </summary>
    public class ServiceApplicationMainViewModel : MainViewModelBase
    {
        #region Fields
        private bool _alwaysOnTop;
        private string _statusStringLeft;
        private string _statusStringRight;
        private bool _shutdownRequested;
        private bool _forceShutdownRequested;
        private bool _restartRequested;
        private string _shutdownRequestReason;
        #endregion

        #region Properties
        /// <summary>
        /// The service's log.
        /// </summary>
        public LogViewModel LogViewModel { get; } = new LogViewModel();

        /// <summary>
        /// Whether the window stays above other windows.
        /// </summary>
        public bool AlwaysOnTop { get => this._alwaysOnTop; set => this.SetProperty(ref this._alwaysOnTop, value); }

        /// <summary>
        /// The text at the left of the status bar.
        /// </summary>
        public string StatusStringLeft { get => this._statusStringLeft; set => this.SetProperty(ref this._statusStringLeft, value); }

        /// <summary>
        /// The text at the right of the status bar.
        /// </summary>
        public string StatusStringRight { get => this._statusStringRight; set => this.SetProperty(ref this._statusStringRight, value); }

        /// <summary>
        /// Set when the service is to stop once its current processing is done.
        /// </summary>
        public bool ShutdownRequested { get => this._shutdownRequested; set => this.SetProperty(ref this._shutdownRequested, value); }

        /// <summary>
        /// Set when the service is to stop at once.
        /// </summary>
        public bool ForceShutdownRequested { get => this._forceShutdownRequested; set => this.SetProperty(ref this._forceShutdownRequested, value); }

        /// <summary>
        /// Set when the service is to restart once its current processing is done.
        /// </summary>
        public bool RestartRequested { get => this._restartRequested; set => this.SetProperty(ref this._restartRequested, value); }

        /// <summary>
        /// Why the shutdown was requested.
        /// </summary>
        public string ShutdownRequestReason { get => this._shutdownRequestReason; set => this.SetProperty(ref this._shutdownRequestReason, value); }
        #endregion
    }
}
