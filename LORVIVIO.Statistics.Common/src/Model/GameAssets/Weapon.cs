using System;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Weapon;

namespace LORVIVIO.Statistics.Common.Model.GameAssets
{
    /// <summary>
    /// A weapon as the statistics server lists it to its clients.
    /// </summary>
    [DataContract]
    public class Weapon
    {
        #region Properties
        [DataMember]
        public String Identifier { get; set; }

        /// <summary>
        /// Name the game uses for the weapon.
        /// </summary>
        [DataMember]
        public String RuntimeName { get; set; }

        [DataMember]
        public String FriendlyName { get; set; }

        /// <summary>
        /// Name of the profile stat the weapon's stats are recorded under.
        /// </summary>
        [DataMember]
        public String ProfileStatName { get; set; }

        [DataMember]
        public String ModelName { get; set; }

        [DataMember]
        public WeaponCategory Category { get; set; }
        #endregion // Properties
    } // Weapon
} // LORVIVIO.Statistics.Common.Model.GameAssets namespace
