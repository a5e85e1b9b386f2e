using System;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// The interface that defines the expected behaviour for a view model that is used to display
    /// the users details, providing the ability to capture bug reports from users.
    /// </summary>
    public interface IApplicationInfoProvider : IProductInfoService
    {
        /// <summary>
        /// Gets the email address of the author; this can be displayed on the user details with
        /// a mailto link.
        /// </summary>
        string AuthorEmailAddress { get; }

        /// <summary>
        /// Gets the version number for this application.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets the addresses copied on mails about the application, separated by semicolons.
        /// </summary>
        string CCMailRecipients { get; }

        /// <summary>
        /// Gets the parsed command line and the tools configuration it names; null for an
        /// application that reads no tools configuration.
        /// </summary>
        LORVIVIO.Configuration.CommandOptions CommandOptions { get; }
    }
} // LORVIVIO.Editor.Controls
