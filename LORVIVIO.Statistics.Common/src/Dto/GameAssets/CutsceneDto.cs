using System;
using XmlSerialization = System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A DTO object that represents a Cutscene.
    /// </summary>
    [XmlSerialization.XmlRoot("Cutscene")]
    [Serializable]
    public class CutsceneDto : GameAssetDtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the cutscenes duration in seconds.
        /// </summary>
        public Single Duration { get; set; }

        #endregion
    }
} 
