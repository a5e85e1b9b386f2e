/*
 * Identifies the running process by a key that joins host name, user name, process name and
 * process id with " | ", and turns stored keys back into objects. Parsed objects are cached per
 * key string, so equal keys give the same instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;

namespace LORVIVIO.TechArt.Interop.MongoDB
{
	public class VersionedCollectionClient
	{
		private static readonly Dictionary<string, VersionedCollectionClient> _parsedClients;

		private const string CLIENT_KEY_SEPARATOR = " | ";

		internal static string Key
		{
			get;
		}

		public string HostName
		{
			get;
		}

		public int ProcessId
		{
			get;
		}

		public string ProcessName
		{
			get;
		}

		public string UserName
		{
			get;
		}

		static VersionedCollectionClient()
		{
			_parsedClients = new Dictionary<string, VersionedCollectionClient>();
			Process currentProcess = Process.GetCurrentProcess();
			// For example, host "hostA", user "userA" and process "tool" with id 4120 give "hostA
			// | userA | tool | 4120".
			Key = string.Join(CLIENT_KEY_SEPARATOR, new object[] { Dns.GetHostName(), Environment.UserName, currentProcess.ProcessName, currentProcess.Id });
		}

		private VersionedCollectionClient(string clientKey)
		{
			// Parts are read in the order Key writes them. The fourth part must parse as an int,
			// or int.Parse throws.
			string[] parts = clientKey.Split(new string[] { CLIENT_KEY_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
			this.HostName = parts[0];
			this.UserName = parts[1];
			this.ProcessName = parts[2];
			this.ProcessId = int.Parse(parts[3]);
		}

		internal static VersionedCollectionClient Parse(string clientKey)
		{
			// A null or empty key, which an unlocked item stores, yields null instead of a client.
			if (string.IsNullOrEmpty(clientKey))
			{
				return null;
			}
			if (!VersionedCollectionClient._parsedClients.ContainsKey(clientKey))
			{
				VersionedCollectionClient._parsedClients[clientKey] = new VersionedCollectionClient(clientKey);
			}
			return VersionedCollectionClient._parsedClients[clientKey];
		}
	}
}
