using System.Linq;
using System.Runtime.Serialization;

namespace LORVIVIO.Interop.Microsoft
{
    /// <summary>
    /// Enumeration describing the different Microsoft build versions
    /// we support from within our tools.
    /// </summary>
    /// In the case where we need version specific binaries LORVIVIO.Configuration
    /// is going to need reworking to take these into account.
    [DataContract]
    public enum MsBuildVersion
    {
        /// <summary>
        /// The undefined version.
        /// </summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>
        /// MsBuild version 2.0
        /// </summary>
        [EnumMember]
        MsBuild20 = 1,

        /// <summary>
        /// MsBuild version 3.5
        /// </summary>
        [EnumMember]
        MsBuild35 = 2,

        /// <summary>
        /// MsBuild version 4.0
        /// </summary>
        [EnumMember]
        MsBuild40 = 3,

        /// <summary>
        /// MsBuild version 12.0
        /// </summary>
        [EnumMember]
        MsBuild120 = 4,

        /// <summary>
        /// MsBuild version 14.0
        /// </summary>
        [EnumMember]
        MsBuild140 = 5,

        /// <summary>
        /// MsBuild version 15.0
        /// </summary>
        [EnumMember]
        MsBuild150 = 6
    } // MsBuildVersion
} // LORVIVIO.Interop.Microsoft namespace
