/*
 * Records whether a race to a point was won, plus its start and end positions. The positions
 * arrive as float arrays through write-only surrogate properties, which fill the Vector3f objects
 * that DataMember serialization carries.
 */
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw.Freemode
{
    /// <summary>
    /// RaceToPoint telemetry data.
    /// </summary>
    [DataContract]
    public class RaceToPointMission : AmbientMissionBase
    {
        #region Properties
        [DataMember]
        [JsonValueProperty("w")]
        public bool RaceWon { get; set; }

        /// <summary>
        /// Gets its value through StartCoordsSurrogate rather than through its own
        /// JsonValueProperty key.
        /// </summary>
        [DataMember]
        public Vector3f StartCoords { get; set; }

        [DataMember]
        public Vector3f EndCoords { get; set; }

        /// <summary>
        /// Creates StartCoords if needed and then copies up to three elements. For example, {1, 2}
        /// sets X=1 and Y=2 and leaves Z unchanged, and any element past the third is ignored.
        /// </summary>
        [JsonValueProperty("sc")]
        public float[] StartCoordsSurrogate
        {
            set
            {
                // A null array leaves StartCoords as it was, possibly still null.
                if (value != null)
                {
                    if (this.StartCoords == null)
                    {
                        this.StartCoords = new Vector3f();
                    }
    
                    if (value.Length > 0) this.StartCoords.X = value[0];
                    if (value.Length > 1) this.StartCoords.Y = value[1];
                    if (value.Length > 2) this.StartCoords.Z = value[2];
                }
            }
        }

        /// <summary>
        /// Does the same for EndCoords as StartCoordsSurrogate does for StartCoords.
        /// </summary>
        [JsonValueProperty("ec")]
        public float[] EndCoordsSurrogate
        {
            set
            {
                if (value != null)
                {
                    if (this.EndCoords == null)
                    {
                        this.EndCoords = new Vector3f();
                    }

                    if (value.Length > 0) this.EndCoords.X = value[0];
                    if (value.Length > 1) this.EndCoords.Y = value[1];
                    if (value.Length > 2) this.EndCoords.Z = value[2];
                }
            }
        }
        #endregion
    } // RaceToPointMission
}
