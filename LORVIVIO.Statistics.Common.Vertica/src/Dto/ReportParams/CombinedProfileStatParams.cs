using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the combined profile stat reports: the stats' values summed per gamer and put into buckets.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CombinedProfileStatParams : ProfileStatParams
    {
        #region Properties
        /// <summary>
        /// Names of the profile stats with their default values.
        /// </summary>
        [DataMember]
        public IList<Tuple<String, String>> StatNames { get; set; }

        /// <summary>
        /// Whether gamers whose value is still the default are left out.
        /// </summary>
        [DataMember]
        public bool IgnoreDefaultValues { get; set; }

        /// <summary>
        /// Width of the buckets; null to work it out from the values.
        /// </summary>
        [DataMember]
        public double? BucketSize { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public CombinedProfileStatParams()
        {
            StatNames = new List<Tuple<String, String>>();
        }
        #endregion // Constructor(s)
    } // CombinedProfileStatParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
