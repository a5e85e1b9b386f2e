using System.Windows.Media;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Properties the status bar service sets to drive the status text, the progress bar and their
    /// visibility.
    /// </summary>
    public interface IStatusBarServiceTarget
    {
        /// <summary>
        /// Gets or sets the percentage of the progress bar that is filled (i.e. 0.5 is half way full)
        /// </summary>
        double Value { get; set; }

        /// <summary>
        /// When true the progress bar animates without showing Value.
        /// </summary>
        bool ProgressBarIsIndeterminate { get; set; }

        bool ShowProgressBar { get; set; }

        bool ShowStatusBar { get; set; }

        bool ShowProgressText { get; set; }

        Brush StatusBarColor { get; set; }

        object StatusContent { get; set; }

        string StatusText { get; set; }

        string ProgressText { get; set; }

        bool ShowStatusText { get; set; }
    }
}
