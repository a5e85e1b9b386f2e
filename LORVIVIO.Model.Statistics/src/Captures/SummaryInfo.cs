/*
 * Plain data-contract containers for summary figures, with no logic of their own. SummaryInfo
 * holds nine figures, named by pairing Min, Max and Average with Min, Average and Max. The three
 * properties that begin with Average are double, and the other six are float. The three subclasses
 * add a Name, CpuSummaryInfo also adds a Set, and TestSessionSummary keeps them in typed lists.
 */
namespace LORVIVIO.Model.Statistics.Captures
{
    [System.Runtime.Serialization.DataContract]
    public class SummaryInfo
    {
        #region Properties
        [System.Runtime.Serialization.DataMember]
        public float MinMin { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float MaxMin { get; set; }

        /// <summary>
        /// Nothing here sets these values, so every figure starts at 0 until a caller assigns it.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public double AverageMin { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float MinAverage { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float MaxAverage { get; set; }

        [System.Runtime.Serialization.DataMember]
        public double AverageAverage { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float MinMax { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float MaxMax { get; set; }

        [System.Runtime.Serialization.DataMember]
        public double AverageMax { get; set; }
        #endregion // Properties
    } // SummaryInfo

    [System.Runtime.Serialization.DataContract]
    public class CpuSummaryInfo : SummaryInfo
    {
        #region Properties
        /// <summary>
        /// Set is the only member CpuSummaryInfo adds beyond the Name that all three subclasses
        /// share.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Set { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }
        #endregion // Properties
    } // CpuSummaryInfo

    [System.Runtime.Serialization.DataContract]
    public class ThreadSummaryInfo : SummaryInfo
    {
        #region Properties
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }
        #endregion // Properties
    } // ThreadSummaryInfo

    [System.Runtime.Serialization.DataContract]
    public class DrawListSummaryInfo : SummaryInfo
    {
        #region Properties
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }
        #endregion // Properties
    } // DrawListSummaryInfo
}
