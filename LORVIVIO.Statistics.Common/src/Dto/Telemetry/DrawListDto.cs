/*
 * Describes a named, hashed draw list with its modification time for XML serialization, and orders
 * instances by name.
 */
namespace LORVIVIO.Statistics.Common.Dto.Telemetry
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("DrawList")]
    public class DrawListDto
        : EntityDtoBase, IComparable<DrawListDto>
    {
        [XmlElement("ModifiedOn")]
        public DateTime ModifiedOn { get; set; }

        [XmlElement("Name")]
        public String Name { get; set; }

        [XmlElement("Hash")]
        public UInt32 Hash { get; set; }

        public int CompareTo(DrawListDto other)
        {
            // A null other counts as smaller, so nulls sort before every draw list.
            if (null == other)
                return 1;

            return (this.Name.CompareTo(other.Name));
        }
    }

} // LORVIVIO.Statistics.Common.Dto.Telemetry namespace
