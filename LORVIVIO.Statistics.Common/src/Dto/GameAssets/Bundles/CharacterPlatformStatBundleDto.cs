using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Statistics.Common.Dto.Enums;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{
    /// <summary>
    /// DTO class for the CharacterPlatformStatBundle class
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlRoot("CharacterPlatformStatBundle")]
    public class CharacterPlatformStatBundleDto : GameAssetPlatformStatBundleDtoBase
    {
    } // CharacterPlatformStatBundleDto
} // LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
