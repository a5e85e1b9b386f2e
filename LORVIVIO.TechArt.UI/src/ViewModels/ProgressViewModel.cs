using System;

namespace LORVIVIO.TechArt.UI.ViewModels
{
    /// <summary>
    /// The state shown by a progress window: title, message, value and whether it can be
    /// cancelled.
    /// </summary>
    public class ProgressViewModel : ViewModelBase
    {
        #region Fields
        private bool _canCancel;
        private bool _cancelRequested;
        private bool _isIndeterminate;
        private string _message;
        private string _title;
        private double _value;
        #endregion

        #region Properties
        /// <summary>
        /// Whether the cancel button is enabled.
        /// </summary>
        public bool CanCancel { get => this._canCancel; set => this.SetProperty(ref this._canCancel, value); }

        /// <summary>
        /// Set once the user asked to cancel.
        /// </summary>
        public bool CancelRequested { get => this._cancelRequested; set => this.SetProperty(ref this._cancelRequested, value); }

        /// <summary>
        /// Whether the progress has no known value.
        /// </summary>
        public bool IsIndeterminate { get => this._isIndeterminate; set => this.SetProperty(ref this._isIndeterminate, value); }

        /// <summary>
        /// The message under the progress bar.
        /// </summary>
        public string Message { get => this._message; set => this.SetProperty(ref this._message, value); }

        /// <summary>
        /// The window title.
        /// </summary>
        public string Title { get => this._title; set => this.SetProperty(ref this._title, value); }

        /// <summary>
        /// The progress percentage.
        /// </summary>
        public double Value { get => this._value; set => this.SetProperty(ref this._value, value); }
        #endregion
    }
}
