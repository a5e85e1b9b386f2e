using System;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a <see cref="IActionExceptionHandler"/> that can be used to log the exception
    /// and display the details in a message box.
    /// </summary>
    public class LogAndMessageActionExceptionHandler : IActionExceptionHandler
    {
        #region Fields
        /// <summary>
        /// The name of the action that this object is the exception handler for.
        /// </summary>
        private readonly string _actionName;

        /// <summary>
        /// The private typed service provider used to find the various services that
        /// can be used to find a way of logging and reporting exceptions.
        /// </summary>
        private readonly LORVIVIO.Base.ITypedServiceProvider _typedServiceProvider;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a flag indicating whether the exception should be logged as a warning.
        /// </summary>
        public bool LogExceptionAsWarning { get; set; } = true;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LogAndMessageActionExceptionHandler"/> class.
        /// </summary>
        /// <param name="typedServiceProvider">
        /// The typed service provider used to find the various services that can be used to find a way of logging and reporting exceptions.
        /// </param>
        /// <param name="actionName">The name of the action that this object is being the exception handler for.</param>
        public LogAndMessageActionExceptionHandler(LORVIVIO.Base.ITypedServiceProvider typedServiceProvider, string actionName)
        {
            if (typedServiceProvider == null)
            {
                throw new ArgumentNullException("typedServiceProvider");
            }

            if (actionName == null)
            {
                throw new ArgumentNullException("actionName");
            }

            _typedServiceProvider = typedServiceProvider;
            _actionName = actionName;

            // Defaults capture the action name; each formatter can be replaced after construction.
            LogExceptionMessageFormatter = (ex) => "Exception occurred for action '" + _actionName + "'";
            MessageBoxMessageFormatter = (ex) =>
                "Something went wrong trying to execute action '" + _actionName + "': " + ex.GetBaseException().Message;
            MessageBoxCaptionFormatter = (ex) => "Problem performing '" + _actionName + "' action";
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the formatter that can be used to format the log exception message that will be used.
        /// </summary>
        public Func<Exception, string> LogExceptionMessageFormatter { get; set; }

        /// <summary>
        /// Gets or sets the formatter that can be used to format the message that is displayed to
        /// the user.
        /// </summary>
        public Func<Exception, string> MessageBoxMessageFormatter { get; set; }

        /// <summary>
        /// Gets or sets the formatter that can be used to format the caption of the message box that is displayed to the user.
        /// </summary>
        public Func<Exception, string> MessageBoxCaptionFormatter { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// When implemented in a derived class, handles the given exception.
        /// </summary>
        /// <param name="ex">The exception that needs to be handled.</param>
        /// <returns>True if the exception was handled; otherwise, false.</returns>
        public bool HandleException(Exception ex)
        {
            IMessageBoxService messageBoxService = _typedServiceProvider.GetService<IMessageBoxService>();
            ILog log = _typedServiceProvider.GetService<ILoggingService>()?.Log;
            if (log == null || messageBoxService == null)
            {
                return false;
            }

            // The formatters are invoked without null checks; setting one to null makes this
            // method throw.
            string logMessage = LogExceptionMessageFormatter.Invoke(ex);
            if (LogExceptionAsWarning)
            {
                log.ToolExceptionAsWarningCtx(_actionName,ex, logMessage);
            }
            else
            {
                log.ToolExceptionCtx(_actionName, ex, logMessage);
            }

            // The message box is queued on the UI thread so the handler can be called from any
            // thread and returns without waiting for the user.
            DispatcherHelper.BeginInvokeOnUI(
                () => messageBoxService.ShowStandardErrorBox
                (
                    MessageBoxMessageFormatter.Invoke(ex),
                    MessageBoxCaptionFormatter.Invoke(ex)
                ),
                System.Windows.Threading.DispatcherPriority.Normal);

            return true;
        }
        #endregion
    }
}
