/*
 * Identifies a gamer by tag and platform for XML serialization, and orders gamers by tag.
 */
namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Metadata
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("Gamer")]
    public class GamerDto 
        : EntityDtoBase, IComparable<GamerDto>
    {
        [XmlElement("GamerTag")]
        public String GamerTag { get; set; }

        [XmlElement("Platform")]
        public Enums.PlatformDto Platform { get; set; }

        public int CompareTo(GamerDto other)
        {
            // A null other counts as smaller, so nulls sort before every gamer.
            if (null == other)
                return 1;

            return (this.GamerTag.CompareTo(other.GamerTag));
        }
    }

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Metadata namespace
