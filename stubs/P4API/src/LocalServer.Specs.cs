// Stand-in for the Perforce server's spec and history commands, used by the P4.Net stand-in (P4API): info, login,
// user, client, change, changes, describe, labels, label, tag, labelsync, diff2, branch, branches, integrate and
// interchanges against the local server folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace P4API
{
    internal partial class LocalServer
    {
        private void Info()
        {
            // serverVersion is a fixed string in this stub, unlike a real Perforce server, whose
            // p4 info reports its actual product, platform and build.
            m_out.Add(String.Format("User name: {0}", m_conn.User), "userName", m_conn.User, "clientName", m_conn.Client,
                "clientRoot", (null != m_client) ? m_client.Root : null, "clientHost", m_conn.Host, "clientCwd", m_conn.CWD,
                "serverAddress", m_conn.Port, "serverRoot", m_root, "serverVersion", "P4D/LOCALFOLDER",
                "serverDate", ServerDate());
        }

        /// <summary>
        /// The server's local time as p4 info gives it: "2024/01/31 12:00:00 -0800 PST".
        /// </summary>
        private static String ServerDate()
        {
            DateTimeOffset now = DateTimeOffset.Now;
            TimeSpan offset = now.Offset;
            return String.Format("{0:yyyy/MM/dd HH:mm:ss} {1}{2:00}{3:00} {4}", now, (offset < TimeSpan.Zero) ? "-" : "+",
                Math.Abs(offset.Hours), Math.Abs(offset.Minutes), TimeZoneInfo.Local.StandardName);
        }

        /// <summary>
        /// Shows or sets a counter; only "change", the last changelist number given out, is kept.
        /// </summary>
        private void Counter(Options options)
        {
            int value;
            // Only the change counter is kept in this stub, unlike p4 counter, which shows and
            // sets counters of any name.
            if ("change" != options.Files.FirstOrDefault())
                m_out.Errors.Add("Only the 'change' counter is kept.");
            else if (options.Files.Count > 1 && int.TryParse(options.Files[1], out value))
                m_state.Counter = value;
            m_out.Add(null, "counter", "change", "value", m_state.Counter);
        }

        private void LoginStatus()
        {
            UserSpec user;
            if (!m_state.Users.TryGetValue(m_conn.User ?? "", out user) || null == user.Password)
                m_out.Info("'login' not necessary, no password set for this user.");
            else if (user.TicketExpiry <= Now())
                m_out.Errors.Add("Perforce password (P4PASSWD) invalid or unset.");
            else
            {
                long left = user.TicketExpiry - Now();
                m_out.Add(String.Format("User {0} ticket expires in {1} hours {2} minutes.", user.Name, left / 3600, left % 3600 / 60),
                    "User", user.Name, "TicketExpiration", left);
            }
        }

        private void Logout()
        {
            UserSpec user;
            if (m_state.Users.TryGetValue(m_conn.User ?? "", out user))
                user.TicketExpiry = 0;
            m_out.Info(String.Format("User {0} logged out.", m_conn.User));
        }

        /// <summary>
        /// Forms are records whose first field names the spec; "-i" saves one, "-d" deletes one.
        /// </summary>
        private static String FormField(P4Form input, String name)
        {
            String value;
            return input.Fields.TryGetValue(name, out value) ? value : null;
        }

        private static List<String> FormLines(P4Form input, String name)
        {
            String[] lines;
            return input.ArrayFields.TryGetValue(name, out lines) ? lines.ToList() : new List<String>();
        }

        private void User(Options options, P4Form input)
        {
            if (options.Has("i"))
            {
                String name = FormField(input, "User");
                UserSpec user;
                if (!m_state.Users.TryGetValue(name, out user))
                    m_state.Users[name] = user = new UserSpec { Name = name };
                // Only the password is taken from a saved user form in this stub, unlike p4 user
                // -i, which also stores Email, FullName and the other fields.
                user.Password = FormField(input, "Password") ?? user.Password;
                m_out.Info(String.Format("User {0} saved.", name));
                return;
            }
            String userName = options.Files.FirstOrDefault() ?? m_conn.User;
            // Email and FullName are always built from the user name and connection host here, not
            // read from a stored spec as p4 user -o does.
            m_out.Add(null, "User", userName, "Email", userName + "@" + m_conn.Host, "FullName", userName);
        }

        private void Client(Options options, P4Form input)
        {
            ClientSpec client;
            if (options.Has("i"))
            {
                String name = FormField(input, "Client");
                if (!m_state.Clients.TryGetValue(name, out client))
                    m_state.Clients[name] = client = new ClientSpec { Name = name };
                client.Owner = FormField(input, "Owner") ?? m_conn.User;
                client.Host = FormField(input, "Host");
                client.Root = FormField(input, "Root");
                client.Description = FormField(input, "Description");
                client.View = FormLines(input, "View");
                client.Update = Now();
                m_out.Info(String.Format("Client {0} saved.", name));
                return;
            }
            String clientName = options.Get("d") ?? options.Files.FirstOrDefault() ?? m_conn.Client;
            if (options.Has("d"))
            {
                if (m_state.Clients.TryGetValue(clientName, out client) && client.Opened.Any())
                    m_out.Errors.Add(String.Format("Client '{0}' has files opened.", clientName));
                else if (m_state.Clients.Remove(clientName))
                    m_out.Info(String.Format("Client {0} deleted.", clientName));
                else
                    m_out.Errors.Add(String.Format("Client '{0}' doesn't exist.", clientName));
                return;
            }
            if (!m_state.Clients.TryGetValue(clientName, out client))
                client = new ClientSpec { Name = clientName, Owner = m_conn.User, Root = m_conn.CWD, View = { String.Format("//depot/... //{0}/...", clientName) } };
            // Options and LineEnd always come back fixed in this stub, and client -i ignores them,
            // unlike p4 client, which stores the form's values and returns them.
            P4Record record = m_out.Add(null, "Client", client.Name, "Owner", client.Owner, "Host", client.Host, "Root", client.Root,
                "Description", client.Description, "Options", "noallwrite noclobber nocompress unlocked nomodtime normdir",
                "LineEnd", "local", "Update", (client.Update > 0) ? (object)client.Update : null);
            record.ArrayFields["View"] = client.View.ToArray();
        }

        private void Change(Options options, P4Form input)
        {
            ChangeSpec change;
            int number;
            if (options.Has("d"))
            {
                int.TryParse(options.Get("d"), out number);
                int open = m_state.Clients.Values.Sum(c => c.Opened.Values.Count(o => o.Change == number));
                if (!m_state.Changes.TryGetValue(number, out change))
                    m_out.Errors.Add(String.Format("Change {0} unknown.", options.Get("d")));
                else if ("submitted" == change.Status)
                    m_out.Errors.Add(String.Format("Change {0} is already committed.", number));
                else if (open > 0)
                    m_out.Errors.Add(String.Format("Change {0} has {1} open file(s) associated with it and can't be deleted.", number, open));
                else
                {
                    m_state.Changes.Remove(number);
                    m_out.Info(String.Format("Change {0} deleted.", number));
                }
                return;
            }
            if (options.Has("i"))
            {
                String desc = (FormField(input, "Description") ?? "").Trim();
                bool created = !int.TryParse(FormField(input, "Change"), out number);
                if (created)
                {
                    number = ++m_state.Counter;
                    m_state.Changes[number] = new ChangeSpec { Number = number, User = m_conn.User, Client = m_conn.Client, Status = "pending", Time = Now() };
                }
                if (!m_state.Changes.TryGetValue(number, out change) || "pending" != change.Status)
                {
                    m_out.Errors.Add(String.Format("Change {0} unknown.", number));
                    return;
                }
                change.Desc = desc;
                foreach (String line in FormLines(input, "Files").Where(l => null != m_client))
                {
                    OpenedFile opened;
                    if (m_client.Opened.TryGetValue(line.Split('\t', ' ')[0], out opened))
                        opened.Change = number;
                }
                m_out.Info(String.Format("Change {0} {1}.", number, created ? "created" : "updated"));
                return;
            }
            bool known = int.TryParse(options.Files.FirstOrDefault(), out number) && m_state.Changes.TryGetValue(number, out change);
            if (options.Files.Any() && !known)
            {
                m_out.Errors.Add(String.Format("Change {0} unknown.", options.Files[0]));
                return;
            }
            m_state.Changes.TryGetValue(number, out change);
            P4Record record = m_out.Add(null, "Change", known ? number.ToString() : "new", "Client", known ? change.Client : m_conn.Client,
                "User", known ? change.User : m_conn.User, "Status", known ? change.Status : "new",
                "Description", known ? change.Desc : "<enter description here>");
            IEnumerable<String> files = known && "submitted" == change.Status ? change.Files.Select(f => f.Split('#')[0])
                : (null != m_client ? m_client.Opened.Where(o => o.Value.Change == number).Select(o => o.Key + "\t# " + o.Value.Action) : new String[0]);
            if (files.Any())
                record.ArrayFields["Files"] = files.ToArray();
        }

        /// <summary>
        /// Depot files of a change: submitted revisions, or the files opened in it.
        /// </summary>
        private List<KeyValuePair<String, Revision>> ChangeFiles(ChangeSpec change)
        {
            if ("submitted" == change.Status)
            {
                return change.Files.Select(f => f.Split('#'))
                    .Select(p => new KeyValuePair<String, Revision>(p[0], RevisionOf(p[0], int.Parse(p[1])))).ToList();
            }
            return m_state.Clients.Values.SelectMany(c => c.Opened.Where(o => o.Value.Change == change.Number))
                .Select(o => new KeyValuePair<String, Revision>(o.Key, new Revision { Rev = o.Value.Rev, Action = o.Value.Action, Type = o.Value.Type }))
                .ToList();
        }

        private void Changes(Options options)
        {
            IEnumerable<ChangeSpec> changes = m_state.Changes.Values.Reverse()
                .Where(c => !options.Has("s") || c.Status == options.Get("s"))
                .Where(c => !options.Has("u") || c.User == options.Get("u"))
                .Where(c => !options.Has("c") || c.Client == options.Get("c"));
            if (options.Files.Any())
            {
                changes = changes.Where(c => options.Files.Any(arg =>
                {
                    String path, spec;
                    SplitSpec(arg, out path, out spec);
                    return c.Number >= LowerChange(spec) && c.Number <= UpperChange(spec)
                        && ChangeFiles(c).Any(f => MatchesArg(f.Key, path));
                }));
            }
            if (options.Has("m"))
                changes = changes.Take(int.Parse(options.Get("m")));
            foreach (ChangeSpec c in changes.ToList())
            {
                String desc = options.Has("l") ? c.Desc : new String((c.Desc ?? "").Take(31).ToArray());
                m_out.Add(String.Format("Change {0} on {1} by {2}@{3}{4} '{5}'", c.Number, Date(c.Time), c.User, c.Client,
                    "pending" == c.Status ? " *pending*" : "", desc),
                    "change", c.Number, "time", c.Time, "user", c.User, "client", c.Client, "status", c.Status,
                    "changeType", "public", "path", CommonPath(ChangeFiles(c).Select(f => f.Key)), "desc", desc);
            }
        }

        private void Describe(Options options)
        {
            foreach (String arg in options.Files)
            {
                int number;
                ChangeSpec c = null;
                if (!int.TryParse(arg, out number) || !m_state.Changes.TryGetValue(number, out c))
                {
                    m_out.Errors.Add(String.Format("{0} - no such changelist.", arg));
                    continue;
                }
                List<KeyValuePair<String, Revision>> files = ChangeFiles(c);
                P4Record record = m_out.Add(String.Format("Change {0} by {1}@{2} on {3}{4}", c.Number, c.User, c.Client, Date(c.Time),
                    "pending" == c.Status ? " *pending*" : ""),
                    "change", c.Number, "user", c.User, "client", c.Client, "time", c.Time, "desc", c.Desc, "status", c.Status,
                    "changeType", "public", "path", CommonPath(files.Select(f => f.Key)));
                // Only the description and the affected-file list are written, with no diffs,
                // unlike p4 describe, which prints each file's diff unless -s is given.
                m_out.Texts.Add("\t" + c.Desc);
                if (files.Any())
                {
                    record.ArrayFields["depotFile"] = files.Select(f => f.Key).ToArray();
                    record.ArrayFields["action"] = files.Select(f => f.Value.Action).ToArray();
                    record.ArrayFields["type"] = files.Select(f => f.Value.Type).ToArray();
                    record.ArrayFields["rev"] = files.Select(f => f.Value.Rev.ToString()).ToArray();
                    record.ArrayFields["fileSize"] = files.Select(f => f.Value.Size.ToString()).ToArray();
                    record.ArrayFields["digest"] = files.Select(f => f.Value.Digest ?? "").ToArray();
                    m_out.Texts.Add("Affected files ...");
                    m_out.Texts.AddRange(files.Select(f => String.Format("... {0}#{1} {2}", f.Key, f.Value.Rev, f.Value.Action)));
                }
            }
        }

        #region Labels and branches
        /// <summary>
        /// Labels and branch specs share one form: -o shows, -i saves, -d deletes.
        /// </summary>
        private void Spec(String kind, Dictionary<String, LabelSpec> specs, Options options, P4Form input)
        {
            String field = Char.ToUpper(kind[0]) + kind.Substring(1);
            LabelSpec spec;
            if (options.Has("i"))
            {
                String name = FormField(input, field);
                if (!specs.TryGetValue(name, out spec))
                    specs[name] = spec = new LabelSpec { Name = name };
                spec.Owner = FormField(input, "Owner") ?? m_conn.User;
                spec.Description = FormField(input, "Description");
                spec.Options = FormField(input, "Options");
                spec.View = FormLines(input, "View");
                spec.Update = Now();
                m_out.Info(String.Format("{0} {1} saved.", field, name));
                return;
            }
            if (options.Has("d"))
            {
                if (specs.Remove(options.Get("d")))
                    m_out.Info(String.Format("{0} {1} deleted.", field, options.Get("d")));
                else
                    m_out.Errors.Add(String.Format("{0} '{1}' doesn't exist.", field, options.Get("d")));
                return;
            }
            String specName = options.Files.FirstOrDefault();
            LabelSpec template = null;
            if (options.Has("t") && !specs.TryGetValue(options.Get("t"), out template))
            {
                m_out.Errors.Add(String.Format("{0} '{1}' doesn't exist.", field, options.Get("t")));
                return;
            }
            if (!specs.TryGetValue(specName ?? "", out spec))
            {
                spec = new LabelSpec { Name = specName, Owner = m_conn.User, Options = "unlocked noautoreload", View = { "//depot/..." } };
                if (null != template)
                {
                    spec.Description = template.Description;
                    spec.Options = template.Options;
                    spec.View = template.View.ToList();
                }
            }
            P4Record record = m_out.Add(null, field, spec.Name, "Owner", spec.Owner, "Description", spec.Description ?? "Created by " + m_conn.User + ".",
                "Options", spec.Options, "Update", (spec.Update > 0) ? (object)spec.Update : null);
            record.ArrayFields["View"] = spec.View.ToArray();
        }

        private void Label(Options options, P4Form input)
        {
            Spec("label", m_state.Labels, options, input);
        }

        private void Branch(Options options, P4Form input)
        {
            Spec("branch", m_state.Branches, options, input);
        }

        private void List(String kind, Dictionary<String, LabelSpec> specs, Options options)
        {
            IEnumerable<LabelSpec> list = specs.Values.OrderBy(l => l.Name, StringComparer.Ordinal)
                .Where(l => Filter(l.Name, options)).Where(l => !options.Has("u") || l.Owner == options.Get("u"));
            if (options.Files.Any())
                list = list.Where(l => l.Revs.Keys.Any(f => options.Files.Any(a => MatchesArg(f, a.Split('#', '@')[0]))));
            if (options.Has("m"))
                list = list.Take(int.Parse(options.Get("m")));
            foreach (LabelSpec spec in list.ToList())
            {
                // Access repeats the update time in this stub, unlike a Perforce server, which
                // records a label's or branch's last access time separately.
                m_out.Add(String.Format("{0} {1} {2} '{3}'", Char.ToUpper(kind[0]) + kind.Substring(1), spec.Name, Date(spec.Update), spec.Description),
                    kind, spec.Name, "Owner", spec.Owner, "Update", spec.Update, "Access", spec.Update,
                    "Description", spec.Description, "Options", spec.Options);
            }
        }

        private void Labels(Options options)
        {
            List("label", m_state.Labels, options);
        }

        private void Branches(Options options)
        {
            List("branch", m_state.Branches, options);
        }

        /// <summary>
        /// tag: puts the files at the given (else head) revisions into the label. labelsync: the same at the
        /// revisions had on this client, over the label's view when no files are given, dropping the rest
        /// unless -a.
        /// </summary>
        private void Tag(Options options, bool sync)
        {
            String name = options.Get("l");
            LabelSpec label;
            if (null == name || (!m_state.Labels.TryGetValue(name, out label) && sync))
            {
                m_out.Errors.Add(String.Format("Label '{0}' unknown.", name));
                return;
            }
            if (null == label)
                m_state.Labels[name] = label = new LabelSpec { Name = name, Owner = m_conn.User, Options = "unlocked noautoreload", View = { "//depot/..." }, Update = Now() };
            List<String> args = options.Files.Any() ? options.Files : label.View.Select(v => v.Split(' ')[0]).ToList();
            Dictionary<String, int> tagged = new Dictionary<String, int>();
            foreach (String arg in args)
            {
                String spec;
                foreach (String depotFile in Match(arg, out spec).Where(f => null != FileOf(f)))
                {
                    int rev = RevAt(FileOf(depotFile), spec ?? (sync ? "#have" : "#head"));
                    if (rev > 0 && !IsDeleted(RevisionOf(depotFile, rev)))
                        tagged[depotFile] = rev;
                }
            }
            if (sync && !options.Has("a"))
            {
                foreach (String removed in label.Revs.Keys.Where(f => !tagged.ContainsKey(f)).ToList())
                {
                    label.Revs.Remove(removed);
                    m_out.Add(String.Format("{0} - deleted", removed), "depotFile", removed, "action", "deleted");
                }
            }
            foreach (KeyValuePair<String, int> file in tagged)
            {
                String action = label.Revs.ContainsKey(file.Key) ? "updated" : "added";
                label.Revs[file.Key] = file.Value;
                m_out.Add(String.Format("{0}#{1} - {2}", file.Key, file.Value, action), "depotFile", file.Key, "rev", file.Value, "action", action);
            }
            if (!tagged.Any())
                m_out.Warnings.Add(String.Format("{0} - no such file(s).", String.Join(" ", args)));
        }

        /// <summary>
        /// Compares the files two specifiers name (status identical, content, types, left only, right only).
        /// </summary>
        private void Diff2(Options options)
        {
            if (options.Files.Count != 2)
            {
                m_out.Errors.Add("Usage: diff2 [ -d<flags> -q -t -u ] file file2");
                return;
            }
            String leftPath, leftSpec, rightPath, rightSpec;
            SplitSpec(options.Files[0], out leftPath, out leftSpec);
            SplitSpec(options.Files[1], out rightPath, out rightSpec);
            ViewMap pair = new ViewMap(new[] { leftPath + " " + rightPath });
            String ignored;
            IEnumerable<String> lefts = Match(leftPath, out ignored);
            IEnumerable<String> pairs = lefts.Union(Match(rightPath, out ignored).Select(r => pair.Translate(r, 1)).Where(l => null != l));
            foreach (String left in pairs.Distinct().ToList())
            {
                String right = pair.Translate(left, 0);
                Revision l = RevisionOf(left, RevAt(FileOf(left), leftSpec));
                Revision r = RevisionOf(right, RevAt(FileOf(right), rightSpec));
                l = IsDeleted(l) ? null : l;
                r = IsDeleted(r) ? null : r;
                String status = (null == l && null == r) ? null : (null == l) ? "right only" : (null == r) ? "left only"
                    : (l.Type != r.Type) ? "types" : (l.Digest != r.Digest) ? "content" : "identical";
                if (null == status || ("identical" == status && options.Has("q")))
                    continue;
                // Only the header line with its status is written, with no diff text, and of the
                // flags only -q is read, unlike p4 diff2, which prints the differing lines.
                m_out.Add(String.Format("==== {0}#{1} - {2}#{3} ==== {4}", left, (null != l) ? l.Rev.ToString() : "none", right,
                    (null != r) ? r.Rev.ToString() : "none", status),
                    "status", status, "depotFile", (null != l) ? left : null, "rev", (null != l) ? (object)l.Rev : null,
                    "type", (null != l) ? l.Type : null, "depotFile2", (null != r) ? right : null,
                    "rev2", (null != r) ? (object)r.Rev : null, "type2", (null != r) ? r.Type : null);
            }
        }

        /// <summary>
        /// Source/target pairs of a branch spec (-b) or of a "from to" argument pair, and the target filter.
        /// </summary>
        private ViewMap IntegrationView(Options options, out List<String> targets)
        {
            LabelSpec branch;
            targets = options.Files.ToList();
            if (options.Has("b"))
            {
                if (m_state.Branches.TryGetValue(options.Get("b"), out branch))
                    return new ViewMap(branch.View);
                m_out.Errors.Add(String.Format("No such branch '{0}'.", options.Get("b")));
                return null;
            }
            if (options.Files.Count != 2)
            {
                m_out.Errors.Add("Usage: integrate [ -b branch ] fromFile toFile");
                return null;
            }
            targets = new List<String> { options.Files[1] };
            return new ViewMap(new[] { options.Files[0].Split('#', '@')[0] + " " + options.Files[1].Split('#', '@')[0] });
        }

        /// <summary>
        /// Source revisions not yet integrated into their targets, as (source, target, revision).
        /// </summary>
        private List<Tuple<String, String, Revision>> Pending(ViewMap view, List<String> targets, bool force)
        {
            List<Tuple<String, String, Revision>> result = new List<Tuple<String, String, Revision>>();
            String spec = targets.Select(t => { String p, s; SplitSpec(t, out p, out s); return s; }).FirstOrDefault(s => null != s);
            foreach (DepotFile source in m_state.Files.Values.OrderBy(f => f.Path, StringComparer.Ordinal))
            {
                String target = view.Translate(source.Path, 0);
                if (null == target || (targets.Any() && !targets.Any(t => MatchesArg(target, t.Split('#', '@')[0]))))
                    continue;
                DepotFile targetFile = FileOf(target);
                IEnumerable<String> froms = ((null != targetFile) ? targetFile.Revs.Select(r => r.From) : Enumerable.Empty<String>())
                    .Concat(m_state.Clients.Values.Where(c => c.Opened.ContainsKey(target)).Select(c => c.Opened[target].From));
                int done = force ? 0 : froms.Where(f => null != f && f.StartsWith(source.Path + "#"))
                    .Select(f => int.Parse(f.Substring(source.Path.Length + 1))).DefaultIfEmpty(0).Max();
                int upper = RevAt(source, spec);
                foreach (Revision rev in source.Revs.Where(r => r.Rev > done && r.Rev <= upper && r.Change >= LowerChange(spec)))
                    result.Add(Tuple.Create(source.Path, target, rev));
            }
            return result;
        }

        /// <summary>
        /// Opens the targets for branch or integrate from their sources, taking the source content.
        /// </summary>
        private void Integrate(Options options)
        {
            List<String> targets;
            ViewMap view = IntegrationView(options, out targets);
            int change = ChangeOption(options);
            if (null == view || !NeedClient() || change < 0)
                return;
            foreach (IGrouping<String, Tuple<String, String, Revision>> group in Pending(view, targets, options.Has("f")).GroupBy(p => p.Item2))
            {
                Tuple<String, String, Revision> last = group.Last();
                String target = group.Key, local = LocalOf(target);
                if (null == local || IsDeleted(last.Item3))
                    continue;
                DepotFile targetFile = FileOf(target);
                String action = (null == targetFile || IsDeleted(targetFile.Head)) ? "branch" : "integrate";
                int rev = (null != targetFile) ? targetFile.Revs.Count + 1 : 1;
                // The target is opened even with -n, which here only skips writing the file,
                // unlike p4 integrate -n, which previews the result and opens nothing.
                m_client.Opened[target] = new OpenedFile { Action = action, Type = last.Item3.Type, Change = change, Rev = rev, From = last.Item1 + "#" + last.Item3.Rev };
                if (!options.Has("n"))
                    WriteLocal(last.Item1, last.Item3.Rev, local);
                m_out.Add(String.Format("{0}#{1} - {2} from {3}#{4},#{5}", target, rev, action, last.Item1, group.First().Item3.Rev, last.Item3.Rev),
                    "depotFile", target, "clientFile", local, "workRev", rev, "action", action, "fromFile", last.Item1,
                    "startFromRev", group.First().Item3.Rev - 1, "endFromRev", last.Item3.Rev);
            }
            if (!m_out.Records.Any())
                m_out.Warnings.Add(String.Format("{0} - all revision(s) already integrated.", String.Join(" ", options.Files)));
        }

        /// <summary>
        /// Changes whose source revisions are not yet integrated into their targets.
        /// </summary>
        private void Interchanges(Options options)
        {
            List<String> targets;
            ViewMap view = IntegrationView(options, out targets);
            if (null == view)
                return;
            List<int> numbers = Pending(view, targets, options.Has("f")).Select(p => p.Item3.Change).Distinct().OrderBy(n => n).ToList();
            foreach (ChangeSpec c in numbers.Select(n => m_state.Changes[n]))
            {
                m_out.Add(String.Format("Change {0} on {1} by {2}@{3} '{4}'", c.Number, Date(c.Time), c.User, c.Client, c.Desc),
                    "change", c.Number, "time", c.Time, "user", c.User, "client", c.Client, "status", c.Status, "desc", c.Desc);
            }
            if (!numbers.Any())
                m_out.Warnings.Add("All revision(s) already integrated.");
        }
        #endregion // Labels and branches
    }
}
