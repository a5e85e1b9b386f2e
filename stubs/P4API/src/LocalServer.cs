// Stand-in for the Perforce server, used by the P4.Net stand-in (P4API): runs the commands the project sends
// against a local folder (server.xml and archive/), one command at a time. Nothing goes over a network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace P4API
{
    internal partial class LocalServer
    {
        #region Output
        /// <summary>
        /// What a command gives back: tagged records (each with its text line), messages, warnings and errors.
        /// </summary>
        internal class Output
        {
            public List<P4Record> Records = new List<P4Record>();
            public List<String> Texts = new List<String>();
            public List<String> Infos = new List<String>();
            public List<String> Warnings = new List<String>();
            public List<String> Errors = new List<String>();

            /// <summary>
            /// Adds a record from name/value pairs; null values are left out.
            /// </summary>
            public P4Record Add(String text, params object[] pairs)
            {
                P4Record record = new P4Record();
                for (int n = 0; n + 1 < pairs.Length; n += 2)
                {
                    if (null != pairs[n + 1])
                        record.Fields[(String)pairs[n]] = pairs[n + 1].ToString();
                }
                this.Records.Add(record);
                if (null != text)
                    this.Texts.Add(text);
                return record;
            }

            public void Info(String text)
            {
                this.Infos.Add(text);
                this.Texts.Add(text);
            }
        }
        #endregion // Output

        private static readonly object s_lock = new object();
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly String m_root;
        private ServerState m_state;
        private P4Connection m_conn;
        private ClientSpec m_client;
        private Output m_out;

        public LocalServer(String root)
        {
            m_root = root;
        }

        private String StateFile { get { return Path.Combine(m_root, "server.xml"); } }

        public bool ClientExists(String name)
        {
            lock (s_lock)
            using (ServerLock())
                return ServerState.Load(this.StateFile).Clients.ContainsKey(name ?? "");
        }

        /// <summary>
        /// Checks the password and gives the user a ticket for twelve hours.
        /// </summary>
        public Output Login(P4Connection conn, String password)
        {
            lock (s_lock)
            using (ServerLock())
            {
                Begin(conn);
                UserSpec user;
                if (!m_state.Users.TryGetValue(conn.User, out user) || null == user.Password)
                    m_out.Info("'login' not necessary, no password set for this user.");
                else if (user.Password != password)
                    m_out.Errors.Add("Password invalid.");
                else
                {
                    // Tickets here always last a fixed 43200 seconds (twelve hours), unlike
                    // Perforce, which takes the ticket timeout from the Timeout field of the
                    // user's groups and uses twelve hours only as its default.
                    user.TicketExpiry = Now() + 43200;
                    m_out.Info(String.Format("User {0} logged in.", conn.User));
                    m_state.Save(this.StateFile);
                }
                return m_out;
            }
        }

        /// <summary>
        /// Runs one command with its arguments (and, for "-i", the form) and saves the server state.
        /// </summary>
        public Output Execute(P4Connection conn, String command, String[] args, P4Form input)
        {
            lock (s_lock)
            using (ServerLock())
            {
                Begin(conn);
                if ("login" != command && "info" != command && !Authenticated())
                {
                    m_out.Errors.Add("Perforce password (P4PASSWD) invalid or unset.");
                    return m_out;
                }
                Dispatch(command, args ?? new String[0], input);
                m_state.Save(this.StateFile);
                return m_out;
            }
        }

        /// <summary>
        /// Holds the server folder for one command against other processes (the server and its workers share a
        /// depot): a lock file made only if none is there, removed when closed; one left by a process that ended is
        /// taken over after a minute.
        /// </summary>
        private IDisposable ServerLock()
        {
            Directory.CreateDirectory(m_root);
            String path = Path.Combine(m_root, "server.lock");
            while (true)
            {
                try
                {
                    return new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose);
                }
                catch (IOException)
                {
                    if (File.Exists(path) && File.GetLastWriteTimeUtc(path) < DateTime.UtcNow.AddMinutes(-1))
                        File.Delete(path);
                    System.Threading.Thread.Sleep(10);
                }
            }
        }

        private void Begin(P4Connection conn)
        {
            m_conn = conn;
            m_state = ServerState.Load(this.StateFile);
            m_state.Clients.TryGetValue(conn.Client ?? "", out m_client);
            m_out = new Output();
        }

        private bool Authenticated()
        {
            UserSpec user;
            if (!m_state.Users.TryGetValue(m_conn.User ?? "", out user) || null == user.Password)
                return true;
            return user.TicketExpiry > Now() || user.Password == m_conn.Password;
        }

        #region Options
        private class Options
        {
            public Dictionary<String, String> Values = new Dictionary<String, String>();
            public List<String> Files = new List<String>();

            public bool Has(String name) { return this.Values.ContainsKey(name); }

            public String Get(String name)
            {
                String value;
                return this.Values.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// Splits arguments into options and file arguments; the letters in valued take a value.
        /// </summary>
        private static Options Parse(String[] args, String valued)
        {
            Options options = new Options();
            for (int n = 0; n < args.Length; n++)
            {
                String arg = args[n];
                if (arg.Length > 1 && '-' == arg[0])
                {
                    String name = arg.Substring(1, 1);
                    if (valued.Contains(name[0]))
                        options.Values[name] = (arg.Length > 2) ? arg.Substring(2) : (n + 1 < args.Length ? args[++n] : "");
                    else
                        options.Values[arg.Substring(1)] = "";
                }
                else
                    options.Files.Add(arg);
            }
            return options;
        }
        #endregion // Options

        #region Paths
        private static long Now()
        {
            return (long)(DateTime.UtcNow - EPOCH).TotalSeconds;
        }

        private static String Date(long time)
        {
            return EPOCH.AddSeconds(time).ToLocalTime().ToString("yyyy/MM/dd");
        }

        private static void SplitSpec(String arg, out String path, out String spec)
        {
            int at = arg.IndexOfAny(new[] { '#', '@' });
            path = (at < 0) ? arg : arg.Substring(0, at);
            spec = (at < 0) ? null : arg.Substring(at);
        }

        private ViewMap ClientView
        {
            get { return new ViewMap((null != m_client) ? m_client.View : Enumerable.Empty<String>()); }
        }

        private String ClientPrefix
        {
            get { return "//" + m_client.Name + "/"; }
        }

        /// <summary>
        /// 0: depot syntax, 1: client syntax, 2: local syntax.
        /// </summary>
        private int Syntax(String path)
        {
            if (!path.StartsWith("//"))
                return 2;
            return (null != m_client && path.StartsWith(this.ClientPrefix, StringComparison.OrdinalIgnoreCase)) ? 1 : 0;
        }

        private String FullLocal(String path)
        {
            String full = Path.IsPathRooted(path) ? path : Path.Combine(m_conn.CWD ?? Directory.GetCurrentDirectory(), path);
            if (!ViewMap.HasWildcard(full))
                full = Path.GetFullPath(full);
            return full.Replace('\\', '/');
        }

        private String LocalToClient(String local)
        {
            if (null == m_client)
                return null;
            String root = FullLocal(m_client.Root).TrimEnd('/') + "/";
            String full = FullLocal(local);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                return null;
            return this.ClientPrefix + full.Substring(root.Length);
        }

        private String ClientToLocal(String clientFile)
        {
            if (null == clientFile || null == m_client)
                return null;
            String rel = clientFile.Substring(this.ClientPrefix.Length);
            return Path.Combine(m_client.Root, rel.Replace('/', Path.DirectorySeparatorChar));
        }

        private String DepotToClient(String depotFile)
        {
            return (null != m_client) ? this.ClientView.Translate(depotFile, 0) : null;
        }

        private String LocalOf(String depotFile)
        {
            return ClientToLocal(DepotToClient(depotFile));
        }

        /// <summary>
        /// A path in any syntax to its depot path; null when the client view does not map it.
        /// </summary>
        private String ToDepot(String path)
        {
            switch (Syntax(path))
            {
                case 0: return path;
                case 1: return this.ClientView.Translate(path, 1);
                default:
                    String clientFile = LocalToClient(path);
                    return (null != clientFile) ? this.ClientView.Translate(clientFile, 1) : null;
            }
        }

        /// <summary>
        /// A depot path in the given syntax.
        /// </summary>
        private String InSyntax(String depotFile, int syntax)
        {
            if (0 == syntax)
                return depotFile;
            String clientFile = DepotToClient(depotFile);
            if (1 == syntax || null == clientFile)
                return clientFile;
            return ClientToLocal(clientFile).Replace('\\', '/');
        }

        /// <summary>
        /// Depot paths a file argument names (revision specifier cut off): the paths in the depot, opened or
        /// had on this client that match its wildcards, or the one path it maps to.
        /// </summary>
        private List<String> Match(String arg, out String spec)
        {
            String path;
            SplitSpec(arg, out path, out spec);
            if (!ViewMap.HasWildcard(path))
            {
                String depotFile = ToDepot(path);
                return (null != depotFile) ? new List<String> { depotFile } : new List<String>();
            }
            int syntax = Syntax(path);
            Regex regex = ViewMap.ToRegex((2 == syntax) ? FullLocal(path) : path);
            IEnumerable<String> candidates = m_state.Files.Keys;
            if (null != m_client)
                candidates = candidates.Union(m_client.Opened.Keys).Union(m_client.Have.Keys);
            return candidates.Distinct().Where(f =>
            {
                String p = InSyntax(f, syntax);
                return null != p && regex.IsMatch(p);
            }).OrderBy(f => f, StringComparer.Ordinal).ToList();
        }

        private bool MatchesArg(String depotFile, String argPath)
        {
            int syntax = Syntax(argPath);
            String p = InSyntax(depotFile, syntax);
            return null != p && ViewMap.ToRegex((2 == syntax) ? FullLocal(argPath) : argPath).IsMatch(p);
        }

        private bool NeedClient()
        {
            if (null != m_client)
                return true;
            m_out.Errors.Add(String.Format("Client '{0}' unknown - use 'client' command to create it.", m_conn.Client));
            return false;
        }
        #endregion // Paths

        #region Revisions
        private DepotFile FileOf(String depotFile)
        {
            DepotFile file;
            return m_state.Files.TryGetValue(depotFile, out file) ? file : null;
        }

        private static bool IsDeleted(Revision rev)
        {
            return null == rev || rev.Action.EndsWith("delete") || "purge" == rev.Action;
        }

        private Revision RevisionOf(String depotFile, int rev)
        {
            DepotFile file = FileOf(depotFile);
            return (null != file && rev > 0 && rev <= file.Revs.Count) ? file.Revs[rev - 1] : null;
        }

        /// <summary>
        /// The revision a specifier names (#head, #N, #none, #have, @change, @label, @client; for a range its
        /// upper end); 0 when none.
        /// </summary>
        private int RevAt(DepotFile file, String spec)
        {
            if (null == file)
                return 0;
            String s = String.IsNullOrEmpty(spec) ? "#head" : spec;
            int comma = s.IndexOf(',');
            if (comma >= 0)
                s = (comma + 1 < s.Length && "#@".Contains(s[comma + 1])) ? s.Substring(comma + 1) : s[0] + s.Substring(comma + 1);
            String value = s.Substring(1);
            int head = file.Revs.Count, number, rev;
            if ('#' == s[0])
            {
                if ("head" == value) return head;
                if ("none" == value) return 0;
                if ("have" == value) return (null != m_client && m_client.Have.TryGetValue(file.Path, out rev)) ? rev : 0;
                return int.TryParse(value, out number) ? Math.Min(number, head) : head;
            }
            // A date specifier such as "@2020/01/01" is not recognised in this stub: it does not
            // parse as a number, is not "now", and matches no label or client name, so it gives 0.
            // Perforce instead resolves it to the file's revision as of that date.
            if (int.TryParse(value, out number))
                return file.Revs.Where(r => r.Change <= number).Select(r => r.Rev).DefaultIfEmpty(0).Max();
            if ("now" == value)
                return head;
            LabelSpec label;
            if (m_state.Labels.TryGetValue(value, out label))
                return label.Revs.TryGetValue(file.Path, out rev) ? rev : 0;
            ClientSpec client;
            if (m_state.Clients.TryGetValue(value, out client))
                return client.Have.TryGetValue(file.Path, out rev) ? rev : 0;
            return 0;
        }

        /// <summary>
        /// Lowest change a range specifier ("@N,#head") allows.
        /// </summary>
        private static int LowerChange(String spec)
        {
            int number;
            if (null == spec || !spec.Contains(",") || !spec.StartsWith("@"))
                return 0;
            return int.TryParse(spec.Substring(1, spec.IndexOf(',') - 1), out number) ? number : 0;
        }

        /// <summary>
        /// Highest change a specifier allows.
        /// </summary>
        private int UpperChange(String spec)
        {
            String s = (null != spec && spec.Contains(",")) ? spec.Substring(spec.IndexOf(',') + 1).TrimStart('@') : spec;
            int number;
            if (null != s && int.TryParse(s.TrimStart('@'), out number))
                return number;
            LabelSpec label;
            if (null != s && s.StartsWith("@") && m_state.Labels.TryGetValue(s.Substring(1), out label))
                return label.Revs.Select(r => RevisionOf(r.Key, r.Value)).Where(r => null != r).Select(r => r.Change).DefaultIfEmpty(0).Max();
            // A date specifier also gives no upper change here and falls through to int.MaxValue,
            // unlike Perforce, which limits the range to changes submitted by that date.
            return int.MaxValue;
        }

        private String ArchiveFile(String depotFile, int rev)
        {
            return Path.Combine(m_root, "archive", depotFile.TrimStart('/').Replace('/', Path.DirectorySeparatorChar) + "," + rev);
        }

        private static String Digest(byte[] content)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(content)).Replace("-", "");
        }

        /// <summary>
        /// Writes a revision's content to a local file.
        /// </summary>
        private void WriteLocal(String depotFile, int rev, String local)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.Copy(ArchiveFile(depotFile, rev), local, true);
        }

        private static String CommonPath(IEnumerable<String> depotFiles)
        {
            String common = null;
            foreach (String file in depotFiles)
            {
                String dir = file.Substring(0, file.LastIndexOf('/') + 1);
                while (null != common && !dir.StartsWith(common))
                    common = common.Substring(0, common.TrimEnd('/').LastIndexOf('/') + 1);
                common = common ?? dir;
            }
            return (null != common) ? common + "..." : null;
        }

        private static String Wildcard(String filter)
        {
            return "^" + Regex.Escape(filter ?? "*").Replace(@"\*", ".*") + "$";
        }

        private static bool Filter(String name, Options options)
        {
            String filter = options.Get("e") ?? options.Get("E");
            return null == filter || Regex.IsMatch(name, Wildcard(filter),
                options.Has("E") ? RegexOptions.IgnoreCase : RegexOptions.None);
        }
        #endregion // Revisions
    }
}
