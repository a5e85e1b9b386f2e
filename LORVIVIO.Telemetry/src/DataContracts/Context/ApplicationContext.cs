namespace LORVIVIO.Telemetry.DataContracts.Context
{
    /// <summary>
    /// Contains contextual information about the application that the Telemetry client is an integral part of.
    /// </summary>
    public sealed class ApplicationContext
    {
        /// <summary>
        /// Gets or sets the unique identifier of the component.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the version of the component.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Fills only members still null, so values already set always win. The argument must not
        /// be null.
        /// </summary>
        internal void CopyFrom(ApplicationContext context)
        {
            if (Id == null)
            {
                Id = context.Id;
            }

            if (Version == null)
            {
                Version = context.Version;
            }
        }
    }
}
