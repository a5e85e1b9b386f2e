using System;
using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Editor.Controls.Exceptions
{
    /// <summary>
    /// Sends unhandled exceptions to the log of the logging service.
    /// </summary>
    internal class ExceptionLoggerHandler : IExceptionHandler
    {
        #region Fields
        /// <summary>
        /// The service provider object that is used to retrieve the logging service the
        /// unhandled exception should get sent to.
        /// </summary>
        private readonly ITypedServiceProvider _serviceProvider;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ExceptionLoggerHandler"/> class
        /// to use to given service provider.
        /// </summary>
        /// <param name="serviceProvider">
        /// The service provider that should be used.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="serviceProvider"/> parameter is null.
        /// </exception>
        public ExceptionLoggerHandler(ITypedServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            this._serviceProvider = serviceProvider;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Handles the specified exception.
        /// </summary>
        /// <param name="exception">
        /// The exception that should be handled.
        /// </param>
        public void HandleException(Exception exception)
        {
            // The service is looked up on each call, so a logging service registered later is
            // still used.
            ILoggingService logging = this._serviceProvider.GetService<ILoggingService>();
            ILog log = logging?.Log;
            // With no logging service or log the exception is dropped silently.
            if (log == null)
            {
                return;
            }

            log.ToolException(exception, "Unhandled exception occurred");
        }
        #endregion
    } // ExceptionLoggerHandler
}
