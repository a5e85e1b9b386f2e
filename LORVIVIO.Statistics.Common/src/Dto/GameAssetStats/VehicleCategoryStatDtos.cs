/*
 * Carries VehicleCategoryStatDto items as a data contract whose single serialized member is the
 * Items list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    [DataContract]
    public class VehicleCategoryStatDtos :
        IDtos<VehicleCategoryStatDto>,
        IDto
    {
        #region Properties
        /// <summary>
        /// The explicit Name keeps the serialized element called Items even if the property is
        /// later renamed in code.
        /// </summary>
        [DataMember(Name = "Items")]
        public List<VehicleCategoryStatDto> Items
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public VehicleCategoryStatDtos()
        {
            this.Items = new List<VehicleCategoryStatDto>();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Common.Dto.GameAssetStats namespace
