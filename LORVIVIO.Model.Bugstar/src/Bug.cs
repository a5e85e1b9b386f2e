/*
 * Models one Bugstar bug and moves it between objects and the server's XML form. Bugs read from
 * the server, through the document, element and stream constructors, GetBugById or Refresh, all
 * pass through the XElement Deserialise. New bugs are made by the internal field-by-field
 * constructor, and Serialise turns them into the XML request body. Developer, tester, reviewer,
 * mission, component and CC entries are held as numeric ids and resolved against the project on
 * first property read, then cached until the next Deserialise clears them. Attachments are
 * registered with the server separately through Attach, which needs the bug's server id.
 */
namespace LORVIVIO.Model.Bugstar
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Media;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using LORVIVIO.Base.Configuration.Bugstar;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Base.Math;
    using LORVIVIO.Base.Net;
    using LORVIVIO.Model.Bugstar.Common;
    using LORVIVIO.Model.Bugstar.Game;
    using LORVIVIO.Model.Bugstar.Organisation;

    /// <summary>
    /// Represents a bugstar bug.
    /// </summary>
    public sealed class Bug : BugstarObject
    {
        /// <summary>
        /// Upper bound checked by the minimal constructor: a 255-character summary passes and a
        /// 256-character one throws.
        /// </summary>
        private static readonly uint SUMMARY_CHARACTER_LIMIT = 255;
        private Actor m_developer;
        private uint m_developerId;
        private Actor m_tester;
        private uint m_testerId;
        private Actor m_reviewer;
        private uint m_reviewerId;
        private Mission m_mission;
        public uint m_missionId;
        private Component m_component;
        private uint m_componentId;
        private List<Actor> m_CCList;
        /// <summary>
        /// Starts as an empty list so that CCList can call Count() on a bug that was never
        /// deserialised, such as one from the Bug(Project) constructor.
        /// </summary>
        private IEnumerable<uint> m_ccListIds = new List<uint>();

        public override IRestQuery Query
        {
            get
            {
                // Rebuilt on every read from the project's query plus the bugs command and this
                // bug's Id; for Id 42 the relative query is the bugs command followed by /42.
                // Refresh sends it to read this bug again.
                return new BugstarQueryBuilder(Connection.Config, Project.Query)
                {
                    RelativeQuery = String.Format("{0}/{1}", Commands.BUGSTAR_BUGS, Id.ToString())
                }.ToQuery();
            }
        }
        public Project Project { get; private set; }
        public String Summary { get; private set; }
        public String Description { get; private set; }
        public Actor Developer
        {
            get
            {
                // A user is looked up first and a team only when no user matches, so an id known
                // to both resolves to the user. Id 0 means unassigned and skips both lookups; when
                // both return null nothing is cached and the next read looks up again.
                if (this.m_developer == null && this.m_developerId != 0)
                {
                    this.m_developer = User.GetUserById(Project, this.m_developerId);
                    if (this.m_developer == null)
                    {
                        this.m_developer = Team.GetTeamById(Project, this.m_developerId);
                    }
                }
                return this.m_developer;
            }
        }
        public Actor Tester
        {
            get
            {
                if (this.m_tester == null && this.m_testerId != 0)
                {
                    // Same user-then-team resolution and caching as Developer, keyed on the tester
                    // id.
                    this.m_tester = User.GetUserById(Project, this.m_testerId);
                    if (this.m_tester == null)
                    {
                        this.m_tester = Team.GetTeamById(Project, this.m_testerId);
                    }
                }
                return this.m_tester;
            } 
        }
        public Actor Reviewer 
        {
            get
            {
                if (this.m_reviewer == null && this.m_reviewerId != 0)
                {
                    // Same user-then-team resolution and caching as Developer, keyed on the
                    // reviewer id.
                    this.m_reviewer = User.GetUserById(Project, this.m_reviewerId);
                    if (this.m_reviewer == null)
                    {
                        this.m_reviewer = Team.GetTeamById(Project, this.m_reviewerId);
                    }
                }
                return this.m_reviewer;
            }
        }
        public BugCategory Category { get; private set; }
        public BugState State { get; private set; }
        public BugPriority Priority { get; private set; }
        public bool IsWorking { get; private set; }
        public bool IsOnHold { get; private set; }
        public Vector3f Location { get; private set; }
        public Mission Mission
        {
            get
            {
                if (this.m_mission == null && this.m_missionId != 0)
                {
                    // Resolved once per non-zero id and cached until Deserialise resets m_mission
                    // to null.
                    this.m_mission = Mission.GetMissionById(Project, this.m_missionId);
                }
                return this.m_mission;
            }
        }
        public Component Component
        {
            get
            {
                if (this.m_component == null && this.m_componentId != 0)
                {
                    // Resolved once per non-zero id and cached until Deserialise resets
                    // m_component to null.
                    this.m_component = Component.GetComponentById(Project, this.m_componentId);
                }
                return this.m_component;
            }
        }
        public DateTime DueDate { get; private set; }
        public Color Colour { get; private set; }
        public uint Grid { get; private set; }
        public IEnumerable<Actor> CCList
        {
            get
            {
                // Returns null rather than an empty sequence when there are no CC ids. Once built,
                // the list is kept until Deserialise clears it along with the ids it came from.
                if (this.m_CCList == null && this.m_ccListIds.Count() > 0)
                {
                    this.m_CCList = new List<Actor>();
                    Actor actor;
                    foreach (uint ccId in this.m_ccListIds)
                    {
                        // Each id tries a user and then a team; an id matching neither still adds
                        // a null entry, so the list keeps one entry per id in the same order.
                        actor = User.GetUserById(Project, ccId);
                        if (actor == null)
                            actor = Team.GetTeamById(Project, ccId);

                        this.m_CCList.Add(actor);
                    }
                }
                return this.m_CCList;
            }
        }
        public IEnumerable<BugComment> Comments { get; private set; }
        public IEnumerable<Attachment> AttachmentList { get; private set; }
        public IEnumerable<String> Tags { get; private set; }

        /// <summary>
        /// Default constructor; see also static GetBugById utility method.
        /// </summary>
        public Bug(Project project)
            : base(project.Connection)
        {
            // Leaves every other field at its default, including null Comments, Tags and
            // AttachmentList, so Serialise, which enumerates those three, needs a bug built by one
            // of the other constructors.
            Project = project;
        }

        /// <summary>
        /// Constructor; from XMLDocument.
        /// </summary>
        public Bug(Project project, XDocument xmlBugDocument)
            : base(project.Connection)
        {
            Project = project;

            // Expects a root element named bug; if there is none, element is null and the failure
            // inside Deserialise comes back as an ArgumentException.
            XElement element = xmlBugDocument.Element("bug");
            Deserialise(element);
        }

        /// <summary>
        /// Constructor; from XML File.
        /// </summary>
        public Bug(Project project, XElement xmlBugElem)
            : base(project.Connection)
        {
            Project = project;
            Deserialise(xmlBugElem);
        }

        /// <summary>
        /// Constructor; from Stream
        /// </summary>
        public Bug(Project project, Stream stream)
            : base(project.Connection)
        {
            Project = project;

            // Loads the whole stream as XML from its current position; XDocument.Load does not
            // close it, so the caller still owns and disposes the stream.
            XDocument xmlBugDocument = XDocument.Load(stream);
            XElement element = xmlBugDocument.Element("bug");
            Deserialise(element);
        }

        /// <summary>
        /// Constructor; minimal serialisation.
        /// </summary>
        internal Bug(Project project, BugCategory category,
            String summary, String description,
            uint developer, uint tester, uint reviewer, uint component, uint mission,
            BugPriority priority = BugPriority.P3,
            IEnumerable<String> tags = null,
            IEnumerable<uint> cclist = null,
            IEnumerable<uint> attachments = null,
            IEnumerable<String> comments = null)
            : base(project.Connection)
        {
            // Both length checks run before any field is set, so an empty or over-long summary
            // throws without building anything; a null summary throws NullReferenceException from
            // Length.
            if (summary.Length <= 0)
            {
                throw (new ArgumentOutOfRangeException("summary", "Summary too short."));
            }
            if (summary.Length > SUMMARY_CHARACTER_LIMIT)
            {
                throw (new ArgumentOutOfRangeException("summary", "Summary too long."));
            }

            Project = project;

            // Our vital stats.
            Category = category;
            // Every bug made here starts in Dev whatever the caller passes, and Location starts at
            // the origin.
            State = BugState.Dev;
            Priority = priority;
            Summary = summary;
            Description = description;
            Location = new Vector3f(0.0f, 0.0f, 0.0f);

            // External component deferred/lazy point Ids:
            this.m_developerId = developer; 
            this.m_testerId = tester;       
            this.m_reviewerId = reviewer;   
            this.m_componentId = component; 
            this.m_missionId = mission;
            // Each optional collection is copied into a fresh list, so null becomes empty and
            // later changes to the caller's collection do not reach this bug.
            List<String> taglist = new List<String>();
            if (null != tags)
                taglist.AddRange(tags);
            this.Tags = taglist;
            List<uint> cclistIds = new List<uint>();
            if (null != cclist)
                cclistIds.AddRange(cclist);
            this.m_ccListIds = cclistIds;

            List<Attachment> attachmentList = new List<Attachment>();
            if (null != attachments)
                attachmentList.AddRange(attachments.Select(id => new Attachment(project.Connection, id)));
            this.AttachmentList = attachmentList;

            List<BugComment> commentList = new List<BugComment>();
            if (null != comments)
                commentList.AddRange(comments.Select(comment => new BugComment(project, comment)));
            this.Comments = commentList;
        }

        /// <summary>
        /// Attach Bugstar Attachment.
        /// </summary>
        public static bool Attach(Bug bug, Attachment attachment)
        {
            // Builds on the bug's project query and sends bugId and attachmentId as parameters to
            // the register-attachment command, so the bug must already carry its server Id.
            BugstarQueryBuilder builder = new BugstarQueryBuilder(bug.Connection.Config, bug.Project.Query);
            builder.RelativeQuery = Commands.BUGSTAR_REGISTER_ATTACHMENT;
            builder.Parameters.Add("bugId", bug.Id.ToString());
            builder.Parameters.Add("attachmentId", attachment.Id.ToString());

            // Any exception from the request turns into false, not only Bugstar ones, and the
            // reply body is ignored; true only means the query ran without throwing.
            try
            {
                bug.Connection.RunQuery(builder.ToQuery());
            }
            catch
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Obtain bug given its identifier.
        /// On error returns null.
        /// </summary>
        public static Bug GetBugById(Project project, uint id)
        {
            // Builds the same bugs/id query that the Query property makes for an existing bug.
            BugstarQuery query = new BugstarQueryBuilder(project.Connection.Config, project.Query)
            {
                RelativeQuery = String.Format("{0}/{1}", Commands.BUGSTAR_BUGS, id)
            }.ToQuery();
            // The request, the XML parse and Deserialise all sit inside the try, so a network
            // failure, a missing bug or malformed XML are all logged with the id and give null
            // instead of an exception.
            try
            {
                XDocument xmlBug = project.Connection.RunQueryWithXmlResult(query);
                return (new Bug(project, xmlBug));
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.Exception(ex, "Error creating bug from ID {0}.", id);
                return (null);
            }
        }

        public void Refresh()
        {
            // Unlike GetBugById, failures propagate to the caller. A successful read keeps most
            // scalar fields whose element is absent, but replaces the comment, tag, CC and
            // attachment lists and rebuilds Location.
            XDocument xmlBug = Connection.RunQueryWithXmlResult(Query);
            XElement element = xmlBug.Element("bug");
            Deserialise(element);
        }

        /// <summary>
        /// Fill-in bug object from XmlNode
        /// </summary>
        [Obsolete("Moving to XDocument and friends, use constructors.")]
        public override void Deserialise(XmlNode node)
        {
            base.Deserialise(node);

            XmlNode summary_n = node.SelectSingleNode("summary");
            if (null != summary_n)
                this.Summary = summary_n.InnerText;

            XmlNode description_n = node.SelectSingleNode("description");
            if (null != description_n)
                this.Description = description_n.InnerText;

            XmlNode developer_n = node.SelectSingleNode("developer");
            if (null != developer_n)
                this.m_developerId = UInt32.Parse(developer_n.InnerText);

            XmlNode tester_n = node.SelectSingleNode("tester");
            if (null != tester_n)
                this.m_testerId = UInt32.Parse(tester_n.InnerText);

            XmlNode category_n = node.SelectSingleNode("category");
            if (null != category_n)
            {
                string text = category_n.InnerText;
                this.Category = BugCategoryUtils.FromBugstarString(text);
            }

            XmlNode state_n = node.SelectSingleNode("state");
            if (null != state_n)
            {
                string text = state_n.InnerText;
                this.State = BugStateUtils.FromBugstarString(text);
            }

            XmlNode priority_n = node.SelectSingleNode("priority");
            if (null != priority_n)
            {
                string text = priority_n.InnerText;
                this.Priority = BugPriorityUtils.FromBugstarString(text);
            }

            // Is working/on hold
            XmlNode isWorking_n = node.SelectSingleNode("isWorking");
            if (null != isWorking_n)
            {
                bool bIsWorking = false;
                if (Boolean.TryParse(isWorking_n.InnerText, out bIsWorking))
                {
                    this.IsWorking = bIsWorking;
                }
            }

            XmlNode isOnHold_n = node.SelectSingleNode("isOnHold");
            if (null != isOnHold_n)
            {
                bool bIsHold = false;
                if (Boolean.TryParse(isOnHold_n.InnerText, out bIsHold))
                {
                    this.IsOnHold = bIsHold;
                }
            }

            float x = 0.0f, y = 0.0f, z = 0.0f;
            XmlNode xNode = node.SelectSingleNode("x");
            if (null != xNode)
                x = float.Parse(xNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            XmlNode yNode = node.SelectSingleNode("y");
            if (null != yNode)
                y = float.Parse(yNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            XmlNode zNode = node.SelectSingleNode("z");
            if (null != zNode)
                z = float.Parse(zNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            this.Location = new Vector3f(x, y, z);

            XmlNode mission_n = node.SelectSingleNode("mission");
            if (null != mission_n)
                this.m_missionId = UInt32.Parse(mission_n.InnerText);

            XmlNode component_n = node.SelectSingleNode("component");
            if (null != component_n)
                this.m_componentId = UInt32.Parse(component_n.InnerText);

            XmlNode duedate_n = node.SelectSingleNode("dueDate");
            if (null != duedate_n)
                this.DueDate = DateTime.Parse(duedate_n.InnerText);

            XmlNode colour_n = node.SelectSingleNode("colour");
            if (null != colour_n)
            {
                // The value packs four bytes, highest first into A, then R, G and B; for example
                // -2130771968, which is 0x80FF0000, gives A=128, R=255, G=0, B=0, the mask
                // removing the sign bits left by the right shift.
                int value = Int32.Parse(colour_n.InnerText);
                Color color = new Color();
                color.A = (byte)((value >> 24) & 0xFF);
                color.R = (byte)((value >> 16) & 0xFF);
                color.G = (byte)((value >> 8) & 0xFF);
                color.B = (byte)(value & 0xFF);
                this.Colour = color;
            }

            XmlNode grid_n = node.SelectSingleNode("grid");
            if (null != grid_n)
            {
                uint grid = UInt32.Parse(grid_n.InnerText);
                this.Grid = grid;
            }

            // Load Tag List
            List<String> tagList = new List<String>();
            XmlNodeList tagNodes = node.SelectNodes("tagList/tag");
            foreach (XmlNode tag_n in tagNodes)
            {
                tagList.Add(tag_n.InnerText);
            }
            // Tags are replaced with exactly the tag elements found, so a node with no tagList
            // gives an empty list.
            this.Tags = tagList;
        }

        /// <summary>
        /// Bug Serialisation to XML XDocument.
        /// </summary>
        public XDocument Serialise()
        {
            // Booleans are written as lower-case true or false, and CC ids and tags become cc and
            // tag children under the same paths that Deserialise reads back. DueDate, colour and
            // grid are not written.
            return new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("bug",
                    new XElement("summary", Summary),
                    new XElement("description", Description),
                    new XElement("developer", this.m_developerId),
                    new XElement("tester", this.m_testerId),
                    new XElement("reviewer", this.m_reviewerId),
                    new XElement("mission", this.m_missionId),
                    new XElement("category", Category.ToBugstarString()),
                    new XElement("state", State.ToBugstarString()),
                    new XElement("component", this.m_componentId),
                    new XElement("priority", Priority.ToBugstarString()),
                    new XElement("isWorking", this.IsWorking.ToString().ToLower()),
                    new XElement("isOnHold", this.IsOnHold.ToString().ToLower()),
                    new XElement("x", this.Location.X),
                    new XElement("y", this.Location.Y),
                    new XElement("z", this.Location.Z),
                    new XElement("comments", this.Comments.Select(comment => comment.Serialise())),
                    new XElement("ccList", this.m_ccListIds.Select(id => new XElement("cc", id))),
                    new XElement("tagList", this.Tags.Select(tag => new XElement("tag", tag))),

                    // Attachment post will not write a bug to bugstar if blank - these will be fulfilled (if any exist) AFTER a bug is created
                    new XElement("attachmentList", this.AttachmentList.Select(id => new XElement("attachment", id)))
                )
            );
        }

        /// <summary>
        /// Fill-in bug object from XElement
        /// </summary>
        protected override void Deserialise(XElement xmlBugElem)
        {
            // Deserialise base.
            try
            {
                // The base read and every field below share one try, so any failure comes back as
                // an ArgumentException holding the original as InnerException; fields set before
                // the failure keep their new values.
                base.Deserialise(xmlBugElem);

                // Bug specific
                XElement summary_n = xmlBugElem.Element("summary");
                if (null != summary_n)
                    this.Summary = summary_n.Value;

                XElement description_n = xmlBugElem.Element("description");
                if (null != description_n)
                    this.Description = description_n.Value;

                // Cached objects are resolved again from the ids read below.
                this.m_developer = null;
                this.m_tester = null;
                this.m_reviewer = null;
                this.m_mission = null;
                this.m_component = null;
                this.m_CCList = null;

                XElement developer_n = xmlBugElem.Element("developer");
                if (null != developer_n)
                    UInt32.TryParse(developer_n.Value, out this.m_developerId);

                XElement tester_n = xmlBugElem.Element("tester");
                if (null != tester_n)
                    UInt32.TryParse(tester_n.Value, out this.m_testerId);

                XElement reviewer_n = xmlBugElem.Element("reviewer");
                if (null != reviewer_n)
                    UInt32.TryParse(reviewer_n.Value, out this.m_reviewerId);

                XElement component_n = xmlBugElem.Element("component");
                if (null != component_n)
                    UInt32.TryParse(component_n.Value, out this.m_componentId);

                XElement mission_n = xmlBugElem.Element("mission");
                if (null != mission_n)
                    UInt32.TryParse(mission_n.Value, out this.m_missionId);

                XElement category_n = xmlBugElem.Element("category");
                if (null != category_n)
                {
                    this.Category = BugCategoryUtils.FromBugstarString(category_n.Value);
                }

                XElement state_n = xmlBugElem.Element("state");
                if (null != state_n)
                {
                    this.State = BugStateUtils.FromBugstarString(state_n.Value);
                }

                XElement priority_n = xmlBugElem.Element("priority");
                if (null != priority_n)
                {
                    // Unrecognised priority text becomes P3 through the default that
                    // BugPriorityUtils passes.
                    this.Priority = BugPriorityUtils.FromBugstarString(priority_n.Value);
                }

                // IsWorking / IsOnHold
                XElement isWorking_n = xmlBugElem.Element("isWorking");
                if (null != isWorking_n)
                {
                    bool bIsWorking = false;
                    // A flag changes only when its text parses as a boolean, in any letter case;
                    // otherwise the earlier value stays.
                    if (Boolean.TryParse(isWorking_n.Value, out bIsWorking))
                    {
                        this.IsWorking = bIsWorking;
                    }
                }
                XElement isOnHold_n = xmlBugElem.Element("isOnHold");
                if (null != isOnHold_n)
                {
                    bool bIsHold = false;
                    if (Boolean.TryParse(isOnHold_n.Value, out bIsHold))
                    {
                        this.IsOnHold = bIsHold;
                    }
                }

                XElement xNode = xmlBugElem.Element("x");
                XElement yNode = xmlBugElem.Element("y");
                XElement zNode = xmlBugElem.Element("z");
                // Unlike the XmlNode path, these parse with the current culture, and a missing or
                // unparseable coordinate becomes 0, so Location is always rebuilt, for example to
                // (0, 0, 0) when all three are absent.
                float x = 0.0f, y = 0.0f, z = 0.0f;
                if (null != xNode)
                    float.TryParse(xNode.Value, out x);
                if (null != yNode)
                    float.TryParse(yNode.Value, out y);
                if (null != zNode)
                    float.TryParse(zNode.Value, out z);
                this.Location = new Vector3f(x, y, z);

                XElement duedate_n = xmlBugElem.Element("dueDate");
                DateTime dueDate;
                // DueDate and Grid change only when their element is present and parses; otherwise
                // the earlier value stays.
                if (null != duedate_n && DateTime.TryParse(duedate_n.Value, out dueDate))
                    this.DueDate = dueDate;

                XElement colour_n = xmlBugElem.Element("colour");
                int colourValue;
                if (null != colour_n && Int32.TryParse(colour_n.Value, out colourValue))
                {
                    Color color = new Color();
                    // Same byte unpacking as the XmlNode path: 0x80FF0000, read as -2130771968,
                    // gives A=128, R=255, G=0, B=0. Text that fails to parse leaves Colour
                    // unchanged.
                    color.A = (byte)((colourValue >> 24) & 0xFF);
                    color.R = (byte)((colourValue >> 16) & 0xFF);
                    color.G = (byte)((colourValue >> 8) & 0xFF);
                    color.B = (byte)(colourValue & 0xFF);
                    this.Colour = color;
                }

                XElement grid_n = xmlBugElem.Element("grid");
                uint grid;
                if (null != grid_n && UInt32.TryParse(grid_n.Value, out grid))
                    this.Grid = grid;

                // Comments
                IEnumerable<XElement> commentNodes_xl = xmlBugElem.XPathSelectElements("comments/comment");
                List<BugComment> comments = new List<BugComment>();
                foreach (XElement commentNode in commentNodes_xl)
                {
                    // Comments are rebuilt from scratch, each comment element going through
                    // BugComment's XML constructor with this bug's project.
                    comments.Add(new BugComment(Project, commentNode));
                }
                this.Comments = comments;

                // Tag List
                IEnumerable<XElement> tagNodes = xmlBugElem.XPathSelectElements("tagList/tag");
                List<String> tagList = new List<String>();
                foreach (XElement tagNode in tagNodes)
                {
                    tagList.Add(tagNode.Value);
                }
                Tags = tagList;

                // CC List is deferred; so we store the User IDs and look them up later (as necessary).
                IEnumerable<XElement> ccList_n = xmlBugElem.XPathSelectElements("ccList/cc");
                List<uint> ccListIds = new List<uint>();
                uint ccId;
                foreach (XElement ccNode in ccList_n)
                {
                    // Entries whose text is not an unsigned number are skipped, so cc values "12",
                    // "x" and "7" give ids 12 and 7.
                    ccId = 0;
                    if (UInt32.TryParse(ccNode.Value, out ccId))
                    {
                        ccListIds.Add(ccId);
                    }
                }
                // Replacing the ids while m_CCList was cleared above makes the next CCList read
                // resolve the new set.
                this.m_ccListIds = ccListIds;

                IEnumerable<XElement> attachmentList_n = xmlBugElem.XPathSelectElements("attachmentList/attachment");
                List<Attachment> attachments = new List<Attachment>();
                uint attachmentId;
                foreach (XElement attachmentNode in attachmentList_n)
                {
                    attachmentId = 0;
                    // Attachment ids are filtered the same way, and each valid one becomes an
                    // Attachment on this bug's connection.
                    if (UInt32.TryParse(attachmentNode.Value, out attachmentId))
                    {
                        attachments.Add(new Attachment(Connection, attachmentId));
                    }
                }
                this.AttachmentList = attachments;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Failed to load Bug information.", ex);
            }
        }
    } // Bug
}
