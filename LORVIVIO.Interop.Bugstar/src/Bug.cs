/*
 * Represents one bug record from the tracker service. It is built from the XML the service
 * returns, or from explicit field values through the internal constructor, and Serialise writes it
 * back to XML. Deserialise fills scalar fields and id lists from a bug element. It tolerates
 * missing elements, skips most unparsable values, and wraps any failure in an ArgumentException.
 * Developer, tester, reviewer, component, mission and cc entries are held as numeric ids; their
 * object properties resolve through the project on first read and cache the result, and Refresh
 * clears those caches before reloading. The query methods build a path relative to the project's
 * query and run it on the connection; most log errors and return null, while Attach returns false.
 */
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Game;
using LORVIVIO.Interop.Bugstar.Organisation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using System.Threading.Tasks;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Bug object
    /// </summary>
    public sealed class Bug : BugstarObject
    {
        #region Constants
        /// <summary>
        /// Used as the constructor default, and restored by Deserialise before it reads the
        /// time-spent elements, so a bug whose XML carries neither element reads as 0.
        /// </summary>
        public const float ActualTimeDefault = 0f;
        /// <summary>
        /// Deserialise resets EstimatedTime to this value before parsing, so a missing or
        /// unparsable estimate reads as -1 after every load rather than keeping an older value.
        /// </summary>
        public const float EstimatedTimeDefault = -1f;
        /// <summary>
        /// Only the internal constructor checks this limit. A 255-character summary is accepted and
        /// a 256-character one throws; summaries read by Deserialise are not checked against it.
        /// </summary>
        private const uint SummaryCharacterLimit = 255;
        #endregion // Constants

        #region Properties
        /// <summary>
        /// The deadline of the active wave, if it exists, on this bug.
        /// </summary>
        public String ActiveDeadline { get; private set; }

        /// <summary>
        /// The start of the deadline of the active wave, if it exists, on this bug.
        /// </summary>
        public DateTime? ActiveDeadlineStart { get; private set; }

        /// <summary>
        /// The lockdown date of the deadline of the active wave, if it exists, on this bug.
        /// </summary>
        public DateTime? ActiveDeadlineLockdown { get; private set; }

        /// <summary>
        /// The submission date of the deadline of the active wave, if it exists, on this bug.
        /// </summary>
        public DateTime? ActiveDeadlineSubmission { get; private set; }
        
        /// <summary>
        /// The number of active frames this bug is scheduled to fix.
        /// </summary>
        public long ActiveFrames { get; internal set; }

        /// <summary>
        /// The actual time
        /// </summary>
        public float ActualTime { get; private set; }

        /// <summary>
        /// Collection of attachments associated with the bug.
        /// </summary>
        public IEnumerable<Attachment> AttachmentList { get; internal set; }

        /// <summary>
        /// The number of attempts this bug has been worked on.
        /// </summary>
        public long Attempts { get; internal set; }

        /// <summary>
        /// A list of bug ids for the bugs this bug blocks
        /// </summary>
        public IEnumerable<uint> Blockers { get; internal set; }

        /// <summary>
        /// Gets or sets the category of this bug.
        /// </summary>
        public BugCategory Category { get; internal set; }

        /// <summary>
        /// The id of the children of this bug
        /// </summary>
        public IEnumerable<uint> Children { get; internal set; }

        /// <summary>
        /// Backing id for Component; 0 means no component, and the lazy lookup is skipped.
        /// </summary>
        private uint _componentId;

        /// <summary>
        /// The internal setter changes only the id and leaves any cached _component in place, so a
        /// Component resolved earlier stays until Refresh clears it.
        /// </summary>
        public uint ComponentId
        {
            get
            {
                return _componentId;
            }
            internal set
            {
                _componentId = value;
            }
        }

        /// <summary>
        /// Stays null until CCList is first read with a non-empty id list; Refresh sets it back to
        /// null so it is rebuilt from the reloaded ids.
        /// </summary>
        private List<Actor> _ccList = null;
        /// <summary>
        /// Starts as an empty list rather than null, so the Any() check in CCList and the Select in
        /// Serialise work on a bug that has not been deserialised.
        /// </summary>
        private IEnumerable<uint> _ccListIds = new List<uint>();

        /// <summary>
        /// Gets the list of actors to notify when this bug is modified.
        /// </summary>
        public IEnumerable<Actor> CCList
        {
            get
            {
                // Resolution runs only when nothing is cached and there are ids. An empty id list
                // therefore makes the getter return null, not an empty sequence.
                if (_ccList == null && _ccListIds.Any())
                {
                    _ccList = new List<Actor>();
                    foreach (uint id in _ccListIds)
                    {
                        // Each id is tried as a user first and then as a team. If the team lookup
                        // also yields null, that null is added, so entries line up one-to-one with
                        // the ids even when some are unresolved.
                        Actor actor = User.GetUserById(Project, id);
                        if (actor == null)
                            actor = Team.GetTeamById(Project, id);
                        _ccList.Add(actor);
                    }
                }

                // The built list is cached. Assigning CCListIds later does not rebuild it; only
                // Refresh resets it.
                return _ccList;
            }
        }

        /// <summary>
        /// Gets or sets the List<> of actors ids to notify when this bug is modified.
        /// This is for internal serialisation use only.
        /// </summary>
        public IEnumerable<uint> CCListIds
        {
            get
            {
                return _ccListIds;
            }
            internal set
            {
                _ccListIds = value;
            }
        }

        /// <summary>
        /// The colour
        /// </summary>
        public Color Colour { get; private set; }

        /// <summary>
        /// Gets or sets the collection of comments.
        /// </summary>
        public IEnumerable<BugComment> Comments { get; internal set; }

        /// <summary>
        /// Cache for the resolved component; filled by the Component getter and cleared by Refresh.
        /// </summary>
        private Component _component = null;

        /// <summary>
        /// Gets the runtime component object.
        /// </summary>
        public Component Component
        {
            get
            {
                // An id of 0 is treated as no component. A null lookup result is not remembered,
                // so each later read repeats the lookup until one succeeds.
                if (_component == null && _componentId > 0)
                { 
                    _component = Component.GetComponentById(this.Project, _componentId);
                }
                return _component;
            }
        }

        /// <summary>
        /// The user id of the user who created this bug
        /// </summary>
        public uint CreatedBy { get; private set; }

        /// <summary>
        /// The time that this bug was created
        /// </summary>
        public DateTime CreatedOn { get; private set; }

        /// <summary>
        /// Deadline ids read from the deadlineList element's deadline children, keeping only
        /// nonzero parsed values; Serialise writes them back under the same names.
        /// </summary>
        public IEnumerable<UInt64> DeadlineList
        {
            get;
            internal set;
        }

        /// <summary>
        /// A list of bug ids that this bug depends on
        /// </summary>
        public IEnumerable<uint> Dependents { get; internal set; }

        /// <summary>
        /// The description
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// Cache for the resolved developer actor; null until first read and after Refresh.
        /// </summary>
        private Actor _developer = null;
        /// <summary>
        /// Raw developer id as read from XML or given to the internal constructor; 0 means none.
        /// </summary>
        private uint _developerId;

        /// <summary>
        /// The developer who should be working on this work item.
        /// </summary>
        public Actor Developer
        {
            get
            {
                // The lookups run in order (user, then default group, then team), and the first
                // non-null result wins, so an id that matches a user hides a group or team with
                // the same number. Only Developer consults the default group.
                if (_developer == null && _developerId > 0)
                {
                    _developer = User.GetUserById(Project, _developerId);
                    if (_developer == null)
                        _developer = DefaultGroup.GetDefaultById(Project, _developerId);
                    if (_developer == null)
                        _developer = Team.GetTeamById(Project, _developerId);
                }

                // If all three lookups fail, null is returned and nothing is cached, so the next
                // read tries again.
                return _developer;
            }
        }

        /// <summary>
        /// Gets the core developers id.
        /// </summary>
        public uint DeveloperId
        {
            get
            {
                return _developerId;
            }
            internal set
            {
                _developerId = value;
            }
        }

        /// <summary>
        /// The due date
        /// </summary>
        public DateTime DueDate { get; internal set; }

        /// <summary>
        /// Defaults to true. Serialise writes the negation as doNotMail, so true becomes "false".
        /// Deserialise reads no such element, so the value stays as the constructor set it.
        /// </summary>
        private bool _emailNotification = true;
        /// <summary>
        /// Whether an email notification should be sent when this bug is modified.
        /// </summary>
        public bool EmailNotification
        {
            get
            {
                return _emailNotification;

            }
            internal set
            {
                _emailNotification = value;
            }
        }

        /// <summary>
        /// The estimated time
        /// </summary>
        public float EstimatedTime { get; internal set; }

        /// <summary>
        /// The gammatype for this work item, -1 for none.
        /// </summary>
        public long FoundIn { get; internal set; }

        /// <summary>
        /// The grid
        /// </summary>
        public uint Grid { get; internal set; }

        /// <summary>
        /// Whether this work item is on hold.
        /// </summary>
        public bool IsOnHold { get; private set; }

        /// <summary>
        /// Whether this bug is open
        /// </summary>
        public bool IsOpen
        {
            // Derived only from State, not from the IsOnHold or IsWorking flags.
            get
            {
                // Eight states count as open; every other BugState value, including any added
                // later, counts as closed.
                return (State == BugState.Dev) ||
                    (State == BugState.Planned) ||
                    (State == BugState.Test_More_Info) ||
                    (State == BugState.On_Hold) ||
                    (State == BugState.Dev_Fix_Failed) ||
                    (State == BugState.Blocked) ||
                    (State == BugState.Blocked_Planned) ||
                    (State == BugState.Test_Not_Seen);
            }
        }

        /// <summary>
        /// Whether this work item is being actively worked on.
        /// </summary>
        public bool IsWorking { get; private set; }

        /// <summary>
        /// The user id of the user who last modified this bug
        /// </summary>
        public uint LastModifiedBy { get; private set; }

        /// <summary>
        /// The time this bug was last modified
        /// </summary>
        public DateTime LastModifiedOn { get; private set; }

        /// <summary>
        /// The location
        /// </summary>
        public Vector3f Location { get; set; }

        /// <summary>
        /// The maplocation
        /// </summary>
        public Vector3f MapLocation { get; internal set; }

        /// <summary>
        /// Read from todhrs and todmins through XElement's explicit int conversion, which throws on
        /// non-integer text. Deserialise then reports that as an ArgumentException for the whole
        /// bug.
        /// </summary>
        public int TimeOfDayHours { get; internal set; }
        public int TimeOfDayMinutes { get; internal set; }

        /// <summary>
        /// Gets the id of the asset in the asset stats that represents the map that the bug has been submitted against.
        /// -1 for none.
        /// </summary>
        public long MapId { get; internal set; }

        /// <summary>
        /// Cache for the resolved mission; cleared by Refresh.
        /// </summary>
        private Mission _mission = null;
        /// <summary>
        /// Raw mission id; 0 means none.
        /// </summary>
        private uint _missionId;

        /// <summary>
        /// The mission
        /// </summary>
        public Mission Mission
        {
            get
            {
                // As with the other lazy properties, 0 skips the lookup, and a null result is
                // retried on the next read.
                if (_mission == null && _missionId > 0)
                {
                    _mission = Mission.GetMissionById(Project, _missionId);
                }
                return _mission;
            }
        }

        public uint MissionId
        {
            get
            {
                return _missionId;
            }
            internal set
            {
                _missionId = value;
            }
        }

        /// <summary>
        /// The perforce changelist
        /// </summary>
        public List<long> P4Changelists { get; internal set; }

        /// <summary>
        /// The platform availability
        /// </summary>
        public IEnumerable<long> PlatformIds { get; internal set; }

        /// <summary>
        /// Gets the id for the parent of this bug, returns 0 if there is no parent
        /// </summary>
        public uint ParentId { get; private set; }

        /// <summary>
        /// The priority
        /// </summary>
        public BugPriority Priority { get; internal set; }

        /// <summary>
        /// The parent project object.
        /// </summary>
        public Project Project { get; private set; }

        /// <summary>
        /// Set only by Deserialise, from the projectId element or else from the owning project.
        /// Serialise writes Project.Id, not this field.
        /// </summary>
        private uint _projectId;

        /// <summary>
        /// Gets the id of the project the bug is in.
        /// </summary>
        public uint ProjectId
        {
            get
            {
                return _projectId;
            }
        }

        /// <summary>
        /// Read from reproductionRate as a long; a missing or unparsable value leaves the previous
        /// one. Written back under the same name.
        /// </summary>
        public long ReproductionRate { get; internal set; }

        /// <summary>
        /// Builds a fresh query on each read, relative to the project's query. For example, a bug
        /// with Id 42 gets the relative path "Bugs/42". Refresh uses it to reload this bug.
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(Project.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", "Bugs", Id);
                return qb.ToQuery();
            }
        }

        /// <summary>
        /// Cache for the resolved reviewer actor; cleared by Refresh.
        /// </summary>
        private Actor _reviewer = null;
        /// <summary>
        /// Raw reviewer id; 0 means none.
        /// </summary>
        private uint _reviewerId;

        /// <summary>
        /// The reviewer who should be reviewing this work item.
        /// </summary>
        public Actor Reviewer
        {
            get
            {
                // Tries a user and then a team, without the default-group step that Developer has.
                // A null result is not cached.
                if (_reviewer == null && _reviewerId > 0)
                {
                    _reviewer = User.GetUserById(Project, _reviewerId);
                    if (_reviewer == null)
                        _reviewer = Team.GetTeamById(Project, _reviewerId);
                }

                return _reviewer;
            }
        }

        /// <summary>
        /// Gets the core reviewers id.
        /// </summary>
        public uint ReviewerId
        {
            get
            {
                return _reviewerId;
            }
            internal set
            {
                _reviewerId = value;
            }
        }

        /// <summary>
        /// The state
        /// </summary>
        public BugState State { get; internal set; }

        /// <summary>
        /// The summary
        /// </summary>
        public string Summary { get; internal set; }

        /// <summary>
        /// The list of tags
        /// </summary>
        public IEnumerable<string> Tags { get; internal set; }

        /// <summary>
        /// Cache for the resolved tester actor; cleared by Refresh.
        /// </summary>
        private Actor _tester = null;
        /// <summary>
        /// Raw tester id; 0 means none.
        /// </summary>
        private uint _testerId;

        /// <summary>
        /// The tester who should be testing this work item.
        /// </summary>
        public Actor Tester
        {
            get
            {
                // Same order as Reviewer: user, then team. A failed lookup is retried on the next
                // read.
                if (_tester == null && _testerId > 0)
                {
                    _tester = User.GetUserById(Project, _testerId);
                    if (_tester == null)
                        _tester = Team.GetTeamById(Project, _testerId);
                }

                return _tester;
            }
        }

        /// <summary>
        /// Gets the core testers id.
        /// </summary>
        public uint TesterId
        {
            get
            {
                return _testerId;
            }
            internal set
            {
                _testerId = value;
            }
        }

        /// <summary>
        /// The number of verify tests that this bug has been through.
        /// </summary>
        public long Verifications { get; internal set; }

        /// <summary>
        /// Serialise writes the numeric value when it is above 0 and -1 otherwise. Deserialise
        /// accepts only 1 to 3 and keeps the current value for anything else.
        /// </summary>
        public Workflow Workflow { get; internal set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor for the bug class, bugs should only be created server side
        /// </summary>
        public Bug(Project project)
            : base(project.Connection)
        {
            // Every other constructor chains here, so Project is set before Deserialise runs.
            // Deserialise needs it for the projectId fallback and to build comments.
            this.Project = project;
        }

        /// <summary>
        /// Constructor for a bug from an xml element
        /// </summary>
        public Bug(Project project, XElement xmlBugElem)
            : this(project)
        {
            // Any exception inside Deserialise, including one caused by a null element, comes out
            // as an ArgumentException, so construction fails rather than giving a half-filled bug.
            Deserialise(xmlBugElem);
        }

        /// <summary>
        /// Constructor for a bug from an xml element
        /// </summary>
        public Bug(Project project, XDocument xmlBugDocument)
            : this(project, xmlBugDocument.Element("bug"))
        {
        }

        /// <summary>
        /// Constructor for a bug from an xml element
        /// </summary>
        public Bug(Project project, Stream stream)
            : this(project)
        {
            // Errors from loading malformed XML propagate as thrown by XDocument.Load, not
            // wrapped, because they happen before Deserialise. The root must be named bug, or
            // Element returns null and Deserialise fails.
            XDocument xmlDoc = XDocument.Load(stream);
            XElement xmlBugElem = xmlDoc.Element("bug");
            this.Deserialise(xmlBugElem);
        }

        /// <summary>
        /// Constructor for the bug class, bugs should only be created server side
        /// </summary>
        internal Bug(Project project, BugCategory category, String summary, String description, uint developer,
            uint tester, uint reviewer, uint component, uint mission, BugPriority priority = BugPriority.P3,
            IEnumerable<String> tags = null, IEnumerable<uint> cclist = null,
            IEnumerable<uint> attachments = null, IEnumerable<String> comments = null,
            float actualTime = ActualTimeDefault, float estimatedTime = EstimatedTimeDefault,
            Workflow workflow = Workflow.RequiresBuild, bool emailNotificiation = true)
            : this(project)
        {
            // Perform validation.
            if (0 == summary.Length)
            {
                // Debug.Fail acts only in debug builds; the exception below is thrown in every
                // build. The summary must not be null, since its Length is read first.
                Debug.Fail("Summary too short.");
                throw new ArgumentOutOfRangeException("summary", "Summary too short.");
            }
            // The int length is compared with the uint limit, so a length of 255 passes and 256
            // throws.
            if (summary.Length > SummaryCharacterLimit)
            {
                Debug.Fail("Summary too long.");
                throw new ArgumentOutOfRangeException("summary", "Summary too long.");
            }

            // Repeats the assignment already made by the chained constructor.
            this.Project = project;
            this.Category = category;
            // New bugs start in the Dev state with the location at the origin; BugBuilder.ToBug then
            // sets the state and location it was given.
            this.State = BugState.Dev;
            this.Priority = priority;
            this.Summary = summary;
            this.Description = description;
            this.Location = new Vector3f(0f, 0f, 0f);
            // Serialise writes these too, so they start empty rather than null.
            this.MapLocation = new Vector3f(0f, 0f, 0f);
            this.DeadlineList = new List<UInt64>();
            this.PlatformIds = new List<long>();
            this.P4Changelists = new List<long>();
            // Defaults to RequiresBuild unless the caller passes another workflow.
            this.Workflow = workflow;
            // Ids are stored without lookup. The Developer, Tester, Reviewer, Component and
            // Mission properties resolve them on first read, and 0 leaves the property null.
            this._developerId = developer;
            this._testerId = tester;
            this._reviewerId = reviewer;
            this._componentId = component;
            this._missionId = mission;

            // Copying into a new list means the caller's sequence is enumerated once and later
            // changes to it do not show through Tags.
            List<String> tagList = new List<string>();
            if (null != tags)
                tagList.AddRange(tags);
            this.Tags = tagList;

            // Only ids are stored; _ccList stays null, so CCList resolves the actors on first
            // read.
            List<uint> ccidList = new List<uint>();
            if (null != cclist)
                ccidList.AddRange(cclist);
            this._ccListIds = ccidList;

            List<Attachment> attachmentList = new List<Attachment>();
            if (null != attachments)
                attachmentList.AddRange(attachments.Select(id => new Attachment(project.Connection, id)));
            this.AttachmentList = attachmentList;

            List<BugComment> commentList = new List<BugComment>();
            if (null != comments)
                commentList.AddRange(comments.Select(comment => new BugComment(project, comment)));
            this.Comments = commentList;

            // With the defaults, a new bug has an actual time of 0 and an estimate of -1.
            this.ActualTime = actualTime;
            this.EstimatedTime = estimatedTime;

            // The parameter name is used as it stands; it sets the flag that Serialise writes out
            // as doNotMail.
            this.EmailNotification = emailNotificiation;
        }
        #endregion // Constructor(s)

        #region Query Methods
        /// <summary>
        /// Builds a RegisterAttachment query on the bug's project, with the bug id and attachment
        /// id as text parameters. Neither argument may be null.
        /// </summary>
        public static bool Attach(Bug bug, Attachment attachment)
        {
            BugstarQueryBuilder qb = new BugstarQueryBuilder(bug.Project.Query);
            qb.RelativeQuery = @"RegisterAttachment";
            qb.Parameters.Add("bugId", bug.Id.ToString());
            qb.Parameters.Add("attachmentId", attachment.Id.ToString());

            try
            {
                // The response is discarded; success means only that RunQuery returned without
                // throwing.
                bug.Connection.RunQuery(qb.ToQuery());
            }
            catch
            {
                // Every exception is swallowed without logging, so false carries no detail about
                // the cause.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get a bug by its id.
        /// </summary>
        public static Bug GetBugById(Project project, uint id)
        {
            // For example, id 7 becomes the relative path "Bugs/7" on the project's query.
            BugstarQueryBuilder qb = new BugstarQueryBuilder(project.Query);
            qb.RelativeQuery = String.Format("{0}/{1}", "Bugs", id);
            BugstarQuery query = qb.ToQuery();

            try
            {
                // Network errors, a missing bug root and the ArgumentException from Deserialise
                // are all logged and turned into null, so callers must check for null.
                XDocument xmlBugDocument = project.Connection.RunQueryWithXmlResult(query);
                return new Bug(project, xmlBugDocument);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolException(ex, "Error creating bug from ID {0}.", id);
                return null;
            }
        }

        /// <summary>
        /// Get a bug by its id.
        /// </summary>
        public static async Task<Bug> GetBugByIdAsync(Project project, uint id)
        {
            // Builds the same "Bugs/{id}" query as GetBugById.
            BugstarQueryBuilder qb = new BugstarQueryBuilder(project.Query);
            qb.RelativeQuery = String.Format("{0}/{1}", "Bugs", id);
            BugstarQuery query = qb.ToQuery();

            try
            {
                // Awaited without ConfigureAwait, so the continuation resumes on the captured
                // context. Exceptions from the await land in the catch below, as in the
                // synchronous version.
                XDocument xmlBugDocument = await project.Connection.RunQueryWithXmlResultAsync(query);
                return new Bug(project, xmlBugDocument);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolException(ex, "Error creating bug from ID {0}.", id);
                return null;
            }
        }

        /// <summary>
        /// Get this bugs attachment information.
        /// </summary>
        public async Task<AttachmentInfo[]> GetAttachmentInfoAsync()
        {
            // For example, bug 42 queries "Bugs/42/Attachments".
            BugstarQueryBuilder qb = new BugstarQueryBuilder(Project.Query);
            qb.RelativeQuery = string.Format("{0}/{1}/{2}", "Bugs", Id, "Attachments");
            BugstarQuery query = qb.ToQuery();

            List<AttachmentInfo> result = new List<AttachmentInfo>();
            try
            {
                // ConfigureAwait(false) lets the rest run on a pool thread; it only touches
                // locals, the response and this bug.
                XDocument document = await Project.Connection.RunQueryWithXmlResultAsync(query).ConfigureAwait(false);
                XElement attachmentsElement = document.Element("attachments");
                // A response without an attachments root gives an empty array; null is returned
                // only when an exception is caught.
                if (null != attachmentsElement)
                {
                    IEnumerable<XElement> attachmentElements = attachmentsElement.Elements("attachment");
                    foreach (XElement attachmentElement in attachmentElements)
                    {
                        // Each info object is given this bug along with its element.
                        AttachmentInfo attachmentInfo = new AttachmentInfo(this, attachmentElement);
                        result.Add(attachmentInfo);
                    }
                }

                return result.ToArray();
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolException(ex, "Error getting attachment information for bug ID {0}.", Id);
                return null;
            }
        }

        /// <summary>
        /// Get all of the time records for this bug.
        /// </summary>
        public List<BugTimeRecord> GetTimeRecords()
        {
            // Synchronous; for bug 42 the path is "Bugs/42/BugTimeRecords".
            BugstarQueryBuilder qb = new BugstarQueryBuilder(Project.Query);
            qb.RelativeQuery = String.Format("{0}/{1}/{2}", "Bugs", Id, "BugTimeRecords");
            BugstarQuery query = qb.ToQuery();

            List<BugTimeRecord> result = new List<BugTimeRecord>();
            try
            {
                XDocument document = Project.Connection.RunQueryWithXmlResult(query);
                // Expects a BugTimeRecords root with record children. A missing root gives an
                // empty list.
                XElement timeRecordElement = document.Element("BugTimeRecords");
                if (timeRecordElement != null)
                {
                    IEnumerable<XElement> recordElements = timeRecordElement.Elements("record");
                    foreach (XElement recordElem in recordElements)
                    {
                        BugTimeRecord record = new BugTimeRecord(recordElem);
                        result.Add(record);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // Failure gives null, which callers can tell apart from an empty list meaning no
                // records.
                BugstarConnection.Log.ToolException(ex, "Error getting time records for bug ID {0}.", Id);
                return null;
            }
        }

        /// <summary>
        /// Refresh the current bug from the server.
        /// </summary>
        public void Refresh()
        {
            // The request runs before any cache is cleared, so if it throws, the bug and its
            // cached objects are left unchanged.
            XDocument xmlBugDocument = Connection.RunQueryWithXmlResult(Query);
            // A response without a bug root leads Deserialise to throw an ArgumentException after
            // the caches below have been cleared.
            XElement xmlBugElem = xmlBugDocument.Element("bug");
            // Cached objects are resolved again from the ids read below.
            _developer = null;
            _tester = null;
            _reviewer = null;
            _mission = null;
            _component = null;
            _ccList = null;
            // Deserialise assigns most scalar fields only when their element is present, so fields
            // missing from the new response keep their old values. The id lists, comments, tags
            // and attachments are replaced as a whole.
            Deserialise(xmlBugElem);
        }
        #endregion // Query Methods

        #region Serialise / Deserialise
        /// <summary>
        /// Serialise the current bug into xml.
        /// </summary>
        public XDocument Serialise()
        {
            // A Workflow of 0 or below is written as -1; for example, a value of 2 is written as
            // "2".
            int workFlowValue = -1;
            if (this.Workflow > 0)
            {
                workFlowValue = (int)this.Workflow;
            }

            // Produces a bug element with standalone declaration. Comments, Tags, AttachmentList,
            // DeadlineList, PlatformIds and P4Changelists must be non-null, as the internal
            // constructor and Deserialise leave them, and Project must be set. Booleans are
            // written in lower case, which bool.TryParse reads back. Location and MapLocation use
            // the x/y/z and xf/yf/zf names that Deserialise reads. lastModifiedOn goes through
            // ToString and follows the current culture, the same culture DateTime.TryParse uses
            // when reading it.
            XDocument xmlBugDocument = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"), 
                new XElement("bug",
                new XElement("id", Id),
                new XElement("project", Project.Id),
                new XElement("summary", Summary),
                new XElement("description", Description),
                new XElement("developer", _developerId),
                new XElement("tester", _testerId),
                new XElement("reviewer", _reviewerId),
                new XElement("mission", _missionId),
                new XElement("category", BugCategoryUtils.ToBugstarString(Category)),
                new XElement("state", BugStateUtils.ToBugstarString(State)),
                new XElement("component", _componentId),
                new XElement("priority", BugPriorityUtils.ToBugstarString(Priority)),
                new XElement("isWorking", IsWorking.ToString().ToLower()),
                new XElement("isOnHold", IsOnHold.ToString().ToLower()),
                new XElement("x", Location.X),
                new XElement("y", Location.Y),
                new XElement("z", Location.Z),
                new XElement("xf", MapLocation.X),
                new XElement("yf", MapLocation.Y),
                new XElement("zf", MapLocation.Z),
                new XElement("todhrs", TimeOfDayHours),
                new XElement("todmins", TimeOfDayMinutes),
                new XElement("workflow", workFlowValue.ToString()),
                new XElement("comments", Comments.Select(comment => comment.Serialise())),
                new XElement("ccList", _ccListIds.Select(id => new XElement("cc", id))),
                new XElement("tagList", Tags.Select(tag => new XElement("tag", tag))),
                new XElement("attachmentList", AttachmentList.Select(item => new XElement("attachment", item.Id))),
                new XElement("deadlineList", DeadlineList.Select(deadline => new XElement("deadline", deadline))),
                new XElement("lastModifiedOn", LastModifiedOn.ToString()),
                new XElement("estimatedTime", EstimatedTime),
                new XElement("activeFrames", ActiveFrames),
                new XElement("attempts", Attempts),
                new XElement("foundIn", FoundIn),
                new XElement("map", MapId),
                new XElement("grid", Grid),
                // No due date (DateTime.MinValue, as Deserialise leaves it) writes no element.
                (DueDate == DateTime.MinValue) ? null : new XElement("dueDate", DueDate),
                new XElement("platformList", PlatformIds.Select(platform => new XElement("platform", platform))),
                new XElement("p4ChangeLists", P4Changelists.Select(platform => new XElement("p4ChangeList", platform))),
                new XElement("reproductionRate", ReproductionRate),
                new XElement("verifications", Verifications),
                new XElement("doNotMail", (!EmailNotification).ToString().ToLowerInvariant())
                )
            );

            // The document is new on each call; changing it does not affect the bug.
            return xmlBugDocument;
        }

        /// <summary>
        /// Deserialise a bug from an xml element.
        /// </summary>
        /// <param name="xmlBugElem"></param>
        protected override void Deserialise(XElement xmlBugElem)
        {
            // The whole body is guarded, so callers see a single ArgumentException with the
            // original error as its inner exception.
            try
            {
                // The base class reads its own fields first.
                base.Deserialise(xmlBugElem);

                // Get the bug's project id.
                XElement xmlProjectId = xmlBugElem.Element("projectId");
                if (xmlProjectId != null)
                {
                    // If parsing fails, TryParse leaves _projectId at 0.
                    uint.TryParse(xmlProjectId.Value, out _projectId);
                }
                else
                {
                    // Without a projectId element, the owning project's id is used, or 0 when
                    // there is no project.
                    _projectId = Project != null ? Project.Id : 0;
                }

                // Basic attributes
                XElement xmlElement = xmlBugElem.Element("summary");
                // Summary and description are replaced only when present; an empty element gives
                // an empty string.
                if (null != xmlElement)
                    this.Summary = xmlElement.Value;

                xmlElement = xmlBugElem.Element("description");
                if (null != xmlElement)
                    this.Description = xmlElement.Value;

                xmlElement = xmlBugElem.Element("developer");
                // Parsing straight into the field means an element that is present but unparsable
                // resets the id to 0 (none), while a missing element keeps the old id.
                if (null != xmlElement)
                    uint.TryParse(xmlElement.Value, out this._developerId);

                xmlElement = xmlBugElem.Element("tester");
                if (null != xmlElement)
                    uint.TryParse(xmlElement.Value, out this._testerId);

                xmlElement = xmlBugElem.Element("reviewer");
                if (null != xmlElement)
                    uint.TryParse(xmlElement.Value, out this._reviewerId);

                xmlElement = xmlBugElem.Element("mission");
                if (null != xmlElement)
                    uint.TryParse(xmlElement.Value, out this._missionId);

                xmlElement = xmlBugElem.Element("category");
                // The string is mapped to the enum by BugCategoryUtils; the same utility class
                // writes it in Serialise.
                if (null != xmlElement)
                    this.Category = BugCategoryUtils.FromBugstarString(xmlElement.Value);

                xmlElement = xmlBugElem.Element("component");
                if (null != xmlElement)
                    uint.TryParse(xmlElement.Value, out this._componentId);

                xmlElement = xmlBugElem.Element("state");
                // Mapped through BugStateUtils, the counterpart of ToBugstarString in Serialise.
                if (null != xmlElement)
                    this.State = BugStateUtils.FromBugstarString(xmlElement.Value);

                xmlElement = xmlBugElem.Element("priority");
                if (null != xmlElement)
                    this.Priority = BugPriorityUtils.FromBugstarString(xmlElement.Value);

                xmlElement = xmlBugElem.Element("activeDeadline");
                // Kept as raw text; the three date elements below are parsed separately.
                if (null != xmlElement)
                    this.ActiveDeadline = xmlElement.Value;

                xmlElement = xmlBugElem.Element("activeDeadlineStart");
                // Convert.ToDateTime throws on bad text. Unlike the TryParse-based fields, that
                // fails the whole load as an ArgumentException. An absent element leaves the value
                // unchanged, null on a new bug.
                if (null != xmlElement)
                    ActiveDeadlineStart = Convert.ToDateTime(xmlElement.Value);

                xmlElement = xmlBugElem.Element("activeDeadlineLockdown");
                if (null != xmlElement)
                    ActiveDeadlineLockdown = Convert.ToDateTime(xmlElement.Value);

                xmlElement = xmlBugElem.Element("activeDeadlineSubmission");
                if (null != xmlElement)
                    ActiveDeadlineSubmission = Convert.ToDateTime(xmlElement.Value);
                
                // bool.TryParse ignores case, so "True" and "false" both work; other text leaves
                // the flag as it was.
                xmlElement = xmlBugElem.Element("isWorking");
                if (null != xmlElement)
                {
                    bool isWorking = false;
                    if (bool.TryParse(xmlElement.Value, out isWorking))
                        this.IsWorking = isWorking;
                }

                xmlElement = xmlBugElem.Element("isOnHold");
                if (null != xmlElement)
                {
                    bool isOnHold = false;
                    if (bool.TryParse(xmlElement.Value, out isOnHold))
                        this.IsOnHold = isOnHold;
                }

                xmlElement = xmlBugElem.Element("workflow");
                if (null != xmlElement)
                {
                    // Only 1, 2 or 3 are accepted. For example, "0", "4" or "-1" (what Serialise
                    // writes for no workflow) leave Workflow unchanged.
                    int workflowIndex = 1;
                    if (int.TryParse(xmlElement.Value, out workflowIndex))
                    {
                        if (workflowIndex > 0 && workflowIndex < 4)
                            this.Workflow = (Workflow)workflowIndex;
                    }
                }

                // Each long field here parses into a local first, so unparsable text leaves the
                // property's previous value instead of zeroing it.
                xmlElement = xmlBugElem.Element("activeFrames");
                if (null != xmlElement)
                {
                    long activeFrames = 0;
                    if (long.TryParse(xmlElement.Value, out activeFrames))
                        this.ActiveFrames = activeFrames;
                }

                xmlElement = xmlBugElem.Element("attempts");
                if (null != xmlElement)
                {
                    long attempts = 0;
                    if (long.TryParse(xmlElement.Value, out attempts))
                        this.Attempts = attempts;
                }

                xmlElement = xmlBugElem.Element("foundIn");
                if (null != xmlElement)
                {
                    long foundIn = 0;
                    if (long.TryParse(xmlElement.Value, out foundIn))
                        this.FoundIn = foundIn;
                }

                xmlElement = xmlBugElem.Element("map");
                if (null != xmlElement)
                {
                    long map = 0;
                    if (long.TryParse(xmlElement.Value, out map))
                        this.MapId = map;
                }

                xmlElement = xmlBugElem.Element("reproductionRate");
                if (null != xmlElement)
                {
                    long reproductionRate = 0;
                    if (long.TryParse(xmlElement.Value, out reproductionRate))
                        this.ReproductionRate = reproductionRate;
                }

                xmlElement = xmlBugElem.Element("verifications");
                if (null != xmlElement)
                {
                    long verifications = 0;
                    if (long.TryParse(xmlElement.Value, out verifications))
                        this.Verifications = verifications;
                }

                xmlElement = xmlBugElem.Element("component");
                if (null != xmlElement)
                    uint.TryParse(xmlElement.Value, out this._componentId);

                // Both vectors are replaced on every load; missing coordinates become 0 rather
                // than keeping old values.
                this.Location = ParseVector3f(xmlBugElem, "x", "y", "z");
                this.MapLocation = ParseVector3f(xmlBugElem, "xf", "yf", "zf");

                xmlElement = xmlBugElem.Element("todhrs");
                // Unlike the TryParse fields, a bad value here throws and aborts the load.
                if (null != xmlElement)
                    TimeOfDayHours = (int)xmlElement;

                xmlElement = xmlBugElem.Element("todmins");
                if (null != xmlElement)
                    TimeOfDayMinutes = (int)xmlElement;

                // Grid is assigned on every load, becoming 0 when the element is missing or
                // unparsable.
                uint grid = 0;
                xmlElement = xmlBugElem.Element("grid");
                if (null != xmlElement)
                    uint.TryParse(xmlElement.Value, out grid);
                this.Grid = grid;

                // A colour of 0, a missing element or unparsable text leaves Colour unchanged.
                uint colour = 0;
                xmlElement = xmlBugElem.Element("colour");
                if (null != xmlElement)
                    uint.TryParse(xmlElement.Value, out colour);
                if (colour != 0)
                {
                    // Format "X6" pads to at least six digits, so 16711680 becomes "#FF0000" and
                    // 255 becomes "#0000FF".
                    String hexColour = String.Format("#{0}", colour.ToString("X6"));
                    // ColorConverter reads the six-digit "#RRGGBB" form as a fully opaque colour;
                    // text it cannot parse throws, and the load fails.
                    this.Colour = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hexColour);
                }

                // Only positive changelist numbers are kept: "0", "-5" and "abc" are dropped, and
                // "123" is kept. The list replaces the old one even when the element is missing.
                List<long> p4changelists = new List<long>();
                XElement xmlChangelists = xmlBugElem.Element("p4ChangeLists");
                if (null != xmlChangelists)
                {
                    IEnumerable<XElement> xmlChangelistElements = xmlChangelists.Elements("p4ChangeList");
                    foreach (XElement xmlChangelistElement in xmlChangelistElements)
                    {
                        long changelist = 0;
                        if (long.TryParse(xmlChangelistElement.Value, out changelist) && changelist > 0)
                            p4changelists.Add(changelist);
                    }
                }
                this.P4Changelists = p4changelists;

                // Same rule as changelists: only positive parsed platform ids are kept, and a
                // missing list gives an empty one.
                List<long> platforms = new List<long>();
                XElement xmlPlatforms = xmlBugElem.Element("platformList");
                if (null != xmlPlatforms)
                {
                    IEnumerable<XElement> xmlPlatformElements = xmlPlatforms.Elements("platform");
                    foreach (XElement xmlPlatformElement in xmlPlatformElements)
                    {
                        long platform = 0;
                        if (long.TryParse(xmlPlatformElement.Value, out platform) && platform > 0)
                            platforms.Add(platform);
                    }
                }
                this.PlatformIds = platforms;

                // Deadline ids must parse as unsigned 64-bit and be nonzero to be kept.
                List<ulong> deadlineList = new List<ulong>();
                XElement xmlDeadlines = xmlBugElem.Element("deadlineList");
                if (null != xmlDeadlines)
                {
                    IEnumerable<XElement> xmlDeadlineElements = xmlDeadlines.Elements("deadline");
                    foreach (XElement xmlDeadlineElement in xmlDeadlineElements)
                    {
                        UInt64 value = 0;
                        if (UInt64.TryParse(xmlDeadlineElement.Value, out value) && value != 0)
                            deadlineList.Add(value);
                    }
                }
                this.DeadlineList = deadlineList;

                // Blockers are gathered from both a blockers and a blockersList element, each
                // holding id children, in that order. Duplicates are kept: blockers {5} and
                // blockersList {5, 9} give [5, 5, 9].
                List<uint> blockers = new List<uint>();
                XElement xmlBlockers = xmlBugElem.Element("blockers");
                if (null != xmlBlockers)
                {
                    IEnumerable<XElement> xmlBlockerElements = xmlBlockers.Elements("id");
                    foreach (XElement xmlBlockerElement in xmlBlockerElements)
                    {
                        uint blocker = 0;
                        if (uint.TryParse(xmlBlockerElement.Value, out blocker) && blocker != 0)
                            blockers.Add(blocker);
                    }
                }

                // The second container adds to the same list rather than replacing it.
                xmlBlockers = xmlBugElem.Element("blockersList");
                if (null != xmlBlockers)
                {
                    IEnumerable<XElement> xmlBlockerElements = xmlBlockers.Elements("id");
                    foreach (XElement xmlBlockerElement in xmlBlockerElements)
                    {
                        uint blocker = 0;
                        if (uint.TryParse(xmlBlockerElement.Value, out blocker) && blocker != 0)
                            blockers.Add(blocker);
                    }
                }
                this.Blockers = blockers;

                // Dependents are merged from dependents and dependentsList the same way as
                // blockers, zeros and unparsable ids dropped.
                List<uint> dependents = new List<uint>();
                XElement xmlDependents = xmlBugElem.Element("dependents");
                if (null != xmlDependents)
                {
                    IEnumerable<XElement> xmlDependantElements = xmlDependents.Elements("id");
                    foreach (XElement xmlDependantElement in xmlDependantElements)
                    {
                        uint dependent = 0;
                        if (uint.TryParse(xmlDependantElement.Value, out dependent) && dependent != 0)
                            dependents.Add(dependent);
                    }
                }

                xmlDependents = xmlBugElem.Element("dependentsList");
                if (null != xmlDependents)
                {
                    IEnumerable<XElement> xmlDependantElements = xmlDependents.Elements("id");
                    foreach (XElement xmlDependantElement in xmlDependantElements)
                    {
                        uint dependent = 0;
                        if (uint.TryParse(xmlDependantElement.Value, out dependent) && dependent != 0)
                            dependents.Add(dependent);
                    }
                }
                this.Dependents = dependents;

                // ParentId becomes 0 when the element is missing or unparsable, so 0 reads as no
                // parent.
                uint parentId = 0;
                XElement xmlParentId = xmlBugElem.Element("parentId");
                if (null != xmlParentId)
                    uint.TryParse(xmlParentId.Value, out parentId);
                this.ParentId = parentId;

                // Children are merged from children and childrenList, keeping duplicates and
                // dropping zeros.
                List<uint> children = new List<uint>();
                XElement xmlChildren = xmlBugElem.Element("children");
                if (null != xmlChildren)
                {
                    IEnumerable<XElement> xmlChildElements = xmlChildren.Elements("id");
                    foreach (XElement xmlChildElement in xmlChildElements)
                    {
                        uint child = 0;
                        if (uint.TryParse(xmlChildElement.Value, out child) && child != 0)
                            children.Add(child);
                    }
                }

                xmlChildren = xmlBugElem.Element("childrenList");
                if (null != xmlChildren)
                {
                    IEnumerable<XElement> xmlChildElements = xmlChildren.Elements("id");
                    foreach (XElement xmlChildElement in xmlChildElements)
                    {
                        uint child = 0;
                        if (uint.TryParse(xmlChildElement.Value, out child) && child != 0)
                            children.Add(child);
                    }
                }
                this.Children = children;

                // Each comment element becomes a BugComment tied to this bug's project.
                List<BugComment> comments = new List<BugComment>();
                XElement xmlComments = xmlBugElem.Element("comments");
                if (null != xmlComments)
                {
                    IEnumerable<XElement> xmlCommentElements = xmlComments.Elements("comment");
                    foreach (XElement xmlCommentElement in xmlCommentElements)
                    {
                        comments.Add(new BugComment(this.Project, xmlCommentElement));
                    }
                }
                this.Comments = comments;

                // Every tag's text is kept as it stands, including empty tags.
                List<String> tags = new List<String>();
                XElement xmlTags = xmlBugElem.Element("tagList");
                if (null != xmlTags)
                {
                    IEnumerable<XElement> xmlTagElements = xmlTags.Elements("tag");
                    foreach (XElement xmlTagElement in xmlTagElements)
                    {
                        tags.Add(xmlTagElement.Value);
                    }
                }
                this.Tags = tags;

                // Unlike the blocker and child lists, a cc id of 0 is kept here; only unparsable
                // text is skipped.
                List<uint> cclist = new List<uint>();
                XElement xmlCCList = xmlBugElem.Element("ccList");
                if (null != xmlCCList)
                {
                    IEnumerable<XElement> xmlCCElements = xmlCCList.Elements("cc");
                    foreach (XElement xmlCCElement in xmlCCElements)
                    {
                        uint cc = 0;
                        if (uint.TryParse(xmlCCElement.Value, out cc))
                            cclist.Add(cc);
                    }
                }
                // The cached _ccList is not reset here; Refresh resets it before calling
                // Deserialise.
                this._ccListIds = cclist;

                // An attachment id of 0 is also kept. Each Attachment is bound to this bug's
                // connection and makes no request here.
                List<Attachment> attachmentList = new List<Attachment>();
                XElement xmlAttachments = xmlBugElem.Element("attachmentList");
                if (null != xmlAttachments)
                {
                    IEnumerable<XElement> xmlAttachmentElements = xmlAttachments.Elements("attachment");
                    foreach (XElement xmlAttachmentElement in xmlAttachmentElements)
                    {
                        uint id = 0;
                        if (uint.TryParse(xmlAttachmentElement.Value, out id))
                            attachmentList.Add(new Attachment(this.Connection, id));
                    }
                }
                this.AttachmentList = attachmentList;

                // Read from lastModifiedById, an element Serialise does not write; unparsable text
                // leaves the value as it was.
                xmlElement = xmlBugElem.Element("lastModifiedById");
                if (null != xmlElement)
                {
                    uint lastModifiedBy = 0;
                    if (uint.TryParse(xmlElement.Value, out lastModifiedBy))
                        this.LastModifiedBy = lastModifiedBy;
                }

                xmlElement = xmlBugElem.Element("lastModifiedOn");
                if (null != xmlElement)
                {
                    // DateTime.TryParse uses the current culture, matching the ToString that
                    // Serialise writes. On failure the old value stays.
                    DateTime lastModifiedOn = DateTime.MinValue;
                    if (DateTime.TryParse(xmlElement.Value, out lastModifiedOn))
                        this.LastModifiedOn = lastModifiedOn;
                }

                // Resetting first means a reload without an estimate gives -1, not the previous
                // estimate.
                this.EstimatedTime = EstimatedTimeDefault;
                xmlElement = xmlBugElem.Element("estimatedTime");
                if (null != xmlElement)
                {
                    float estimatedTime;
                    // The invariant culture with AllowThousands accepts a comma group separator
                    // and a point decimal, so "1,234.5" reads as 1234.5 on any machine.
                    if (float.TryParse(xmlElement.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out estimatedTime))
                        this.EstimatedTime = estimatedTime;
                }

                xmlElement = xmlBugElem.Element("dueDate");
                if (null != xmlElement)
                {
                    DateTime dueDate = DateTime.MinValue;
                    // If the element is missing or fails to parse, DueDate keeps its value,
                    // DateTime.MinValue on a new bug, and Serialise then omits dueDate.
                    if (DateTime.TryParse(xmlElement.Value, out dueDate))
                        this.DueDate = dueDate;
                }

                xmlElement = xmlBugElem.Element("createdById");
                if (null != xmlElement)
                {
                    uint createdBy = 0;
                    if (uint.TryParse(xmlElement.Value, out createdBy))
                        this.CreatedBy = createdBy;
                }

                // Parsed with the current culture; a missing or bad value keeps the previous date.
                xmlElement = xmlBugElem.Element("createdOn");
                if (null != xmlElement)
                {
                    DateTime createdOn = DateTime.MinValue;
                    if (DateTime.TryParse(xmlElement.Value, out createdOn))
                        this.CreatedOn = createdOn;
                }

                // Get the actual time, falling back to the alternative element name.
                this.ActualTime = ActualTimeDefault;
                // timeSpent takes precedence. actualTime is read only when timeSpent is entirely
                // absent, so a timeSpent that is present but unparsable leaves the time at 0.
                xmlElement = xmlBugElem.Element("timeSpent");
                if (null != xmlElement)
                {
                    float actualTime;
                    if (float.TryParse(xmlElement.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out actualTime))
                        this.ActualTime = actualTime;
                }
                else
                {
                    xmlElement = xmlBugElem.Element("actualTime");
                    if (null != xmlElement)
                    {
                        float actualTime;
                        if (float.TryParse(xmlElement.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out actualTime))
                            this.ActualTime = actualTime;
                    }
                }
            }

            catch (Exception ex)
            {
                // The message is fixed; the specific element or parse error is available only
                // through InnerException.
                throw new ArgumentException("Failed to load Bug information.", ex);
            }
        }
        #endregion Serialise / Deserialise

        #region Private Methods

        /// <summary>
        /// Builds a vector from three child elements. A missing or unparsable component becomes 0,
        /// since float.TryParse zeroes its out value. Parsing uses the invariant culture, so the
        /// decimal separator is always a point.
        /// </summary>
        private Vector3f ParseVector3f(XElement bugElement, string xElementName, string yElementName, string zElementName)
        {
            // Called for Location with x, y and z, and for MapLocation with xf, yf and zf, the
            // same names Serialise writes.
            XElement xMapElement = bugElement.Element(xElementName);
            XElement yMapElement = bugElement.Element(yElementName);
            XElement zMapElement = bugElement.Element(zElementName);
            float x = 0.0f;
            float y = 0.0f;
            float z = 0.0f;

            // NumberStyles.Float allows exponents and a leading sign, so "1.5e2" gives 150 and
            // "-3" gives -3.
            if (null != xMapElement)
                float.TryParse(xMapElement.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x);
            if (null != yMapElement)
                float.TryParse(yMapElement.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y);
            if (null != zMapElement)
                float.TryParse(zMapElement.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out z);

            return new Vector3f(x, y, z);
        }
        #endregion // Private Methods
    } // Bug
} // LORVIVIO.Interop.Bugstar namespace
