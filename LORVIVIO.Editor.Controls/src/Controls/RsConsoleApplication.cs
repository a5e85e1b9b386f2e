using System;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides a base implementation for console applications that name their author's
    /// address.
    /// </summary>
    public abstract class RsConsoleApplication : RsBasicConsoleApplication, IEmailRecipientProvider
    {
        #region Properties
        /// <summary>
        /// Gets the email address of the application's author.
        /// </summary>
        public virtual string AuthorEmailAddress
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Gets the addresses copied on mails to the author, separated by semicolons.
        /// </summary>
        public virtual string CCMailRecipients
        {
            get { return String.Empty; }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.RsConsoleApplication {Class}
} // LORVIVIO.Editor.Controls {Namespace}
