using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.MapExport
{
    /// <summary>
    /// One step of a map export (map check, a section export or one of its sub tasks, image
    /// build) with its own steps.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ExportDetailsSubStep
    {
        #region Properties
        [DataMember]
        public Int64 Id { get; set; }

        /// <summary>
        /// Id of the export or step this step belongs to.
        /// </summary>
        [DataMember]
        public Int64 ParentId { get; set; }

        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Seconds from start to end.
        /// </summary>
        [DataMember]
        public Double Time { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime? End { get; set; }

        [DataMember]
        public Boolean Success { get; set; }

        [DataMember]
        public List<ExportDetailsSubStep> SubSteps { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ExportDetailsSubStep()
        {
            this.SubSteps = new List<ExportDetailsSubStep>();
        }
        #endregion // Constructor(s)
    } // ExportDetailsSubStep
} // LORVIVIO.Statistics.Common.Model.MapExport namespace
