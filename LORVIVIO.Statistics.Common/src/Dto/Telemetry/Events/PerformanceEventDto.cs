namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Timing and draw counts sampled at a world position.
    /// </summary>
    [DataContract]
    public class PerformanceEventDto : PositionalEventDto
    {
        #region Properties

        /// <summary>
        /// Gets or sets the frame time taken for the previous frame relative to the
        /// positional data. Given as an offset in microseconds.
        /// </summary>
        [DataMember]
        public float FrameTime { get; set; }

        /// <summary>
        /// Not a data member and has no setter, so it is recomputed on every read. For example, a
        /// FrameTime of 20 gives 50. A FrameTime of 0 gives positive infinity rather than throwing,
        /// because float division does not trap.
        /// </summary>
        public float Fps
        {
            get { return 1.0f / FrameTime * 1000.0f; }
        }

        /// <summary>
        /// Gets or sets the total ammount of times spent updating the entire game world. Given
        /// as an offset in microseconds.
        /// </summary>
        [DataMember]
        public float UpdateTime { get; set; }

        /// <summary>
        /// Gets or sets the total ammount of times spent drawing the entire game world. Given
        /// as an offset in microseconds.
        /// </summary>
        [DataMember]
        public float DrawTime { get; set; }

        /// <summary>
        /// Gets or sets the total ammount of time spent of the gpu rendering to the screen. Given as a offset
        /// in microseconds.
        /// </summary>
        [DataMember]
        public float GpuTime { get; set; }

        /// <summary>
        /// Gets or sets the total number of indexes the gpu as to draw.
        /// </summary>
        [DataMember]
        public uint IndexCount { get; set; }

        /// <summary>
        /// Gets or sets the number of indexes drawn when building the gbuffer.
        /// </summary>
        [DataMember]
        public uint GBufferIndexCount { get; set; }
        #endregion // Properties
    }
}
