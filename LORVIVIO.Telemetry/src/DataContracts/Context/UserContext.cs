namespace LORVIVIO.Telemetry.DataContracts.Context
{
    /// <summary>
    /// Contains contextual information about the user associated with the current session tat the Telemetry client is running in.
    /// </summary>
    public sealed class UserContext
    {
        /// <summary>
        /// Gets or sets the authenticated user id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Only a null id is replaced from the argument context.
        /// </summary>
        internal void CopyFrom(UserContext context)
        {
            if (Id == null)
            {
                Id = context.Id;
            }
        }
    }
}
