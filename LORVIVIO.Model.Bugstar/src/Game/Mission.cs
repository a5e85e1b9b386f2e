/*
 * Models one mission of a Bugstar project, parsed from the service's mission XML together with its
 * ordered checkpoints. GetMissionById fetches missions/{id} under the project's query and runs
 * Deserialise. Deserialise fills the optional text and attempt fields and requires the
 * singleplayer, inactive and checkpoints elements. It then sorts the checkpoints by Ordering,
 * insists they run 0, 1, 2 and so on, and derives any attempt counts left at zero. GetBugs reuses
 * the mission's Query to list its bugs, and CopyTo pushes the parsed values and checkpoints into a
 * separate IMission model object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Net;
using LORVIVIO.Model.Bugstar.Common;
using LORVIVIO.Model.Bugstar.Organisation;
using IMission = LORVIVIO.Model.Common.Mission.IMission;
using IMissionCheckpoint = LORVIVIO.Model.Common.Mission.IMissionCheckpoint;
using ModelMissionCheckpoint = LORVIVIO.Model.Common.Mission.MissionCheckpoint;

namespace LORVIVIO.Model.Bugstar.Game
{

    /// <summary>
    /// Bugstar Script/Mission class.
    /// </summary>
    public class Mission : BugstarObject, IComparable<Mission>
    {
        private static readonly string LOG_CTX = "Bugstar:Mission";

        #region Properties
        /// <summary>
        /// REST query for this object.
        /// This is no stored because it forms a string each time and no GC is 
        /// normally wanted for that.
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                // Built on each call from the project's query plus missions/{Id}. This is the same
                // path GetMissionById requests, and the parent path that GetBugs extends.
                BugstarQueryBuilder qb = 
                    new BugstarQueryBuilder(Connection.Config, Project.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", Commands.BUGSTAR_MISSIONS, Id);
                return qb.ToQuery();
            }
        }

        /// <summary>
        /// Bugstar project the missions is associated with (if any).
        /// </summary>
        public Project Project
        {
            get;
            protected set;
        }
        
        public String Name
        {
            get;
            protected set;
        }
        
        public String Description
        {
            get; 
            protected set;
        }

        public String ScriptName
        {
            get;
            protected set;
        }
        
        /// <summary>
        /// Variant number
        /// </summary>
        public UInt32 Variant
        {
            get; 
            protected set;
        }
        
        /// <summary>
        /// Issues text
        /// </summary>
        public String Issues
        {
            get;
            protected set;
        }
        
        /// <summary>
        /// Story description string
        /// </summary>
        public String StoryDescription
        {
            get;
            protected set;
        }

        /// <summary>
        /// Mission ID
        /// </summary>
        public String MissionId
        {
            get;
            protected set;
        }

        /// <summary>
        /// Number of attempts in a full playthrough
        /// </summary>
        public Single ProjectedAttempts
        {
            get;
            protected set;
        }

        /// <summary>
        /// Min number of attempts in a full playthrough
        /// </summary>
        public Single ProjectedAttemptsMin
        {
            get;
            protected set;
        }

        /// <summary>
        /// Max number of attempts in a full playthrough
        /// </summary>
        public Single ProjectedAttemptsMax
        {
            get;
            protected set;
        }
        
        /// <summary>
        /// Indicates if the mission is part of singleplayer or 
        /// part of multiplayer mode
        /// </summary>
        public bool Singleplayer
        {
            get;
            protected set;
        }

        /// <summary>
        /// Boolean indicating if the mission is active
        /// </summary>
        public bool Active
        {
            get;
            protected set;
        }

        /// <summary>
        /// List of session checkpoints
        /// </summary>
        public MissionCheckpoint[] Checkpoints
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor
        /// </summary>
        public Mission(Project project)
            : base(project.Connection)
        {
            this.Project = project;
            // Starts empty rather than null, so CopyTo and code reading Checkpoints work on a
            // mission that has no checkpoints.
            this.Checkpoints = new MissionCheckpoint[] { };
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Deserialise mission data from XmlNode.
        /// </summary>
        public override void Deserialise(XmlNode node)
        {
            base.Deserialise(node);

            // Optional root child elements.
            {
                // Each optional field keeps its prior value when its element is absent: null for
                // strings and 0 for numbers. A variantNumber that is present but not an unsigned
                // integer throws FormatException or OverflowException from uint.Parse.
                XmlNode nameNode = node.SelectSingleNode("name");
                if (null != nameNode)
                    this.Name = nameNode.InnerText;
                XmlNode descriptionNode = node.SelectSingleNode("description");
                if (null != descriptionNode)
                    this.Description = descriptionNode.InnerText;
                XmlNode scriptNameNode = node.SelectSingleNode("scriptName");
                if (null != scriptNameNode)
                    this.ScriptName = scriptNameNode.InnerText;
                XmlNode variantNode = node.SelectSingleNode("variantNumber");
                if (null != variantNode)
                    this.Variant = uint.Parse(variantNode.InnerText);
                XmlNode issuesNode = node.SelectSingleNode("issues");
                if (null != issuesNode)
                    this.Issues = issuesNode.InnerText;
                XmlNode storyDescriptionNode = node.SelectSingleNode("storyDescription");
                if (null != storyDescriptionNode)
                    this.StoryDescription = storyDescriptionNode.InnerText;
                XmlNode missionIdNode = node.SelectSingleNode("missionId");
                if (null != missionIdNode)
                    this.MissionId = missionIdNode.InnerText;
                XmlNode projectedAttempts = node.SelectSingleNode("projectedAttempts");
                // The value is parsed as a float and keeps its fraction, so "2.7" stays 2.7. A
                // stored 0 means unspecified and is filled in below.
                if (null != projectedAttempts)
                    this.ProjectedAttempts = float.Parse(projectedAttempts.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                XmlNode projectedAttemptsMin = node.SelectSingleNode("projectedAttemptsMin");
                if (null != projectedAttemptsMin)
                    this.ProjectedAttemptsMin = float.Parse(projectedAttemptsMin.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                XmlNode projectedAttemptsMax = node.SelectSingleNode("projectedAttemptsMax");
                if (null != projectedAttemptsMax)
                    this.ProjectedAttemptsMax = float.Parse(projectedAttemptsMax.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }

            // Compulsory root child elements.
            {
                // A missing compulsory element throws InvalidDataException. The two flags also
                // throw it when their text is not a bool; bool.TryParse accepts True or False in
                // any letter case, with or without surrounding whitespace.
                XmlNode singleplayerNode = node.SelectSingleNode("singleplayer");
                if (null == singleplayerNode)
                    throw new InvalidDataException("Bugstar mission data doesn't contain singleplayer node.");
                bool singleplayer;
                if (bool.TryParse(singleplayerNode.InnerText, out singleplayer))
                    this.Singleplayer = singleplayer;
                else
                    throw new InvalidDataException("Bugstar mission data singleplayer node isn't a bool.");

                XmlNode inactiveNode = node.SelectSingleNode("inactive");
                if (null == inactiveNode)
                    throw new InvalidDataException("Bugstar mission data doesn't contain inactive node.");
                // The inactive flag is stored inverted, so inactive true makes Active false. The
                // local variable from the singleplayer check is reused to hold the parsed value.
                if (bool.TryParse(inactiveNode.InnerText, out singleplayer))
                    this.Active = !singleplayer;
                else
                    throw new InvalidDataException("Bugstar mission data inactive node isn't a bool.");

                XmlNode checkpointsNode = node.SelectSingleNode("checkpoints");
                if (null == checkpointsNode)
                    throw new InvalidDataException("Bugstar mission data doesn't contain checkpoints node.");
                // An empty checkpoints element is allowed. It gives an empty array, which takes
                // the no-checkpoint branch below.
                List<MissionCheckpoint> checkpoints = new List<MissionCheckpoint>();
                foreach (XmlNode checkpointNode in checkpointsNode.SelectNodes("checkpoint"))
                {
                    MissionCheckpoint checkpoint = new MissionCheckpoint(this);
                    checkpoint.Deserialise(checkpointNode);
                    checkpoints.Add(checkpoint);
                }

                // After sorting, each checkpoint's Ordering must equal its index. Orderings 2, 0,
                // 1 pass once sorted. Orderings 0, 1, 3 fail at index 2, and a duplicate such as
                // 0, 0 fails at index 1. Checkpoints has already been replaced by the time this
                // throws.
                this.Checkpoints = checkpoints.OrderBy(item => item.Ordering).ToArray();
                for (int n = 0; n < this.Checkpoints.Length; ++n)
                {
                    if (this.Checkpoints[n].Ordering != n)
                        throw new InvalidDataException("Bugstar returned non-consecutive indices.");
                }

                // Set up values that we can infer from the checkpoints if they weren't
                // specified in the XML.
                if (this.Checkpoints.Any())
                {
                    // The mission figure is the sum of checkpoint projections minus the checkpoint
                    // count plus one, which equals one base attempt plus each checkpoint's extra
                    // attempts. For checkpoints projecting 2, 3 and 1 attempts this gives 6 - 3 +
                    // 1 = 4.
                    if (this.ProjectedAttempts == 0)
                        this.ProjectedAttempts = (this.Checkpoints.Sum(item => item.ProjectedAttempts) - this.Checkpoints.Count()) + 1;
                    // Min and Max are derived from the final ProjectedAttempts, which may be the
                    // value just computed, so this order must be kept. In the example above, Min
                    // becomes max(1, 3) = 3 and Max becomes 5. The floor of 1 keeps Min from
                    // dropping to 0 when ProjectedAttempts is 1 or less.
                    if (this.ProjectedAttemptsMin == 0)
                        this.ProjectedAttemptsMin = Math.Max(1, this.ProjectedAttempts - 1);
                    if (this.ProjectedAttemptsMax == 0)
                        this.ProjectedAttemptsMax = this.ProjectedAttempts + 1;
                }
                else
                {
                    // With no checkpoints and no value given, the mission defaults to 1 attempt,
                    // so Min becomes max(1, 0) = 1 and Max becomes 2.
                    if (this.ProjectedAttempts == 0)
                        this.ProjectedAttempts = 1;
                    if (this.ProjectedAttemptsMin == 0)
                        this.ProjectedAttemptsMin = Math.Max(1, this.ProjectedAttempts - 1);
                    if (this.ProjectedAttemptsMax == 0)
                        this.ProjectedAttemptsMax = this.ProjectedAttempts + 1;
                }
            }
        }

        /// <summary>
        /// Static method to retrieve a single mission by its id
        /// </summary>
        public static Mission GetMissionById(Project project, UInt32 id)
        {
            // Returns null when there is no stream, no /mission root, or any exception, including
            // InvalidDataException from Deserialise. Exceptions are logged under LOG_CTX rather
            // than raised.
            Mission mission = null;
            try
            {
                BugstarQueryBuilder qb =
                    new BugstarQueryBuilder(project.Connection.Config, project.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", Commands.BUGSTAR_MISSIONS, id);
                BugstarQuery query = qb.ToQuery();
                using (Stream httpStream = project.Connection.RunQuery(query))
                {
                    if (null != httpStream)
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(httpStream);
                        
                        XmlNode node = doc.SelectSingleNode("/mission");
                       
                        if (node != null)
                        {
                            mission = new Mission(project);
                            mission.Deserialise(node);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting information for team '{0}'.", id);
            }
            return mission;
        }

        /// <summary>
        /// Return all bugs assigned to this mission.
        /// </summary>
        public List<Bug> GetBugs()
        {
            // Requests only the Id field of each bug.
            return GetBugs("Id");
        }

        /// <summary>
        /// Return all bugs assigned (and all their fields) to this mission.
        /// </summary>
        /// <param name="fields">comma-separated list of field names</param>
        public List<Bug> GetBugs(String fields)
        {
            // There is no try block here, so request and XML errors reach the caller, and a null
            // stream yields an empty list. Each bug is attached to this mission's project.
            List<Bug> bugs = new List<Bug>();
            BugstarQueryBuilder qb = 
                new BugstarQueryBuilder(Connection.Config, Query);
            qb.RelativeQuery = Commands.BUGSTAR_BUGS;
            qb.Parameters.Add("fields", fields);
            BugstarQuery query = qb.ToQuery();

            using (Stream httpStream = Connection.RunQuery(query))
            {
                if (null != httpStream)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(httpStream);

                    XmlNodeList bugNodes = doc.SelectNodes("/bugs/bug");
                    foreach (XmlNode bugNode in bugNodes)
                    {
                        Bug bug = new Bug(Project);
                        bug.Deserialise(bugNode);
                        bugs.Add(bug);
                    }
                }
            }
            return bugs;
        }

        /// <summary>
        /// Copy the data to an IMission model object.
        /// </summary>
        public void CopyTo(IMission mission)
        {
            // Overwrites the target's fields with the ones listed here and marks the target as
            // present in Bugstar.
            mission.Description = this.Description;
            mission.MissionId = this.MissionId;
            mission.ScriptName = this.ScriptName;
            mission.ProjectedAttempts = this.ProjectedAttempts;
            mission.ProjectedAttemptsMin = this.ProjectedAttemptsMin;
            mission.ProjectedAttemptsMax = this.ProjectedAttemptsMax;
            mission.Singleplayer = this.Singleplayer;
            mission.Active = this.Active;
            mission.InBugstar = true;
            // The target's checkpoints are cleared and rebuilt in this mission's sorted order.
            // After a successful Deserialise, the Index of each model checkpoint therefore equals
            // its position.
            mission.Checkpoints.Clear();

            foreach (MissionCheckpoint checkpoint in this.Checkpoints)
            {
                IMissionCheckpoint modelCheckpoint = new ModelMissionCheckpoint(checkpoint.Name);
                modelCheckpoint.ProjectedAttempts = checkpoint.ProjectedAttempts;
                modelCheckpoint.ProjectedAttemptsMin = checkpoint.ProjectedAttemptsMin;
                modelCheckpoint.ProjectedAttemptsMax = checkpoint.ProjectedAttemptsMax;
                modelCheckpoint.InBugstar = true;
                modelCheckpoint.Index = checkpoint.Ordering;
                mission.Checkpoints.Add(modelCheckpoint);
            }
        }
        #endregion // Controller Methods

        #region IComparable implementation
        public int CompareTo(Mission other)
        {
            if (other == null)
                return (1);

            // Orders missions by name. Name is optional in the data, so a null Name sorts before
            // any non-null Name. A null other sorts first.
            return (String.Compare(this.Name, other.Name));
        }
        #endregion // IComparable implementation
    }
    
} // LORVIVIO.Model.Bugstar.Game namespace
