/*
 * Holds lighting statistics for one cutscene as four readings, each with a minimum, maximum,
 * average and standard deviation, plus the number of samples they came from. The outer class owns
 * the four readings and creates them up front, so a caller can write values into them straight
 * away.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Debug
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class CutsceneLightStat
    {
        #region Properties

        [DataMember]
        public String CutsceneName
        {
            get;
            set;
        }

        [DataMember]
        public int SampleSize
        {
            get;
            set;
        }

        [DataMember]
        public CutsceneLightReading Directional
        {
            get;
            set;
        }

        [DataMember]
        public CutsceneLightReading Scene
        {
            get;
            set;
        }

        [DataMember]
        public CutsceneLightReading LOD
        {
            get;
            set;
        }

        [DataMember]
        public CutsceneLightReading Total
        {
            get;
            set;
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Because all four readings are created here, Directional, Scene, LOD and Total start
        /// non-null, with every figure at zero until set.
        /// </summary>
        public CutsceneLightStat()
        {
            this.Directional = new CutsceneLightReading();
            this.Scene = new CutsceneLightReading();
            this.LOD = new CutsceneLightReading();
            this.Total = new CutsceneLightReading();
        }

        #endregion // Constructor(s)
    }

    /// <summary>
    /// One set of summary figures. The four values are set independently, and the class keeps no
    /// relation between them.
    /// </summary>
    [DataContract]
    [Serializable]
    public class CutsceneLightReading
    {
        #region Properties

        [DataMember]
        public float Min
        {
            get;
            set;
        }

        [DataMember]
        public float Max
        {
            get;
            set;
        }

        [DataMember]
        public float Average
        {
            get;
            set;
        }

        [DataMember]
        public float StandardDeviation
        {
            get;
            set;
        }

        #endregion // Properties
    }

}
