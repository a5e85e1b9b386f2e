using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using LORVIVIO.ManagedRage.ClipAnimation;
using Ionic.Zip;
using LORVIVIO.Base.Logging.Universal;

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
        public static bool IsDirectory(String input)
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
        /// Extracts the input zip or folder into the output directory and, for binary clips,
        /// injects the default skeleton, groups the clips by compression template, skeleton and
        /// additive flag and serialises one cliplist per group there.
        /// </summary>
        /// <param name="log"> - Log</param>
        /// <param name="input"> - Input zip file or folder</param>
        /// <param name="outputDir"> - Output directory (created if missing)</param>
        /// <param name="xml"> - True when the input holds .clipxml clips, which are only extracted</param>
        /// <returns>true on success, false if any step failed (the error is logged)</returns>
        public static bool ExtractAndCreateClipGroups(IUniversalLog log, string input, string outputDir, string modsDir,
            string templateDir, string skelDir, string clipFixupFile, string defaultSkel, string dlcPrefix, bool xml)
        {
            try
            {
                List<Entry> clipFiles = new List<Entry>();
                List<Entry> animFiles = new List<Entry>();
                List<Entry> otherFiles = new List<Entry>();
                Prepare(input, ref clipFiles, ref animFiles, ref otherFiles);

                Directory.CreateDirectory(outputDir);
                // The entries Prepare lists belong to an archive it has closed, so the zip is
                // read again to extract them.
                if (!IsDirectory(input))
                {
                    using (ZipFile zip = ZipFile.Read(input))
                        zip.ExtractAll(outputDir, ExtractExistingFileAction.OverwriteSilently);
                }
                List<string> extractedClips = clipFiles.Select(entry => Extract(entry, outputDir)).ToList();
                foreach (Entry entry in animFiles.Concat(otherFiles))
                    Extract(entry, outputDir);
                ApplyDictionaryMods(modsDir, outputDir, extractedClips);

                // XML clips cannot be loaded as binary clips; they are converted after extraction.
                if (xml)
                    return (true);

                InjectDefaultSkeleton(extractedClips, defaultSkel);

                GroupCollection clipGroups = new GroupCollection();
                MClip.Init();
                foreach (string clipFile in extractedClips)
                {
                    using (MClip aClip = new MClip())
                    {
                        if (!Convert.ToBoolean(aClip.Load(clipFile)))
                        {
                            log.Error("Unable to load clip file '{0}'.", clipFile);
                            return (false);
                        }
                        Group group = new Group();
                        group.CompressionTemplate = GetStringProperty(aClip, PROPERTY_COMPRESSION_TEMPLATE);
                        group.SkeletonFile = GetStringProperty(aClip, PROPERTY_SKELETON_FILE);
                        string additive = GetStringProperty(aClip, PROPERT_ADDITIVE);
                        group.Additive = (additive == "1" || String.Equals(additive, "true", StringComparison.OrdinalIgnoreCase));
                        group.ClipFiles.Add(clipFile);
                        clipGroups.AddOrMerge(ref group);
                    }
                }
                Serialise(clipGroups, outputDir);
                WriteClipListsDocument(clipGroups, outputDir);
                return (true);
            }
            catch (Exception ex)
            {
                log.ToolException(ex, "Unable to extract and group clips from '{0}'.", input);
                return (false);
            }
        }

        /// <summary>
        /// Returns an entry's path in the output directory, copying a folder entry there by file
        /// name (zip entries are extracted with their whole archive)
        /// </summary>
        private static string Extract(Entry entry, string outputDir)
        {
            if (entry.zipEntry != null)
                return Path.Combine(outputDir, entry.zipEntry.FileName);
            string target = Path.Combine(outputDir, Path.GetFileName(entry.dirEntry));
            File.Copy(entry.dirEntry, target, true);
            return target;
        }

        /// <summary>
        /// Returns the first string attribute of the named clip property (any case), or null
        /// </summary>
        private static string GetStringProperty(MClip clip, string propertyName)
        {
            MProperty property = clip.GetProperties().FirstOrDefault(item => item.GetName().ToLower() == propertyName.ToLower());
            if (property == null)
                return null;
            MPropertyAttributeString attribute = property.GetPropertyAttributes().OfType<MPropertyAttributeString>().FirstOrDefault();
            return (attribute == null ? null : attribute.GetString());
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
        /// Applies the dictionary's modlists of the mods folder, when given: the clips (and their anims)
        /// that exclusions.modlist names by basename leave the output, and the ones inclusions.modlist
        /// names ("basename, folder, override name") are copied in under their override name, if any
        /// </summary>
        private static void ApplyDictionaryMods(string modsDir, string outputDir, List<string> clips)
        {
            if (String.IsNullOrEmpty(modsDir) || !Directory.Exists(modsDir))
                return;
            string exclusions = Path.Combine(modsDir, "exclusions.modlist");
            foreach (string name in File.Exists(exclusions) ? File.ReadAllLines(exclusions).Select(l => l.Trim()).Where(l => l.Length > 0) : new string[0])
            {
                foreach (string file in new[] { ".clip", ".anim" }.Select(ext => Path.Combine(outputDir, name + ext)).Where(File.Exists))
                    File.Delete(file);
                clips.RemoveAll(clip => String.Equals(Path.GetFileNameWithoutExtension(clip), name, StringComparison.OrdinalIgnoreCase));
            }
            string inclusions = Path.Combine(modsDir, "inclusions.modlist");
            foreach (string[] item in File.Exists(inclusions) ? File.ReadAllLines(inclusions).Select(l => l.Split(',').Select(f => f.Trim()).ToArray()).Where(f => f.Length >= 2) : new string[0][])
            {
                string name = (item.Length > 2 && item[2].Length > 0) ? item[2] : item[0];
                foreach (string ext in new[] { ".clip", ".anim" }.Where(ext => File.Exists(Path.Combine(item[1], item[0] + ext))))
                    File.Copy(Path.Combine(item[1], item[0] + ext), Path.Combine(outputDir, name + ext), true);
                if (File.Exists(Path.Combine(outputDir, name + ".clip")))
                    clips.Add(Path.Combine(outputDir, name + ".clip"));
            }
        }

        /// <summary>
        /// Writes the groups as the cliplists.xml document the coalesce step reads (one List a group:
        /// compression template name, skeleton, additive flag and clips)
        /// </summary>
        private static void WriteClipListsDocument(GroupCollection clipGroups, string outputDir)
        {
            new XDocument(new XElement("Lists", clipGroups.Select(group => new XElement("List",
                new XElement("Compression", Path.GetFileNameWithoutExtension(group.CompressionTemplate ?? String.Empty)),
                new XElement("Skeleton", group.SkeletonFile ?? String.Empty),
                new XElement("Additive", group.Additive ? "true" : "false"),
                new XElement("Clips", group.ClipFiles.Select(clip => new XElement("Clip", clip)))))))
                .Save(Path.Combine(outputDir, "cliplists.xml"));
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
