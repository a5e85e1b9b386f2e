using LORVIVIO.Base.Logging;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// When implemented by an application service shows message boxes to the user.
    /// </summary>
    public interface IMessageBoxService
    {
        /// <summary>
        /// Shows a message box with the specified text.
        /// </summary>
        void Show(string message);

        /// <summary>
        /// Shows a message box with the specified text, caption, buttons and image.
        /// </summary>
        System.Windows.MessageBoxResult Show(string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon);

        /// <summary>
        /// Shows the standard error message box with the specified text and caption.
        /// </summary>
        void ShowStandardErrorBox(string message, string caption);
    } // LORVIVIO.Editor.IMessageBoxService {Interface}

    /// <summary>
    /// When implemented by an application service gives the application's log.
    /// </summary>
    public interface ILoggingService
    {
        /// <summary>
        /// Gets the application's log.
        /// </summary>
        ILog Log { get; }
    } // LORVIVIO.Editor.ILoggingService {Interface}
} // LORVIVIO.Editor {Namespace}
