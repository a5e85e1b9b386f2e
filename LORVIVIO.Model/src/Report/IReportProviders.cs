using System;
using System.IO;
using System.Net.Mail;

namespace LORVIVIO.Model.Report
{
    /// <summary>
    /// A report that writes its output to a file chosen by the user.
    /// </summary>
    public interface IReportFileProvider
    {
        #region Properties
        /// <summary>
        /// Filter for the save-as dialog box.
        /// </summary>
        String Filter { get; }

        /// <summary>
        /// Extension that gets appended when showing the save-as dialog box.
        /// </summary>
        String SupportedExtension { get; }

        /// <summary>
        /// File that the report is written to.
        /// </summary>
        String Filename { get; set; }
        #endregion // Properties
    } // IReportFileProvider

    /// <summary>
    /// A report that hands its output over as a stream.
    /// </summary>
    public interface IReportStreamProvider
    {
        #region Properties
        /// <summary>
        /// The generated output (null until the report has been generated).
        /// </summary>
        Stream Stream { get; }
        #endregion // Properties
    } // IReportStreamProvider

    /// <summary>
    /// A report whose output is found at a uri.
    /// </summary>
    public interface IReportUriProvider
    {
        #region Properties
        /// <summary>
        /// The uri associated with the report (null until the report has been generated).
        /// </summary>
        Uri Uri { get; }
        #endregion // Properties
    } // IReportUriProvider

    /// <summary>
    /// A report that hands its output over as an email message.
    /// </summary>
    public interface IReportMailProvider
    {
        #region Properties
        /// <summary>
        /// The generated message (null until the report has been generated).
        /// </summary>
        MailMessage MailMessage { get; }
        #endregion // Properties
    } // IReportMailProvider
} // LORVIVIO.Model.Report namespace
