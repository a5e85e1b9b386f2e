using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Model.Common;


namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that represents a texture stats
    /// </summary>
    [DataContract]
    public class TextureStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Texture name
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Identifier for the texture
        /// </summary>
        [DataMember]
        public uint Identifier { get; set; }

        /// <summary>
        /// String version of the identifier
        /// </summary>
        [XmlIgnore]
        public String IdentifierString
        {
            // Text form of Identifier; the setter throws on null or on text that is not a uint.
            get { return this.Identifier.ToString(); }
            set { this.Identifier = uint.Parse(value); }
        }

        /// <summary>
        /// The texture's file, alpha file and type, sent with the texture's name.
        /// </summary>
        [DataMember]
        public String Filename { get; set; }

        [DataMember]
        public String AlphaFilename { get; set; }

        [DataMember]
        public String TextureType { get; set; }

        /// <summary>
        /// Id of the owning shader stat; it is excluded from XML output.
        /// </summary>
        [XmlIgnore]
        public Int64 ShaderStatId { get; set; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        private TextureStatDto()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // TextureStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
