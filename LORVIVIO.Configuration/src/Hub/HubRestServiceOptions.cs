namespace LORVIVIO.Configuration.Hub
{
    /// <summary>
    /// Implements the <see cref="IHubRestServiceOptions"/> interface.
    /// </summary>
    internal class HubRestServiceOptions : IHubRestServiceOptions
    {
        #region Fields
        /// <summary>
        /// The default <see cref="IHubRestServiceOptions"/> implementation.
        /// </summary>
        internal static readonly IHubRestServiceOptions Default = new HubRestServiceOptions(
            string.Empty, string.Empty);
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="HubRestServiceOptions"/> class.
        /// </summary>
        /// <param name="linkResponseUri">The original link response URI string.</param>
        /// <param name="linkReplacementUri">The replacement link response URI string.</param>
        public HubRestServiceOptions(string linkResponseUri, string linkReplacementUri)
        {
            this.LinkResponseUri = linkResponseUri;
            this.LinkReplacementUri = linkReplacementUri;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the original link response URI string.
        /// </summary>
        public string LinkResponseUri { get; internal set; }

        /// <summary>
        /// Gets the replacement link response URI string.
        /// </summary>
        public string LinkReplacementUri { get; internal set; }
        #endregion
    } // HubRestServiceOptions
} // LORVIVIO.Configuration.Hub
