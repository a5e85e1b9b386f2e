using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that represents a map section stats
    /// </summary>
    [DataContract]
    public class MapSectionStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Identifier for the map section
        /// </summary>
        [DataMember]
        public uint Identifier { get; set; }

        /// <summary>
        /// String version of the identifier
        /// </summary>
        [XmlIgnore]
        public String IdentifierString
        {
            // Text form of Identifier for serialisation; uint.Parse in the setter throws on null,
            // non-numeric, negative or too-large text.
            get { return this.Identifier.ToString(); }
            // Only digits that fit in a uint are accepted, so "0" works but "-1" and "4294967296"
            // both throw.
            set { this.Identifier = uint.Parse(value); }
        }

        /// <summary>
        /// Id for the map section
        /// </summary>
        [XmlIgnore]
        public Int64 Id { get; set; }

        /// <summary>
        /// Whether we export archetypes for this map
        /// </summary>
        [DataMember]
        [StreamableStat("60F833CB-08CB-4D46-BBA7-F9F3565241A1")]
        public Boolean? ExportArchetypes { get; set; }

        /// <summary>
        /// Whether we export entities for this map
        /// </summary>
        [DataMember]
        [StreamableStat("63597796-C27F-4C06-B207-C24EA0C21314")]
        public Boolean? ExportEntities { get; set; }

        /// <summary>
        /// Count of collision triangles in this map section.
        /// </summary>
        [DataMember]
        [StreamableStat("DABA5F41-06D6-4A43-986A-ED67A204AEBE")]
        public UInt32? CollisionPolygonCount { get; set; }

        /// <summary>
        /// Count of collision per type within this map section.
        /// </summary>
        [DataMember]
        [StreamableStat("E349D3AD-FDAE-45FA-B6EE-7AEA5F2954F8")]
        public List<CollisionPolyStatDto> CollisionPolygonCountBreakdown { get; set; }

        /// <summary>
        /// User name string.
        /// </summary>
        [DataMember]
        [StreamableStat("892904FA-943A-4D04-A492-E791D34C4C50")]
        public String LastExportUser { get; set; }

        /// <summary>
        /// Date/time of the last export
        /// </summary>
        [DataMember]
        [StreamableStat("350E385B-C990-4C5F-B209-211878F38A96")]
        public DateTime? LastExportTime { get; set; }

        /// <summary>
        /// Source DCC Filename string.
        /// </summary>
        [DataMember]
        [StreamableStat("55F506C2-6482-4641-B096-C1635F49DC65")]
        public String DCCSourceFilename { get; set; }

        /// <summary>
        /// Export zip file path string.
        /// </summary>
        [DataMember]
        [StreamableStat("4D33D6B2-63A7-44A9-BCA4-89EA564F2D88")]
        public String ExportZipFilepath { get; set; }

        /// <summary>
        /// List of platform stats
        /// </summary>
        [DataMember]
        [StreamableStat("C5B276CC-9FB0-4E1B-9372-9F598B8D3086")]
        public List<MapSectionPlatformStatDto> PlatformStats { get; set; }

        /// <summary>
        /// List of attribute names used by this map
        /// </summary>
        [DataMember]
        [StreamableStat("7BECF606-D992-4A87-9A6C-DA98C243246B")]
        public List<MapSectionAttributeStatDto> ContainerAttributes { get; set; }

        /// <summary>
        /// A list of basic archetype statistics that are used by this map section.
        /// </summary>
        [DataMember]
        [StreamableStat("2DE21FD7-58AE-4BD9-A433-69EFD66AB258")]
        [XmlArrayItem(typeof(BasicInteriorArchetypeStatDto))]
        [XmlArrayItem(typeof(BasicFragmentArchetypeStatDto))]
        [XmlArrayItem(typeof(BasicDrawableArchetypeStatDto))]
        [XmlArrayItem(typeof(BasicStatedAnimArchetypeStatDto))]
        public List<BasicArchetypeStatDto> Archetypes { get; set; }

        /// <summary>
        /// A list of basic entity statistics that are used by this map section.
        /// </summary>
        [DataMember]
        [StreamableStat("C827401F-DC24-4608-842A-831A264EB35F")]
        public List<BasicEntityStatDto> Entities { get; set; }

        /// <summary>
        /// List of car gen entity groups
        /// </summary>
        [DataMember]
        [StreamableStat("BBB7C480-7982-48AB-BB3B-6AFC41256CDA")]
        public List<CarGenStatDto> CarGens { get; set; }

        /// <summary>
        /// List of various aggregated stats
        /// </summary>
        [DataMember]
        [StreamableStat("7B03D6E6-FBB4-4A02-B5B7-FE25004B3540")]
        public List<MapSectionAggregateStatDto> AggregatedStats { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public MapSectionStatDto()
        {
        }

        /// <summary>
        /// Secondary Constructor with identifier assignment
        /// </summary>
        /// <param name="identifier"></param>
        public MapSectionStatDto(uint identifier)
        {
            // Only Identifier is set here; the streamable lists are left null until they are
            // filled.
            this.Identifier = identifier;
        }
        #endregion // Constructors
    } // MapSectionStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
