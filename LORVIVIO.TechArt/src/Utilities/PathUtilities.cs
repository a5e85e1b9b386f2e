using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.TechArt.Utilities
{
    /// <summary>
    /// Path helpers.
    /// </summary>
    public static class PathUtilities
    {
        /// <summary>
        /// Puts a Windows path into one form: forward slashes become backslashes, repeated
        /// separators collapse to one (a leading UNC "\\" stays), and trailing separators go.
        /// With toLower the result is lower-cased. A null or empty path is returned as it is.
        /// </summary>
        public static String NormalizePath(String path, Boolean toLower = true)
        {
            if (String.IsNullOrEmpty(path))
            {
                return path;
            }

            String unified = path.Replace('/', '\\');
            StringBuilder result = new StringBuilder(unified.Length);
            int index = 0;
            if (unified.StartsWith(@"\\"))
            {
                result.Append(@"\\");
                index = 2;
            }
            for (; index < unified.Length; ++index)
            {
                char c = unified[index];
                if (c == '\\' && result.Length > 0 && result[result.Length - 1] == '\\')
                {
                    continue;
                }
                result.Append(c);
            }

            String normalized = result.ToString();
            if (normalized.Length > 1 && normalized != @"\\")
            {
                normalized = normalized.TrimEnd('\\');
            }
            return toLower ? normalized.ToLowerInvariant() : normalized;
        }

        /// <summary>
        /// Copies the files matching the pattern from one folder to another (with
        /// AllDirectories, the sub-folders too), creating folders as needed. Existing files are
        /// replaced only with overwrite; otherwise meeting one is an error.
        /// </summary>
        public static void CopyDirectory(String sourceDirectory, String targetDirectory, String searchPattern, SearchOption searchOption, Boolean overwrite, ILog log)
        {
            String source = Path.GetFullPath(sourceDirectory);
            Directory.CreateDirectory(targetDirectory);
            foreach (String sourceFile in Directory.GetFiles(source, searchPattern, searchOption))
            {
                String relativePath = sourceFile.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                String targetFile = Path.Combine(targetDirectory, relativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                File.Copy(sourceFile, targetFile, overwrite);
                log?.Debug("Copied [{0}] to [{1}].", sourceFile, targetFile);
            }
        }

        /// <summary>
        /// Deletes each of the files that exists. With removeReadOnly a read-only file loses that
        /// flag first. With continueOnError a file that can't be deleted is logged as a warning
        /// and the rest are still deleted; otherwise the error is thrown.
        /// </summary>
        public static void DeleteFiles(this IEnumerable<String> filePaths, Boolean removeReadOnly, Boolean continueOnError, ILog log)
        {
            foreach (String filePath in filePaths.ToList())
            {
                try
                {
                    if (!File.Exists(filePath))
                    {
                        continue;
                    }
                    if (removeReadOnly)
                    {
                        File.SetAttributes(filePath, File.GetAttributes(filePath) & ~FileAttributes.ReadOnly);
                    }
                    File.Delete(filePath);
                    log?.Debug("Deleted [{0}].", filePath);
                }
                catch (Exception ex) when (continueOnError && (ex is IOException || ex is UnauthorizedAccessException))
                {
                    log?.Warning("Could not delete [{0}]: {1}", filePath, ex.Message);
                }
            }
        }

        /// <summary>
        /// The path with a substituted drive (subst) replaced by the folder it stands for; other
        /// paths come back as full paths.
        /// </summary>
        public static String GetPhysicalPath(String path)
        {
            String fullPath = Path.GetFullPath(path);
            String root = Path.GetPathRoot(fullPath);
            if (root == null || root.Length < 2 || root[1] != ':')
            {
                return fullPath;
            }

            try
            {
                StringBuilder target = new StringBuilder(1024);
                if (QueryDosDevice(root.Substring(0, 2), target, target.Capacity) != 0)
                {
                    // A substituted drive maps to "\??\<folder>".
                    String device = target.ToString();
                    if (device.StartsWith(@"\??\"))
                    {
                        return GetPhysicalPath(Path.Combine(device.Substring(4), fullPath.Substring(root.Length)));
                    }
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
            }
            return fullPath;
        }

        /// <summary>
        /// Whether the file path lies inside the folder (at any depth); case is ignored.
        /// </summary>
        public static Boolean IsFilePathWithinDirectory(String filePath, String directoryPath)
        {
            if (String.IsNullOrEmpty(filePath) || String.IsNullOrEmpty(directoryPath))
            {
                return false;
            }
            String file = NormalizePath(filePath);
            String directory = NormalizePath(directoryPath) + @"\";
            return file.StartsWith(directory, StringComparison.Ordinal);
        }

        /// <summary>
        /// The name with every character a file name can't hold replaced.
        /// </summary>
        public static String MakeValidFileName(String name, Char replacement)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            StringBuilder result = new StringBuilder(name);
            for (int i = 0; i < result.Length; ++i)
            {
                if (invalidChars.Contains(result[i]))
                {
                    result[i] = replacement;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// The pack URI of a resource compiled into the calling assembly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Uri ResolveResourcePath(String resourcePath)
        {
            return ResolveResourcePath(Assembly.GetCallingAssembly().GetName().Name, resourcePath);
        }

        /// <summary>
        /// The pack URI of a resource compiled into the named assembly.
        /// </summary>
        public static Uri ResolveResourcePath(String assemblyName, String resourcePath)
        {
            return new Uri(String.Format("pack://application:,,,/{0};component/{1}", assemblyName, resourcePath.TrimStart('/')), UriKind.Absolute);
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint QueryDosDevice(String deviceName, StringBuilder targetPath, int maxLength);
    }
}
