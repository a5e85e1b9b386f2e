// Stands in for Autodesk MotionBuilder (motionbuilder.exe): prints its arguments and the
// environment the launcher prepared, then checks out its licence as the real program does before
// it opens. This machine holds no licence, so the stand-in refuses every licence and exits with
// code 3: with MOTIONBUILDER_LICENSE_METHOD "network" it asks each "port@host" server named in
// ADSKFLEX_LICENSE_FILE (separated by ';') and reports their refusals, whatever they answer; with
// "standalone" it refuses the local licence, whatever ADSKFLEX_LOCAL_LICENSE names.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace MotionBuilderHost
{
    internal static class Program
    {
        private const String PRODUCT = "MOTIONBUILDER";

        private static int Main(string[] args)
        {
            Console.WriteLine("motionbuilder stand-in: " + String.Join(" ", args.Select(a => "[" + a + "]")));
            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables().Cast<DictionaryEntry>()
                .Where(e => IsLauncherVariable((String)e.Key))
                .OrderBy(e => (String)e.Key))
            {
                Console.WriteLine("{0}={1}", entry.Key, entry.Value);
            }

            String productKey = Environment.GetEnvironmentVariable(PRODUCT + "_LICENSE");
            String method = Environment.GetEnvironmentVariable(PRODUCT + "_LICENSE_METHOD");
            String refusal;
            if (String.Equals(method, "standalone", StringComparison.OrdinalIgnoreCase))
            {
                refusal = "local licences are refused: this machine holds no licence";
            }
            else
            {
                refusal = CheckNetworkLicence(productKey, Environment.GetEnvironmentVariable("ADSKFLEX_LICENSE_FILE"));
            }
            Console.Error.WriteLine("License checkout failed for {0} ({1}): {2}", PRODUCT, productKey, refusal);
            return 3;
        }

        private static bool IsLauncherVariable(String name)
        {
            return name.StartsWith("MOTIONBUILDER_") || name.StartsWith("RS_LAUNCHER_") || name.StartsWith("ADSKFLEX_")
                || name == "MB_CONFIG_DIR" || name == "AUTODESK_ADLM_THINCLIENT_ENV" || name == "LAUNCHED_VIA_LAUNCHER";
        }

        /// <summary>
        /// Asks each licence server in turn and returns the last refusal: a reply, even a grant,
        /// licenses nothing here.
        /// </summary>
        private static String CheckNetworkLicence(String productKey, String servers)
        {
            String refusal = "no licence server set (ADSKFLEX_LICENSE_FILE)";
            foreach (String server in (servers ?? String.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                String[] portAndHost = server.Split('@');
                int port;
                if (portAndHost.Length != 2 || !Int32.TryParse(portAndHost[0], out port))
                {
                    refusal = "bad licence server [" + server + "]";
                    continue;
                }
                try
                {
                    using (TcpClient client = new TcpClient(portAndHost[1], port))
                    using (StreamReader reader = new StreamReader(client.GetStream()))
                    using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" })
                    {
                        writer.WriteLine("CHECKOUT {0} {1} {2}", productKey, Environment.UserName, Environment.MachineName);
                        refusal = server + ": " + (reader.ReadLine() ?? "no reply");
                    }
                }
                catch (SocketException ex)
                {
                    refusal = server + ": " + ex.Message;
                }
            }
            return refusal;
        }
    }
}
