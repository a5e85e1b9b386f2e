using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using LORVIVIO.Platform;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report
{
    using Platform = LORVIVIO.Platform.Platform;

    /// <summary>
    /// Base class for Vertica reports, providing build identifier and platform conversions.
    /// </summary>
    internal abstract class VerticaReportBase<TResult> : StatsReportBase<TResult>
    {
        public VerticaReportBase(string name)
            : base(name)
        {
        }

        protected static uint ConvertBuildIdentifierToVersion(string buildIdentifier)
        {
            string[] pieces = buildIdentifier.Split(new char[] { '.' });

            uint majorVersion = 0;
            uint minorVersion = 0;

            if (pieces.Length > 0)
                majorVersion = UInt32.Parse(pieces[0]);
            if (pieces.Length > 1)
                minorVersion = UInt32.Parse(pieces[1]);

            // The minor version occupies 4 bits and is not masked, so any minor above 15 overlaps
            // the major. For example, "3.2" gives (3<<4)|2 = 50.
            return (majorVersion << 4) | minorVersion;
        }

        protected static TELLAVOPlatform ConvertPlatformToTELLAVOPlatform(Platform platform)
        {
            if (platform == Platform.Xbox360)
                return TELLAVOPlatform.Xbox360;
            else if (platform == Platform.PS3)
                return TELLAVOPlatform.PS3;
            else if (platform == Platform.Win32 || platform == Platform.Win64)
                return TELLAVOPlatform.Win;
            else
                throw new ArgumentException(String.Format("Unsupported platform '{0}' encountered.", platform));
        }

        protected bool TryConvertPlatformToTELLAVOPlatform(Platform platform, out TELLAVOPlatform tellavoPlatform)
        {
            if (platform == Platform.Xbox360)
            {
                tellavoPlatform = TELLAVOPlatform.Xbox360;
                return true;
            }
            else if (platform == Platform.PS3)
            {
                tellavoPlatform = TELLAVOPlatform.PS3;
                return true;
            }
            else if (platform == Platform.Win32 || platform == Platform.Win64)
            {
                tellavoPlatform = TELLAVOPlatform.Win;
                return true;
            }
            else
            {
                // The out value is set only to satisfy the compiler; callers must check the return
                // value.
                tellavoPlatform = TELLAVOPlatform.Xbox360;
                return false;
            }
        }
        /// <summary>
        /// Converts (gamer handle, platform name) pairs into the (gamer handle, TELLAVO platform)
        /// pairs the Vertica reports filter on. The platform name is a TELLAVO platform or a
        /// platform name, case ignored.
        /// </summary>
        protected IEnumerable<Tuple<String, TELLAVOPlatform>> ConvertGamerPlatformTuples(IEnumerable<Tuple<String, String>> gamerPlatformPairs)
        {
            foreach (Tuple<String, String> pair in gamerPlatformPairs)
            {
                TELLAVOPlatform tellavoPlatform;
                Platform platform;
                if (!Enum.TryParse(pair.Item2, true, out tellavoPlatform) || !Enum.IsDefined(typeof(TELLAVOPlatform), tellavoPlatform))
                {
                    if (!Enum.TryParse(pair.Item2, true, out platform) || !TryConvertPlatformToTELLAVOPlatform(platform, out tellavoPlatform))
                    {
                        throw new ArgumentException(String.Format("Unsupported platform '{0}' for gamer '{1}'.", pair.Item2, pair.Item1));
                    }
                }
                yield return Tuple.Create(pair.Item1, tellavoPlatform);
            }
        }

        /// <summary>
        /// Converts the names of gamer groups into the gamers they hold.
        /// </summary>
        protected IEnumerable<Tuple<String, TELLAVOPlatform>> ConvertGamerGroups(IRepositoryLocator locator, IEnumerable<String> groupNames)
        {
            // The server keeps no gamer groups yet (no domain entity stores them), so no name
            // can be resolved.
            String names = String.Join(", ", groupNames);
            throw new NotSupportedException(String.Format("Gamer groups are not stored by this server; cannot resolve '{0}'.", names));
        }

        /// <summary>
        /// Converts the names of social club user groups into the user names they hold.
        /// </summary>
        protected IEnumerable<String> ConvertUserGroups(IRepositoryLocator locator, IEnumerable<String> groupNames)
        {
            // As for gamer groups: no domain entity stores user groups yet.
            String names = String.Join(", ", groupNames);
            throw new NotSupportedException(String.Format("User groups are not stored by this server; cannot resolve '{0}'.", names));
        }
    } // VerticaReportBase<TResult>
}
