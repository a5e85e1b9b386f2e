/*
 * Bundles a character's polygon, collision, bone and cloth counts with its per-platform memory
 * sizes. It can be serialized by data contract and by XmlSerializer, using the element names set
 * here.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{
    /// <summary>
    /// DTO class for the CharacterStatBundle class
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlRoot("CharacterStatBundle")]
    public class CharacterStatBundleDto : GameAssetStatBundleDtoBase
    {
        #region Properties

        /// <summary>
        /// The explicit XmlElement names match the property names today. They keep the XML element
        /// names fixed even if a property is renamed.
        /// </summary>
        [DataMember]
        [XmlElement("PolyCount")]
        public Int32 PolyCount { get; set; }
        
        [DataMember]
        [XmlElement("CollisionCount")]
        public Int32 CollisionCount { get; set; }
		
        [DataMember]
        [XmlElement("BoneCount")]
        public Int32 BoneCount { get; set; }
		
        [DataMember]
        [XmlElement("ClothPolyCount")]
        public Int32 ClothPolyCount { get; set; }
		
        [DataMember]
        [XmlElement("ClothCount")]
        public Int32 ClothCount { get; set; }
		
        /// <summary>
        /// In XML the list is wrapped in a CharacterPlatformStats element, with one
        /// CharacterPlatformStat element per entry. Nothing creates the list, so it is null until
        /// assigned.
        /// </summary>
        [DataMember]
        [XmlArrayItem("CharacterPlatformStat")]
        [XmlArray("CharacterPlatformStats")]
        public List<CharacterPlatformStatBundleDto> CharacterPlatformStats { get; set; } 
    	#endregion // Properties
	} // CharacterStatBundleDto
} // LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
