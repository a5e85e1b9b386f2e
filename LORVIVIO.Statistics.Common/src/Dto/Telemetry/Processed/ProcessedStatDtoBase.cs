using LORVIVIO.Base.Math;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    /// <summary>
    /// Base Data Transfer Object class for Processed Stats.
    /// </summary>
    [DataContract]
    public abstract class ProcessedStatDtoBase : DtoBase
    {
        #region Properties
        /// <summary>
        /// X/Y location where stat was sampled or processed.
        /// </summary>
        [DataMember]
        public Vector2f Location { get; set; }
        
        /// <summary>
        /// X component (for XmlSerialization) of the Location property.
        /// </summary>
        [XmlIgnore]
        public float X
        {
            // These setters are write-only and marked XmlIgnore, so they only fill Location and
            // are never written out; the Vector2f is created on first use.
            set 
            {
                // Either X or Y may arrive first, so each setter creates the vector itself;
                // without this the first component set would throw on a null Location.
                if (null == this.Location)
                    this.Location = new Vector2f();

                this.Location.X = value; 
            }
        }
        
        /// <summary>
        /// X component (for XmlSerialization) of the Location property; double
        /// type to work with XDocumentTypeMap Xml serialization.
        /// </summary>
        [XmlIgnore]
        public double DoubleX
        {
            // Narrowing to float drops precision past about seven significant digits, and values
            // beyond float range become infinity.
            set { this.X = (float)value; }
        }

        /// <summary>
        /// Y component (for XmlSerialization) of the Location property.
        /// </summary>
        [XmlIgnore]
        public float Y
        {
            set 
            { 
                if (null == this.Location)
                    this.Location = new Vector2f();

                this.Location.Y = value; 
            }
        }
        
        /// <summary>
        /// Y component (for XmlSerialization) of the Location property; double
        /// type to work with XDocumentTypeMap Xml serialization.
        /// </summary>
        [XmlIgnore]
        public double DoubleY
        {
            set { this.Y = (float)value; }
        }
        #endregion // Properties
    }
}
