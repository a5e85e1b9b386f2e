// Stands in for the Autodesk FlexLM network licence server (lmgrd and its adskflex vendor daemon):
// listens on 127.0.0.1 at the port given (default 27000, the port of "port@host" in
// ADSKFLEX_LICENSE_FILE) and answers every checkout request line ("CHECKOUT <feature> <user>
// <host>") with a refusal, as this machine holds no licences. "STATUS" is answered with the
// number of requests refused so far.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FlexLMServer
{
    internal static class Program
    {
        private static int s_refused;

        private static int Main(string[] args)
        {
            int port = args.Length > 0 ? Int32.Parse(args[0]) : 27000;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Licence server listening on 127.0.0.1:{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" })
            {
                String line;
                while ((line = reader.ReadLine()) != null)
                {
                    String[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        continue;
                    }
                    switch (words[0].ToUpperInvariant())
                    {
                        case "CHECKOUT":
                            String feature = words.Length > 1 ? words[1] : String.Empty;
                            Interlocked.Increment(ref s_refused);
                            Console.WriteLine("Refused checkout of [{0}] for {1}", feature, words.Length > 2 ? words[2] : "?");
                            writer.WriteLine("DENIED {0} -4: Licensed number of users already reached.", feature);
                            break;
                        case "STATUS":
                            writer.WriteLine("REFUSED {0}", s_refused);
                            break;
                        default:
                            writer.WriteLine("ERROR unknown request");
                            break;
                    }
                }
            }
        }
    }
}
