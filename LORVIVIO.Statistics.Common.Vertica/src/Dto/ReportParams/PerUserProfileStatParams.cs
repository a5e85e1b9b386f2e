using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the latest per-user profile stat report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PerUserProfileStatParams : PerUserParams
    {
        #region Properties
        /// <summary>
        /// Names of the profile stats with their default values.
        /// </summary>
        [DataMember]
        public IList<Tuple<String, String>> StatNames { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public PerUserProfileStatParams()
        {
            StatNames = new List<Tuple<String, String>>();
        }
        #endregion // Constructor(s)
    } // PerUserProfileStatParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
