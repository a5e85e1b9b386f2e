using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Model.Common;


namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that represents a shader stats
    /// </summary>
    [DataContract]
    public class ShaderStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Shader name
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Identifier for the shader
        /// </summary>
        [DataMember]
        public uint Identifier { get; set; }

        /// <summary>
        /// String version of the identifier
        /// </summary>
        [XmlIgnore]
        public String IdentifierString
        {
            // Text form of Identifier; the setter's uint.Parse throws on null or on any value
            // outside 0 to 4294967295.
            get { return this.Identifier.ToString(); }
            // A failed parse throws, and Identifier keeps its previous value.
            set { this.Identifier = uint.Parse(value); }
        }

        /// <summary>
        /// Id is excluded from XML output by XmlIgnore.
        /// </summary>
        [XmlIgnore]
        public Int64 Id { get; set; }

        /// <summary>
        /// Id of the owning game-asset stat; it is excluded from XML output.
        /// </summary>
        [XmlIgnore]
        public Int64 GameAssetStatId { get; set; }

        /// <summary>
        /// A list of texture statistics that are used by this shader.
        /// </summary>
        [DataMember]
        public List<TextureStatDto> TextureStats { get; set; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        internal ShaderStatDto()
            : base()
        {
            // TextureStats starts empty, so it is never null right after either constructor.
            this.TextureStats = new List<TextureStatDto>();
        }

        /// <summary>
        /// Secondary constructor with an identifier
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="id"></param>
        public ShaderStatDto(uint identifier, Int64 id)
            : base()
        {
            // This constructor sets both the numeric Identifier and the Id, and also starts
            // TextureStats empty.
            this.Identifier = identifier;
            this.Id = id;
            this.TextureStats = new List<TextureStatDto>();
        }
        #endregion // Constructor(s)
    } // ShaderStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
