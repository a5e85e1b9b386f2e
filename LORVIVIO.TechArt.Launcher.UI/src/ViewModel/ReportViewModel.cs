using System.Collections.ObjectModel;
using System.Collections.Generic;
using LORVIVIO.Editor;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.Launcher.UI.ViewModel
{
    /// <summary>
    /// Represents a report to the user with the option to send a said report via email.
    /// </summary>
    public class ReportViewModel : IEmailReportInfo
    {
        #region Properties

        /// <summary>
        /// Gets the collection of attachment file paths associated with this email report.
        /// </summary>
        public IReadOnlyCollection<string> AttachmentFilePaths
        {
            get
            {
                // Each call builds a read-only view over FilePaths, so paths added after a caller
                // takes this view are seen or not depending on AsReadOnlyCollection.
                return FilePaths.AsReadOnlyCollection();
            }
        }

        /// <summary>
        /// Gets the email body for this email report.
        /// </summary>
        public string EmailBody
        {
            get
            {
                // A null AdditionalInformation becomes an empty body, so email senders never
                // receive null.
                return AdditionalInformation ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the collection of file paths associated with this report.
        /// </summary>
        public ObservableCollection<string> FilePaths
        {
            get;
            // The private setter means callers change the attachment list by editing this
            // collection, never by replacing it. This keeps bindings on the original instance
            // valid.
            private set;
        } = new ObservableCollection<string>();

        /// <summary>
        /// Gets of sets a value indicating whether this report has been marked for sending.
        /// </summary>
        public bool SendReport
        {
            get;
            // Reports are marked for sending by default, so the user has to opt out.
            set;
        } = true;

        #endregion // Properties

        #region IEmailReportInfo Implementation

        /// <summary>
        /// Gets or sets the additional context information for this email report.
        /// </summary>
        public string AdditionalInformation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the heading for the email report.
        /// </summary>
        public string Heading
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the main body of text for the email report.
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the title for the email report.
        /// </summary>
        public string Title
        {
            get;
            set;
        }

        #endregion // IEmailReportInfo Implementation
    } // ReportViewModel
} // LORVIVIO.TechArt.Launcher.UI.ViewModel
