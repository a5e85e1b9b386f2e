namespace LORVIVIO.TechArt.Launcher
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Content and send decision for a crash report email.
    /// </summary>
    public interface IEmailReportInfo
    {
        /// <summary>
        /// Gets the collection of file paths that will be embedded
        /// as attachments.
        /// </summary>
        IReadOnlyCollection<String> AttachmentFilePaths { get; }

        /// <summary>
        /// Gets the body of the email. This may be a blank string if desired.
        /// </summary>
        String EmailBody { get; }

        /// <summary>
        /// Gets the value that dictates whether an email should be sent.
        /// If this is false the attachments will be cleaned up and return to their
        /// original locations.
        /// </summary>
        Boolean SendReport { get; }
    }
} // End of namespace
