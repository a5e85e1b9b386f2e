using System;
using XmlSerialization = System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A DTO object that represents a Room.
    /// </summary>
    [XmlSerialization.XmlRoot("Room")]
    [Serializable]
    public class RoomDto : GameAssetDtoBase
    {
    }
} 
