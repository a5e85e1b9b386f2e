namespace LORVIVIO.Telemetry.DataContracts.Context
{
    /// <summary>
    /// Contains contextual information about the physical location for the Telemetry client.
    /// </summary>
    public sealed class LocationContext
    {
        /// <summary>
        /// Gets or sets the IP address of the device where this component is running.
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// Only a null Ip is replaced. Copying a null just leaves it null.
        /// </summary>
        internal void CopyFrom(LocationContext context)
        {
            if (Ip == null)
            {
                Ip = context.Ip;
            }
        }
    }
}
