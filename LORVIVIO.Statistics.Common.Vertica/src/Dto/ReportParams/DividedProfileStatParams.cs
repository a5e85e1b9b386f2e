using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the divided profile stat reports: one set of stats divided by another, per gamer.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DividedProfileStatParams : ProfileStatParams
    {
        #region Properties
        /// <summary>
        /// Names of the stats that are divided, with their default values.
        /// </summary>
        [DataMember]
        public IList<Tuple<String, String>> NumeratorStatNames { get; set; }

        /// <summary>
        /// Names of the stats that divide, with their default values.
        /// </summary>
        [DataMember]
        public IList<Tuple<String, String>> DenominatorStatNames { get; set; }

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
        public DividedProfileStatParams()
        {
            NumeratorStatNames = new List<Tuple<String, String>>();
            DenominatorStatNames = new List<Tuple<String, String>>();
        }
        #endregion // Constructor(s)
    } // DividedProfileStatParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
