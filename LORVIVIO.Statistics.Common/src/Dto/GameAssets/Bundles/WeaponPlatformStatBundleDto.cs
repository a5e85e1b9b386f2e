using System;
using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{

    /// <summary>
    /// A DTO object used to transport weapon platform stat bundle data from the statistics server.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [XmlSerialization.XmlRoot("WeaponPlatformStatBundle")]
    public class WeaponPlatformStatBundleDto : GameAssetPlatformStatBundleDtoBase
    {
    }
}
