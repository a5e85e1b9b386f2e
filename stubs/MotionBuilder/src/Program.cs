// Stands in for Autodesk MotionBuilder (motionbuilder.exe): prints its arguments and the
// environment the launcher prepared, then checks out its licence as the real program does before
// it opens. With MOTIONBUILDER_LICENSE_METHOD "network" it asks each "port@host" server named in
// ADSKFLEX_LICENSE_FILE (separated by ';'); with "standalone" it looks for the local licence file
// named by ADSKFLEX_LOCAL_LICENSE. Without a licence it reports the refusal and exits with code 3.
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
            bool licensed = String.Equals(method, "standalone", StringComparison.OrdinalIgnoreCase)
                ? CheckLocalLicence(productKey, out refusal)
                : CheckNetworkLicence(productKey, Environment.GetEnvironmentVariable("ADSKFLEX_LICENSE_FILE"), out refusal);
            if (!licensed)
            {
                Console.Error.WriteLine("License checkout failed for {0} ({1}): {2}", PRODUCT, productKey, refusal);
                return 3;
            }

            Console.WriteLine("License checked out.");
            return 0;
        }

        private static bool IsLauncherVariable(String name)
        {
            return name.StartsWith("MOTIONBUILDER_") || name.StartsWith("RS_LAUNCHER_") || name.StartsWith("ADSKFLEX_")
                || name == "MB_CONFIG_DIR" || name == "AUTODESK_ADLM_THINCLIENT_ENV" || name == "LAUNCHED_VIA_LAUNCHER";
        }

        private static bool CheckLocalLicence(String productKey, out String refusal)
        {
            String licenceFile = Environment.GetEnvironmentVariable("ADSKFLEX_LOCAL_LICENSE");
            if (String.IsNullOrEmpty(licenceFile) || !File.Exists(licenceFile))
            {
                refusal = "no local licence file";
                return false;
            }
            if (!File.ReadAllLines(licenceFile).Any(line => line.Trim() == productKey))
            {
                refusal = "the local licence file holds no licence for the product key";
                return false;
            }
            refusal = null;
            return true;
        }

        private static bool CheckNetworkLicence(String productKey, String servers, out String refusal)
        {
            refusal = "no licence server set (ADSKFLEX_LICENSE_FILE)";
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
                        String reply = reader.ReadLine() ?? "no reply";
                        if (reply.StartsWith("GRANTED"))
                        {
                            return true;
                        }
                        refusal = server + ": " + reply;
                    }
                }
                catch (SocketException ex)
                {
                    refusal = server + ": " + ex.Message;
                }
            }
            return false;
        }
    }
}
