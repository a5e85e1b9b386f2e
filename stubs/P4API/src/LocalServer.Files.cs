// Stand-in for the Perforce server's file commands, used by the P4.Net stand-in (P4API): sync, edit, add, delete,
// revert, submit, opened, fstat, where, have, files, print and filelog against the local server folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace P4API
{
    internal partial class LocalServer
    {
        private void Dispatch(String command, String[] args, P4Form input)
        {
            switch (command)
            {
                case "sync": Sync(Parse(args, "")); break;
                case "edit": Open(Parse(args, "ct"), "edit"); break;
                case "delete": Open(Parse(args, "c"), "delete"); break;
                case "add": Add(Parse(args, "ct")); break;
                case "revert": Revert(Parse(args, "c")); break;
                case "reopen": Reopen(Parse(args, "ct")); break;
                case "resolve": Resolve(Parse(args, "")); break;
                case "submit": Submit(Parse(args, "cd")); break;
                case "opened": Opened(Parse(args, "cmu")); break;
                case "fstat": Fstat(Parse(args, "cemFT")); break;
                case "where": Where(Parse(args, "")); break;
                case "have": Have(Parse(args, "")); break;
                case "files": Files(Parse(args, "m")); break;
                case "print": Print(Parse(args, "o")); break;
                case "filelog": Filelog(Parse(args, "m")); break;
                case "info": Info(); break;
                case "counter": Counter(Parse(args, "")); break;
                case "login": LoginStatus(); break;
                case "logout": Logout(); break;
                case "user": User(Parse(args, ""), input); break;
                case "client":
                case "workspace": Client(Parse(args, "dt"), input); break;
                case "change":
                case "changelist": Change(Parse(args, "d"), input); break;
                case "changes":
                case "changelists": Changes(Parse(args, "cmsu")); break;
                case "describe": Describe(Parse(args, "d")); break;
                case "labels": Labels(Parse(args, "eEmu")); break;
                case "label": Label(Parse(args, "dt"), input); break;
                case "tag": Tag(Parse(args, "l"), false); break;
                case "labelsync": Tag(Parse(args, "l"), true); break;
                case "diff2": Diff2(Parse(args, "d")); break;
                case "branch": Branch(Parse(args, "d"), input); break;
                case "branches": Branches(Parse(args, "eEmu")); break;
                case "integ":
                case "integrate": Integrate(Parse(args, "bcS")); break;
                case "interchanges": Interchanges(Parse(args, "bS")); break;
                default: m_out.Errors.Add(String.Format("Unknown command '{0}'.  Try 'p4 help' for info.", command)); break;
            }
        }

        private List<String> FilesOrAll(Options options)
        {
            return options.Files.Any() ? options.Files : new List<String> { "//..." };
        }

        private void Sync(Options options)
        {
            if (!NeedClient())
                return;
            foreach (String arg in FilesOrAll(options))
            {
                String spec;
                List<String> depotFiles = Match(arg, out spec).Where(f => null != DepotToClient(f) && null != FileOf(f)).ToList();
                if (!depotFiles.Any())
                {
                    m_out.Warnings.Add(String.Format("{0} - no such file(s).", arg));
                    continue;
                }
                int synced = 0;
                foreach (String depotFile in depotFiles)
                {
                    DepotFile file = FileOf(depotFile);
                    int rev = RevAt(file, spec), have;
                    if (IsDeleted(RevisionOf(depotFile, rev)))
                        rev = 0;
                    m_client.Have.TryGetValue(depotFile, out have);
                    if (rev == have && !options.Has("f"))
                        continue;
                    String local = LocalOf(depotFile);
                    if (m_client.Opened.ContainsKey(depotFile))
                    {
                        m_out.Warnings.Add(String.Format("{0} - is opened and not being changed", local));
                        continue;
                    }
                    String action = (0 == rev) ? "deleted" : (0 == have) ? "added" : (rev == have) ? "refreshed" : "updated";
                    if (!options.Has("n"))
                    {
                        if (0 == rev)
                        {
                            m_client.Have.Remove(depotFile);
                            if (!options.Has("k") && File.Exists(local))
                                File.Delete(local);
                        }
                        else
                        {
                            m_client.Have[depotFile] = rev;
                            if (!options.Has("k"))
                                WriteLocal(depotFile, rev, local);
                        }
                    }
                    synced++;
                    m_out.Add(String.Format("{0}#{1} - {2} {3}", depotFile, rev, action, local),
                        "depotFile", depotFile, "clientFile", local, "rev", rev, "action", action,
                        "fileSize", (rev > 0) ? (object)file.Revs[rev - 1].Size : null);
                }
                if (0 == synced)
                    m_out.Warnings.Add(String.Format("{0} - file(s) up-to-date.", arg));
            }
        }

        private int ChangeOption(Options options)
        {
            int change = 0;
            if (options.Has("c") && "default" != options.Get("c") && !int.TryParse(options.Get("c"), out change))
                change = -1;
            ChangeSpec spec;
            if (change != 0 && (!m_state.Changes.TryGetValue(change, out spec) || "pending" != spec.Status))
            {
                m_out.Errors.Add(String.Format("Change {0} unknown.", options.Get("c")));
                return -1;
            }
            return change;
        }

        /// <summary>
        /// Opens had files for edit or delete.
        /// </summary>
        private void Open(Options options, String action)
        {
            int change = ChangeOption(options);
            if (!NeedClient() || change < 0)
                return;
            foreach (String arg in options.Files)
            {
                String spec;
                List<String> depotFiles = Match(arg, out spec).Where(f => m_client.Have.ContainsKey(f)).ToList();
                if (!depotFiles.Any())
                    m_out.Warnings.Add(String.Format("{0} - file(s) not on client.", arg));
                foreach (String depotFile in depotFiles)
                {
                    OpenedFile opened;
                    int have = m_client.Have[depotFile];
                    if (m_client.Opened.TryGetValue(depotFile, out opened))
                    {
                        m_out.Warnings.Add(String.Format("{0}#{1} - currently opened for {2}", depotFile, have, opened.Action));
                        continue;
                    }
                    String type = options.Get("t") ?? FileOf(depotFile).Revs[have - 1].Type;
                    m_client.Opened[depotFile] = new OpenedFile { Action = action, Type = type, Change = change, Rev = have };
                    String local = LocalOf(depotFile);
                    if ("delete" == action && !options.Has("k") && File.Exists(local))
                        File.Delete(local);
                    m_out.Add(String.Format("{0}#{1} - opened for {2}", depotFile, have, action),
                        "depotFile", depotFile, "clientFile", local, "workRev", have, "action", action, "type", type);
                }
            }
        }

        private void Add(Options options)
        {
            int change = ChangeOption(options);
            if (!NeedClient() || change < 0)
                return;
            foreach (String arg in options.Files)
            {
                List<String> locals = new List<String>();
                if (2 == Syntax(arg) && ViewMap.HasWildcard(arg))
                {
                    String pattern = FullLocal(arg);
                    String dir = pattern.Substring(0, pattern.Substring(0, pattern.IndexOfAny(new[] { '.', '*' }) + 1).LastIndexOf('/') + 1);
                    if (Directory.Exists(dir))
                        locals.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                            .Where(f => ViewMap.ToRegex(pattern).IsMatch(f.Replace('\\', '/'))));
                }
                else
                {
                    String depotFile = ToDepot(arg);
                    String local = (null != depotFile) ? LocalOf(depotFile) : null;
                    if (null == local)
                        m_out.Warnings.Add(String.Format("{0} - file(s) not in client view.", arg));
                    else
                        locals.Add(local);
                }
                foreach (String local in locals)
                {
                    String depotFile = ToDepot(local);
                    DepotFile file = FileOf(depotFile);
                    if (!File.Exists(local))
                        m_out.Warnings.Add(String.Format("{0} - file(s) not found.", local));
                    else if (m_client.Opened.ContainsKey(depotFile))
                        m_out.Warnings.Add(String.Format("{0} - currently opened for {1}", depotFile, m_client.Opened[depotFile].Action));
                    else if (null != file && !IsDeleted(file.Head))
                        m_out.Warnings.Add(String.Format("{0} - can't add existing file", depotFile));
                    else
                    {
                        // p4 add also applies the typemap and recognises other file types, such as
                        // unicode and utf16 files; this stub sets the type from -t when it is
                        // given, and otherwise calls a file binary if it holds any zero byte and
                        // text if it holds none.
                        String type = options.Get("t") ?? (File.ReadAllBytes(local).Contains((byte)0) ? "binary" : "text");
                        int rev = (null != file) ? file.Revs.Count + 1 : 1;
                        m_client.Opened[depotFile] = new OpenedFile { Action = "add", Type = type, Change = change, Rev = rev };
                        m_out.Add(String.Format("{0}#{1} - opened for add", depotFile, rev),
                            "depotFile", depotFile, "clientFile", local, "workRev", rev, "action", "add", "type", type);
                    }
                }
            }
        }

        private void Revert(Options options)
        {
            if (!NeedClient())
                return;
            int change = options.Has("c") ? ChangeOption(options) : -2;
            List<String> args = options.Files.Any() ? options.Files : (options.Has("a") || change > -2) ? new List<String> { "//..." } : null;
            if (null == args)
            {
                m_out.Errors.Add("Usage: revert [-a -n -k -c changelist#] files...");
                return;
            }
            foreach (String arg in args)
            {
                String spec;
                List<String> depotFiles = Match(arg, out spec).Where(f => m_client.Opened.ContainsKey(f)
                    && (change < -1 || m_client.Opened[f].Change == change)).ToList();
                if (options.Has("a"))
                    depotFiles = depotFiles.Where(f => "edit" == m_client.Opened[f].Action && Unchanged(f)).ToList();
                if (!depotFiles.Any())
                    m_out.Warnings.Add(String.Format("{0} - file(s) not opened on this client.", arg));
                foreach (String depotFile in depotFiles)
                {
                    OpenedFile opened = m_client.Opened[depotFile];
                    int have;
                    m_client.Have.TryGetValue(depotFile, out have);
                    String local = LocalOf(depotFile);
                    bool added = ("add" == opened.Action || "branch" == opened.Action);
                    if (!options.Has("n"))
                    {
                        m_client.Opened.Remove(depotFile);
                        if (!added && !options.Has("k") && have > 0)
                            WriteLocal(depotFile, have, local);
                    }
                    String action = added ? "abandoned" : "reverted";
                    m_out.Add(String.Format("{0}#{1} - was {2}, {3}", depotFile, (have > 0) ? have.ToString() : "none", opened.Action, action),
                        "depotFile", depotFile, "clientFile", local, "haveRev", (have > 0) ? have.ToString() : "none",
                        "oldAction", opened.Action, "action", action);
                }
            }
        }

        /// <summary>
        /// Moves opened files to another change or file type.
        /// </summary>
        private void Reopen(Options options)
        {
            int change = options.Has("c") ? ChangeOption(options) : -2;
            if (!NeedClient() || -1 == change)
                return;
            foreach (String arg in options.Files)
            {
                String spec;
                List<String> depotFiles = Match(arg, out spec).Where(f => m_client.Opened.ContainsKey(f)).ToList();
                if (!depotFiles.Any())
                    m_out.Warnings.Add(String.Format("{0} - file(s) not opened on this client.", arg));
                foreach (String depotFile in depotFiles)
                {
                    OpenedFile opened = m_client.Opened[depotFile];
                    if (change > -2)
                        opened.Change = change;
                    opened.Type = options.Get("t") ?? opened.Type;
                    m_out.Add(String.Format("{0}#{1} - reopened; change {2}", depotFile, opened.Rev, (0 == opened.Change) ? "default" : opened.Change.ToString()),
                        "depotFile", depotFile, "clientFile", LocalOf(depotFile), "workRev", opened.Rev, "action", opened.Action, "type", opened.Type);
                }
            }
        }

        /// <summary>
        /// Integrations here take the source content when they are opened, so no file is left to resolve.
        /// </summary>
        private void Resolve(Options options)
        {
            if (NeedClient())
                m_out.Warnings.Add(String.Format("{0} - no file(s) to resolve.", String.Join(" ", FilesOrAll(options))));
        }

        private bool Unchanged(String depotFile)
        {
            String local = LocalOf(depotFile);
            int have = m_client.Have[depotFile];
            return File.Exists(local) && Digest(File.ReadAllBytes(local)) == FileOf(depotFile).Revs[have - 1].Digest;
        }

        private void Submit(Options options)
        {
            if (!NeedClient())
                return;
            int change = options.Has("c") ? ChangeOption(options) : 0;
            if (change < 0)
                return;
            String desc = (change > 0) ? m_state.Changes[change].Desc : options.Get("d");
            if (String.IsNullOrEmpty(desc))
            {
                m_out.Errors.Add("Change description missing.  You must enter one.");
                return;
            }
            List<String> depotFiles = m_client.Opened.Where(o => o.Value.Change == change).Select(o => o.Key)
                .Where(f => !options.Files.Any() || options.Files.Any(a => MatchesArg(f, a))).OrderBy(f => f, StringComparer.Ordinal).ToList();
            String missing = depotFiles.FirstOrDefault(f => "delete" != m_client.Opened[f].Action && !File.Exists(LocalOf(f)));
            if (!depotFiles.Any() || null != missing)
            {
                m_out.Errors.Add((null != missing) ? String.Format("{0} - file(s) not found; submit aborted.", LocalOf(missing)) : "No files to submit.");
                return;
            }

            // A pending change keeps its number unless later numbers were given out; then it takes the next.
            ChangeSpec spec = (change > 0) ? m_state.Changes[change] : new ChangeSpec { User = m_conn.User, Client = m_client.Name, Desc = desc };
            int number = (change > 0 && change == m_state.Counter) ? change : ++m_state.Counter;
            m_state.Changes.Remove(change);
            spec.Number = number;
            spec.Status = "submitted";
            spec.Time = Now();
            m_state.Changes[number] = spec;
            m_out.Add(String.Format("Submitting change {0}.", number), "change", number, "openFiles", depotFiles.Count);
            m_out.Texts.Add(String.Format("Locking {0} files ...", depotFiles.Count));
            foreach (String depotFile in depotFiles)
            {
                OpenedFile opened = m_client.Opened[depotFile];
                DepotFile file = FileOf(depotFile) ?? (m_state.Files[depotFile] = new DepotFile { Path = depotFile });
                Revision rev = new Revision { Rev = file.Revs.Count + 1, Action = opened.Action, Change = number, Type = opened.Type, Time = spec.Time, From = opened.From };
                if ("delete" == opened.Action)
                    m_client.Have.Remove(depotFile);
                else
                {
                    byte[] content = File.ReadAllBytes(LocalOf(depotFile));
                    rev.Size = content.Length;
                    rev.Digest = Digest(content);
                    String archive = ArchiveFile(depotFile, rev.Rev);
                    Directory.CreateDirectory(Path.GetDirectoryName(archive));
                    File.WriteAllBytes(archive, content);
                    m_client.Have[depotFile] = rev.Rev;
                }
                file.Revs.Add(rev);
                spec.Files.Add(depotFile + "#" + rev.Rev);
                m_client.Opened.Remove(depotFile);
                m_out.Add(String.Format("{0} {1}#{2}", rev.Action, depotFile, rev.Rev), "depotFile", depotFile, "rev", rev.Rev, "action", rev.Action);
            }
            if (number != change && change > 0)
                m_out.Add(String.Format("Change {0} renamed change {1} and submitted.", change, number), "submittedChange", number, "renamedChange", change);
            else
                m_out.Add(String.Format("Change {0} submitted.", number), "submittedChange", number);
        }

        private void Opened(Options options)
        {
            IEnumerable<ClientSpec> clients = options.Has("a") ? m_state.Clients.Values : (null != m_client ? new[] { m_client } : new ClientSpec[0]);
            int change = options.Has("c") ? ChangeOption(options) : -2;
            // p4 opened limits the listing with -m and to one user's files with -u; this stub
            // parses both options but never reads them, so only -a, -c and the file arguments
            // narrow what is listed.
            foreach (ClientSpec client in clients)
            {
                foreach (KeyValuePair<String, OpenedFile> o in client.Opened.OrderBy(o => o.Key, StringComparer.Ordinal))
                {
                    if ((change > -2 && o.Value.Change != change) || (options.Files.Any() && !options.Files.Any(a => MatchesArg(o.Key, a))))
                        continue;
                    int have;
                    client.Have.TryGetValue(o.Key, out have);
                    String changeName = (0 == o.Value.Change) ? "default" : o.Value.Change.ToString();
                    m_out.Add(String.Format("{0}#{1} - {2} {3} change ({4})", o.Key, o.Value.Rev, o.Value.Action, changeName, o.Value.Type),
                        "depotFile", o.Key, "clientFile", new ViewMap(client.View).Translate(o.Key, 0), "rev", o.Value.Rev,
                        "haveRev", (have > 0) ? have.ToString() : "none", "action", o.Value.Action, "change", changeName,
                        "type", o.Value.Type, "user", client.Owner, "client", client.Name);
                }
            }
        }

        private void Fstat(Options options)
        {
            // p4 fstat limits the fields it returns with -T and the files it reports with -F, -e
            // and -c; this stub parses these options but never reads them, so every matching file
            // is reported with every field it can fill.
            foreach (String arg in options.Files)
            {
                String spec;
                List<String> depotFiles = Match(arg, out spec).Where(f => null != FileOf(f)
                    || (null != m_client && m_client.Opened.ContainsKey(f))).ToList();
                if (!depotFiles.Any())
                    m_out.Warnings.Add(String.Format("{0} - no such file(s).", arg));
                foreach (String depotFile in depotFiles)
                {
                    DepotFile file = FileOf(depotFile);
                    Revision head = RevisionOf(depotFile, RevAt(file, spec));
                    OpenedFile opened = null;
                    int have = 0;
                    if (null != m_client)
                    {
                        m_client.Opened.TryGetValue(depotFile, out opened);
                        m_client.Have.TryGetValue(depotFile, out have);
                    }
                    P4Record record = m_out.Add(null, "depotFile", depotFile, "clientFile", LocalOf(depotFile),
                        "isMapped", (null != DepotToClient(depotFile)) ? "" : null);
                    if (null != head)
                    {
                        // p4 fstat gives headModTime as the time the file was last modified on the
                        // client before submit, which can differ from headTime; this stub fills
                        // both fields with the revision's submit time.
                        foreach (KeyValuePair<String, object> field in new Dictionary<String, object> { { "headAction", head.Action },
                            { "headType", head.Type }, { "headTime", head.Time }, { "headRev", head.Rev }, { "headChange", head.Change },
                            { "headModTime", head.Time }, { "fileSize", head.Size }, { "digest", head.Digest } })
                        {
                            if (null != field.Value)
                                record.Fields[field.Key] = field.Value.ToString();
                        }
                    }
                    if (have > 0)
                        record.Fields["haveRev"] = have.ToString();
                    if (null != opened)
                    {
                        record.Fields["action"] = opened.Action;
                        record.Fields["change"] = (0 == opened.Change) ? "default" : opened.Change.ToString();
                        record.Fields["type"] = opened.Type;
                        record.Fields["actionOwner"] = m_conn.User;
                        record.Fields["workRev"] = opened.Rev.ToString();
                    }
                    List<ClientSpec> others = m_state.Clients.Values.Where(c => c != m_client && c.Opened.ContainsKey(depotFile)).ToList();
                    if (others.Any())
                    {
                        record.Fields["otherOpen"] = others.Count.ToString();
                        record.ArrayFields["otherOpen"] = others.Select(c => c.Owner + "@" + c.Name).ToArray();
                        record.ArrayFields["otherAction"] = others.Select(c => c.Opened[depotFile].Action).ToArray();
                    }
                }
            }
        }

        private void Where(Options options)
        {
            if (!NeedClient())
                return;
            foreach (String arg in FilesOrAll(options))
            {
                String path, spec, depotFile, clientFile;
                SplitSpec(arg, out path, out spec);
                bool excluded = false;
                int syntax = Syntax(path);
                if (0 == syntax)
                {
                    depotFile = path;
                    clientFile = this.ClientView.Translate(path, 0, out excluded);
                }
                else
                {
                    clientFile = (1 == syntax) ? path : LocalToClient(path);
                    depotFile = (null != clientFile) ? this.ClientView.Translate(clientFile, 1, out excluded) : null;
                    excluded = excluded && null != depotFile;
                }
                if (null == depotFile || null == clientFile)
                {
                    m_out.Warnings.Add(String.Format("{0} - file(s) not in client view.", arg));
                    continue;
                }
                String local = ClientToLocal(clientFile);
                m_out.Add(String.Format("{0}{1} {2} {3}", excluded ? "-" : "", depotFile, clientFile, local),
                    "depotFile", depotFile, "clientFile", clientFile, "path", local, "unmap", excluded ? "" : null);
            }
        }

        private void Have(Options options)
        {
            if (!NeedClient())
                return;
            foreach (String arg in FilesOrAll(options))
            {
                String spec;
                List<String> depotFiles = Match(arg, out spec).Where(f => m_client.Have.ContainsKey(f)).ToList();
                if (!depotFiles.Any())
                    m_out.Warnings.Add(String.Format("{0} - file(s) not on client.", arg));
                foreach (String depotFile in depotFiles)
                {
                    m_out.Add(String.Format("{0}#{1} - {2}", depotFile, m_client.Have[depotFile], LocalOf(depotFile)),
                        "depotFile", depotFile, "clientFile", DepotToClient(depotFile), "path", LocalOf(depotFile),
                        "haveRev", m_client.Have[depotFile]);
                }
            }
        }

        /// <summary>
        /// Depot files an argument names at the revision its specifier gives, for files, print and filelog.
        /// </summary>
        private IEnumerable<Revision> Revisions(String arg, out List<String> depotFiles)
        {
            String spec;
            List<Revision> revs = new List<Revision>();
            depotFiles = new List<String>();
            foreach (String depotFile in Match(arg, out spec))
            {
                Revision rev = RevisionOf(depotFile, RevAt(FileOf(depotFile), spec));
                if (null != rev)
                {
                    revs.Add(rev);
                    depotFiles.Add(depotFile);
                }
            }
            if (!revs.Any())
                m_out.Warnings.Add(String.Format("{0} - no such file(s).", arg));
            return revs;
        }

        private void Files(Options options)
        {
            foreach (String arg in options.Files)
            {
                List<String> depotFiles;
                List<Revision> revs = Revisions(arg, out depotFiles).ToList();
                // p4 files -m stops the listing after that many files; this stub parses -m but
                // never reads it, so every matching revision is listed.
                for (int n = 0; n < revs.Count; n++)
                {
                    // -e leaves out files whose revision is a delete, move/delete, purge or archive.
                    if (options.Has("e") && System.Text.RegularExpressions.Regex.IsMatch(revs[n].Action ?? "", "delete|purge|archive"))
                        continue;
                    m_out.Add(String.Format("{0}#{1} - {2} change {3} ({4})", depotFiles[n], revs[n].Rev, revs[n].Action, revs[n].Change, revs[n].Type),
                        "depotFile", depotFiles[n], "rev", revs[n].Rev, "change", revs[n].Change, "action", revs[n].Action,
                        "type", revs[n].Type, "time", revs[n].Time);
                }
            }
        }

        private void Print(Options options)
        {
            foreach (String arg in options.Files)
            {
                List<String> depotFiles;
                List<Revision> revs = Revisions(arg, out depotFiles).ToList();
                for (int n = 0; n < revs.Count; n++)
                {
                    m_out.Add(options.Has("q") ? null : String.Format("{0}#{1} - {2} change {3} ({4})", depotFiles[n], revs[n].Rev, revs[n].Action, revs[n].Change, revs[n].Type),
                        "depotFile", depotFiles[n], "rev", revs[n].Rev, "change", revs[n].Change, "action", revs[n].Action,
                        "type", revs[n].Type, "time", revs[n].Time);
                    // -o writes the content to the local file it names instead of the output.
                    if (!IsDeleted(revs[n]) && options.Has("o"))
                        File.Copy(ArchiveFile(depotFiles[n], revs[n].Rev), FullLocal(options.Get("o")), true);
                    else if (!IsDeleted(revs[n]))
                        m_out.Info(File.ReadAllText(ArchiveFile(depotFiles[n], revs[n].Rev)));
                }
            }
        }

        private void Filelog(Options options)
        {
            foreach (String arg in options.Files)
            {
                List<String> depotFiles;
                List<Revision> heads = Revisions(arg, out depotFiles).ToList();
                for (int n = 0; n < heads.Count; n++)
                {
                    int max = options.Has("m") ? int.Parse(options.Get("m")) : int.MaxValue;
                    List<Revision> revs = FileOf(depotFiles[n]).Revs.Take(heads[n].Rev).Reverse().Take(max).ToList();
                    List<ChangeSpec> changes = revs.Select(r => m_state.Changes[r.Change]).ToList();
                    P4Record record = m_out.Add(depotFiles[n], "depotFile", depotFiles[n]);
                    record.ArrayFields["rev"] = revs.Select(r => r.Rev.ToString()).ToArray();
                    record.ArrayFields["change"] = revs.Select(r => r.Change.ToString()).ToArray();
                    record.ArrayFields["action"] = revs.Select(r => r.Action).ToArray();
                    record.ArrayFields["type"] = revs.Select(r => r.Type).ToArray();
                    record.ArrayFields["time"] = revs.Select(r => r.Time.ToString()).ToArray();
                    record.ArrayFields["fileSize"] = revs.Select(r => r.Size.ToString()).ToArray();
                    record.ArrayFields["digest"] = revs.Select(r => r.Digest ?? "").ToArray();
                    record.ArrayFields["user"] = changes.Select(c => c.User).ToArray();
                    record.ArrayFields["client"] = changes.Select(c => c.Client).ToArray();
                    record.ArrayFields["desc"] = changes.Select(c => c.Desc).ToArray();
                    for (int r = 0; r < revs.Count; r++)
                        m_out.Texts.Add(String.Format("... #{0} change {1} {2} on {3} by {4}@{5} ({6}) '{7}'", revs[r].Rev, revs[r].Change,
                            revs[r].Action, Date(revs[r].Time), changes[r].User, changes[r].Client, revs[r].Type, changes[r].Desc));
                }
            }
        }
    }
}
