using System;
using System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using System.Runtime.Serialization;
using System.Xml.XPath;
using LORVIVIO.Platform;
using System.Security.Cryptography;
using LORVIVIO.ManagedRage;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{
    /// <summary>
    /// A DTO object used to transport level stat bundle data from the statistics server.
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlRoot("LevelStatBundle")]
    public class LevelStatBundleDto : DtoBase
    {
        /// <summary>
        /// The path to the label/stat export files.
        /// </summary>
        [DataMember]
        public String ExportDataPath { get; set; }

        /// <summary>
        /// The path to the processed label/statistics XML document.
        /// </summary>
        [DataMember]
        public String ProcessedDataPath { get; set; }

        /// <summary>
        /// Returns the two dimensional vector representing the x and y co-ordinates for the lower left side of
        /// this level.
        /// </summary>
        [DataMember]
        public Vector2f LowerLeft { get; set; }

        /// <summary>
        /// Returns the two dimensional vector representing the x and y co-ordinates for the upper right side of
        /// this level.
        /// </summary>
        [DataMember]
        public Vector2f UpperRight { get; set; }

        /// <summary>
        /// Gets or sets the bugstar id to the level image data.
        /// </summary>
        [DataMember]
        public Int64 ImageBugstarId { get; set; }

        /// <summary>
        /// Gets or sets an array of byte containing the image data in the database.
        /// </summary>
        [DataMember]
        public byte[] ImageData { get; set; }
    }
}
