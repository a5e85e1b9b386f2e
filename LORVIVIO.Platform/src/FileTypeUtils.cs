using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using LORVIVIO.Base.Attributes;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Platform.Attributes;

namespace LORVIVIO.Platform
{
    /// <summary>
    /// File type lookups, read from the Regex and FileTypeExtension attributes on
    /// <see cref="FileType"/>.
    /// </summary>
    public static class FileTypeUtils
    {
        #region Constants
        /// <summary>
        /// Character in a platform extension that stands for the platform's extension character.
        /// </summary>
        private const char PlatformCharacterPlaceholder = '?';
        #endregion // Constants

        #region Static Data
        /// <summary>
        /// Each FileType field with a Regex attribute, in declaration order. Read from the fields,
        /// not the values, so each member keeps its own pattern.
        /// </summary>
        private static readonly KeyValuePair<Regex, FileType>[] FileTypePatterns =
            typeof(FileType).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(field => new KeyValuePair<Regex, FileType>(
                    (field.GetCustomAttributes(typeof(RegexAttribute), false) as RegexAttribute[]).Select(attr => attr.Regex).FirstOrDefault(),
                    (FileType)field.GetValue(null)))
                .Where(pair => pair.Key != null)
                .ToArray();
        #endregion // Static Data

        #region Static Methods
        /// <summary>
        /// Returns the file type whose pattern matches the extension (with or without its leading
        /// period, as each pattern allows); the first match in declaration order wins. Unknown
        /// when none matches.
        /// </summary>
        public static FileType ConvertExtensionToFileType(String extension)
        {
            foreach (KeyValuePair<Regex, FileType> pattern in FileTypePatterns)
            {
                if (pattern.Key.IsMatch(extension))
                {
                    return pattern.Value;
                }
            }
            return FileType.Unknown;
        }

        /// <summary>
        /// Returns the export extension and the platform extension (with '?' standing for the
        /// platform character) of the first FileTypeExtension attribute of a file type; both null
        /// when it has none.
        /// </summary>
        public static void GetExtensions(FileType type, out String exportExtension, out String platformExtension)
        {
            FileTypeExtensionAttribute attribute = type.GetAttributeOfType<FileTypeExtensionAttribute>();
            exportExtension = (attribute == null) ? null : attribute.Extension;
            platformExtension = (attribute == null) ? null : attribute.PlatformExtension;
        }

        /// <summary>
        /// Export extension of a file type (e.g. "idr"); null when it has none.
        /// </summary>
        public static String GetExportExtension(FileType type)
        {
            String exportExtension, platformExtension;
            GetExtensions(type, out exportExtension, out platformExtension);
            return exportExtension;
        }

        /// <summary>
        /// Platform extension of a file type with '?' for the platform character (e.g. "?dr");
        /// null when it has none.
        /// </summary>
        public static String GetPlatformExtension(FileType type)
        {
            String exportExtension, platformExtension;
            GetExtensions(type, out exportExtension, out platformExtension);
            return platformExtension;
        }

        /// <summary>
        /// Platform extension of a file type for one platform, without a leading period (e.g.
        /// "cdr" for a PS3 drawable); null when the type has no platform extension.
        /// </summary>
        public static String CreateExtensionForPlatform(FileType type, Platform platform)
        {
            String platformExtension = GetPlatformExtension(type);
            if (platformExtension == null)
            {
                return null;
            }
            return platformExtension.Replace(PlatformCharacterPlaceholder, platform.PlatformRagebuilderCharacter());
        }
        #endregion // Static Methods
    } // FileTypeUtils
} // LORVIVIO.Platform namespace
