using System;
using System.Net.Mail;
using LORVIVIO.Model.Report;

namespace LORVIVIO.Model.Report
{
    /// <summary>
    /// Base class for all reports that return an email message object.
    /// </summary>
    public class EmailReport : Report, IReportMailProvider, IDisposable
    {
        #region Properties
        /// <summary>
        /// Set by subclasses; disposed together with the report.
        /// </summary>
        public MailMessage MailMessage
        {
            get;
            protected set;
        }
        #endregion

        #region Constructor(s)
        public EmailReport(String name, String desc)
            : base(name, desc)
        {
        }
        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Disposing a report that never built a message does nothing.
        /// </summary>
        public void Dispose()
        {
            if (null != MailMessage)
                MailMessage.Dispose();
        }

        #endregion
    } // EmailReport
} // LORVIVIO.Model.Report
