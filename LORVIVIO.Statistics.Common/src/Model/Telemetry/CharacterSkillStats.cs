using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Average skill levels of one single player character.
    /// </summary>
    [DataContract]
    [Serializable]
    public class CharacterSkillStats
    {
        #region Properties
        /// <summary>
        /// Average special ability skill.
        /// </summary>
        [DataMember]
        public Single SpecialAbility { get; set; }

        /// <summary>
        /// Average stamina skill.
        /// </summary>
        [DataMember]
        public Single Stamina { get; set; }

        /// <summary>
        /// Average shooting skill.
        /// </summary>
        [DataMember]
        public Single Shooting { get; set; }

        /// <summary>
        /// Average strength skill.
        /// </summary>
        [DataMember]
        public Single Strength { get; set; }

        /// <summary>
        /// Average stealth skill.
        /// </summary>
        [DataMember]
        public Single Stealth { get; set; }

        /// <summary>
        /// Average flying skill.
        /// </summary>
        [DataMember]
        public Single Flying { get; set; }

        /// <summary>
        /// Average driving skill.
        /// </summary>
        [DataMember]
        public Single Driving { get; set; }

        /// <summary>
        /// Average lung capacity skill.
        /// </summary>
        [DataMember]
        public Single LungCapacity { get; set; }
        #endregion // Properties
    } // CharacterSkillStats
} // LORVIVIO.Statistics.Common.Model.Telemetry
