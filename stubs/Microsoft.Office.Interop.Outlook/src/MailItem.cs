// Stand-in for the Outlook host program's interop (Microsoft.Office.Interop.Outlook): a mail message with its
// recipients and attachments.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// A mail message.
    /// </summary>
    public interface MailItem
    {
        /// <summary>
        /// Plain-text body.
        /// </summary>
        String Body { get; set; }

        /// <summary>
        /// Subject line.
        /// </summary>
        String Subject { get; set; }

        /// <summary>
        /// Recipients of the message.
        /// </summary>
        Recipients Recipients { get; }

        /// <summary>
        /// Files attached to the message.
        /// </summary>
        Attachments Attachments { get; }

        /// <summary>
        /// Shows the message in an Outlook window.
        /// </summary>
        void Display(Object Modal);
    }

    /// <summary>
    /// Recipients of a mail message.
    /// </summary>
    public interface Recipients
    {
        /// <summary>
        /// Adds a recipient by name or address.
        /// </summary>
        Recipient Add(String Name);
    }

    /// <summary>
    /// One recipient of a mail message.
    /// </summary>
    public interface Recipient
    {
    }

    /// <summary>
    /// Attachments of a mail message.
    /// </summary>
    public interface Attachments
    {
        /// <summary>
        /// Attaches a file (Source is its path).
        /// </summary>
        Attachment Add(Object Source, Object Type, Object Position, Object DisplayName);
    }

    /// <summary>
    /// One attachment of a mail message.
    /// </summary>
    public interface Attachment
    {
    }
}
