namespace LORVIVIO.Telemetry.DataContracts.Context
{
    /// <summary>
    /// Contains contextual information about the session of a user.
    /// </summary>
    public sealed class SessionContext
    {
        /// <summary>
        /// Gets or sets the unique identifier for the session.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Existing session ids are kept, and only a null is filled from the source.
        /// </summary>
        internal void CopyFrom(SessionContext context)
        {
            if (Id == null)
            {
                Id = context.Id;
            }
        }
    }
}
