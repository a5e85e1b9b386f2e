using System;
using System.Security.Cryptography;
using LORVIVIO.Platform;
using LORVIVIO.TELLAVO;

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

        protected uint ConvertBuildIdentifierToVersion(string buildIdentifier)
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

        protected TELLAVOPlatform ConvertPlatformToTELLAVOPlatform(Platform platform)
        {
            if (platform == Platform.XBox360)
                return TELLAVOPlatform.Xbox360;
            else if (platform == Platform.PS3)
                return TELLAVOPlatform.PS3;
            else if (platform == Platform.Win32 || platform == Platform.Win64)
                return TELLAVOPlatform.PC;
            else
                throw new ArgumentException(String.Format("Unsupported platform '{0}' encountered.", platform));
        }

        protected bool TryConvertPlatformToTELLAVOPlatform(Platform platform, out TELLAVOPlatform tellavoPlatform)
        {
            if (platform == Platform.XBox360)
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
                tellavoPlatform = TELLAVOPlatform.PC;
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
    } // VerticaReportBase<TResult>
}
