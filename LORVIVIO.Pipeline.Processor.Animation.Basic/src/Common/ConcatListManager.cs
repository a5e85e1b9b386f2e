using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Processor.Animation.Common
{
    /// <summary>
    /// One concatenation list: the scenes (part folders) joined into one cutscene.
    /// </summary>
    public class ConcatListEntry
    {
        #region Properties
        /// <summary>The list file this entry was read from.</summary>
        public String Filename { get; set; }

        /// <summary>Path of the concatenated scene; its file name is the concat name.</summary>
        public String OutputPath { get; set; }

        /// <summary>The parts joined, in order: each the scene's folder and the name of its cut file
        /// ("x:/cuts/tb_intro/data.cutpart" gives "x:/cuts/tb_intro/data": scene tb_intro, shot
        /// data).</summary>
        public List<String> SceneFolders { get; set; }

        /// <summary>Audio track name of the concatenated scene.</summary>
        public String AudioName { get; set; }

        /// <summary>Sectioning method of the concatenated scene.</summary>
        public int SectionMethod { get; set; }

        /// <summary>Section duration of the concatenated scene.</summary>
        public int SectionDuration { get; set; }
        #endregion // Properties
    }

    /// <summary>
    /// One merge list: the scenes merged into one cutscene.
    /// </summary>
    public class MergeEntry
    {
        #region Properties
        /// <summary>The list file this entry was read from.</summary>
        public String Filename { get; set; }

        /// <summary>Path of the merged scene; its file name is the merge name.</summary>
        public String OutputPath { get; set; }

        /// <summary>The scene folders merged.</summary>
        public List<String> SceneFolders { get; set; }
        #endregion // Properties
    }

    /// <summary>
    /// The cutscene concatenation and merge lists of a branch, with the mission overloads and the
    /// excluded scenes. Lists are XML files (root element holding parts/Item/filename, the data
    /// file of each part scene, and optional path, audio, sectionMethod and sectionDuration
    /// elements); the file name without extension names the result.
    /// </summary>
    public class ConcatListManager
    {
        #region Constants
        private static readonly String LOG_CTX = "Cutscene Lists";
        private static readonly String CONCAT_EXTENSION = "*.concatlist";
        private static readonly String MERGE_EXTENSION = "*.mergelist";
        #endregion // Constants

        #region Properties
        /// <summary>The one instance.</summary>
        public static ConcatListManager Instance
        {
            get { return s_instance; }
        }
        private static readonly ConcatListManager s_instance = new ConcatListManager();

        /// <summary>Names (lower case) of the concatenated scenes.</summary>
        public List<String> ConcatNames { get; private set; }

        /// <summary>Names (lower case) of the merged scenes.</summary>
        public List<String> MergeNames { get; private set; }

        /// <summary>Names (lower case) of the scenes excluded from the build.</summary>
        public List<String> ExcludedNames { get; private set; }

        /// <summary>Concatenation lists by the name (lower case) of each scene they join.</summary>
        public Dictionary<String, List<ConcatListEntry>> ConcatEntries { get; private set; }

        /// <summary>Merge lists by the name (lower case) of each scene they merge.</summary>
        public Dictionary<String, List<MergeEntry>> MergeEntries { get; private set; }

        /// <summary>Scene name (lower case) to the mission folder its data is exported to.</summary>
        public Dictionary<String, String> ConcatMissionOverloads { get; private set; }

        /// <summary>Concat name (lower case) to the mission RPF it is built into.</summary>
        public Dictionary<String, String> ConcatRPFOverloads { get; private set; }
        #endregion // Properties

        #region Constructor
        private ConcatListManager()
        {
            Reset();
        }
        #endregion // Constructor

        #region Controller Methods
        /// <summary>
        /// Read the lists: concat lists (*.concatlist) from the concat folder, merge lists
        /// (*.mergelist) from the merge folder, the mission overload file (Item elements with
        /// scene, concat and mission attributes) and the excluded scene file (one name a line).
        /// Missing folders and files give empty lists.
        /// </summary>
        public void InitWith(IEngineParameters param, String concatListDirectory, String mergeListDirectory,
            String missionOverloadFile, String excludeListFile, ILog log)
        {
            Reset();
            foreach (String filename in ListFiles(concatListDirectory, CONCAT_EXTENSION))
            {
                XElement root;
                if (!TryLoad(filename, log, out root))
                    continue;
                ConcatListEntry entry = new ConcatListEntry()
                {
                    Filename = filename,
                    OutputPath = OutputPath(root, filename),
                    SceneFolders = SceneFolders(root, true),
                    AudioName = (String)root.Element("audio") ?? String.Empty,
                    SectionMethod = (int?)root.Element("sectionMethod") ?? 0,
                    SectionDuration = (int?)root.Element("sectionDuration") ?? 0,
                };
                ConcatNames.Add(Path.GetFileName(entry.OutputPath).ToLower());
                foreach (String scene in entry.SceneFolders)
                    Add(ConcatEntries, Path.GetFileName(Path.GetDirectoryName(scene)).ToLower(), entry);
            }
            foreach (String filename in ListFiles(mergeListDirectory, MERGE_EXTENSION))
            {
                XElement root;
                if (!TryLoad(filename, log, out root))
                    continue;
                MergeEntry entry = new MergeEntry()
                {
                    Filename = filename,
                    OutputPath = OutputPath(root, filename),
                    SceneFolders = SceneFolders(root, false),
                };
                MergeNames.Add(Path.GetFileName(entry.OutputPath).ToLower());
                foreach (String scene in entry.SceneFolders)
                    Add(MergeEntries, Path.GetFileName(scene).ToLower(), entry);
            }

            XElement overloads;
            if (File.Exists(missionOverloadFile) && TryLoad(missionOverloadFile, log, out overloads))
            {
                foreach (XElement item in overloads.Descendants("Item"))
                {
                    String mission = (String)item.Attribute("mission");
                    if (String.IsNullOrEmpty(mission))
                        continue;
                    String scene = (String)item.Attribute("scene");
                    String concat = (String)item.Attribute("concat");
                    if (!String.IsNullOrEmpty(scene))
                        ConcatMissionOverloads[scene.ToLower()] = mission;
                    if (!String.IsNullOrEmpty(concat))
                        ConcatRPFOverloads[concat.ToLower()] = mission;
                }
            }
            if (File.Exists(excludeListFile))
                ExcludedNames.AddRange(File.ReadAllLines(excludeListFile).Select(l => l.Trim().ToLower())
                    .Where(l => l.Length > 0 && !l.StartsWith("#")));
            log.MessageCtx(LOG_CTX, "{0} concat list(s), {1} merge list(s), {2} excluded scene(s).",
                ConcatNames.Count, MergeNames.Count, ExcludedNames.Count);
        }
        #endregion // Controller Methods

        #region Private Methods
        private void Reset()
        {
            ConcatNames = new List<String>();
            MergeNames = new List<String>();
            ExcludedNames = new List<String>();
            ConcatEntries = new Dictionary<String, List<ConcatListEntry>>();
            MergeEntries = new Dictionary<String, List<MergeEntry>>();
            ConcatMissionOverloads = new Dictionary<String, String>();
            ConcatRPFOverloads = new Dictionary<String, String>();
        }

        private static IEnumerable<String> ListFiles(String directory, String pattern)
        {
            if (String.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                return (Enumerable.Empty<String>());
            return (Directory.GetFiles(directory, pattern).OrderBy(f => f));
        }

        private static bool TryLoad(String filename, ILog log, out XElement root)
        {
            try
            {
                root = XDocument.Load(filename).Root;
                return (true);
            }
            catch (Exception ex)
            {
                log.ErrorCtx(LOG_CTX, "Cannot read '{0}': {1}", filename, ex.Message);
                root = null;
                return (false);
            }
        }

        /// <summary>
        /// The path element, else a folder named after the list file beside the list folder.
        /// </summary>
        private static String OutputPath(XElement root, String filename)
        {
            String path = ((String)root.Element("path") ?? String.Empty).Trim();
            if (path.Length > 0)
                return (path.Replace('\\', '/').TrimEnd('/'));
            return (Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(filename)),
                Path.GetFileNameWithoutExtension(filename)));
        }

        /// <summary>
        /// The folder of each part's data file (the scene's folder, as merges read it); with the
        /// shot, the data file without its extension (the scene's folder and the shot's cut file,
        /// as concatenations read it).
        /// </summary>
        private static List<String> SceneFolders(XElement root, bool shot)
        {
            return (root.Elements("parts").Elements("Item").Elements("filename")
                .Select(e => e.Value.Trim().Replace('\\', '/')).Where(v => v.Length > 0)
                .Select(v => shot ? Path.ChangeExtension(v, null) : Path.GetDirectoryName(v)).ToList());
        }

        private static void Add<T>(Dictionary<String, List<T>> map, String key, T entry)
        {
            List<T> entries;
            if (!map.TryGetValue(key, out entries))
                map.Add(key, entries = new List<T>());
            if (!entries.Contains(entry))
                entries.Add(entry);
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Pipeline.Processor.Animation.Common namespace
