// Stands in for xsp4, Mono's ASP.NET web server (package mono-xsp4): the one Debian 12 serves (4.2) does not start
// under its Mono 6.8, whose Mono.Security no longer has the TLS types that xsp4's server is built against.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Xsp4
{
    /// <summary>
    /// xsp4 [--root dir] [--address 127.0.0.1] [--port 8080] [--nonstop]: serves the ASP.NET application of the
    /// folder (default: the current one) at http://address:port/ until Enter is pressed (with --nonstop: until it
    /// is stopped). Only loopback addresses are served.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string root = Directory.GetCurrentDirectory();
            string address = "127.0.0.1";
            int port = 8080;
            bool nonstop = false;
            for (int i = 0; i < args.Length; ++i)
            {
                switch (args[i])
                {
                    case "--root": root = args[++i]; break;
                    case "--address": address = args[++i]; break;
                    case "--port": port = Int32.Parse(args[++i]); break;
                    case "--nonstop": nonstop = true; break;
                    default:
                        Console.Error.WriteLine("Unknown option: {0}", args[i]);
                        return (1);
                }
            }
            if (!IPAddress.IsLoopback(IPAddress.Parse(address)))
            {
                Console.Error.WriteLine("Only a loopback address is served: {0}", address);
                return (1);
            }

            root = Path.GetFullPath(root);
            SiteHost host = SiteHost.Create(root);
            host.Start(String.Format("http://{0}:{1}/", address, port));
            Console.WriteLine("Listening on address: {0}", address);
            Console.WriteLine("Root directory: {0}", root);
            Console.WriteLine("Listening on port: {0}", port);
            if (nonstop)
                Thread.Sleep(Timeout.Infinite);
            Console.WriteLine("Hit Return to stop the server.");
            Console.ReadLine();
            host.Stop();
            return (0);
        }
    }
} // Xsp4 namespace
