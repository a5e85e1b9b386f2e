using System;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// DTO object that represents a texture export size stats 
    /// </summary>
    [DataContract]
    public class TxdExportStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Export name
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Export size in bytes
        /// </summary>
        [DataMember]
        public uint Size { get; set; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Leaves Name null and Size 0.
        /// </summary>
        public TxdExportStatDto()
            : base()
        {
        }

        /// <summary>
        /// Size is in bytes, per the property's own comment.
        /// </summary>
        public TxdExportStatDto(String name, uint size)
            : base()
        {
            this.Name = name;
            this.Size = size;
        }
        #endregion // Constructor(s)
    } // TxdExportStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
