using System.Runtime.Serialization;
using LORVIVIO.Base.Attributes;

namespace LORVIVIO.TELLAVO
{
    /// <summary>
    /// Platforms known to TELLAVO.
    /// </summary>
    [DataContract]
    public enum TELLAVOPlatform
    {
        /// <summary>
        /// Platform unknown.
        /// </summary>
        [FriendlyName("Unknown"), TellavoId(0), EnumMember]
        Unknown = 0,

        /// <summary>
        /// Xbox 360 platform.
        /// </summary>
        [FriendlyName("Xbox 360"), TellavoId(1), EnumMember]
        Xbox360 = 1,

        /// <summary>
        /// Play Station 3 platform.
        /// </summary>
        [FriendlyName("Playstation 3"), TellavoId(2), EnumMember]
        PS3 = 2,

        /// <summary>
        /// Social club platform.
        /// </summary>
        [FriendlyName("Social Club"), EnumMember, TellavoId(3)]
        SocialClub = 3,

        /// <summary>
        /// Win32 platform.
        /// </summary>
        [FriendlyName("Windows"), TellavoId(8), EnumMember]
        Win = 8
    } // TELLAVOPlatform
} // LORVIVIO.TELLAVO
