// Stand-in for the bug tracker's REST server: form login with a session cookie, the REST paths under the
// configured REST service (projects, studios, users, teams, defaults, components, maps and grids, missions,
// bugs with comments, attachments and time records, saved searches, bug groups, full text and location
// searches, bug actions) and attachment downloads, answered in the server's XML from a BugstarStore, over
// HTTP on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace BugstarServer
{
    /// <summary>
    /// The HTTP server. Unauthenticated REST requests are redirected to the login page, as the tracker does;
    /// a form POST of j_username/j_password to the authentication address gives the session a new, logged
    /// in cookie.
    /// </summary>
    public sealed class Server : IDisposable
    {
        #region Constants
        private const string SessionCookie = "JSESSIONID";

        /// <summary>
        /// Bug actions and the state each one moves a bug to.
        /// </summary>
        private static readonly Dictionary<string, string> ActionStates = new Dictionary<string, string>
        {
            { "ACTION_RESOLVE", "BUILD_RESOLVED" },
            { "ACTION_VERSION", "TEST_TO_VERIFY" },
            { "ACTION_WAIVE", "REVIEW_WAIVED" },
            { "ACTION_MARK_AS_DUPLICATE", "REVIEW_DUPLICATE" },
            { "ACTION_MARK_AS_NOT_SEEN", "REVIEW_NOT_SEEN" },
            { "ACTION_REQUEST_MORE_INFO", "TEST_MORE_INFO" },
            { "ACTION_MARK_AS_NOT_IN_BUILD", "DEV_FAIL" },
            { "ACTION_CLOSE", "CLOSED_FIXED" },
            { "ACTION_REOPEN", "DEV_FAIL" },
            { "ACTION_INITIATE", "DEV" },
            { "ACTION_POSTPONE", "PLANNED" },
        };

        private static readonly string[] OpenStates =
            { "DEV", "PLANNED", "TEST_MORE_INFO", "ON_HOLD", "DEV_FAIL", "BLOCKED", "BLOCKED_PLANNED", "TEST_NOT_SEEN" };
        #endregion

        #region Fields
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, uint?> _sessions = new Dictionary<string, uint?>();
        private readonly string _restPath;
        private readonly string _attachmentPath;
        private readonly string _authenticationPath;
        private readonly string _loginPagePath;
        private Thread _thread;
        #endregion

        #region Properties
        public BugstarStore Store { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// A server for the three service addresses of a bugstar configuration; it listens on
        /// 127.0.0.1 at the REST service's port.
        /// </summary>
        public Server(Uri restService, Uri attachmentService, Uri authenticationService, BugstarStore store)
        {
            Store = store;
            _restPath = restService.AbsolutePath.TrimEnd('/') + "/";
            _attachmentPath = attachmentService.AbsolutePath.TrimEnd('/') + "/";
            _authenticationPath = authenticationService.AbsolutePath;
            _loginPagePath = new Uri(authenticationService, "login").AbsolutePath;
            _listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", restService.Port));
        }
        #endregion

        #region Public Methods
        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "BugstarServer" };
            _thread.Start();
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// A free TCP port on 127.0.0.1.
        /// </summary>
        public static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return (port);
        }
        #endregion

        #region Request handling
        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                string path = request.Url.AbsolutePath;
                string sessionId = ReadSession(request);
                uint? userId = null;
                lock (_sessions)
                {
                    if (sessionId == null || !_sessions.ContainsKey(sessionId))
                    {
                        sessionId = Guid.NewGuid().ToString("N");
                        _sessions.Add(sessionId, null);
                        response.Headers.Add(HttpResponseHeader.SetCookie, String.Format("{0}={1}; Path=/", SessionCookie, sessionId));
                    }
                    userId = _sessions[sessionId];
                }

                if (path == _authenticationPath && request.HttpMethod == "POST")
                {
                    NameValueCollection form = HttpUtility.ParseQueryString(ReadBody(request));
                    string username = form["j_username"] ?? String.Empty;
                    int at = username.IndexOf('@');
                    if (at >= 0)
                        username = username.Substring(0, at);
                    uint? loggedIn;
                    lock (Store.Sync)
                        loggedIn = Store.FindLogin(username, form["j_password"]);
                    if (loggedIn.HasValue)
                    {
                        // A successful login starts a new session, so the client holds a new cookie.
                        string newSession = Guid.NewGuid().ToString("N");
                        lock (_sessions)
                            _sessions.Add(newSession, loggedIn);
                        response.Headers.Set(HttpResponseHeader.SetCookie, String.Format("{0}={1}; Path=/", SessionCookie, newSession));
                    }
                    Send(response, 200, new XElement("login", loggedIn.HasValue ? "ok" : "failed"));
                    return;
                }
                if (path == _loginPagePath)
                {
                    Send(response, 200, new XElement("login"));
                    return;
                }
                if (!userId.HasValue)
                {
                    response.Redirect(_loginPagePath);
                    response.Close();
                    return;
                }

                if (path.StartsWith(_attachmentPath, StringComparison.Ordinal))
                    HandleAttachment(response, path.Substring(_attachmentPath.Length), request.QueryString);
                else if (path.StartsWith(_restPath, StringComparison.Ordinal))
                {
                    string[] segments = path.Substring(_restPath.Length).Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                    object result;
                    lock (Store.Sync)
                        result = Rest(request.HttpMethod, segments, request.QueryString, ReadBody(request), userId.Value);
                    if (result is XElement)
                        Send(response, 200, (XElement)result);
                    else
                        SendText(response, result.ToString());
                }
                else
                    throw new HttpError(404, "No such path.");
            }
            catch (HttpError ex)
            {
                Send(response, ex.Status, new XElement("error", ex.Message));
            }
            catch (XmlException ex)
            {
                Send(response, 400, new XElement("error", ex.Message));
            }
            catch (Exception ex)
            {
                Send(response, 500, new XElement("error", ex.Message));
            }
        }

        private void HandleAttachment(HttpListenerResponse response, string command, NameValueCollection query)
        {
            if (command != "DownloadAttachment")
                throw new HttpError(404, "No such attachment command.");
            AttachmentData attachment;
            lock (Store.Sync)
                Store.Attachments.TryGetValue(ParseId(query["id"]), out attachment);
            if (attachment == null)
                throw new HttpError(404, "No such attachment.");
            response.StatusCode = 200;
            response.ContentType = attachment.ContentType;
            response.ContentLength64 = attachment.Content.Length;
            response.OutputStream.Write(attachment.Content, 0, attachment.Content.Length);
            response.Close();
        }
        #endregion

        #region REST paths
        private object Rest(string method, string[] s, NameValueCollection query, string body, uint userId)
        {
            switch (s[0])
            {
                case "Projects":
                    if (s.Length == 1)
                        return Get(method, () => new XElement("projects", Store.Projects.Values.Select(DescribeProject)));
                    ProjectData project;
                    if (!Store.Projects.TryGetValue(ParseId(s[1]), out project))
                        throw new HttpError(404, "No such project.");
                    if (s.Length == 2)
                        return Get(method, () => DescribeProject(project));
                    return ProjectRest(method, project, s.Skip(2).ToArray(), query, body, userId);
                case "Studios":
                    if (s.Length == 1)
                        return Get(method, () => new XElement("studios", Store.Studios.Select(e => new XElement("studios", e.Attributes()))));
                    XElement studio = Store.Studios.FirstOrDefault(e => (uint)e.Attribute("id") == ParseId(s[1]));
                    return Get(method, () => new XElement("studio", Found(studio).Attributes()));
                case "Bugs":
                    if (s.Length == 2)
                        return Get(method, () => new XElement(Found(Store.FindBug(ParseId(s[1])))));
                    break;
            }
            throw new HttpError(404, "No such path.");
        }

        private object ProjectRest(string method, ProjectData project, string[] s, NameValueCollection query, string body, uint userId)
        {
            XElement currentUser = project.Users.FirstOrDefault(u => (uint)u.Element("id") == userId);
            switch (s[0])
            {
                case "Users":
                    if (s.Length == 1)
                        return Get(method, () => new XElement("users", project.Users.Select(BugstarStore.Public)));
                    if (s[1] == "Search")
                        return Get(method, () => new XElement("users", project.Users
                            .Where(u => String.Equals((string)u.Element("username"), query["username"], StringComparison.OrdinalIgnoreCase))
                            .Select(BugstarStore.Public)));
                    XElement user = Found(project.Users.FirstOrDefault(u => (uint)u.Element("id") == ParseId(s[1])));
                    return UserRest(method, project, user, s.Skip(2).ToArray(), query);
                case "CurrentUser":
                    return UserRest(method, project, Found(currentUser), s.Skip(1).ToArray(), query);
                case "Developers":
                case "Testers":
                    string role = s[0] == "Developers" ? "developer" : "tester";
                    return Get(method, () => new XElement("users", project.Users
                        .Where(u => (bool?)u.Element(role) == true).Select(BugstarStore.Public)));
                case "TeamsV2":
                    return Get(method, () => new XElement("teams", project.Teams.Select(e => new XElement(e))));
                case "Teams":
                    return Get(method, () => new XElement(ById(project.Teams, s, 1)));
                case "Defaults":
                    return Get(method, () => new XElement("teams", project.Defaults.Select(e => new XElement("team", e.Elements()))));
                case "Components":
                    if (s.Length == 1)
                        return Get(method, () => new XElement("components", project.Components.Select(e => new XElement(e))));
                    return Get(method, () => new XElement(ById(project.Components, s, 1)));
                case "Maps":
                    return MapRest(method, project, s, query);
                case "MissionsV2":
                    if (s.Length == 1)
                        return Get(method, () => new XElement("missions", project.Missions.Select(e => new XElement(e))));
                    XElement mission = ById(project.Missions, s, 1);
                    if (s.Length == 2)
                        return Get(method, () => new XElement(mission));
                    if (s[2] == "Bugs")
                        return Get(method, () => BugList(project.Bugs.Values.Where(b => (string)b.Element("mission") == (string)mission.Element("id")), query));
                    break;
                case "Bugs":
                    return BugRest(method, project, s, query, body, userId);
                case "CreateAttachment":
                    if (method != "PUT" && method != "POST")
                        throw new HttpError(405, "Attachments are created with PUT.");
                    XElement upload = XElement.Parse(body);
                    AttachmentData created = Store.AddAttachment((string)upload.Element("filename"),
                        Convert.FromBase64String(((string)upload.Element("content") ?? String.Empty).Trim()), userId);
                    return BugstarStore.Describe(created);
                case "RegisterAttachment":
                    return Get(method, () =>
                    {
                        XElement bug = Found(project.Bugs.ContainsKey(ParseId(query["bugId"])) ? project.Bugs[ParseId(query["bugId"])] : null);
                        AttachmentData attachment = Found(Store.Attachments.ContainsKey(ParseId(query["attachmentId"])) ? Store.Attachments[ParseId(query["attachmentId"])] : null);
                        return Store.UpdateBug(bug, new XElement("bug", new XElement("attachmentList", new XElement("attachment", attachment.Id))), userId);
                    });
                case "FulltextSearch":
                    if (s.Length == 2 && s[1] == "Ids")
                    {
                        if (method != "PUT" && method != "POST")
                            throw new HttpError(405, "Full text searches are sent with PUT.");
                        string text = (string)XElement.Parse(body).Attribute("query");
                        return new XElement("bugs", project.Bugs.Values.Where(b => BugstarStore.Matches(b, text))
                            .Select(b => new XElement("bug", new XAttribute("id", (string)b.Element("id")))));
                    }
                    break;
            }
            throw new HttpError(404, "No such path.");
        }

        private object UserRest(string method, ProjectData project, XElement user, string[] s, NameValueCollection query)
        {
            uint userId = (uint)user.Element("id");
            if (s.Length == 0)
                return Get(method, () => BugstarStore.Public(user));
            switch (s[0])
            {
                case "Image":
                    if (user.Element("imageId") == null)
                        throw new HttpError(404, "The user has no image.");
                    if (method != "GET")
                        throw new HttpError(405, "Only GET is allowed here.");
                    // The image service answers with the attachment id as plain text.
                    return (user.Element("imageId").Value.Trim());
                case "Groups":
                    if (s.Length == 1)
                        return Get(method, () => Listing(project.Groups, userId));
                    break;
                case "Graphs":
                case "Reports":
                    // Saved graphs and reports are not kept: the lists are empty.
                    if (s.Length == 1)
                        return Get(method, () => new XElement("searches"));
                    break;
                case "Bugs":
                    if (s.Length >= 2 && s[1] == "Searches")
                    {
                        if (s.Length == 2)
                            return Get(method, () => Listing(project.Searches, userId));
                        XElement search = ById(project.Searches, s, 2);
                        return Get(method, () => BugList(project.Bugs.Values.Where(b => BugstarStore.Matches(b, (string)search.Element("query"))), query));
                    }
                    if (s.Length == 3 && s[1] == "Groups")
                    {
                        XElement group = ById(project.Groups, s, 2);
                        HashSet<string> ids = new HashSet<string>(group.Elements("bug").Select(b => b.Value.Trim()));
                        return Get(method, () => BugList(project.Bugs.Values.Where(b => ids.Contains((string)b.Element("id"))), query));
                    }
                    break;
            }
            throw new HttpError(404, "No such path.");
        }

        private XElement MapRest(string method, ProjectData project, string[] s, NameValueCollection query)
        {
            if (s.Length == 1)
                return Get(method, () => new XElement("maps", project.Maps.Select(m => new XElement("map", m.Elements().Where(e => e.Name != "grid")))));
            XElement map = ById(project.Maps, s, 1);
            if (s.Length == 2)
                return Get(method, () => new XElement("map", map.Elements().Where(e => e.Name != "grid")));
            if (s[2] == "Grids")
            {
                if (s.Length == 3)
                    return Get(method, () => new XElement("grids", map.Elements("grid").Select(e => new XElement(e))));
                XElement grid = ById(map.Elements("grid"), s, 3);
                if (s.Length == 4)
                    return Get(method, () => new XElement(grid));
                if (s[4] == "Bugs")
                    return Get(method, () => BugList(project.Bugs.Values.Where(b => (string)b.Element("grid") == (string)grid.Element("id")), query));
            }
            throw new HttpError(404, "No such path.");
        }

        private XElement BugRest(string method, ProjectData project, string[] s, NameValueCollection query, string body, uint userId)
        {
            if (s.Length == 1)
            {
                if (method != "POST" && method != "PUT")
                    throw new HttpError(405, "Bugs are created with POST.");
                return new XElement(Store.AddBug(project, BugElement(body), userId));
            }
            if (s[1] == "Searches" && s.Length == 3 && s[2] == "OpenByLocation")
            {
                return Get(method, () =>
                {
                    float radius = Number(query["radius"]), x = Number(query["x"]), y = Number(query["y"]);
                    return BugList(project.Bugs.Values.Where(b =>
                        OpenStates.Contains((string)b.Element("state")) &&
                        Math.Pow(Number((string)b.Element("x")) - x, 2) + Math.Pow(Number((string)b.Element("y")) - y, 2) <= radius * radius), query);
                });
            }

            XElement bug;
            if (!project.Bugs.TryGetValue(ParseId(s[1]), out bug))
                throw new HttpError(404, "No such bug.");
            if (s.Length == 2)
            {
                switch (method)
                {
                    case "GET":
                        return new XElement(bug);
                    case "POST":
                    case "PUT":
                        Store.UpdateBug(bug, BugElement(body), userId);
                        if (query["action"] != null)
                            ApplyAction(bug, query["action"]);
                        return new XElement(bug);
                    default:
                        throw new HttpError(405, "Unsupported method for a bug.");
                }
            }
            switch (s[2])
            {
                case "Comments":
                    if (method == "GET")
                        return new XElement(bug.Element("comments"));
                    return Store.AddComment(bug, XElement.Parse(body), userId);
                case "Attachments":
                    return Get(method, () => new XElement("attachments", bug.Element("attachmentList").Elements("attachment")
                        .Select(a => ParseId(a.Value)).Where(Store.Attachments.ContainsKey)
                        .Select(id => BugstarStore.Describe(Store.Attachments[id]))));
                case "Action":
                    return Get(method, () => { ApplyAction(bug, s.Length > 3 ? s[3] : null); return new XElement(bug); });
                case "BugTimeRecord":
                    if (method != "POST" && method != "PUT")
                        throw new HttpError(405, "Time is recorded with POST or PUT.");
                    XElement posted = XElement.Parse(body);
                    XElement record = new XElement("record",
                        new XElement("bugId", bug.Element("id").Value),
                        posted.Elements().Where(e => e.Name != "bugId").Select(e => new XElement(e)),
                        new XElement("createdAt", BugstarStore.Now()));
                    project.TimeRecords.Add(record);
                    return new XElement(record);
                case "BugTimeRecords":
                    return Get(method, () => new XElement("BugTimeRecords",
                        project.TimeRecords.Where(r => (string)r.Element("bugId") == bug.Element("id").Value).Select(r => new XElement(r))));
            }
            throw new HttpError(404, "No such path.");
        }
        #endregion

        #region Helpers
        private static XElement DescribeProject(ProjectData project)
        {
            return (new XElement("project", new XAttribute("id", project.Id), new XAttribute("name", project.Name ?? String.Empty)));
        }

        /// <summary>
        /// Saved searches or groups that the user can see (their own and those without an owner), as
        /// the server lists them.
        /// </summary>
        private static XElement Listing(IEnumerable<XElement> items, uint userId)
        {
            return (new XElement("searches", items
                .Where(i => (uint?)i.Element("owner") == null || (uint)i.Element("owner") == userId)
                .Select(i => new XElement("search", i.Element("id"), i.Element("name"), i.Element("description")))));
        }

        private static XElement BugList(IEnumerable<XElement> bugs, NameValueCollection query)
        {
            List<XElement> list = bugs.Select(b => BugstarStore.WithFields(b, query["fields"])).ToList();
            return (new XElement("bugs", new XAttribute("totalPages", 1), list));
        }

        private static void ApplyAction(XElement bug, string action)
        {
            string state;
            if (action == null || !ActionStates.TryGetValue(action, out state))
                throw new HttpError(400, "Unknown bug action.");
            XElement stateElem = bug.Element("state");
            if (stateElem == null)
                bug.Add(new XElement("state", state));
            else
                stateElem.Value = state;
        }

        private static XElement BugElement(string body)
        {
            XElement root = XElement.Parse(body.TrimStart('\uFEFF'));
            if (root.Name != "bug")
                throw new HttpError(400, "A bug element is expected.");
            return (root);
        }

        private static XElement ById(IEnumerable<XElement> items, string[] s, int index)
        {
            uint id = ParseId(s[index]);
            return (Found(items.FirstOrDefault(i => (uint?)i.Element("id") == id)));
        }

        private static T Found<T>(T item) where T : class
        {
            if (item == null)
                throw new HttpError(404, "Not found.");
            return (item);
        }

        private static XElement Get(string method, Func<XElement> answer)
        {
            if (method != "GET")
                throw new HttpError(405, "Only GET is allowed here.");
            return (answer());
        }

        private static uint ParseId(string text)
        {
            uint id;
            if (!UInt32.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out id))
                throw new HttpError(404, "Not a valid id.");
            return (id);
        }

        private static float Number(string text)
        {
            float value;
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return (value);
        }

        private static string ReadSession(HttpListenerRequest request)
        {
            string header = request.Headers["Cookie"];
            if (header == null)
                return (null);
            foreach (string part in header.Split(';', ','))
            {
                string[] pair = part.Trim().Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0] == SessionCookie)
                    return (pair[1].Trim('"'));
            }
            return (null);
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            if (!request.HasEntityBody)
                return (String.Empty);
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return (reader.ReadToEnd());
        }

        private static void SendText(HttpListenerResponse response, string text)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(text);
            response.StatusCode = 200;
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static void Send(HttpListenerResponse response, int status, XElement body)
        {
            try
            {
                byte[] bytes = new UTF8Encoding(false).GetBytes(new XDocument(body).ToString(SaveOptions.DisableFormatting));
                response.StatusCode = status;
                response.ContentType = "application/xml; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (HttpListenerException) { }
            catch (ObjectDisposedException) { }
        }
        #endregion

        /// <summary>
        /// An answer with an HTTP error status.
        /// </summary>
        private sealed class HttpError : Exception
        {
            public int Status { get; private set; }

            public HttpError(int status, string message)
                : base(message)
            {
                Status = status;
            }
        }
    }
}
