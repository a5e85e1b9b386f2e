using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.TELLAVO
{
    /// <summary>
    /// Conversions between <see cref="TELLAVOPlatform"/> and the ids the online services and their
    /// databases use (the fields' <see cref="TellavoIdAttribute"/>).
    /// </summary>
    public static class TELLAVOPlatformUtils
    {
        /// <summary>
        /// Every platform except Unknown, in declaration order.
        /// </summary>
        public static IEnumerable<TELLAVOPlatform> GetValidPlatforms()
        {
            return Enum.GetValues(typeof(TELLAVOPlatform)).Cast<TELLAVOPlatform>()
                       .Where(platform => platform != TELLAVOPlatform.Unknown);
        }

        /// <summary>
        /// The platform's TELLAVO id.
        /// </summary>
        /// <exception cref="ArgumentException">The value is not a declared platform.</exception>
        public static int PlatformToTellavoId(TELLAVOPlatform platform)
        {
            if (!Enum.IsDefined(typeof(TELLAVOPlatform), platform))
            {
                throw new ArgumentException(String.Format("Unknown TELLAVO platform '{0}'.", platform), "platform");
            }

            return platform.GetAttributeOfType<TellavoIdAttribute>().Id;
        }

        /// <summary>
        /// The platform with the given TELLAVO id; Unknown when none has it.
        /// </summary>
        public static TELLAVOPlatform TELLAVOPlatformFromId(int id)
        {
            return Enum.GetValues(typeof(TELLAVOPlatform)).Cast<TELLAVOPlatform>()
                       .FirstOrDefault(platform => PlatformToTellavoId(platform) == id);
        }
    } // TELLAVOPlatformUtils
} // LORVIVIO.TELLAVO
