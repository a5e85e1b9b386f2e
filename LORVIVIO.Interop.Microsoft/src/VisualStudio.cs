/*
 * Detects Visual Studio installations by checking whether a version-specific key exists under the
 * local machine registry hive. IsInstalled walks every VisualStudioVersion value except Unknown
 * and ORs together the result of IsVersionInstalled for each, so one present key is enough for
 * true. IsVersionInstalled maps each version to its key path and throws for any value without a
 * mapping.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace LORVIVIO.Interop.Microsoft
{
    public static class VisualStudioInstallation
    {
        public static Boolean IsInstalled()
        {
            Boolean installed = false;
            foreach (VisualStudioVersion version in Enum.GetValues(typeof(VisualStudioVersion)).Cast<VisualStudioVersion>())
            {
                // Unknown is skipped because IsVersionInstalled has no key for it and would throw.
                if (VisualStudioVersion.Unknown == version)
                    continue;
                // The compound OR keeps probing the remaining versions after a match; the result
                // is true if any key was found.
                installed |= VisualStudioInstallation.IsVersionInstalled(version);
            }
            return (installed);
        }

        public static Boolean IsVersionInstalled(VisualStudioVersion version)
        {
            String versionKey = String.Empty;
            switch (version)
            {
                case VisualStudioVersion.VS2005:
                    versionKey = @"Software\Microsoft\VisualStudio\8.0";
                    break;
                case VisualStudioVersion.VS2008:
                    versionKey = @"Software\Microsoft\VisualStudio\9.0";
                    break;
                case VisualStudioVersion.VS2010:
                    versionKey = @"Software\Microsoft\VisualStudio\10.0";
                    break;
                case VisualStudioVersion.VS2012:
                    versionKey = @"Software\Microsoft\VisualStudio\11.0";
                    break;
                case VisualStudioVersion.VS2013:
                    versionKey = @"Software\Microsoft\VisualStudio\12.0";
                    break;
                case VisualStudioVersion.VS2015:
                    versionKey = @"Software\Microsoft\VisualStudio\14.0";
                    break;
                case VisualStudioVersion.VS2017:
                    versionKey = @"Software\Microsoft\VisualStudio\15.0";
                    break;
                default:
                    // Reached for Unknown or any cast integer outside the listed members, such as
                    // (VisualStudioVersion)99.
                    throw new ArgumentOutOfRangeException("version");
            }

            using (global::Microsoft.Win32.RegistryKey vsKey = 
                global::Microsoft.Win32.Registry.LocalMachine.OpenSubKey(versionKey))
            {
                // Only the key's existence is tested: OpenSubKey returns null when the key is
                // absent, and an opened key is disposed without reading its values.
                return (null != vsKey);
            }
        }
    }

    /// <summary>
    /// DataContract with EnumMember lets DataContractSerializer write these values by member name.
    /// </summary>
    [DataContract]
    public enum VisualStudioVersion
    {
        /// <summary>
        /// Unknown is 0, the enum's default value, and has no registry key; later members number
        /// upward from 1 in declaration order.
        /// </summary>
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        VS2005,
        [EnumMember]
        VS2008,
        [EnumMember]
        VS2010,
        [EnumMember]
        VS2012,
        [EnumMember]
        VS2013,
        [EnumMember]
        VS2015,
        [EnumMember]
        VS2017,
    }

} // LORVIVIO.Interop.Microsoft namespace
