// Stand-in for the Elasticsearch server program: starts a node on 127.0.0.1 at the given port (9200, the
// server's own default, when none is given) and serves until Enter is pressed or input ends.
using System;
using System.Threading;

namespace ElasticsearchServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 9200;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: ElasticsearchServer.exe [port]");
                return 1;
            }

            using (var node = new Node(port))
            {
                node.Start();
                Console.WriteLine("Elasticsearch stand-in listening on " + node.Address);
                if (Console.ReadLine() == null)
                {
                    // No console input (started in the background): serve until the process is ended.
                    Thread.Sleep(Timeout.Infinite);
                }
            }

            return 0;
        }
    }
}
