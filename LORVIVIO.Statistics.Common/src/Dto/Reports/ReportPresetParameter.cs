using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Reports
{
    /// <summary>
    /// One parameter value of a report preset.
    /// </summary>
    [DataContract]
    public class ReportPresetParameter
    {
        #region Properties
        /// <summary>
        /// Id of the preset the value belongs to.
        /// </summary>
        [DataMember]
        public Int64 PresetId { get; set; }

        [DataMember]
        public String Key { get; set; }

        [DataMember]
        public String Value { get; set; }
        #endregion // Properties
    } // ReportPresetParameter
} // LORVIVIO.Statistics.Common.Dto.Reports namespace
