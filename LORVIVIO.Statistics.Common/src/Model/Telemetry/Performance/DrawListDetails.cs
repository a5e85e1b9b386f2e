using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Entity count of one draw list in one frame sample.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DrawListDetails
    {
        #region Properties
        /// <summary>
        /// Submission the sample came in.
        /// </summary>
        [DataMember]
        public Int64 SubmissionId { get; set; }

        /// <summary>
        /// Tuple id of the frame sample the draw list belongs to.
        /// </summary>
        [DataMember]
        public Int64 ParentId { get; set; }

        /// <summary>
        /// Hash of the draw list's name.
        /// </summary>
        [DataMember]
        public UInt32 Hash { get; set; }

        /// <summary>
        /// Name of the draw list, filled in from the game assets.
        /// </summary>
        [DataMember]
        public String DrawListName { get; set; }

        /// <summary>
        /// Number of entities in the draw list.
        /// </summary>
        [DataMember]
        public UInt32 EntityCount { get; set; }
        #endregion // Properties
    } // DrawListDetails
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance
