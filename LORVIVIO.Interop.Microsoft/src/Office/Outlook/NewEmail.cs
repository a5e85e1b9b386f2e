using System;

namespace LORVIVIO.Interop.Microsoft.Office.Outlook
{
    /// <summary>
    /// Platform-neutral contract for composing a mail message. Implementations own a mail item and
    /// release it in Dispose.
    /// </summary>
    public abstract class NewEmail : IDisposable
    {
        /// <summary>
        /// Gets or sets the HTML body of the email.
        /// </summary>
        public abstract String HtmlBody
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the subject of the email.
        /// </summary>
        public abstract String Subject
        {
            get;
            set;
        }

        /// <summary>
        /// Adds a new file attachment to the email
        /// </summary>
        public abstract void AddFileAttachment(String fullPath);

        /// <summary>
        /// Opens the outlook email window and displays the contructed email in that window.
        /// </summary>
        public abstract void Display();

        /// <summary>
        /// Releases the underlying mail item. Call it after Display or when the message is
        /// abandoned.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Sets the recipients for the email (accepts the same format as clicking the '...'
        /// button in outlook to select recipients.
        /// </summary>
        public abstract void SetRecipients(String[] recipients);
    }
} // LORVIVIO.Interop.Microsoft.Office.Outlook {Namespace}
