// Stand-in for the bug tracker server's database: the studios, projects (users, teams, default groups,
// components, maps with grids, missions, saved searches, bug groups, bugs with comments and time records)
// and attachments it is given or that clients create, kept in memory as XML elements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace BugstarServer
{
    /// <summary>
    /// One project of the store.
    /// </summary>
    public sealed class ProjectData
    {
        public uint Id;
        public string Name;
        public readonly List<XElement> Users = new List<XElement>();
        public readonly List<XElement> Teams = new List<XElement>();
        public readonly List<XElement> Defaults = new List<XElement>();
        public readonly List<XElement> Components = new List<XElement>();
        public readonly List<XElement> Maps = new List<XElement>();
        public readonly List<XElement> Missions = new List<XElement>();
        public readonly List<XElement> Searches = new List<XElement>();
        public readonly List<XElement> Groups = new List<XElement>();
        public readonly SortedDictionary<uint, XElement> Bugs = new SortedDictionary<uint, XElement>();
        public readonly List<XElement> TimeRecords = new List<XElement>();
    }

    /// <summary>
    /// A file uploaded to the server.
    /// </summary>
    public sealed class AttachmentData
    {
        public uint Id;
        public string Name;
        public byte[] Content;
        public uint CreatedBy;
        public DateTime CreatedAt;

        public string ContentType
        {
            get
            {
                switch (System.IO.Path.GetExtension(Name ?? String.Empty).ToLowerInvariant())
                {
                    case ".png": return "image/png";
                    case ".jpg":
                    case ".jpeg": return "image/jpeg";
                    case ".txt":
                    case ".log": return "text/plain";
                    case ".xml": return "application/xml";
                    default: return "application/octet-stream";
                }
            }
        }
    }

    /// <summary>
    /// Everything the stand-in server keeps. Callers lock <see cref="Sync"/> around reads and writes.
    /// </summary>
    public sealed class BugstarStore
    {
        #region Fields
        public readonly object Sync = new object();
        public readonly List<XElement> Studios = new List<XElement>();
        public readonly SortedDictionary<uint, ProjectData> Projects = new SortedDictionary<uint, ProjectData>();
        public readonly Dictionary<uint, AttachmentData> Attachments = new Dictionary<uint, AttachmentData>();
        private uint _nextBugId = 1;
        private uint _nextAttachmentId;
        #endregion

        #region Constructor
        public BugstarStore()
        {
            // Attachment ids differ from one server run to the next, as clients cache downloads by id.
            _nextAttachmentId = (uint)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond % 100000000) * 10 + 1;
        }
        #endregion

        #region Loading
        /// <summary>
        /// Adds what the given document describes:
        /// &lt;bugstar&gt; with &lt;studio id name/&gt; and &lt;project id name&gt; elements; a project holds
        /// &lt;user&gt; (with &lt;password&gt;), &lt;team&gt;, &lt;default&gt;, &lt;component&gt;, &lt;map&gt; (with
        /// &lt;grid&gt;s), &lt;mission&gt;, &lt;search&gt; (&lt;owner&gt;, &lt;query&gt;), &lt;group&gt; (&lt;owner&gt;,
        /// &lt;bug&gt; ids) and &lt;bug&gt; elements in the server's own XML form.
        /// </summary>
        public void Load(XElement root)
        {
            lock (Sync)
            {
                foreach (XElement studio in root.Elements("studio"))
                    Studios.Add(new XElement(studio));
                foreach (XElement projectElem in root.Elements("project"))
                {
                    uint id = (uint)projectElem.Attribute("id");
                    ProjectData project;
                    if (!Projects.TryGetValue(id, out project))
                    {
                        project = new ProjectData { Id = id };
                        Projects.Add(id, project);
                    }
                    project.Name = (string)projectElem.Attribute("name") ?? project.Name;
                    project.Users.AddRange(projectElem.Elements("user").Select(e => new XElement(e)));
                    project.Teams.AddRange(projectElem.Elements("team").Select(e => new XElement(e)));
                    project.Defaults.AddRange(projectElem.Elements("default").Select(e => new XElement(e)));
                    project.Components.AddRange(projectElem.Elements("component").Select(e => new XElement(e)));
                    project.Maps.AddRange(projectElem.Elements("map").Select(e => new XElement(e)));
                    project.Missions.AddRange(projectElem.Elements("mission").Select(e => new XElement(e)));
                    project.Searches.AddRange(projectElem.Elements("search").Select(e => new XElement(e)));
                    project.Groups.AddRange(projectElem.Elements("group").Select(e => new XElement(e)));
                    foreach (XElement bug in projectElem.Elements("bug"))
                        AddBug(project, new XElement(bug), 0);
                }
            }
        }
        #endregion

        #region Users and sessions
        /// <summary>
        /// Id of the user with this name and password in any project, or null.
        /// </summary>
        public uint? FindLogin(string username, string password)
        {
            XElement user = Projects.Values.SelectMany(p => p.Users).FirstOrDefault(u =>
                String.Equals((string)u.Element("username"), username, StringComparison.OrdinalIgnoreCase) &&
                (string)u.Element("password") == password);
            return (user == null ? (uint?)null : (uint)user.Element("id"));
        }

        /// <summary>
        /// A user as the server sends it: without the password.
        /// </summary>
        public static XElement Public(XElement user)
        {
            XElement copy = new XElement(user);
            copy.Elements("password").Remove();
            return (copy);
        }
        #endregion

        #region Bugs
        /// <summary>
        /// Stores a new bug of the project and returns it; the server sets the id and the
        /// creation fields, and comments without a creator get the creating user.
        /// </summary>
        public XElement AddBug(ProjectData project, XElement bug, uint userId)
        {
            uint id;
            if (!UInt32.TryParse((string)bug.Element("id"), out id) || id == 0 || FindBug(id) != null)
                id = _nextBugId;
            _nextBugId = Math.Max(_nextBugId, id + 1);

            bug.Elements("project").Remove();
            SetValue(bug, "id", id);
            SetValue(bug, "projectId", project.Id);
            string now = Now();
            if (bug.Element("createdById") == null) SetValue(bug, "createdById", userId);
            if (bug.Element("createdOn") == null) SetValue(bug, "createdOn", now);
            SetValue(bug, "lastModifiedById", userId);
            SetValue(bug, "lastModifiedOn", now);
            if (bug.Element("state") == null) SetValue(bug, "state", "DEV");
            XElement comments = bug.Element("comments");
            if (comments == null)
                bug.Add(comments = new XElement("comments"));
            foreach (XElement comment in comments.Elements("comment"))
                StampComment(comment, userId);
            if (bug.Element("attachmentList") == null)
                bug.Add(new XElement("attachmentList"));
            project.Bugs[id] = bug;
            return (bug);
        }

        /// <summary>
        /// Applies an update that carries the whole bug or some of its fields: fields replace the
        /// stored ones, comments not yet on the server (creator 0) and "addcomment" elements are
        /// appended, attachments are added to the list.
        /// </summary>
        public XElement UpdateBug(XElement stored, XElement update, uint userId)
        {
            string[] kept = { "id", "projectId", "project", "createdById", "createdOn", "comments", "addcomment", "attachmentList" };
            foreach (XElement field in update.Elements().Where(e => !kept.Contains(e.Name.LocalName)))
                SetElement(stored, new XElement(field));

            XElement comments = stored.Element("comments");
            IEnumerable<XElement> newComments = update.Elements("comments").Elements("comment")
                .Where(c => (uint?)c.Element("creator") == null || (uint)c.Element("creator") == 0);
            foreach (XElement comment in newComments.ToList())
                comments.Add(StampComment(new XElement(comment), userId));
            foreach (XElement added in update.Elements("addcomment"))
                comments.Add(StampComment(new XElement("comment", new XElement("text", (string)added.Element("text"))), userId));

            XElement attachments = stored.Element("attachmentList");
            foreach (XElement attachment in update.Elements("attachmentList").Elements("attachment"))
                if (!attachments.Elements("attachment").Any(a => a.Value == attachment.Value))
                    attachments.Add(new XElement(attachment));

            SetValue(stored, "lastModifiedById", userId);
            SetValue(stored, "lastModifiedOn", Now());
            return (stored);
        }

        /// <summary>
        /// Appends a comment to a bug and returns it as stored.
        /// </summary>
        public XElement AddComment(XElement bug, XElement comment, uint userId)
        {
            XElement stored = StampComment(new XElement(comment), userId);
            bug.Element("comments").Add(stored);
            SetValue(bug, "lastModifiedById", userId);
            SetValue(bug, "lastModifiedOn", Now());
            return (stored);
        }

        public XElement FindBug(uint id)
        {
            foreach (ProjectData project in Projects.Values)
            {
                XElement bug;
                if (project.Bugs.TryGetValue(id, out bug))
                    return (bug);
            }
            return (null);
        }

        /// <summary>
        /// Whether the bug's summary or description holds the text, in any case; an empty text
        /// matches every bug.
        /// </summary>
        public static bool Matches(XElement bug, string text)
        {
            if (String.IsNullOrEmpty(text))
                return (true);
            return (new[] { "summary", "description" }.Any(name =>
                ((string)bug.Element(name) ?? String.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>
        /// A bug with only the requested fields (comma separated service names such as
        /// "Id,Summary,X,Y,Z"); the id and project id always go. No fields gives the whole bug.
        /// </summary>
        public static XElement WithFields(XElement bug, string fields)
        {
            if (String.IsNullOrEmpty(fields))
                return (new XElement(bug));
            HashSet<string> names = new HashSet<string>(
                fields.Split(',').Select(f => f.Trim().ToLowerInvariant()), StringComparer.Ordinal) { "id", "projectid" };
            return (new XElement("bug", bug.Elements().Where(e => names.Contains(e.Name.LocalName.ToLowerInvariant())).Select(e => new XElement(e))));
        }
        #endregion

        #region Attachments
        public AttachmentData AddAttachment(string name, byte[] content, uint userId)
        {
            AttachmentData attachment = new AttachmentData
            {
                Id = _nextAttachmentId++,
                Name = name,
                Content = content,
                CreatedBy = userId,
                CreatedAt = DateTime.UtcNow,
            };
            Attachments.Add(attachment.Id, attachment);
            return (attachment);
        }

        public static XElement Describe(AttachmentData attachment)
        {
            return (new XElement("attachment",
                new XElement("id", attachment.Id),
                new XElement("createdAt", XmlConvert.ToString(attachment.CreatedAt, XmlDateTimeSerializationMode.Utc)),
                new XElement("createdBy", attachment.CreatedBy),
                new XElement("name", attachment.Name),
                new XElement("filename", attachment.Name),
                new XElement("fileSize", attachment.Content.Length),
                new XElement("contentType", attachment.ContentType),
                new XElement("isArchived", "false")));
        }
        #endregion

        #region Helpers
        public static string Now()
        {
            return (XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc));
        }

        private static XElement StampComment(XElement comment, uint userId)
        {
            uint creator;
            if (!UInt32.TryParse((string)comment.Element("creator"), out creator) || creator == 0)
                SetValue(comment, "creator", userId);
            DateTime createdAt;
            if (!DateTime.TryParse((string)comment.Element("createdAt"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out createdAt))
                SetValue(comment, "createdAt", Now());
            return (comment);
        }

        private static void SetValue(XElement parent, string name, object value)
        {
            SetElement(parent, new XElement(name, value));
        }

        private static void SetElement(XElement parent, XElement element)
        {
            XElement existing = parent.Element(element.Name);
            if (existing != null)
                existing.ReplaceWith(element);
            else
                parent.Add(element);
        }
        #endregion
    }
}
