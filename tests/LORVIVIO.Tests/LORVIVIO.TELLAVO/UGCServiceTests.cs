/*
 * Tests the UGC content query and the admin login against an in-process online services server.
 * The constructor starts that server on a free loopback port with one account. It then writes
 * tellavo.meta and tellavo.local.xml for that server under a new temporary tools root, and points
 * RS_TOOLSROOT there. Dispose puts back the earlier value, disposes the server and removes the
 * directory. Each test builds its config after the constructor has set the variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace LORVIVIO.Tests.TellavoServices
{
    using LORVIVIO.Configuration;
    using LORVIVIO.Configuration.TELLAVO;
    using LORVIVIO.TELLAVO;
    using LORVIVIO.TELLAVO.UGC;
    using TELLAVOServer;

    /// <summary>
    /// The online services stand-in on a free port, named by a tellavo.meta in a scratch tools root
    /// that RS_TOOLSROOT points at while the test runs.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class UGCServiceTests : IDisposable
    {
        /// <summary>
        /// Mission JSON that the first test reads back as SubType 2, StartY -2.25, RaceType 3,
        /// VehicleType 4, team deathmatch on and vehicle deathmatch off.
        /// </summary>
        private const string Mission =
            "{\"mission\":{\"gen\":{\"type\":1,\"subtype\":2,\"start\":{\"x\":1.5,\"y\":-2.25,\"z\":30.5}}," +
            "\"race\":{\"gtar\":3,\"ivm\":4},\"rule\":{\"tdm\":1,\"vdm\":0}}}";

        private readonly OnlineServicesServer _server;
        /// <summary>
        /// xUnit creates one instance per test, and each instance takes a new GUID, so each test
        /// writes its own tools root.
        /// </summary>
        private readonly string _toolsRoot = Path.Combine(Path.GetTempPath(), "122-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before the constructor overwrites the variable, so Dispose can restore it,
        /// including null when it was unset.
        /// </summary>
        private readonly string _previousToolsRoot = Environment.GetEnvironmentVariable("RS_TOOLSROOT");

        public UGCServiceTests()
        {
            // Binding to port 0 lets the OS choose a free port; the listener is stopped so the
            // server can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            _server = new OnlineServicesServer(port);
            _server.Store.AddAccount("producer", "secret");
            _server.Start();

            Directory.CreateDirectory(Path.Combine(_toolsRoot, "etc", "globals"));
            File.WriteAllText(Path.Combine(_toolsRoot, "etc", "globals", "tellavo.meta"),
                "<TELLAVO><GameTitle>game</GameTitle><GlobalServices BaseUrl=\"" + _server.Address + "\">" +
                "<Service Name=\"adminauth\" Url=\"adminauth.asmx\" /><Service Name=\"ugc\" Url=\"ugc.asmx\" />" +
                "</GlobalServices></TELLAVO>");
            File.WriteAllText(Path.Combine(_toolsRoot, "tellavo.local.xml"),
                "<TELLAVO><Username>producer</Username><Password>secret</Password></TELLAVO>");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", _toolsRoot);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", _previousToolsRoot);
            _server.Dispose();
            // A failure to delete the scratch directory is swallowed so it does not fail the test.
            try { Directory.Delete(_toolsRoot, true); } catch (IOException) { }
        }

        /// <summary>
        /// PlatformId defaults to 2, which the tests expect back as PS3.
        /// </summary>
        private static Content Content(string id, string userId, string dataJson = Mission)
        {
            return new Content
            {
                ContentType = "gta5mission", ContentId = id, Name = "Mission " + id, IsPublished = true,
                PlatformId = 2, UserId = userId, AverageRating = 4.5f, DataJson = dataJson
            };
        }

        private static AuthTicket Login(IROSConfig config)
        {
            return new AdminAuthService(config).CreateTicket(config.Username, config.Password, config.GameTitle, TELLAVOPlatform.PS3);
        }

        [Fact]
        public void MissionQueryIsAnsweredWithAuthorNames()
        {
            _server.Store.AddContent(Content("m1", "1001"));
            _server.Store.AddContent(Content("m2", "1002"));
            _server.Store.AddPlayer("1001", "Racer");

            AuthTicket ticket = Login(ConfigFactory.CreateTELLAVOConfig());
            // The store holds no content under "gone", so that id is dropped, and the remaining
            // ids keep their order.
            IList<UGCContentInfo> result = new UGCService().QueryContent(ticket, UGCContentType.Gta5Mission, new[] { "m1", "gone", "m2" });

            Assert.Equal(new[] { "m1", "m2" }, result.Select(c => c.UniqueIdentifier));
            var mission = (UGCMissionContentInfo)result[0];
            // Author 1001 has a player named Racer, so its UserId comes back as that name; 1002
            // has no player and keeps its id.
            Assert.Equal("Racer", mission.UserId);
            Assert.Equal("1002", result[1].UserId);
            Assert.Equal(TELLAVOPlatform.PS3, mission.Platform);
            Assert.True(mission.IsPublished);
            Assert.Equal(4.5f, mission.AverageRating);
            Assert.Equal(2, mission.General.SubType);
            Assert.Equal(-2.25f, mission.General.StartY);
            Assert.Equal(3, mission.Race.RaceType);
            Assert.Equal(4, mission.Race.VehicleType);
            Assert.True(mission.Rules.TeamDeathmatch);
            Assert.False(mission.Rules.VehicleDeathmatch);
        }

        [Fact]
        public void ContentIsLabelledWithThePlatformItsIdNames()
        {
            Content socialClub = Content("m1", "1001");
            socialClub.PlatformId = 3;
            Content windows = Content("m2", "1001");
            windows.PlatformId = 8;
            _server.Store.AddContent(socialClub);
            _server.Store.AddContent(windows);

            IList<UGCContentInfo> result = new UGCService().QueryContent(Login(ConfigFactory.CreateTELLAVOConfig()), UGCContentType.Gta5Mission, new[] { "m1", "m2" });

            // PlatformId 3 maps to SocialClub and 8 maps to Win, in the order the ids were asked
            // for.
            Assert.Equal(new[] { TELLAVOPlatform.SocialClub, TELLAVOPlatform.Win }, result.Select(c => c.Platform).ToArray());
        }

        [Fact]
        public void LongQueriesAreSentInChunksAndBadContentIsDropped()
        {
            // 260 ids go in one call; m7 carries a mission whose gen section is empty, and only m7
            // is missing from the ordered result.
            string[] ids = Enumerable.Range(0, 260).Select(i => "m" + i).ToArray();
            foreach (string id in ids)
            {
                _server.Store.AddContent(Content(id, "1001", id == "m7" ? "{\"mission\":{\"gen\":{}}}" : Mission));
            }

            IROSConfig config = ConfigFactory.CreateTELLAVOConfig();
            IList<UGCContentInfo> result = new UGCService(config).QueryContent(Login(config), UGCContentType.Gta5Mission, ids);

            Assert.Equal(ids.Where(id => id != "m7"), result.Select(c => c.UniqueIdentifier));
        }

        [Fact]
        public void RefusedLoginGivesATicketThatIsNotValid()
        {
            IROSConfig config = ConfigFactory.CreateTELLAVOConfig();
            AuthTicket ticket = new AdminAuthService(config).CreateTicket("producer", "wrong", config.GameTitle, TELLAVOPlatform.PS3);

            // A wrong password still yields a ticket object; the refusal shows only in its IsValid
            // flag.
            Assert.NotNull(ticket);
            Assert.False(ticket.IsValid);
        }
    }
}
