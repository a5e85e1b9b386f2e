using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using LORVIVIO.Telemetry.Extensibility;

namespace LORVIVIO.Telemetry.Initialisers
{
    /// <summary>
    /// Provides a telemetry initialiser which identified the IP address of the device the
    /// application is running on.
    /// </summary>
    public sealed class LocationContextInitialiser : ITelemetryInitialiser
    {
        /// <summary>
        /// Stays null when no network is available; Initialise then assigns null, which changes
        /// nothing.
        /// </summary>
        private readonly string _locationIp;

        /// <summary>
        /// Initialises a new instance of the <see cref="LocationContextInitialiser"/> class.
        /// </summary>
        public LocationContextInitialiser()
        {
            // Skips the DNS and interface queries entirely when no network is up.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return;
            }

            // Worked out once in the constructor, so an address change later is not seen by this
            // instance.
            IPAddress ipAddr = GetIpAddress();
            _locationIp = ipAddr != null ? ipAddr.ToString() : null;
        }

        /// <summary>
        /// Processes the provided telemetry instance which the Location context properties and can also optionally modify
        /// other values.
        /// </summary>
        /// <param name="telemetry">The telemetry instance to process.</param>
        public void Initialise(ITelemetry telemetry)
        {
            if (telemetry.Context.Location.Ip == null)
            {
                telemetry.Context.Location.Ip = _locationIp;
            }
        }

        private IPAddress GetIpAddress()
        {
            IPAddress ipAddr = null;
            // Prefers IPv4 addresses on interfaces with a DNS suffix, and takes the first one in
            // enumeration order.
            List<IPAddress> ipAddresses = NetworkInterface
                .GetAllNetworkInterfaces()
                .Where(i => !String.IsNullOrEmpty(i.GetIPProperties().DnsSuffix))
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                .Select(a => a.Address).ToList();

            if (ipAddresses.Any())
            {
                ipAddr = ipAddresses.First();
            }
            else // Fallback to primitive way
            {
                // Falls back to the first IPv4 address of the host name. Returns null if there is
                // none.
                ipAddr = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(
                    ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            }

            return ipAddr;
        }
    }
}
