using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LORVIVIO.ManagedRage.ClipAnimation;
using Ionic.Zip;

namespace LORVIVIO.Pipeline.Util.Animation
{

    /// <summary>
    /// Prepares animation input and serialises groups to cliplists
    /// which can be fed to rageresourcepackager.exe
    /// </summary>
    public static class GroupFactory
    {
        /// <summary>
        /// An input file taken either from a zip archive or from a folder; exactly one of the two
        /// fields is non-null.
        /// </summary>
        public class Entry
        {
            /// <summary>
            /// The field initialiser runs first and is then overwritten by the constructor
            /// argument, which may be null.
            /// </summary>
            public ZipEntry zipEntry = new ZipEntry();
            public string dirEntry = string.Empty;

            public Entry(ZipEntry zip, string dir)
            {
                zipEntry = zip;
                dirEntry = dir;
            }
        }

        /// <summary>
        /// Private string suffix exported properties
        /// </summary>
        private const string PROPERTY_SUFFIX = "_DO_NOT_RESOURCE";

        /// <summary>
        /// Private property for the compression template
        /// </summary>
        private const string PROPERTY_COMPRESSION_TEMPLATE = "Compressionfile_DO_NOT_RESOURCE";

        /// <summary>
        /// Private property for the linear compression flag
        /// </summary>
        private const string PROPERTY_LINEAR_COMPRESSION = "LinearCompression_DO_NOT_RESOURCE";

        /// <summary>
        /// Private property for the skeleton file
        /// </summary>
        private const string PROPERTY_SKELETON_FILE = "Skelfile_DO_NOT_RESOURCE";

        /// <summary>
        /// Private property for the additive flag
        /// </summary>
        private const string PROPERT_ADDITIVE = "Additive_DO_NOT_RESOURCE";

        /// <summary>
        /// Clip file extension
        /// </summary>
        private const string EXT_CLIP = ".clip";

        /// <summary>
        /// Anim file extension
        /// </summary>
        private const string EXT_ANIM = ".anim";

        /// <summary>
        /// Checks whether the input is to a directory
        /// </summary>
        private static bool IsDirectory(String input)
        {
           // Throws if the path does not exist, so the input must be an existing file or folder.
           return (File.GetAttributes(input) & FileAttributes.Directory) == FileAttributes.Directory;
        }

        /// <summary>
        /// Prepares the animation input by making a 'file listing' from a zip file or directory
        /// </summary>
        public static void Prepare(string zipFilename, ref List<Entry> clipFiles, ref List<Entry> animFiles, ref List<Entry> otherFiles)
        {
            // A folder is listed one level deep; anything else is opened as a zip archive.
            bool isDirectory = IsDirectory(zipFilename);

            if (isDirectory)
            {
                // Only the top level is read; files in subfolders are ignored.
                string[] files = Directory.GetFiles(zipFilename);
                foreach (string file in files)
                {
                    // Extension matching is case-sensitive and culture-sensitive, so ".CLIP" falls
                    // into otherFiles.
                    if (file.EndsWith(EXT_CLIP))
                        clipFiles.Add(new Entry(null, file));
                    else if (file.EndsWith(EXT_ANIM))
                        animFiles.Add(new Entry(null, file));
                    else
                        otherFiles.Add(new Entry(null, file));
                }
            }
            else
            {
                // The zip is disposed when this block ends, but the ZipEntry objects returned in
                // the lists still refer to it.
                using (ZipFile zip = ZipFile.Read(zipFilename))
                {
                    foreach (ZipEntry entry in zip.Entries)
                    {
                        // Zip entry names include their folder path, so clips nested in the
                        // archive are still picked up.
                        if (entry.FileName.EndsWith(EXT_CLIP))
                            clipFiles.Add(new Entry(entry, null));
                        else if (entry.FileName.EndsWith(EXT_ANIM))
                            animFiles.Add(new Entry(entry, null));
                        else
                            otherFiles.Add(new Entry(entry, null));
                    }
                }
            }
        }

        /// <summary>
        /// Serialises each group's cliplist to the output directory
        /// </summary>
        public static void Serialise(GroupCollection clipGroups, string outputDir)
        {
            Console.WriteLine("Serialising cliplists...");
            // Each group writes its own cliplist file; groups that share a name overwrite one
            // another.
            foreach (Group group in clipGroups)
            {
                group.WriteClipList(outputDir);
            }
        }

        /// <summary>
        /// Injects the default skeleton into all supplied clipfiles
        /// </summary>
        /// <param name="clipFiles"> - List of clip files</param>
        /// <param name="defaultSkel"> - Path to the default skel file</param>
        private static void InjectDefaultSkeleton(List<string> clipFiles, string defaultSkel)
        {
            // A null defaultSkel does not equal String.Empty, so it goes on to be injected.
            if (defaultSkel == String.Empty)
                return;

            MClip.Init();
            foreach (string clipFile in clipFiles)
            {
                using (MClip aClip = new MClip())
                {
                    // Clips that fail to load are skipped without any message.
                    bool loaded = Convert.ToBoolean(aClip.Load(clipFile));
                    if (loaded)
                    {
                        // The property name is compared case-insensitively, so an existing
                        // property in any case stops injection.
                        bool skeletonPropertyExists = aClip.GetProperties().Any(item => item.GetName().ToLower() == 
                            PROPERTY_SKELETON_FILE.ToLower());
                        if (!skeletonPropertyExists)
                        {
                            Console.WriteLine("Warning: Injecting default skeleton '{0}' into clip file '{1}'", Path.GetFileName(defaultSkel), Path.GetFileName(clipFile));
                            // Only the skeleton's file name is stored, not its full path.
                            aClip.GetProperties().Add(new MProperty(PROPERTY_SKELETON_FILE, new List<MPropertyAttribute> 
                            { 
                                new MPropertyAttributeString(PROPERTY_SKELETON_FILE, Path.GetFileName(defaultSkel))
                            }));
                            // Saves in place, changing the source clip file on disk.
                            aClip.Save();
                        }
                    }
                }
            }
        }
    } // GroupFactory
} // LORVIVIO.Pipeline.Util.Animation
