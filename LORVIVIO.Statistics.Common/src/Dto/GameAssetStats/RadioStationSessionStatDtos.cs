/*
 * Carries RadioStationSessionStatDto items as a data contract in which Items is the only
 * serialized member.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// Because DataContract is also present, DataContractSerializer picks members by the data
    /// contract rules instead of the Serializable field rules.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RadioStationSessionStatDtos :
        IDtos<RadioStationSessionStatDto>,
        IDto
    {
        #region Properties
        [DataMember]
        public List<RadioStationSessionStatDto> Items
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public RadioStationSessionStatDtos()
        {
            // Runs only for instances built in code, since DataContractSerializer skips
            // constructors.
            this.Items = new List<RadioStationSessionStatDto>();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Common.Dto.GameAssetStats namespace
