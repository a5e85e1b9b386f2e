using System;
using System.Net.NetworkInformation;
using System.Text;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Interop.Bugstar.Extensions
{
	internal static class UriExtensions
	{
		/// <summary>
		/// Checks if the server is available over the network, and logs if it isn't.
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="log"></param>
		public static void LogServerAvailability(this Uri uri, ILog log)
		{
			if (null == uri)
				throw (new ArgumentNullException("uri"));

			if (null == log)
				throw (new ArgumentNullException("log"));

			// Only logs: an unreachable host does not stop the caller's request.
			if (!IsServerAvailable(uri.Host))
			{
				log.ToolError("Unable to reach the server located at: " + uri.Host);
			}
		}

		/// <summary>
		/// Checks if a server is available over the network.
		/// </summary>
		/// <param name="host"></param>
		private static bool IsServerAvailable(string host)
		{
			try
			{
				Ping pingSender = new Ping();
				PingOptions options = new PingOptions(64, false);

				//"Create a buffer of 32 bytes of data to be transmitted."
				byte[] buffer = Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
				int timeout = 1000;

				// Waits up to 1000 ms with a TTL of 64; many hosts block ICMP, so failing here
				// does not mean HTTP will fail.
				PingReply reply = pingSender.Send(host, timeout, buffer, options);

				return (null != reply && reply.Status == IPStatus.Success);
			}
			catch (Exception)
			{
				//Ignore: likely to be a DNS issue and will be reported by the bugstar requests as appropriate.
				return false;
			}
		}
	}
} // LORVIVIO.Interop.Bugstar.Extensions namespace
