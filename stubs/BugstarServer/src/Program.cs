// Stand-in for the bug tracker's REST server: the program that starts it on 127.0.0.1 at the addresses
// of the bugstar configuration (RS_TOOLSROOT/etc/bugstar.xml), with the data of an optional XML file.
using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace BugstarServer
{
    public static class Program
    {
        /// <summary>
        /// BugstarServer [data.xml]: serves until the process is stopped.
        /// </summary>
        public static int Main(string[] args)
        {
            string toolsRoot = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            if (String.IsNullOrEmpty(toolsRoot))
            {
                Console.Error.WriteLine("RS_TOOLSROOT is not set.");
                return (1);
            }
            XElement services = XElement.Load(Path.Combine(toolsRoot, "etc", "bugstar.xml")).Element("Services");
            Uri rest = new Uri((string)services.Element("RestService"));
            if (rest.Host != "127.0.0.1" && rest.Host != "localhost")
            {
                Console.Error.WriteLine("The bugstar configuration does not point at this machine: {0}", rest);
                return (1);
            }

            BugstarStore store = new BugstarStore();
            if (args.Length > 0)
                store.Load(XElement.Load(args[0]));
            using (Server server = new Server(rest, new Uri((string)services.Element("AttachmentService")),
                new Uri((string)services.Element("AuthenticationService")), store))
            {
                server.Start();
                Console.WriteLine("Bug tracker stand-in listening at {0}", rest);
                Thread.Sleep(Timeout.Infinite);
            }
            return (0);
        }
    }
}
