/*
 * Exercises the bug tracker client against a local server built from the toolsroot's tracker
 * configuration. The fixture starts that server on a free port, seeded with one project's users,
 * team, components, saved search, map and bug. It also rewrites the configured REST, attachment
 * and authentication URIs to point at that port. The class fixture is shared by every test in
 * BugstarTests, so bugs created by one test stay in the store. Most tests log in through Connect,
 * load the configured project by id, act on it, and read the results back from the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Game;
using LORVIVIO.Interop.Bugstar.Organisation;
using LORVIVIO.Interop.Bugstar.Search;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.Bugstar
{
    /// <summary>
    /// The bug tracker stand-in on a free port, holding one project, and the toolsroot bugstar
    /// configuration pointed at that port.
    /// </summary>
    public sealed class BugstarServerFixture : IDisposable
    {
        /// <summary>
        /// Owned by the fixture: it is started in the constructor and disposed along with the
        /// fixture.
        /// </summary>
        private readonly BugstarServer.Server _server;

        public IBugstarConfig Config { get; private set; }
        public Uri RestService { get; private set; }
        public Uri AttachmentService { get; private set; }
        public Uri AuthenticationService { get; private set; }

        public BugstarServerFixture()
        {
            // Single throws unless the toolsroot configuration holds exactly one project.
            IProject project = ToolsRoot.Config.Projects.Single();
            Config = ConfigFactory.CreateBugstarConfig(NullLog.Default, project);
            int port = BugstarServer.Server.FreePort();
            // UriBuilder keeps the configured scheme, host and path and replaces only the port, so
            // connections reach the local server.
            RestService = new UriBuilder(Config.RESTService) { Port = port }.Uri;
            AttachmentService = new UriBuilder(Config.AttachmentService) { Port = port }.Uri;
            AuthenticationService = new UriBuilder(Config.AuthenticationService) { Port = port }.Uri;

            BugstarServer.BugstarStore store = new BugstarServer.BugstarStore();
            // Seeds the ids the tests rely on: users 10 and 11 in studio 1, team 20, component 41
            // under 40, and search 50 with the query crash. It also seeds map 60, whose x bounds
            // carry a .5 fraction, and bug 90 at (10,20,0).
            store.Load(XElement.Parse(
                "<bugstar><studio id='1' name='North'/><project id='1' name='Testbed'>" +
                "<user><id>10</id><username>builder</username><password>builder</password><friendlyName>Build Account</friendlyName><studio>1</studio><developer>true</developer></user>" +
                "<user><id>11</id><username>tester</username><password>pw</password><friendlyName>Tess Ter</friendlyName><studio>1</studio><tester>true</tester></user>" +
                "<team><id>20</id><name>Tools</name></team>" +
                "<component><id>40</id><name>Audio</name></component>" +
                "<component><id>41</id><name>Music</name><parentId>40</parentId></component>" +
                "<search><id>50</id><name>Crashes</name><owner>10</owner><query>crash</query></search>" +
                "<map><id>60</id><name>World</name><description>Whole world</description><lowerLeft><x>-100.5</x><y>-100</y></lowerLeft><upperRight><x>100.5</x><y>100</y></upperRight><imageId>0</imageId></map>" +
                "<bug><id>90</id><summary>Floating rock near the docks</summary><state>DEV</state><x>10</x><y>20</y><z>0</z></bug>" +
                "</project></bugstar>"));
            _server = new BugstarServer.Server(RestService, AttachmentService, AuthenticationService, store);
            // The server is listening before any test runs.
            _server.Start();
        }

        public BugstarConnection Connect()
        {
            // Every call makes a fresh connection logged in with the configuration's read-only
            // account, which the tests expect to resolve to user 10.
            BugstarConnection connection = new BugstarConnection(RestService, AttachmentService, AuthenticationService, Config.CookieTimeout);
            connection.Login(Config.ReadOnlyUsername, Config.ReadOnlyPassword, Config.UserDomain);
            return connection;
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }

    /// <summary>
    /// Shares the RS_TOOLSROOT collection with the path patcher tests, so these never run while
    /// that variable is being swapped.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class BugstarTests : IClassFixture<BugstarServerFixture>
    {
        private readonly BugstarServerFixture _fixture;

        public BugstarTests(BugstarServerFixture fixture)
        {
            _fixture = fixture;
        }

        private Bug CreateBug(BugstarConnection connection, Project project, string summary)
        {
            // Component 41 is Music under Audio, and developer 10 and tester 11 are the seeded
            // users. State is left unset.
            BugBuilder builder = new BugBuilder(project)
            {
                Summary = summary,
                Description = "Seen in the testbed level.",
                Category = BugCategory.A,
                Priority = BugPriority.High,
                ComponentId = 41,
                DeveloperId = 10,
                TesterId = 11,
            };
            builder.Tags.Add("tools");
            // ToBug creates the bug on the server through the connection and returns it with its
            // new id.
            return builder.ToBug(connection);
        }

        [Fact]
        public void LoginReadsTheProjectAndItsUsers()
        {
            BugstarConnection connection = _fixture.Connect();
            Project project = Project.GetProjectById(connection, _fixture.Config.ProjectId);

            Assert.Equal("Testbed", project.Name);
            User[] users = project.Users;
            // Users come back in seeding order, so users[1] is the tester, whose studio 1 resolves
            // to North.
            Assert.Equal(new[] { "builder", "tester" }, users.Select(u => u.UserName));
            Assert.Equal("North", users[1].Studio.Name);
            Assert.Equal(10u, project.CurrentUser.Id);
        }

        [Fact]
        public void CreatedBugReadsBack()
        {
            BugstarConnection connection = _fixture.Connect();
            Project project = Project.GetProjectById(connection, _fixture.Config.ProjectId);

            Bug created = CreateBug(connection, project, "Crash when loading the testbed");
            // Reading the bug back by id checks what the server stored rather than the builder's
            // own values.
            Bug read = project.GetBugById(created.Id);

            Assert.NotEqual(0u, created.Id);
            Assert.Equal("Crash when loading the testbed", read.Summary);
            Assert.Equal(BugCategory.A, read.Category);
            Assert.Equal(BugPriority.High, read.Priority);
            // CreateBug sets no state, so Dev is the state a new bug gets when none is given.
            Assert.Equal(BugState.Dev, read.State);
            Assert.Equal(new[] { "tools" }, read.Tags);
            // The full name joins parent component 40 and child 41 with a spaced colon.
            Assert.Equal("Audio : Music", read.Component.FullName);
            Assert.Equal("Build Account", read.Developer.Name);
            Assert.Equal("Tess Ter", read.Tester.Name);
        }

        [Fact]
        public void CreatedBugKeepsTheBuildersStateLocationDueDateAndGrid()
        {
            BugstarConnection connection = _fixture.Connect();
            Project project = Project.GetProjectById(connection, _fixture.Config.ProjectId);
            // Sets the four fields that CreateBug leaves at their defaults, so each one's round
            // trip is checked.
            BugBuilder builder = new BugBuilder(project)
            {
                Summary = "Door stuck at the warehouse",
                State = BugState.Planned,
                Location = new Vector3f(12.5f, -3f, 7f),
                DueDate = new DateTime(2026, 3, 4),
                Grid = 7,
            };

            Bug read = project.GetBugById(builder.ToBug(connection).Id);

            Assert.Equal(BugState.Planned, read.State);
            Assert.Equal(new[] { 12.5f, -3f, 7f }, new[] { read.Location.X, read.Location.Y, read.Location.Z });
            Assert.Equal(new DateTime(2026, 3, 4), read.DueDate);
            Assert.Equal(7u, read.Grid);
        }

        [Fact]
        public void CommentAndAttachmentAreAddedToABug()
        {
            BugstarConnection connection = _fixture.Connect();
            Project project = Project.GetProjectById(connection, _fixture.Config.ProjectId);
            Bug bug = CreateBug(connection, project, "Texture missing on the bridge");
            // A fresh folder for each run keeps the file name bridge.txt, which is checked as the
            // attachment name.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "bridge.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "bridge_01 has no diffuse map");

            Assert.True(BugstarHelper.AddComment(connection, project, bug.Id, "Still there in the latest build"));
            // Uploading and attaching are separate calls: ToAttachment uploads the file, and
            // Bug.Attach links the result to the bug.
            Attachment uploaded = new AttachmentBuilder(project).ToAttachment(connection, file);
            Assert.True(Bug.Attach(bug, uploaded));

            Bug read = project.GetBugById(bug.Id);
            BugComment comment = read.Comments.Single();
            Assert.Equal("Still there in the latest build", comment.Text);
            // The comment's creator is the logged-in read-only account, seeded as builder.
            Assert.Equal("builder", ((User)comment.Creator).UserName);
            Attachment attachment = read.AttachmentList.Single();
            Assert.Equal(uploaded.Id, attachment.Id);
            // Download without a path returns a stream of the file's content.
            using (StreamReader reader = new StreamReader(attachment.Download()))
                Assert.Equal("bridge_01 has no diffuse map", reader.ReadToEnd());
            // Result blocks until the asynchronous attachment info arrives.
            Assert.Equal("bridge.txt", read.GetAttachmentInfoAsync().Result.Single().Name);
        }

        [Fact]
        public void SavedSearchAndFullTextSearchFindBugs()
        {
            BugstarConnection connection = _fixture.Connect();
            Project project = Project.GetProjectById(connection, _fixture.Config.ProjectId);
            Bug crash = CreateBug(connection, project, "Crash in the pause menu");
            Bug typo = CreateBug(connection, project, "Typo in the pause menu");

            // The store holds one search, Crashes, so Single finds it. Its query crash matches the
            // first bug's summary but not the second's.
            LORVIVIO.Interop.Bugstar.Search.Search search = project.CurrentUser.PerformSearch(SearchType.PublicSearch).Single();
            // The argument lists the fields fetched for each bug.
            IList<Bug> found = search.GetBugs("Id,Summary");

            Assert.Equal("Crashes", search.Name);
            Assert.Contains(found, b => b.Id == crash.Id && b.Summary == "Crash in the pause menu");
            Assert.DoesNotContain(found, b => b.Id == typo.Id);
            // A full-text search for typo must return exactly the second bug's id.
            Assert.Equal(new[] { typo.Id }, BugstarHelper.FindBugIdsWithText(connection, project, "typo"));
        }

        [Fact]
        public void ActorLookupFindsATeamById()
        {
            BugstarConnection connection = _fixture.Connect();
            Project project = Project.GetProjectById(connection, _fixture.Config.ProjectId);

            // Id 20 is the seeded team, so the factory returns the Team subtype.
            Actor team = ActorFactory.CreateActorById(project, 20);

            Assert.IsType<Team>(team);
            Assert.Equal("Tools", team.Name);
        }

        [Fact]
        public void FailedAttachmentDownloadLeavesNoFile()
        {
            BugstarConnection connection = _fixture.Connect();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");

            // Downloading to a path reports failure with false and must not leave a partial file
            // behind.
            Assert.False(new Attachment(connection, 4000000000).Download(file));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void PermissionsAreThoseOfTheUserAsked()
        {
            BugstarConnection connection = _fixture.Connect();
            Project project = Project.GetProjectById(connection, _fixture.Config.ProjectId);

            IDictionary<PermissionType, bool> permissions = project.Users.Single(u => u.UserName == "tester").Permissions;

            Assert.True(permissions[PermissionType.Tester]);
            // A permission the user lacks is absent from the dictionary rather than stored as
            // false.
            Assert.False(permissions.ContainsKey(PermissionType.Developer));
        }

        [Fact]
        public void MapBoundsAndAreaSearchKeepTheirDecimalsUnderACommaLocale()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so parsing or formatting that follows the
            // current culture would misread -100.5 or 10.5. The finally block restores the
            // thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                BugstarConnection connection = _fixture.Connect();
                Project project = Project.GetProjectById(connection, _fixture.Config.ProjectId);

                Map map = Map.GetMapById(project, 60);
                // Bug 90 at (10,20) lies 0.5 from the centre (10.5,20), inside the radius of 1.5.
                List<Bug> found = project.GetOpenBugsInArea(new Vector2f(10.5f, 20f), 1.5f);

                Assert.Equal(-100.5f, map.LowerLeft.X);
                Assert.Equal(100.5f, map.UpperRight.X);
                Assert.Contains(found, b => b.Id == 90);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LoginIsRequiredAndWrongPasswordsAreRefused()
        {
            // This connection never logs in, and no cookie timeout is passed.
            BugstarConnection connection = new BugstarConnection(_fixture.RestService, _fixture.AttachmentService, _fixture.AuthenticationService);
            BugstarQuery query = new BugstarQueryBuilder(_fixture.RestService) { RelativeQuery = "Projects" }.ToQuery();

            // Queries wrap the login failure in BugstarException, while Login itself throws
            // InvalidLoginException directly.
            BugstarException notLoggedIn = Assert.Throws<BugstarException>(() => connection.RunQuery(query));
            Assert.IsType<InvalidLoginException>(notLoggedIn.InnerException);
            Assert.Throws<InvalidLoginException>(() => connection.Login("builder", "wrong", _fixture.Config.UserDomain));
            Assert.False(connection.IsValidConnection());
        }

        [Fact]
        public void BugWithASmallColourValueLoads()
        {
            BugstarConnection connection = _fixture.Connect();
            Project project = Project.GetProjectById(connection, _fixture.Config.ProjectId);

            Bug bug;
            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<bug><id>7</id><summary>Blue marker</summary><colour>255</colour></bug>")))
                bug = new Bug(project, stream);

            // 255 fills only the lowest byte of the packed colour, and that byte is blue.
            Assert.Equal(System.Windows.Media.Color.FromRgb(0, 0, 255), bug.Colour);
        }

        [Fact]
        public void TimeWithFractionalMinutesParses()
        {
            LORVIVIO.Interop.Bugstar.Time.BugstarTime time = new LORVIVIO.Interop.Bugstar.Time.BugstarTimeParser().Parse("1h 1.5m");

            // 1h 1.5m is 61.5 minutes. The result is 61, so the half minute is dropped.
            Assert.Equal(61u, time.TotalMinutes);
        }

        [Fact]
        public void AssertWithoutSecondaryIdsSerialises()
        {
            BugstarConnection connection = _fixture.Connect();
            Project project = Project.GetProjectById(connection, _fixture.Config.ProjectId);

            XElement xml = new LORVIVIO.Interop.Bugstar.Asserts.GameAssert(project).Serialize();

            // Without secondary ids, no secondaryId element is written at all.
            Assert.Empty(xml.Elements("secondaryId"));
        }

        [Fact]
        public void CheckpointKeepsFractionalAttempts()
        {
            BugstarConnection connection = _fixture.Connect();
            Project project = Project.GetProjectById(connection, _fixture.Config.ProjectId);

            MissionCheckpoint checkpoint = new MissionCheckpoint(new Mission(project),
                XElement.Parse("<checkpoint><id>1</id><checkpoint>Bridge</checkpoint><expectedAttempts>2.5</expectedAttempts></checkpoint>"));

            // The expected attempts keep their fraction: 2.5 stays 2.5 rather than becoming a
            // whole number.
            Assert.Equal(2.5f, checkpoint.ProjectedAttempts);
        }

        [Fact]
        public void ExpiredTicketSessionAsksForANewLogin()
        {
            // Both connections use a cookie timeout of 1000, which the 1500 ms sleep below
            // outlasts.
            BugstarConnection first = new BugstarConnection(_fixture.RestService, _fixture.AttachmentService, _fixture.AuthenticationService, 1000);
            BugstarTicket ticket = first.Login(_fixture.Config.ReadOnlyUsername, _fixture.Config.ReadOnlyPassword, _fixture.Config.UserDomain);
            BugstarConnection connection = new BugstarConnection(_fixture.RestService, _fixture.AttachmentService, _fixture.AuthenticationService, 1000);
            // A second connection logs in with the first one's ticket instead of credentials.
            Assert.True(connection.Login(ticket));
            Thread.Sleep(1500);
            BugstarQuery query = new BugstarQueryBuilder(_fixture.RestService) { RelativeQuery = "Projects" }.ToQuery();

            // Once the session has expired, queries fail the same way as they do with no login.
            BugstarException expired = Assert.Throws<BugstarException>(() => connection.RunQuery(query));
            Assert.IsType<InvalidLoginException>(expired.InnerException);
            Assert.False(connection.IsValidConnection());
        }

        [Fact]
        public void MissingResourceGivesNotFound()
        {
            BugstarConnection connection = _fixture.Connect();
            // Bug 999999 is not among the seeded bugs.
            BugstarQuery query = new BugstarQueryBuilder(_fixture.RestService) { RelativeQuery = "Projects/1/Bugs/999999" }.ToQuery();

            BugstarException ex = Assert.Throws<BugstarException>(() => connection.RunQuery(query));
            Assert.IsType<NotFoundException>(ex.InnerException);
        }
    }
}
