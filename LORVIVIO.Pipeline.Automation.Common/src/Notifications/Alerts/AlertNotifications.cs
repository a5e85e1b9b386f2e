using System;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using System.Collections.Generic;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Automation.Common.Notifications.Alerts
{
    /// <summary>
    /// Alert about the server or a worker (subject from the summary, body from the paragraphs).
    /// </summary>
    public class GeneralAlertNotification : EmailNotification
    {
        public GeneralAlertNotification(ILog log, CommandOptions options, String summary, IEnumerable<String> bodyParagraphs)
            : base(log, options)
        {
            this.Subject = String.Format("[{0}] {1}", Environment.MachineName, summary);
            this.Body = Paragraphs(bodyParagraphs);
        }
    } // GeneralAlertNotification

    /// <summary>
    /// Alert about an exception.
    /// </summary>
    public class ExceptionAlertNotification : GeneralAlertNotification
    {
        public ExceptionAlertNotification(Exception exception, ILog log, CommandOptions options, String summary, IEnumerable<String> bodyParagraphs)
            : base(log, options, String.Format("Exception: {0}", summary), bodyParagraphs)
        {
            this.Body = String.Format("{0}{1}", this.Body, exception);
        }
    } // ExceptionAlertNotification

    /// <summary>
    /// Alert that the server or a worker shut down.
    /// </summary>
    public class ShutdownAlertNotification : GeneralAlertNotification
    {
        public ShutdownAlertNotification(ILog log, CommandOptions options, ShutdownType shutdownType, String summary, IEnumerable<String> bodyParagraphs)
            : base(log, options, String.Format("Shutdown ({0}): {1}", shutdownType, summary), bodyParagraphs)
        {
        }
    } // ShutdownAlertNotification

    /// <summary>
    /// Alert that the server or a worker started.
    /// </summary>
    public class StartupAlertNotification : GeneralAlertNotification
    {
        public StartupAlertNotification(ILog log, CommandOptions options, String summary, IEnumerable<String> bodyParagraphs)
            : base(log, options, String.Format("Startup: {0}", summary), bodyParagraphs)
        {
        }
    } // StartupAlertNotification
} // LORVIVIO.Pipeline.Automation.Common.Notifications.Alerts namespace
