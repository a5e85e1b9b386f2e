// Stand-in for the Tableau server: the program that starts the trusted ticket server on 127.0.0.1.
using System;
using System.Threading;

namespace TableauServer
{
    public static class Program
    {
        /// <summary>
        /// TableauServer [port]: serves http://127.0.0.1:port/trusted (port 8010 by default) until
        /// the process is stopped.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? Int32.Parse(args[0]) : 8010;
            using (TrustedTicketServer server = new TrustedTicketServer(port))
            {
                Console.WriteLine("Trusted tickets at {0}", server.TrustedUrl);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
