using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// One frame sample of a cutscene, with its draw lists.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class CutscenePerformanceDetails
    {
        #region Properties
        /// <summary>
        /// Submission the sample came in.
        /// </summary>
        [DataMember]
        public Int64 SubmissionId { get; set; }

        /// <summary>
        /// Id of the sample within its submission.
        /// </summary>
        [DataMember]
        public Int64 TupleId { get; set; }

        /// <summary>
        /// Camera position of the sample.
        /// </summary>
        [DataMember]
        public Vector3f Location { get; set; }

        /// <summary>
        /// Frame rate.
        /// </summary>
        [DataMember]
        public Single Fps { get; set; }

        /// <summary>
        /// Update time.
        /// </summary>
        [DataMember]
        public Single UpdateTime { get; set; }

        /// <summary>
        /// Draw time.
        /// </summary>
        [DataMember]
        public Single DrawTime { get; set; }

        /// <summary>
        /// GPU time.
        /// </summary>
        [DataMember]
        public Single GpuTime { get; set; }

        /// <summary>
        /// Index count.
        /// </summary>
        [DataMember]
        public UInt32 IndexCount { get; set; }

        /// <summary>
        /// GBuffer index count.
        /// </summary>
        [DataMember]
        public UInt32 GBufferIndexCount { get; set; }

        /// <summary>
        /// Object count.
        /// </summary>
        [DataMember]
        public UInt32 ObjectCount { get; set; }

        /// <summary>
        /// Draw call count.
        /// </summary>
        [DataMember]
        public UInt32 DrawcallCount { get; set; }

        /// <summary>
        /// Frame of the cutscene the sample was taken at.
        /// </summary>
        [DataMember]
        public UInt32 CutsceneFrame { get; set; }

        /// <summary>
        /// Number of frames of the cutscene.
        /// </summary>
        [DataMember]
        public UInt32 CutsceneTotalFrames { get; set; }

        /// <summary>
        /// Section of the concatenated cutscene playing.
        /// </summary>
        [DataMember]
        public UInt32 CutsceneCurrentConcatSection { get; set; }

        /// <summary>
        /// Draw lists of the sample.
        /// </summary>
        [DataMember]
        public List<DrawListDetails> DrawListDetails { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="CutscenePerformanceDetails"/> class.
        /// </summary>
        public CutscenePerformanceDetails()
        {
            Location = new Vector3f();
            DrawListDetails = new List<DrawListDetails>();
        }
        #endregion // Constructor(s)
    } // CutscenePerformanceDetails
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance
