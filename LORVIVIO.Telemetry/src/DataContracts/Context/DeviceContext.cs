namespace LORVIVIO.Telemetry.DataContracts.Context
{
    /// <summary>
    /// Contains contextual information about the device that an application is running on.
    /// </summary>
    public sealed class DeviceContext
    {
        /// <summary>
        /// Gets or sets the unique identifier of the component, workstation, device or computer that this
        /// application is running on.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the operating system of the device upon which this component is
        /// running.
        /// </summary>
        public string OperatingSystem { get; set; }

        /// <summary>
        /// Null-only fill: an empty string counts as set and is not replaced.
        /// </summary>
        internal void CopyFrom(DeviceContext context)
        {
            // The argument's members are read without a check, so the context passed in must not
            // be null.
            if (Id == null)
            {
                Id = context.Id;
            }

            if (OperatingSystem == null)
            {
                OperatingSystem = context.OperatingSystem;
            }
        }
    }
}
