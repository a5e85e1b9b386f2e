// Stand-in for the online services (TELLAVO) server program: serves on 127.0.0.1 at the given port (7870, the port
// toolsroot/etc/globals/tellavo.meta names, when none is given) what an optional data file holds:
//   <OnlineServices>
//     <Account Username="u" Password="p" />
//     <Player UserId="1001" UserName="name" />
//     <Content Type="gta5mission" Id="id" Name="n" Description="d" IsPublished="true" PlatformId="1" UserId="1001"
//              Average="4.5"><DataJson>{...}</DataJson></Content>
//     <Stat PlatformId="1" Id="1" Name="n" Type="int" Default="0" Comment="c" />
//   </OnlineServices>
using System;
using System.Globalization;
using System.Threading;
using System.Xml.Linq;

namespace TELLAVOServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 7870;
            if (args.Length > 2 || (args.Length > 0 && !int.TryParse(args[0], out port)))
            {
                Console.Error.WriteLine("usage: TELLAVOServer.exe [port [data.xml]]");
                return 1;
            }

            using (var server = new OnlineServicesServer(port))
            {
                if (args.Length > 1)
                {
                    Load(server.Store, XDocument.Load(args[1]).Root);
                }

                server.Start();
                Console.WriteLine("Online services stand-in listening on " + server.Address);
                if (Console.ReadLine() == null)
                {
                    // No console input (started in the background): serve until the process is ended.
                    Thread.Sleep(Timeout.Infinite);
                }
            }

            return 0;
        }

        private static void Load(OnlineServicesStore store, XElement root)
        {
            foreach (XElement account in root.Elements("Account"))
            {
                store.AddAccount((string)account.Attribute("Username"), (string)account.Attribute("Password"));
            }

            foreach (XElement player in root.Elements("Player"))
            {
                store.AddPlayer((string)player.Attribute("UserId"), (string)player.Attribute("UserName"));
            }

            foreach (XElement content in root.Elements("Content"))
            {
                store.AddContent(new Content
                {
                    ContentType = (string)content.Attribute("Type"),
                    ContentId = (string)content.Attribute("Id"),
                    Name = (string)content.Attribute("Name"),
                    Description = (string)content.Attribute("Description"),
                    IsPublished = (bool?)content.Attribute("IsPublished") ?? false,
                    PlatformId = (int?)content.Attribute("PlatformId") ?? 0,
                    UserId = (string)content.Attribute("UserId"),
                    AverageRating = float.Parse((string)content.Attribute("Average") ?? "0", CultureInfo.InvariantCulture),
                    DataJson = (string)content.Element("DataJson")
                });
            }

            foreach (XElement stat in root.Elements("Stat"))
            {
                store.AddStat(new StatDefinition
                {
                    PlatformId = (int)stat.Attribute("PlatformId"),
                    Id = (int)stat.Attribute("Id"),
                    Name = (string)stat.Attribute("Name"),
                    Type = (string)stat.Attribute("Type"),
                    Default = (string)stat.Attribute("Default"),
                    Comment = (string)stat.Attribute("Comment")
                });
            }
        }
    }
}
