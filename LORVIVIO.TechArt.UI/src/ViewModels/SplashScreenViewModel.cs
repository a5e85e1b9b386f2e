using System.Windows;

namespace LORVIVIO.TechArt.UI.ViewModels
{
    /// <summary>
    /// The state of a launcher's splash screen: what is launched, its progress and log, and the
    /// user's cancel or options request.
    /// </summary>
    public class SplashScreenViewModel : ViewModelBase
    {
        #region Fields
        private string _applicationDeveloper;
        private string _applicationTitle;
        private string _applicationMajorVersionTitle;
        private string _applicationMinorVersionTitle;
        private string _applicationProfileTitle;
        private string _projectName;
        private bool _canCancel = true;
        private bool _cancelRequested;
        private bool _optionsRequested;
        private bool _progressIndeterminate = true;
        private string _progressMessage;
        private double _progressValue;
        private GridLength _logViewHeight = new GridLength(0);
        #endregion

        #region Properties
        /// <summary>
        /// The log shown on the splash screen.
        /// </summary>
        public LogViewModel LogViewModel { get; } = new LogViewModel();

        /// <summary>
        /// The maker of the application launched.
        /// </summary>
        public string ApplicationDeveloper { get => this._applicationDeveloper; set => this.SetProperty(ref this._applicationDeveloper, value); }

        /// <summary>
        /// The name of the application launched.
        /// </summary>
        public string ApplicationTitle { get => this._applicationTitle; set => this.SetProperty(ref this._applicationTitle, value); }

        /// <summary>
        /// The major build launched.
        /// </summary>
        public string ApplicationMajorVersionTitle { get => this._applicationMajorVersionTitle; set => this.SetProperty(ref this._applicationMajorVersionTitle, value); }

        /// <summary>
        /// The minor build launched.
        /// </summary>
        public string ApplicationMinorVersionTitle { get => this._applicationMinorVersionTitle; set => this.SetProperty(ref this._applicationMinorVersionTitle, value); }

        /// <summary>
        /// The profile launched.
        /// </summary>
        public string ApplicationProfileTitle { get => this._applicationProfileTitle; set => this.SetProperty(ref this._applicationProfileTitle, value); }

        /// <summary>
        /// The project the application is launched for.
        /// </summary>
        public string ProjectName { get => this._projectName; set => this.SetProperty(ref this._projectName, value); }

        /// <summary>
        /// Whether the cancel and options buttons are enabled.
        /// </summary>
        public bool CanCancel { get => this._canCancel; set => this.SetProperty(ref this._canCancel, value); }

        /// <summary>
        /// Set when the user pressed cancel.
        /// </summary>
        public bool CancelRequested { get => this._cancelRequested; set => this.SetProperty(ref this._cancelRequested, value); }

        /// <summary>
        /// Set when the user pressed options.
        /// </summary>
        public bool OptionsRequested { get => this._optionsRequested; set => this.SetProperty(ref this._optionsRequested, value); }

        /// <summary>
        /// Whether the progress has no known value.
        /// </summary>
        public bool ProgressIndeterminate { get => this._progressIndeterminate; set => this.SetProperty(ref this._progressIndeterminate, value); }

        /// <summary>
        /// The current step.
        /// </summary>
        public string ProgressMessage { get => this._progressMessage; set => this.SetProperty(ref this._progressMessage, value); }

        /// <summary>
        /// The progress percentage.
        /// </summary>
        public double ProgressValue { get => this._progressValue; set => this.SetProperty(ref this._progressValue, value); }

        /// <summary>
        /// The height of the log row; nothing until the log is to be shown.
        /// </summary>
        public GridLength LogViewHeight { get => this._logViewHeight; set => this.SetProperty(ref this._logViewHeight, value); }
        #endregion
    }
}
