namespace LORVIVIO.Configuration.Hub
{
    using System;

    /// <summary>
    /// Implements the <see cref="IHubConfig"/> interface.
    /// </summary>
    public class HubConfig : IHubConfig
    {
        #region Properties
        /// <summary>
        /// Gets the URI that points to the messagecodes database root (SubmissionServices).
        /// </summary>
        public Uri MessageCodeRoot { get; internal set; }

        /// <summary>
        /// Gets the URI that points to the project root for Hub web services.
        /// </summary>
        public Uri ProjectRoot { get; internal set; }

        /// <summary>
        /// Gets the space key used by the project administrators.
        /// </summary>
        public string ProjectSpaceKey { get; internal set; }

        /// <summary>
        /// Gets the URI that points to the tools root (SubmissionServices).
        /// </summary>
        public Uri ToolsRoot { get; internal set; }

        /// <summary>
        /// Gets the URI that points to the REST web root for Hub.
        /// </summary>
        public Uri RestService { get; internal set; }

        /// <summary>
        /// Gets the options for the REST web service of the Hub.
        /// </summary>
        public IHubRestServiceOptions RestServiceOptions { get; internal set; }

        /// <summary>
        /// Gets the password for read-only access to the Hub.
        /// </summary>
        public string ReadOnlyPassword { get; internal set; }
        #endregion Properties
    } // HubConfig
} // LORVIVIO.Configuration.Hub
