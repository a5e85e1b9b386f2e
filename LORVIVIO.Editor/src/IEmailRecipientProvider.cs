namespace LORVIVIO.Editor
{
    /// <summary>
    /// Defines an object that gives access to the e-mail recipients of the application.
    /// </summary>
    public interface IEmailRecipientProvider
    {
        /// <summary>
        /// Gets the e-mail address of the application's author.
        /// </summary>
        string AuthorEmailAddress { get; }

        /// <summary>
        /// Gets the recipients that should be copied into e-mails.
        /// </summary>
        string CCMailRecipients { get; }
    } // LORVIVIO.Editor.IEmailRecipientProvider {Interface}
} // LORVIVIO.Editor {Namespace}
