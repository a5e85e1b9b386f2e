namespace LORVIVIO.Statistics.Common.Dto.ProfileStats
{
    using System;
    using System.Runtime.Serialization;
    using LORVIVIO.Model.Common.Report;

    #region New methods

    /// <summary>
    ///     Profile stat value object.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [ReportType]
    public class ProfileStatDto
    {
        #region Properties
        
        /// <summary>
        ///     Profile stat value bucket.
        /// </summary>
        [DataMember(Name = "bucket")]
        public String Bucket { get; set; }

        /// <summary>
        /// Minimum allowed for this bucket. Not inclusive.
        /// </summary>
        [DataMember(Name = "bucketMin")]
        public double BucketMin { get; set; }

        /// <summary>
        /// Maximum allowed for this bucket.
        /// </summary>
        [DataMember(Name = "bucketMax")]
        public double BucketMax { get; set; }

        /// <summary>
        ///     Profile stat value y value.
        /// </summary>
        [DataMember(Name = "y")]
        public String YValue { get; set; }

        /// <summary>
        /// Profile stat value total.
        /// </summary>
        [DataMember(Name = "total")]
        public String Total { get; set; }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        ///     Initialises a new instance of the <see cref="ProfileStatDto" /> class.
        ///
        ///     Constructor for serialisation support.
        /// </summary>
        public ProfileStatDto()
        {
        }

        /// <summary>
        ///     Initialises a new instance of the <see cref="ProfileStatDto" /> class.
        /// </summary>
        /// <param name="bucket">
        ///     Profile stat bucket.
        /// </param>
        /// <param name="yValue">
        ///     Profile stat y value.
        /// </param>
        [Obsolete]
        public ProfileStatDto(String bucket, String yValue)
        {
            Bucket = bucket;
            YValue = yValue;
        }

        /// <summary>
        /// Initialize a new instance of the ProfileStatDto class.
        /// </summary>
        /// <param name="bucketStart">
        /// Starting value of this bucket.
        /// </param>
        /// <param name="bucketSize">
        /// Size of the bucket. Bucket then spans bucketStart to bucketStart+bucketSize.
        /// </param>
        public ProfileStatDto(double bucketStart, double bucketSize)
        {
            // Label uses the current culture's number format, so a start of 10 and size 5 gives
            // "10-15". Fractional values may show a comma separator in some cultures.
            Bucket = String.Format("{0}-{1}", bucketStart, bucketStart + bucketSize);
            BucketMin = bucketStart;
            BucketMax = bucketStart + bucketSize;
            // Counters are kept as strings. Both must start at "0" because the Add methods parse
            // them and would throw on null.
            YValue = "0";
            Total = "0";
        }

        public void AddDoubleValue(double value)
        {
            // Each call counts one value, so after three calls YValue is "3". Parsing uses the
            // current culture, which must match the culture that wrote the string.
            YValue = (int.Parse(YValue) + 1).ToString();
            // Total is parsed back as a double each time. Mixing this with AddLongValue on one
            // bucket can make long.Parse fail on a fractional total such as "2.5".
            Total = (double.Parse(Total) + value).ToString();
        }

        public void AddLongValue(long value)
        {
            // Counts one more value in the bucket, as AddDoubleValue does.
            YValue = (int.Parse(YValue) + 1).ToString();
            // Total must already hold a whole number in range for long, otherwise parsing throws.
            Total = (long.Parse(Total) + value).ToString();
        }

        #endregion // Constructor(s)
    }

    #endregion // New methods
}
