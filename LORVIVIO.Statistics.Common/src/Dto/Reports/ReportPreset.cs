using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Reports
{
    /// <summary>
    /// A named set of report parameter values kept on the server.
    /// </summary>
    [DataContract]
    public class ReportPreset
    {
        #region Properties
        [DataMember]
        public Int64 Id { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public List<ReportPresetParameter> Parameters { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ReportPreset()
        {
            this.Parameters = new List<ReportPresetParameter>();
        }
        #endregion // Constructor(s)
    } // ReportPreset
} // LORVIVIO.Statistics.Common.Dto.Reports namespace
