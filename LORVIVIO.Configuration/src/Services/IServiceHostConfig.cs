namespace LORVIVIO.Configuration.Services
{
    using System;

    /// <summary>
    /// Where a service host is reached: its address and HTTP port.
    /// </summary>
    public interface IServiceHostConfig
    {
        /// <summary>
        /// Host name or IP address of the service host.
        /// </summary>
        String Address { get; }

        /// <summary>
        /// HTTP port the service host listens on.
        /// </summary>
        int HttpPort { get; }
    } // IServiceHostConfig
} // LORVIVIO.Configuration.Services
