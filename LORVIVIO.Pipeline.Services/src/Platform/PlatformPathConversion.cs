using System;
using System.Linq;
using System.IO;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Services.Platform
{
    /// <summary>
    /// Static helpers that turn generic content paths into platform-specific resource names and
    /// remap them from the export or processed folders into resource, cache or preview folders.
    /// </summary>
    public static class PlatformPathConversion
    {
        #region Public Methods
        /// <summary>
        /// Convert an input extension string to platform-specific form.
        /// <para>
        /// e.g. ConvertExtensionToPlatform(target, "ide") => "idr" for Xbox 360.
        /// </para>
        /// </summary>
        /// <param name="target"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static String ConvertExtensionToPlatform(ITarget target, String extension)
        {
            // Every character substitution below uses this target's platform letter, so the same
            // input extension gives a different result for each target.
            char platformLetter = PlatformUtils.PlatformRagebuilderCharacter(target.Platform);
            LORVIVIO.Platform.FileType filetype = FileTypeUtils.ConvertExtensionToFileType(extension);
            switch (filetype)
            {
                // Ptx header extensions carry the independent platform letter, which is swapped
                // for the target's letter wherever it occurs in the extension.
                case FileType.XMLPtxHeader:
                    {
                        // XMLPtxHeader should be setup as an Alternative so that it doesn't get run for non-pc attempts, so we should always
                        // get PC files
                        char independentLetter = PlatformUtils.PlatformRagebuilderCharacter(LORVIVIO.Platform.Platform.Independent);

                        // Be compatible with old *<char> style.
                        return (extension.Replace(independentLetter, platformLetter));
                    }

                default:
                    {
                        // General path -- valid supported filetype.
                        String regexExtension;
                        String regexReplace;
                        FileTypeUtils.GetExtensions(filetype, out regexExtension, out regexReplace);
                        // Every '?' in the replacement pattern becomes the platform letter, so one
                        // pattern serves all platforms.
                        regexReplace = regexReplace.Replace("?",
                            PlatformUtils.PlatformRagebuilderCharacter(target.Platform).ToString());
                        // This is a plain string replace, not a regex match, so if the extension
                        // does not contain the pattern text it comes back unchanged.
                        return (extension.Replace(regexExtension, regexReplace));
                    }
            }
        }

        /// <summary>
        /// Convert platform string to corresponding target.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="platform"></param>
        /// <returns></returns>
        public static ITarget GetTargetFromRagebuilderPlatform(IBranch branch, String platform)
        {
            // A null branch gives null rather than an exception; callers must check for null
            // either way, since an unknown platform also ends in null.
            if (null == branch)
                return (null);

            LORVIVIO.Platform.Platform targetPlatform = PlatformUtils.RagebuilderPlatformToPlatform(platform);
            if (branch.Targets.ContainsKey(targetPlatform))
                return (branch.Targets[targetPlatform]);

            return (null);
        }
        
        /// <summary>
        /// Convert a filename (generically of form, for example: 'common:/models/x.wvd') to platform specific form.
        /// </summary>
        /// <remarks>
        /// This is used mainly for dependent content in AP/installer.  Wildcard support is not supported.
        /// Path is returned as absolute.
        /// </remarks>
        /// <param name="target"></param>
        /// <param name="filename"></param>
        /// <param name="include_target_dir"></param>
        /// <returns></returns>
        public static String ConvertFilenameToPlatform(ITarget target, String filename, bool include_target_dir)
        {
            String[] exts = LORVIVIO.Platform.Filename.GetExtensions(filename);
            // Extensionless names are rejected because the platform form is built from the
            // extension.
            if (0 == exts.Length)
                throw new ArgumentException(String.Format("Filename: '{0}' has no extension!", filename), "filename");

            String dirname = Path.GetDirectoryName(filename);
            String basename = LORVIVIO.Platform.Filename.GetBasename(filename);
            if (1 == exts.Length)
            {
                // Simple converted filename.
                String fileext = ConvertExtensionToPlatform(target, exts[0]);

                String converted = string.Empty;
                if (include_target_dir)
                {
                    // The target subfolder is named after the platform enum value, so renaming an
                    // enum member moves output folders.
                    String targetdir = target.Platform.ToString();
                    converted = Path.Combine(dirname, targetdir, String.Format("{0}{1}", basename, fileext));
                }
                else
                {
                    converted = Path.Combine(dirname, String.Format("{0}{1}", basename, fileext));
                }

                return (converted);
            }

            // Parse rest of filename and perform conversions as necessary.
            //
            // What kind of filename do we have here?  Let's look for the type of 
            // container we have.  Currently supported is pso.
            //
            // e.g. 'x.wvd'               => 'x^.wvd'
            // e.g. 'x.wvd.pso.meta'      => 'x^.wvd.pso.meta'
            // e.g. 'x.meta.pso.meta'     => 'x.pso.meta' (global MetaFileParser won't overwrite).
            // e.g. 'x.wtd.atd'           => 'x^.wtd.atd'
            // e.g. 'x.wtd.atd.pso.meta'  => 'x^.wtd.atd.pso.meta'
            // e.g. 'x.wtd.meta.atd.meta' => 'x^.wtd.meta.atd.meta'
            // e.g. 'x.wtd.meta.pso.meta' => 'x.wtd.meta.pso.meta' (global MetaFileParser won't overwrite).
            // 
            LORVIVIO.Platform.FileType[] filetypes = LORVIVIO.Platform.Filename.GetFileTypes(filename);
            String converted_filename = String.Empty;
            // With more than one extension, the first file type decides how the name is built; the
            // examples above show which layouts keep the platform marker.
            switch (filetypes[0])
            {
                // Only the second extension is converted; the basename and the platform form of
                // that extension make up the name.
                case FileType.ZipArchive: // An export zip of a resource type ("x.idr.zip") converts as its type ("x.wdr").
                case FileType.FileContainer:
                    {
                        // Union.
                        String fileext = ConvertExtensionToPlatform(target, exts[1]);
                        if (include_target_dir)
                        {
                            String targetdir = target.Platform.ToString();
                            converted_filename = Path.Combine(dirname, targetdir, String.Format("{0}{1}", basename, fileext));
                        }
                        else
                            converted_filename = Path.Combine(dirname, String.Format("{0}{1}", basename, fileext));
                    }
                    break;
                // Metadata is accepted only inside a PSO container, and the output always ends in
                // ".pso", whatever the other extensions were.
                case FileType.Metadata:
                    {
                        // At least two extensions are present here, so reading the second file
                        // type cannot go out of range.
                        if (FileType.PSO != filetypes[1])
                            throw new ArgumentException(String.Format("Only supported container for Metadata is PSO; got: {0}.", filetypes[1]));

                        // We always have the standard ".pso" extension, so we just call it statically here.
                        if (include_target_dir)
                        {
                            String targetdir = target.Platform.ToString();
                            converted_filename = Path.Combine(dirname, targetdir, String.Format("{0}.pso", basename));
                        }
                        else
                            converted_filename = Path.Combine(dirname, String.Format("{0}.pso", basename));
                    }
                    break;
                default:
                    // Any other leading container type is rejected rather than passed through
                    // unconverted.
                    throw new ArgumentException(String.Format("Unsupported container extension filename: '{0}'.", filename));
            }
            return (converted_filename);
        }

        /// <summary>
        /// Convert a filename to a platform-specific filename and remap it (e.g. to be pointing from Build into Export folder).
        /// </summary>
        /// <param name="target"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static String ConvertAndRemapFilenameToPlatform(ITarget target, String filename)
        {
            // The conversion step is given no target dir; the remap step then places the name
            // under the target's resource path.
            String platform_filename = ConvertFilenameToPlatform(target, filename, false);
            return (RemapFilenameToPlatform(target, platform_filename, false));
        }

        /// <summary>
        /// Convert a filename to a platform-specific filename and remap it into the Preview folder.
        /// </summary>
        /// <remarks>
        ///
        /// Preview requires any output to be put into a flat directory structure, which means that
        /// we need to setup X:/<branch>/preview/ so it can be rpfc'ified (and then downloaded to the kit).
        /// 
        /// For simple processes, we can just process them to this flat directory structure, however it isn't
        /// very uncommon for complex processes to need to generate an rpfc, which would then need to be saved
        /// into the directory.
        /// 
        /// In this case, they would need to get our preview directory, then add their own folder structure
        /// onto it so things wouldn't clobber the data folder.
        /// 
        /// To solve this, if our simple process is configured with the Preserve_Folder_Structure parameter
        /// it doesn't just throw our output files into the preview directory - instead it attaches the relative
        /// folder structure to the preview directory.
        /// 
        /// So for example if we create a rpfc to "core:/comon/data/test.rpf" that would result in
        /// "build/dev/tools/preview/test.*" just as normal conversion remapping would occur, BUT if our
        /// process is configured to preserve our resource structure and our rpf had input processors of
        /// 
        /// core:/comon/foo/bar/test.txt
        /// core:/comon/foo/bar/test.idr
        /// 
        /// that would result in 
        /// 
        /// "build/dev/tools/preview/foo/bar/test.*"
        /// 
        /// </remarks>
        /// <param name="target"></param>
        /// <param name="inputFile"></param>
        /// <returns></returns>
        public static String ConvertAndRemapFilenameToPreview(ITarget target,
            LORVIVIO.Pipeline.Content.File inputFile)
        {
            // First convert to platform filename syntax.
            String filename = inputFile.AbsolutePath;
            // Preview output goes to a flat folder, so only the file name survives the remap; the
            // optional parameter value is put back in front of it as a relative subfolder.
            String platformFilename = ConvertFilenameToPlatform(target, filename, false);

            if (inputFile.Parameters.ContainsKey(LORVIVIO.Pipeline.Core.Constants.Preserve_Folder_Structure))
            {
                platformFilename = RemapFilenameToPlatform(target, platformFilename, true,
                    ((String)inputFile.Parameters[LORVIVIO.Pipeline.Core.Constants.Preserve_Folder_Structure]));
            }
            else
            {
                platformFilename = RemapFilenameToPlatform(target, platformFilename, true);
            }

            return (platformFilename);
        }



        /// <summary>
        /// Convert a filename to a platform-specific filename and remap it into a build directory path.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static String ConvertAndRemapFilenameToDirectory(ITarget target,
            String filename, String cacheDir, bool includeTargetDir = true)
        {
            // First convert to platform filename syntax.
            String platformFilename = ConvertFilenameToPlatform(target, filename, false);
            // The name is converted first so that the cache path carries the platform extension;
            // the remap then swaps the export or processed root for the cache directory.
            platformFilename = RemapFilenameToResourceCache(target, platformFilename, cacheDir);

            // Use APPEND of Direct path with {Platform}/FirstOriginalPathPart/
            // Which should make this work directly with rpfc
            string firstPathPart = Path.GetDirectoryName(platformFilename);
            string secondPathPart = Path.GetFileName(platformFilename);
            if (includeTargetDir)
            {
                // The platform folder is put between the remapped directory and the file name,
                // e.g. "cache/dir/x.ext" becomes "cache/dir/Xbox360/x.ext".
                platformFilename = Path.Combine(firstPathPart, target.Platform.ToString(), secondPathPart);
            }
            else
            {
                platformFilename = Path.Combine(firstPathPart, secondPathPart);
            }

            return (platformFilename);
        }

        /// <summary>
        /// Convert a filename to a platform-specific filename and remap it into a build directory path.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static String ConvertAndRemapDirectoryToDirectory(ITarget target,
            String filename, String cacheDir, bool includeTargetDir = true)
        {
            // Use APPEND of Direct path with {Platform}/FirstOriginalPathPart/
            // Which should make this work directly with rpfc
            string platformFilename = RemapFilenameToResourceCache(target, filename, cacheDir);
            // For a directory input the last folder name takes the place of the file name, so the
            // platform folder is put in front of it, not inside it.
            string firstPathPart = Path.GetDirectoryName(platformFilename);
            string secondPathPart = Path.GetFileName(platformFilename);
            if (includeTargetDir)
            {
                platformFilename = Path.Combine(firstPathPart, target.Platform.ToString(), secondPathPart);
            }
            else
            {
                platformFilename = Path.Combine(firstPathPart, secondPathPart);
            }

            return (platformFilename);
        }

        /// <summary>
        /// Ensures the supplied filename's filename has the supplied resource prefix prepended to it
        /// before returning the new filename.
        /// </summary>
        /// <param name="filename">The filename to prepend the resource prefix to.</param>
        /// <param name="resourcePrefix">The resource prefix that should be added.</param>
        /// <returns>
        /// The full pathname to the supplied filename with its filename prepended with the
        /// supplied resource prefix.
        /// </returns>
        public static String PrependResourcePrefixToFilename(String filename, String resourcePrefix)
        {
            // A null or empty prefix leaves the filename as it is.
            if (string.IsNullOrEmpty(resourcePrefix))
            {
                return filename;
            }

            string directory = Path.GetDirectoryName(filename);
            string basename = Path.GetFileName(filename);
            // The prefix check ignores case, so it is never added twice.
            if (basename.StartsWith(resourcePrefix, StringComparison.OrdinalIgnoreCase))
            {
                return filename;
            }

            basename = String.Format("{0}{1}", resourcePrefix, basename);
            return Path.Combine(directory, basename);
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Remap a filename from Build directory to Export directory.
        /// </summary>
        /// <travesty>
        /// This is annoyingly hacky.  We really need to be able to do this via config
        /// file for each engine to setup their conversion rules.  We can then add more
        /// rules as we get built.
        /// </travesty>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static String RemapFilenameToPlatform(ITarget target, String filename, bool preview = false, String prependPath = null)
        {
            // Map "x:/<project>/<branch>/build/dev/" to
            //     "x:/<project>/<branch>/build/dev/{platform}/" or 
            //     or
            //     "x:/<project>/<branch>/preview/"
            String remapped_filename = Path.GetFullPath(target.Environment.Subst(filename));
            // Export is checked before Processed, so a path under both roots is mapped by the
            // Export rule. A path under neither root is returned fully resolved but not moved.
            if (!preview)
            {
                if (remapped_filename.StartsWith(target.Branch.Export, StringComparison.OrdinalIgnoreCase))
                {
                    // This is an extension Replace with a comparison type, so every
                    // case-insensitive match of the root is replaced, not just the leading one.
                    remapped_filename = remapped_filename.Replace(target.Branch.Export,
                        target.ResourcePath, StringComparison.OrdinalIgnoreCase);
                }
                else if (remapped_filename.StartsWith(target.Branch.Processed, StringComparison.OrdinalIgnoreCase))
                {
                    remapped_filename = remapped_filename.Replace(target.Branch.Processed,
                        target.ResourcePath, StringComparison.OrdinalIgnoreCase);
                }
            }
            else
            {
                string basename = Path.GetFileName(remapped_filename);
                if (!String.IsNullOrEmpty(prependPath))
                {
                    basename = Path.Combine(prependPath, basename);
                }
                // The preview folder is looked up by branch name in the core project's config, not
                // taken from the target's own branch.
                remapped_filename = Path.Combine(target.Branch.Project.Config.CoreProject.Branches[target.Branch.Name].Preview, basename);
            }

            return (remapped_filename);
        }

        /// <summary>
        /// Remap a filename from Build directory to Export directory.
        /// </summary>
        /// <travesty>
        /// This is annoyingly hacky.  We really need to be able to do this via config
        /// file for each engine to setup their conversion rules.  We can then add more
        /// rules as we get built.
        /// </travesty>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static String RemapFilenameToResourceCache(ITarget target, String filename, string cacheDir)
        {
            // Map "x:/<project>/<branch>/build/dev/" to
            //     "x:/<project>/<branch>/build/dev/{platform}/" or 
            String remapped_filename = Path.GetFullPath(target.Environment.Subst(filename));
            // The same ordering rule applies here: Export wins over Processed, and other paths are
            // left in place.
            if (remapped_filename.StartsWith(target.Branch.Export, StringComparison.OrdinalIgnoreCase))
            {
                remapped_filename = remapped_filename.Replace(target.Branch.Export,
                    cacheDir, StringComparison.OrdinalIgnoreCase);
            }
            else if (remapped_filename.StartsWith(target.Branch.Processed, StringComparison.OrdinalIgnoreCase))
            {
                remapped_filename = remapped_filename.Replace(target.Branch.Processed,
                    cacheDir, StringComparison.OrdinalIgnoreCase);
            }

          return (remapped_filename);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Pipeline.Services.Platform namespace
