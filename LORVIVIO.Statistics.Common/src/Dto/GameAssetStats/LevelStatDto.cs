using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that represents a level stats
    /// </summary>
    [DataContract]
    public class LevelStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Identifier for the level
        /// </summary>
        [DataMember]
        public uint Identifier { get; set; }

        /// <summary>
        /// String version of the identifier
        /// </summary>
        [XmlIgnore]
        public String IdentifierString
        {
            // The identifier travels as text through this property; the setter uses uint.Parse, so
            // null throws, and a non-numeric, negative or above-4294967295 value throws instead of
            // setting it.
            get { return this.Identifier.ToString(); }
            // Parsing "42" sets Identifier to 42; the getter returns "42" again, so the text form
            // always mirrors the numeric one.
            set { this.Identifier = uint.Parse(value); }
        }

        /// <summary>
        /// Id for the level
        /// </summary>
        [XmlIgnore]
        public Int64 Id { get; set; }

        /// <summary>
        /// File path to the export zip file for this level
        /// </summary>
        [DataMember]
        [StreamableStat("DABAB0F0-A7CD-4B6C-89D5-AB182B8082CB")]
        public String ExportDataPath { get; set; }

        /// <summary>
        /// File path to the processed zip file for this level
        /// </summary>
        [DataMember]
        [StreamableStat("0FD27D71-3156-4B8D-A128-D17FC4D74AF5")]
        public String ProcessedDataPath { get; set; }

        /// <summary>
        /// Image centre point and radius (in pixels)
        /// </summary>
        [DataMember]
        [StreamableStat("CB8C57F7-6D10-4BC3-9B72-CEA129072D46")]
        public BoundingBox2f ImageBounds { get; set; }

        /// <summary>
        /// Image data
        /// </summary>
        [DataMember]
        [StreamableStat("16A4E4A3-0AA7-4269-8B96-738E18DCF9A4")]
        public Byte[] ImageData { get; set; }

        /// <summary>
        /// List of nodes for the spawn points stat type
        /// </summary>
        [DataMember]
        [StreamableStat("6D19DCAE-9244-4CC4-83A2-504A14384BBB")]
        public List<SpawnPointStatDto> SpawnPoints { get; set; }

        #endregion
    } // LevelStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
