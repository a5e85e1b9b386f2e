// Stand-in for the Perforce server's database, kept in a local folder by the P4.Net stand-in (P4API): depot files
// and their revisions, changelists numbered in order, clients with their views, have lists and opened files,
// labels, branch specs and users with their tickets. Saved as server.xml; file contents under archive/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace P4API
{
    internal class Revision
    {
        public int Rev;
        public String Action;
        public int Change;
        public String Type;
        public long Time;
        public long Size;
        public String Digest;
        /// <summary>Source "//path#rev" of an integration, else null.</summary>
        public String From;
    }

    internal class DepotFile
    {
        public String Path;
        public List<Revision> Revs = new List<Revision>();
        public Revision Head { get { return this.Revs.LastOrDefault(); } }
    }

    internal class ChangeSpec
    {
        public int Number;
        public String User, Client, Desc, Status;
        public long Time;
        /// <summary>Submitted revisions as "//path#rev".</summary>
        public List<String> Files = new List<String>();
    }

    internal class OpenedFile
    {
        public String Action, Type, From;
        public int Change, Rev;
    }

    /// <summary>
    /// A client here keeps only its name, owner, host, root, description, update time, view, have
    /// list and opened files. The Options, SubmitOptions, LineEnd and AltRoots fields of a Perforce
    /// client spec are not stored by this stub.
    /// </summary>
    internal class ClientSpec
    {
        public String Name, Owner, Host, Root, Description;
        public long Update;
        public List<String> View = new List<String>();
        public Dictionary<String, int> Have = new Dictionary<String, int>();
        public Dictionary<String, OpenedFile> Opened = new Dictionary<String, OpenedFile>();
    }

    /// <summary>A label, or (with Revs unused) a branch spec.</summary>
    internal class LabelSpec
    {
        public String Name, Owner, Description, Options;
        public long Update;
        public List<String> View = new List<String>();
        public Dictionary<String, int> Revs = new Dictionary<String, int>();
    }

    /// <summary>
    /// Only the name, password and ticket expiry are kept here; a Perforce user spec also has Email
    /// and FullName fields, which this stub does not store.
    /// </summary>
    internal class UserSpec
    {
        public String Name, Password;
        public long TicketExpiry;
    }

    internal class ServerState
    {
        public int Counter;
        public Dictionary<String, DepotFile> Files = new Dictionary<String, DepotFile>();
        public SortedDictionary<int, ChangeSpec> Changes = new SortedDictionary<int, ChangeSpec>();
        public Dictionary<String, ClientSpec> Clients = new Dictionary<String, ClientSpec>();
        public Dictionary<String, LabelSpec> Labels = new Dictionary<String, LabelSpec>();
        public Dictionary<String, LabelSpec> Branches = new Dictionary<String, LabelSpec>();
        public Dictionary<String, UserSpec> Users = new Dictionary<String, UserSpec>();

        #region Load and save
        public static ServerState Load(String file)
        {
            ServerState state = new ServerState();
            if (!File.Exists(file))
                return state;
            XElement root = XDocument.Load(file).Root;
            state.Counter = (int)root.Attribute("counter");
            foreach (XElement e in root.Elements("file"))
            {
                DepotFile f = new DepotFile { Path = S(e, "path") };
                f.Revs = e.Elements("rev").Select(r => new Revision
                {
                    Rev = (int)r.Attribute("rev"), Action = S(r, "action"), Change = (int)r.Attribute("change"),
                    Type = S(r, "type"), Time = (long)r.Attribute("time"), Size = (long)r.Attribute("size"),
                    Digest = S(r, "digest"), From = S(r, "from"),
                }).ToList();
                state.Files[f.Path] = f;
            }
            foreach (XElement e in root.Elements("change"))
            {
                ChangeSpec c = new ChangeSpec
                {
                    Number = (int)e.Attribute("number"), User = S(e, "user"), Client = S(e, "client"),
                    Desc = S(e, "desc"), Status = S(e, "status"), Time = (long)e.Attribute("time"),
                    Files = Items(e, "f"),
                };
                state.Changes[c.Number] = c;
            }
            foreach (XElement e in root.Elements("client"))
            {
                ClientSpec c = new ClientSpec
                {
                    Name = S(e, "name"), Owner = S(e, "owner"), Host = S(e, "host"), Root = S(e, "root"),
                    Description = S(e, "description"), Update = (long)e.Attribute("update"), View = Items(e, "view"),
                };
                foreach (XElement h in e.Elements("have"))
                    c.Have[S(h, "path")] = (int)h.Attribute("rev");
                foreach (XElement o in e.Elements("opened"))
                    c.Opened[S(o, "path")] = new OpenedFile
                    {
                        Action = S(o, "action"), Type = S(o, "type"), From = S(o, "from"),
                        Change = (int)o.Attribute("change"), Rev = (int)o.Attribute("rev"),
                    };
                state.Clients[c.Name] = c;
            }
            foreach (String kind in new[] { "label", "branch" })
            {
                foreach (XElement e in root.Elements(kind))
                {
                    LabelSpec l = new LabelSpec
                    {
                        Name = S(e, "name"), Owner = S(e, "owner"), Description = S(e, "description"),
                        Options = S(e, "options"), Update = (long)e.Attribute("update"), View = Items(e, "view"),
                    };
                    foreach (XElement r in e.Elements("tagged"))
                        l.Revs[S(r, "path")] = (int)r.Attribute("rev");
                    ("label" == kind ? state.Labels : state.Branches)[l.Name] = l;
                }
            }
            foreach (XElement e in root.Elements("user"))
            {
                UserSpec u = new UserSpec { Name = S(e, "name"), Password = S(e, "password"), TicketExpiry = (long)e.Attribute("ticket") };
                state.Users[u.Name] = u;
            }
            return state;
        }

        public void Save(String file)
        {
            XElement root = new XElement("server", new XAttribute("counter", this.Counter));
            root.Add(this.Files.Values.Select(f => new XElement("file", A("path", f.Path),
                f.Revs.Select(r => new XElement("rev", A("rev", r.Rev), A("action", r.Action), A("change", r.Change),
                    A("type", r.Type), A("time", r.Time), A("size", r.Size), A("digest", r.Digest), A("from", r.From))))));
            root.Add(this.Changes.Values.Select(c => new XElement("change", A("number", c.Number), A("user", c.User),
                A("client", c.Client), A("desc", c.Desc), A("status", c.Status), A("time", c.Time),
                c.Files.Select(f => new XElement("f", f)))));
            root.Add(this.Clients.Values.Select(c => new XElement("client", A("name", c.Name), A("owner", c.Owner),
                A("host", c.Host), A("root", c.Root), A("description", c.Description), A("update", c.Update),
                c.View.Select(v => new XElement("view", v)),
                c.Have.Select(h => new XElement("have", A("path", h.Key), A("rev", h.Value))),
                c.Opened.Select(o => new XElement("opened", A("path", o.Key), A("action", o.Value.Action),
                    A("type", o.Value.Type), A("from", o.Value.From), A("change", o.Value.Change), A("rev", o.Value.Rev))))));
            foreach (String kind in new[] { "label", "branch" })
            {
                root.Add(("label" == kind ? this.Labels : this.Branches).Values.Select(l => new XElement(kind,
                    A("name", l.Name), A("owner", l.Owner), A("description", l.Description), A("options", l.Options),
                    A("update", l.Update), l.View.Select(v => new XElement("view", v)),
                    l.Revs.Select(r => new XElement("tagged", A("path", r.Key), A("rev", r.Value))))));
            }
            root.Add(this.Users.Values.Select(u => new XElement("user", A("name", u.Name), A("password", u.Password),
                A("ticket", u.TicketExpiry))));
            new XDocument(root).Save(file);
        }

        private static String S(XElement e, String name)
        {
            XAttribute a = e.Attribute(name);
            return (null != a) ? a.Value : null;
        }

        private static XAttribute A(String name, object value)
        {
            return (null != value) ? new XAttribute(name, value) : null;
        }

        private static List<String> Items(XElement e, String name)
        {
            return e.Elements(name).Select(i => i.Value).ToList();
        }
        #endregion // Load and save
    }
}
