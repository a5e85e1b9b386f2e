using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    /// <summary>
    /// Data Transfer Object (DTO) for aggregate indoor processed
    /// death stat data.  This is well-known to Stats server and
    /// simply writes out Xml for insertion into database.  
    /// </summary>
    [Serializable]
    [DataContract(Name = "DeathStat")]
    [XmlRoot("DeathStat")]
    public class ProcessedDeathStatDto : ProcessedStatDtoBase
    {
        #region Properties
        /// <summary>
        /// Gets or sets the mission attempt stat id.
        /// </summary>
        [XmlIgnore]
        public Nullable<long> MissionAttemptStatId { get; set; }

        /// <summary>
        /// Gets or sets the weapon name (string of the hash).
        /// </summary>
        [DataMember]
        public string WeaponName { get; set; }

        /// <summary>
        /// Gets or sets the hash of the weapon that was responsible for this character's death.
        /// </summary>
        [DataMember]
        public long WeaponHash { get; set; }

        /// <summary>
        /// Gets or sets the string of the hash.
        /// </summary>
        [XmlIgnore]
        public string WeaponHashString
        {
            // Parsing as uint means only 0 to 4294967295 is accepted; negative or larger text
            // throws OverflowException, and non-numeric text throws FormatException.
            set
            {
                // A null value throws ArgumentNullException. The parsed uint widens into the long
                // WeaponHash without loss, so the getter returns the same digits.
                this.WeaponHash = uint.Parse(value);
            }
            get
            {
                // The getter returns WeaponHash in decimal, so a value set directly outside the
                // uint range would print here and then fail to parse when read back in.
                return (this.WeaponHash.ToString());
            }
        }

        /// <summary>
        /// Gets or sets whether the killer was a player character.
        /// </summary>
        [DataMember]
        public bool KillerIsPlayer { get; set; }

        /// <summary>
        /// Gets or sets whether the killer is the local player character.
        /// </summary>
        [DataMember]
        public bool KillerIsLocalPlayer { get; set; }

        /// <summary>
        /// Gets or sets whether the killer was in a vehicle.
        /// </summary>
        [DataMember]
        public bool KillerInVehicle { get; set; }

        /// <summary>
        /// Gets or sets whether the killer was running when they were killed.
        /// </summary>
        [DataMember]
        public bool KillerRunning { get; set; }

        /// <summary>
        /// Gets or sets whether the killer was sprinting when they were killed.
        /// </summary>
        [DataMember]
        public bool KillerSprinting { get; set; }

        /// <summary>
        /// Gets or sets whether the killer was crouching when they were killed.
        /// </summary>
        [DataMember]
        public bool KillerCrouching { get; set; }

        /// <summary>
        /// Gets or sets whether the victim was a player character.
        /// </summary>
        [DataMember]
        public bool VictimIsPlayer { get; set; }

        /// <summary>
        /// Gets or sets whether the victim is the local player character.
        /// </summary>
        [DataMember]
        public bool VictimIsLocalPlayer { get; set; }

        /// <summary>
        /// Gets or sets whether the victim was in a vehicle.
        /// </summary>
        [DataMember]
        public bool VictimInVehicle { get; set; }

        /// <summary>
        /// Gets or sets whether the victim was running when they were killed.
        /// </summary>
        [DataMember]
        public bool VictimRunning { get; set; }

        /// <summary>
        /// Gets or sets whether the victim was sprinting when they were killed.
        /// </summary>
        [DataMember]
        public bool VictimSprinting { get; set; }

        /// <summary>
        /// Gets or sets whether the victim was crouching when they were killed.
        /// </summary>
        [DataMember]
        public bool VictimCrouching { get; set; }

        /// <summary>
        /// Gets or sets the mission name for the mission that the player was
        /// playing when the death occurred.
        /// </summary>
        [DataMember]
        public string MissionName { get; set; }

        /// <summary>
        /// Gets or sets the time and date that the player started the mission
        /// that this death occurred in.
        /// </summary>
        [DataMember]
        public Nullable<DateTime> MissionStarted { get; set; }

        /// <summary>
        /// Gets or sets the time and date that the mission ended.
        /// </summary>
        [DataMember]
        public Nullable<DateTime> MissionEnded { get; set; }

        /// <summary>
        /// Gets or sets the time and date that the death occurred.
        /// </summary>
        [DataMember]
        public Nullable<DateTime> DeathTimestamp { get; set; }

        /// <summary>
        /// Gets or sets the time and date that the player got their first star
        /// for this death.
        /// </summary>
        [DataMember]
        public Nullable<DateTime> WantedLevelStarted { get; set; }

        /// <summary>
        /// Gets or sets the time and date that the death occurred and the players
        /// wanted level counter returned to 0.
        /// </summary>
        [DataMember]
        public Nullable<DateTime> WantedLevelEnded { get; set; }

        /// <summary>
        /// Gets or sets wanted level that the player character had when they died.
        /// </summary>
        [DataMember]
        public uint WantedLevel { get; set; }        
        #endregion // Properties
    } // ProcessedDeathStatDto
}
