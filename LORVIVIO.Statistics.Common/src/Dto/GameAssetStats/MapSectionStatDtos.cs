/*
 * Carries MapSectionStatDto items as a data contract, in which only the DataMember-marked Items
 * list is serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    [DataContract]
    public class MapSectionStatDtos :
        IDtos<MapSectionStatDto>,
        IDto
    {
        #region Properties
        [DataMember]
        public List<MapSectionStatDto> Items
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public MapSectionStatDtos()
        {
            // DataContractSerializer skips constructors, so Items stays null after reading data
            // that has no Items element.
            this.Items = new List<MapSectionStatDto>();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Common.Dto.GameAssetStats namespace
