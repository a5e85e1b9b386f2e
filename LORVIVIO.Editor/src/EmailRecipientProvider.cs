namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents the most basic <see cref="IEmailRecipientProvider"/> object.
    /// </summary>
    public class EmailRecipientProvider : IEmailRecipientProvider
    {
        #region Properties
        /// <summary>
        /// Gets or sets the e-mail address of the person who writes the e-mail.
        /// </summary>
        public string AuthorEmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the e-mail addresses that will be in the Cc line of the
        /// e-mail message.
        /// </summary>
        public string CCMailRecipients { get; set; }

        #endregion // Properties
    }
}
