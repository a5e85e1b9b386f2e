namespace LORVIVIO.Model.Common.Report
{
    /// <summary>
    /// Carries one progress update with a fraction and a message.
    /// </summary>
    public class ReportProgressEventArgs : System.EventArgs
    {
        /// <summary>
        /// The current progress value (this should between 0.0f and 1.0f).
        /// </summary>
        public float Progress { get; private set; }

        /// <summary>
        /// The current progress message string.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Initialises and new instance of the <see cref="ReportProgressEventArgs"/> class
        /// with the specified progress value and message.
        /// </summary>
        public ReportProgressEventArgs(float progress, string message)
            : base()
        {
            // The value is stored without clamping, so values outside 0 to 1 pass through.
            this.Progress = progress;
            this.Message = message;
        }
    } // ReportProgressEventArgs Class
} // LORVIVIO.Model.Common.Report namespace
