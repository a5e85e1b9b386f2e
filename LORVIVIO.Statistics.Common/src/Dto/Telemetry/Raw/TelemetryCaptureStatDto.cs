using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// A stat that stores performance metrics broken down by x,y,z coordinates.
    /// </summary>
    [DataContract]
    public class TelemetryCaptureStatDto : TelemetryStatDto
    {
        #region Properties
        /// <summary>
        /// The id of the zone this stat was recorded in.
        /// </summary>
        [JsonValueProperty("zone")]
        [DataMember]
        public uint ZoneHash { get; set; }

        /// <summary>
        /// Gets or sets the capture index.
        /// </summary>
        [JsonValueProperty("cidx")]
        public int CaptureIndex { get; set; }

        /// <summary>
        /// Gets or sets the number that identifies which automated test
        /// was in progress when the stat was recorded.
        /// </summary>
        [JsonValueProperty("atst")]
        [DataMember]
        public uint? AutomatedTestNumber { get; set; }

        /// <summary>
        /// The location where this stat was captured.
        /// </summary>
        [DataMember]
        public Vector3f Location { get; set; }

        /// <summary>
        /// The x location that this stat was captured (for JSONifying the stat).
        /// </summary>
        [JsonValueProperty("x")]
        public float X
        {
            // JSON sends x, y and z as separate keys, so each setter creates Location if needed
            // and fills one component; the keys can arrive in any order.
            set
            {
                // Without this, whichever coordinate came first would throw on a null Location.
                if (this.Location == null)
                    this.Location = new Vector3f();

                this.Location.X = value;
            }
        }

        /// <summary>
        /// The y location that this stat was captured (for JSONifying the stat).
        /// </summary>
        [JsonValueProperty("y")]
        public float Y
        {
            set
            {
                if (this.Location == null)
                    this.Location = new Vector3f();

                this.Location.Y = value;
            }
        }

        /// <summary>
        /// The z location that this stat was captured (for JSONifying the stat).
        /// </summary>
        [JsonValueProperty("z")]
        public float Z
        {
            set
            {
                if (this.Location == null)
                    this.Location = new Vector3f();

                this.Location.Z = value;
            }
        }
        #endregion // Properties
    } // TelemetryCaptureStatDto
}
