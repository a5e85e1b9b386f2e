/*
 * FPS performance at one map location. The serialized data are a 2D location, a sample size and
 * minimum, average and maximum frame times. Frames per second are not stored: the Fps properties
 * convert to and from frame times as 1000 divided by the value, treating frame time as
 * milliseconds. Because a longer frame means a lower rate, MinFps maps to MaxFrameTime and MaxFps
 * maps to MinFrameTime. X and Y give double access to the float location and create it when
 * needed.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class BasicFpsPerformanceStat
    {
        #region Properties

        [DataMember]
        public Vector2f Location
        {
            get;
            set;
        }

        public double X
        {
            get
            {
                // A missing location reads as zero rather than throwing.
                if (this.Location == null)
                {
                    return 0;
                }

                return this.Location.X;
            }

            set
            {
                if (this.Location == null)
                {
                    // The first coordinate write creates the vector, so X or Y can be set in any
                    // order on a fresh object.
                    this.Location = new Vector2f();
                }

                // Narrowed to float, so any precision beyond float is lost.
                this.Location.X = (float)value;
            }
        }

        public double Y
        {
            get
            {
                if (this.Location == null)
                {
                    return 0;
                }

                return this.Location.Y;
            }

            set
            {
                if (this.Location == null)
                {
                    this.Location = new Vector2f();
                }

                this.Location.Y = (float)value;
            }
        }

        [DataMember]
        public int SampleSize
        {
            get;
            set;
        }

        [DataMember]
        public double MinFrameTime
        {
            get;
            set;
        }

        public double MinFps
        {
            get 
            {
                // Zero means no data in both directions: a zero frame time reads as 0 fps, and
                // writing 0 fps stores a zero frame time. This avoids dividing by zero.
                if (this.MaxFrameTime == 0)
                {
                    return 0;
                }

                // For example, a worst frame of 40 ms gives MinFps = 1000 / 40 = 25.
                return (1 / this.MaxFrameTime) * 1000;
            }

            set 
            {
                if (value == 0)
                {
                    this.MaxFrameTime = 0;
                }
                else
                {
                    this.MaxFrameTime = (1.0f / value) * 1000;
                }
            }
        }

        [DataMember]
        public double AvgFrameTime
        {
            get;
            set;
        }

        public double AvgFps
        {
            get
            {
                if (this.AvgFrameTime == 0)
                {
                    return 0;
                }

                return (1 / this.AvgFrameTime) * 1000;
            }

            set
            {
                if (value == 0)
                {
                    this.AvgFrameTime = 0;
                }
                else
                {
                    // For example, setting AvgFps to 50 stores an AvgFrameTime of 20.
                    this.AvgFrameTime = (1.0f / value) * 1000;
                }
            }
        }

        [DataMember]
        public double MaxFrameTime
        {
            get; 
            set;
        }

        public double MaxFps
        {
            get
            {
                if (this.MinFrameTime == 0)
                {
                    return 0;
                }

                return (1 / this.MinFrameTime) * 1000;
            }

            set
            {
                if (value == 0)
                {
                    this.MinFrameTime = 0;
                }
                else
                {
                    this.MinFrameTime = (1.0f / value) * 1000;
                }
            }
        }

        #endregion // Properties
    }
}
