using System;
using XmlSerialization = System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A DTO object that represents an Entity.
    /// </summary>
    [XmlSerialization.XmlRoot("Entity")]
    [Serializable]
    public class EntityDto : GameAssetDtoBase
    {
        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityDto"/> class.
        /// </summary>
        public EntityDto()
            : base()
        {
        }
        #endregion
    }
} 
