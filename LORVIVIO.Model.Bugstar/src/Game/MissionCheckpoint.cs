/*
 * Represents one checkpoint of a mission, read from an XmlNode, with its name, ordering and
 * projected attempt counts. Its Query is relative to the owning mission's query and adds the
 * checkpoint segment and the id. After parsing, any attempt value that is zero is replaced by a
 * default derived from the expected count.
 */
using System;
using LORVIVIO.Base.Net;
using System.Xml;
using LORVIVIO.Model.Bugstar.Common;

///
/// REST API implementation for Bugstar.
/// 
namespace LORVIVIO.Model.Bugstar.Game
{
    public class MissionCheckpoint : BugstarObject
    {
        #region Properties
        /// <summary>
        /// Bugstar REST query for this checkpoint.
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                // The base is the mission's query URI, not the configured REST service, so ToQuery
                // joins them with a single slash and adds no "rest/" unless the two URIs are
                // equal.
                return new BugstarQueryBuilder(Connection.Config, Mission.Query)
                {
                    RelativeQuery = String.Format("{0}/{1}", 
                        Commands.BUGSTAR_MISSION_CHECKPOINT,
                        this.Id)
                }.ToQuery();
            }
        }

        public Mission Mission
        {
            get;
            protected set;
        }

        public string Name
        {
            get;
            protected set;
        }

        public float ProjectedAttempts
        {
            get;
            protected set;
        }

        public float ProjectedAttemptsMin
        {
            get;
            protected set;
        }

        public float ProjectedAttemptsMax
        {
            get;
            protected set;
        }

        public uint Ordering
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public MissionCheckpoint(Mission mission)
            : base(mission.Connection)
        {
            this.Mission = mission;
        }
        #endregion // Constructor(s)

        #region Methods
        public override void Deserialise(XmlNode node)
        {
            base.Deserialise(node);

            // The name comes from the "checkpoint" element, not "name".
            XmlNode nameNode = node.SelectSingleNode("checkpoint");
            if (null != nameNode)
            {
                this.Name = nameNode.InnerText;
            }

            XmlNode attemptsNode = node.SelectSingleNode("expectedAttempts");
            if (null != attemptsNode)
            {
                // The invariant culture makes "2.5" parse the same way under any locale; text that
                // is not a number throws.
                this.ProjectedAttempts = float.Parse(attemptsNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }

            XmlNode minAttemptsNode = node.SelectSingleNode("minAttempts");
            if (null != minAttemptsNode)
            {
                this.ProjectedAttemptsMin = float.Parse(minAttemptsNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }

            XmlNode maxAttemptsNode = node.SelectSingleNode("maxAttempts");
            if (null != maxAttemptsNode)
            {
                this.ProjectedAttemptsMax = float.Parse(maxAttemptsNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }

            XmlNode orderingNode = node.SelectSingleNode("ordering");
            if (null != orderingNode)
            {
                // uint.Parse throws on text that is not a non-negative whole number.
                this.Ordering = uint.Parse(orderingNode.InnerText);
            }

            // If they won't provide more specific information, do it here.
            if (0 == this.ProjectedAttempts) { this.ProjectedAttempts = 1.0f; }
            // A zero from the XML is treated like a missing value. With none given: expected 1,
            // min max(1, 0) = 1, max 2. With expected 4: min 3, max 5.
            if (0 == this.ProjectedAttemptsMin) 
            { 
                // Keeps the minimum at least 1; expected 1.5 gives min 1 rather than 0.5.
                this.ProjectedAttemptsMin = Math.Max(1, this.ProjectedAttempts - 1.0f); 
            }
            if (0 == this.ProjectedAttemptsMax) 
            { 
                this.ProjectedAttemptsMax = this.ProjectedAttempts + 1.0f; 
            }
        }
        #endregion // Methods
    }

} // LORVIVIO.Model.Bugstar.Game namespace
