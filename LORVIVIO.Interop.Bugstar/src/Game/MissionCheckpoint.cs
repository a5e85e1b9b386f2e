using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Interop.Bugstar.Common;

namespace LORVIVIO.Interop.Bugstar.Game
{
    /// <summary>
    /// Represents a MissionCheckpoint within Bugstar.
    /// </summary>
    public class MissionCheckpoint :
        BugstarObject
    {
        #region Properties
        /// <summary>
        /// Associated mission object.
        /// </summary>
        public Mission Mission { get; protected set; }

        /// <summary>
        /// Checkpoint name.
        /// </summary>
        public String Name { get; protected set; }

        /// <summary>
        /// Checkpoint ordering.
        /// </summary>
        public uint Ordering { get; protected set; }
        
        /// <summary>
        /// Projected number of attempts required for this checkpoint.
        /// </summary>
        public float ProjectedAttempts { get; protected set; }
        
        /// <summary>
        /// Maximum number of attempts required for this checkpoint.
        /// </summary>
        public float ProjectedAttemptsMax { get; protected set; }
        
        /// <summary>
        /// Minimum number of attempts required for this checkpoint.
        /// </summary>
        public float ProjectedAttemptsMin { get; protected set; }

        /// <summary>
        /// Rest query to return the configuration object.
        /// </summary>
        public override LORVIVIO.Base.Net.IRestQuery Query
        {
            get
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Mission.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", "Checkpoint", this.Id);
                return (qb.ToQuery());
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="mission"></param>
        public MissionCheckpoint(Mission mission)
            : base(mission.Connection)
        {
            // Mission is assigned before the chained constructor runs Deserialise, and Query
            // depends on it.
            this.Mission = mission;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mission"></param>
        /// <param name="element"></param>
        public MissionCheckpoint(Mission mission, XElement element)
            : this(mission)
        {
            this.Deserialise(element);
        }
        #endregion // Constructor(s)

        #region Override Methods
        /// <summary>
        /// Deserialise from XML.
        /// </summary>
        /// <param name="node"></param>
        protected override void Deserialise(XElement node)
        {
            // The base class is read first so that Id is set before the checkpoint fields.
            base.Deserialise(node);
            XElement checkpointElem = node.Element("checkpoint");
            if (null != checkpointElem)
                Name = checkpointElem.Value;
            XElement projectedAttempts = node.Element("expectedAttempts");
            if (null != projectedAttempts)
                ProjectedAttempts = float.Parse(projectedAttempts.Value, CultureInfo.InvariantCulture);
            XElement projectedMinAttempts = node.Element("minAttempts");
            if (null != projectedMinAttempts)
                ProjectedAttemptsMin = float.Parse(projectedMinAttempts.Value, CultureInfo.InvariantCulture);
            XElement projectedMaxAttempts = node.Element("maxAttempts");
            if (null != projectedMaxAttempts)
                ProjectedAttemptsMax = float.Parse(projectedMaxAttempts.Value, CultureInfo.InvariantCulture);
            XElement orderElem = node.Element("ordering");
            if (null != orderElem)
                Ordering = uint.Parse(orderElem.Value);

            // Defaults are applied only after all parsing, and ProjectedAttempts is settled first
            // because min and max derive from it. With nothing given: expected 1, min 1, max 2.
            // With expected 5 only: min 4, max 6.
            if (ProjectedAttempts == 0)
                ProjectedAttempts = 1;
            if (ProjectedAttemptsMin == 0)
                ProjectedAttemptsMin = Math.Max(1, ProjectedAttempts - 1);
            if (ProjectedAttemptsMax == 0)
                ProjectedAttemptsMax = ProjectedAttempts + 1;
        }
        #endregion // Override Methods
    } // MissionCheckpoint
} // LORVIVIO.Interop.Bugstar.Game
