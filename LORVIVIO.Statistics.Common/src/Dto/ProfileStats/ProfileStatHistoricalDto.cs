namespace LORVIVIO.Statistics.Common.Dto.ProfileStats
{
    using System;
    using System.Runtime.Serialization;
    using LORVIVIO.Model.Common.Report;

    /// <summary>
    ///     Profile stat historical value object.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [ReportType]
    public class ProfileStatHistoricalDto
    {
        #region Properties

        /// <summary>
        ///     Profile stat value interval.
        /// </summary>
        [DataMember(Name = "interval")]
        public String Interval { get; set; }

        /// <summary>
        ///     Profile stat value.
        /// </summary>
        [DataMember(Name = "value")]
        public String Value { get; set; }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        ///     Initialises a new instance of the <see cref="ProfileStatHistoricalDto" /> class.
        ///
        ///     Constructor for serialisation support.
        /// </summary>
        public ProfileStatHistoricalDto()
        {
        }
        #endregion // Constructor(s)
    }
}
