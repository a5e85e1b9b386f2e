using System;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Report;

namespace LORVIVIO.Statistics.Common.Dto.ProfileStats
{
    /// <summary>
    /// Profile stat that represents an aggregate value for the supplied profile stat name
    /// across groups.
    /// </summary>
    [Serializable]
    [DataContract(IsReference=true)]
    [ReportType]
    public class AggregatedProfileStatValue : ProfileStatValue
    {
        #region Properties
        /// <summary>
        /// Number of gamers represented by the aggregated value for this
        /// profile stat.
        /// </summary>
        [DataMember(Name = "numberOfGamers")]
        public long NumberOfGamers { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Parameterless constructor for serialisation. The data contract serializer does not run
        /// constructors, so NumberOfGamers starts at zero only when built in code.
        /// </summary>
        public AggregatedProfileStatValue()
            : base()
        {
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.Statistics.Common.Dto.ProfileStats namespace
