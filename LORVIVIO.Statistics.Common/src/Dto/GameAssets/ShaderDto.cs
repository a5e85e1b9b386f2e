using System;
using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{

    /// <summary>
    /// A DTO object that represents a Shader.
    /// </summary>
    [XmlSerialization.XmlRoot("Shader")]
    [Serializable]
    public class ShaderDto : GameAssetDtoBase
    {
    }
}
