using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Report.ReportDto
{
    /// <summary>
    /// Kills or deaths by one weapon, as the kills and deaths report returns them.
    /// </summary>
    [Serializable]
    [DataContract]
    public class KillDeathStat
    {
        #region Properties
        /// <summary>
        /// Hash of the weapon.
        /// </summary>
        [DataMember]
        public uint WeaponHash { get; set; }

        /// <summary>
        /// Name of the weapon, filled in from the game assets.
        /// </summary>
        [DataMember]
        public String WeaponName { get; set; }

        /// <summary>
        /// Friendly name of the weapon, filled in from the game assets.
        /// </summary>
        [DataMember]
        public String WeaponFriendlyName { get; set; }
        #endregion // Properties
    } // KillDeathStat
} // LORVIVIO.Statistics.Common.Vertica.Report.ReportDto namespace
