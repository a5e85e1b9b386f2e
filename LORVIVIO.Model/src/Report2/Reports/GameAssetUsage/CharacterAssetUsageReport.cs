using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using LORVIVIO.Configuration;
using ILevel = LORVIVIO.Model.Common.ILevel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Model.Character.Game;
using LORVIVIO.Model.Common;
using LORVIVIO.Platform;
using LORVIVIO.ManagedRage;

namespace LORVIVIO.Model.Report2.Reports.GameAssetUsage
{
    /// <summary>
    /// Report that provides information about the character asset usage
    /// </summary>
    public class CharacterAssetUsageReport : Model.Report.Report,
        Model.Report.IReportFileProvider,
        Model.Report.IDynamicLevelReport
    {
        #region Constants

        /// <summary>
        /// The name of the report.
        /// </summary>
        private const string ReportName = "Character Asset Usage";

        /// <summary>
        /// The description of the report
        /// </summary>
        private const string ReportDescription =
            "Provides lists detailing the character asset usage in the game.";

        #endregion // Constants

        #region Rpf - Key - Entries

        /// <summary>
        /// Maps an rpf key, either a file name or an rpf name without extension, to that archive's
        /// entry paths.
        /// </summary>
        private class RpfEntries : Dictionary<String, List<String>>
        {
            public List<String> AllEntries()
            {
                // This flattens every archive into one list; duplicates across archives are kept.
                List<String> newList = new List<String>();
                foreach (List<String> innerList in this.Values)
                    newList.AddRange(innerList);

                return newList;
            }
        }

        /// <summary>
        /// Holds one RpfEntries set per platform, filled once per report run.
        /// </summary>
        private class PlatformEntries : Dictionary<LORVIVIO.Platform.Platform, RpfEntries>
        {
        }

        #endregion // Platform - Entries

        #region Private Memebers

        /// <summary>
        /// The task used to generate this report.
        /// </summary>
        private ITask _generationTask;

        #endregion // Private Memebers

        #region Contructor

        /// <summary>
        /// 
        /// </summary>
        public CharacterAssetUsageReport()
        {
            Name = ReportName;
            Description = ReportDescription;
        }

        #endregion // Contructor

        #region IReportFileProvider Properties

        /// <summary>
        ///
        /// </summary>
        public String Filter
        {
            get { return "HTML (Html File)|*.html"; }
        }

        /// <summary>
        ///
        /// </summary>
        public String SupportedExtension
        {
            get { return ".html"; }
        }

        /// <summary>
        ///
        /// </summary>
        public String Filename
        {
            get;
            set;
        }
        #endregion // IReportFileProvider Properties

        #region IDynamicLevelReport Properties

        /// <summary>
        /// Returns the task that can be used to generate the report even with just a basic context
        /// being passed in.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (_generationTask == null)
                {
                    // The task is built on first access and then reused.
                    _generationTask = new ActionTask("Generating report", GenerateReport);
                }
                return _generationTask;
            }
        }

        #endregion // IDynamicLevelReport Properties

        #region IDynamicLevelReport Methods

        /// <summary>
        /// The list of stats that are required for this report to be ran.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            get { return Enumerable.Empty<StreamableStat>(); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="progress"></param>
        private void GenerateReport(ITaskContext context, IProgress<TaskProgress> progress)
        {
            Model.Report.DynamicLevelReportContext reportContext = context as Model.Report.DynamicLevelReportContext;
            // Any context other than a level context writes no file.
            if (reportContext == null)
                return;

            IBranch branch = reportContext.Branch;
            ILevel level = reportContext.Level;

            // Load the metadata definitions and the character data.
            StructureDictionary structures = new StructureDictionary();
            // Metadata definitions must be loaded before GameCharacters is built from them.
            structures.Load(branch, Path.Combine(branch.Metadata, "definitions"));
            GameCharacters characters = new GameCharacters(branch, structures);

            // Gather the rpf entries for each platform.
            PlatformEntries platformEntries = new PlatformEntries();
            // Archives are read once per platform, and both sections below reuse them.
            foreach (LORVIVIO.Platform.Platform platform in reportContext.Platforms)
                platformEntries.Add(platform, GetEntries(platform, branch, level));

            ///
            /// 1. Create a character asset usage stream.
            /// 
            MemoryStream stream = new MemoryStream();
            // The MemoryStream is copied to disk at the end, so the whole document is held in
            // memory first.
            StreamWriter writer = new StreamWriter(stream);

            // Write the opening html and body tags.
            HtmlTextWriter htmlWriter = new HtmlTextWriter(writer);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Html);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Head);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Body);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H1);
            htmlWriter.Write(ReportName);
            htmlWriter.RenderEndTag(); // H1

            htmlWriter.AddStyleAttribute(HtmlTextWriterStyle.MarginBottom, "0");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
            htmlWriter.Write("Not Referenced Assets");
            htmlWriter.RenderEndTag(); // H2
            htmlWriter.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "small");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.I);
            htmlWriter.Write("These are the assets located inside the character rpf files that have not been referenced inside the ped metadata.");
            htmlWriter.RenderEndTag(); // I

            /// 1.1 Create report on missing assets (in the rpf files that aren't referenced)
            {
                String formatString = "{0} Not Referenced Assets: {1} found";
                foreach (var platformKVP in platformEntries)
                {
                    RpfEntries entries = platformKVP.Value;
                    List<String> notReferenced = this.NotReferenced(platformKVP.Key, characters, entries);

                    String platformName = LORVIVIO.Platform.PlatformUtils.PlatformToFriendlyName(platformKVP.Key);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
                    htmlWriter.Write(formatString, platformName, notReferenced.Count);
                    htmlWriter.RenderEndTag(); // H3

                    foreach (String item in notReferenced)
                    {
                        htmlWriter.Write(item);
                        htmlWriter.Write("<br />");
                    }
                }
            }

            /// 2. Create lists of various unused assets
            {
                htmlWriter.AddStyleAttribute(HtmlTextWriterStyle.MarginBottom, "0");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
                htmlWriter.Write("Missing Assets");
                htmlWriter.RenderEndTag(); // H2
                htmlWriter.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "small");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.I);
                htmlWriter.Write("These are the definitions contained within the ped metadata files whose associated assets cannot be found in the build rpf files.");
                htmlWriter.RenderEndTag(); // I

                /// 2.1 Create report on missing assets (related to the ped data but cannot be found in rpfs)
                {
                    String formatString = "{0} Missing Assets: {1} found";
                    foreach (var platformKVP in platformEntries)
                    {
                        List<String> entries = platformKVP.Value.AllEntries();
                        List<String> missing = this.NotFound(platformKVP.Key, characters, entries);

                        String platformName = LORVIVIO.Platform.PlatformUtils.PlatformToFriendlyName(platformKVP.Key);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
                        htmlWriter.Write(formatString, platformName, missing.Count);
                        htmlWriter.RenderEndTag(); // H3

                        foreach (String item in missing)
                        {
                            htmlWriter.Write(item);
                            htmlWriter.Write("<br />");
                        }
                    }
                }
            }

            // Only one closing tag is rendered, which closes Body; the Html element is left for
            // the writer to finish.
            htmlWriter.RenderEndTag();
            htmlWriter.Flush();
            // The stream is rewound so CopyTo writes the full document.
            stream.Position = 0;

            // The extension is forced to html whatever Filename holds, and an existing file is
            // replaced.
            using (Stream fsOut = new FileStream(Path.ChangeExtension(Filename, "html"), FileMode.Create, FileAccess.Write))
            {
                stream.CopyTo(fsOut);
            }
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="platform"></param>
        /// <param name="branch"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        private RpfEntries GetEntries(LORVIVIO.Platform.Platform platform, IBranch branch, ILevel level)
        {
            // The indexer is given the platform directly; the shown code does not check that a
            // target exists for it.
            ITarget target = branch.Targets[platform];
            String resourcePath = target.ResourcePath;

            String cdImagesDir = Path.Combine(resourcePath, "models", "cdimages");
            String levelPedDir = Path.Combine(resourcePath, "levels", level.Name, "generic");

            RpfEntries entries = new RpfEntries();
            // Pattern rpfs are keyed by file name without extension, while fixed rpfs below are
            // keyed with the extension.
            AddEntriesWithPattern(cdImagesDir, "componentpeds_*.rpf", entries);
            AddEntriesWithPattern(cdImagesDir, "streamedpeds_*.rpf", entries);
            AddEntries(cdImagesDir, "pedprops.rpf", entries);
            AddEntries(cdImagesDir, "streamedpedprops.rpf", entries);
            // Cutscene peds come from the level's own generic folder rather than cdimages.
            AddEntries(levelPedDir, "cutspeds.rpf", entries);

            return entries;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="pattern"></param>
        /// <param name="container"></param>
        private void AddEntriesWithPattern(String directory, String pattern, RpfEntries container)
        {
            // A missing directory simply contributes no archives.
            if (!Directory.Exists(directory))
                return;

            SearchOption searchOption = SearchOption.TopDirectoryOnly;
            String[] files = Directory.GetFiles(directory, pattern, searchOption);
            foreach (String file in files)
                this.AddEntries(file, container);
        }

        /// <summary>
        /// Adds all of the entries found inside the specified rpf (if it exists) to the container.
        /// </summary>
        /// <param name="directory">
        /// The directory of the file to add.
        /// </param>
        /// <param name="filename">
        /// The name of the file to add.
        /// </param>
        /// <param name="container">
        /// The container the data is being added to.
        /// </param>
        private void AddEntries(String directory, String filename, RpfEntries container)
        {
            // Dictionary.Add throws if the same key is added twice.
            container.Add(filename, GetEntries(directory, filename));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="container"></param>
        private void AddEntries(String path, Dictionary<String, List<String>> container)
        {
            String pedName = Path.GetFileNameWithoutExtension(path);
            // The key is the name without extension, so two rpfs differing only by extension would
            // collide.
            container.Add(pedName, GetEntries(path));
        }

        /// <summary>
        /// Get the entries inside the specified rpf file in the specified directory.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        private List<String> GetEntries(String directory, String filename)
        {
            String path = Path.Combine(directory, filename);
            return GetEntries(path);
        }

        /// <summary>
        ///  Retrieves the entries in the specified rpf file. If the specified file doesn't exist it
        ///  returns an empty list.
        /// </summary>
        /// <param name="path">
        /// The fully qualified path to the file we should retrieve the entries for.
        /// </param>
        /// <returns></returns>
        private List<String> GetEntries(String path)
        {
            // A missing archive gives an empty list instead of an error, so absent rpfs count as
            // having no entries.
            if (!File.Exists(path))
                return new List<String>();

            Packfile packfile = new Packfile();
            packfile.Load(path);

            List<String> entries = new List<String>();
            foreach (PackEntry entry in packfile.Entries)
            {
                String entryPath = entry.Name;
                if (!String.IsNullOrEmpty(entry.Path))
                    entryPath = entryPath.Insert(0, entry.Path + "/");
             
                entries.Add(entryPath);
            }

            return entries;
        }

        /// <summary>
        /// Returns the paths of the assets that the character definitions expect but that
        /// cannot be found in the entries.
        /// </summary>
        /// <param name="entries">
        /// The paths that need to be checked.
        /// </param>
        /// <returns>
        /// All of the expected paths that are missing from the entries.
        /// </returns>
        private List<String> NotFound(LORVIVIO.Platform.Platform platform, GameCharacters characters, IEnumerable<String> entries)
        {
            // 0. Create a single hashset that contains all the paths we have
            String mpExtension = this.GetExtension(FileType.MetaData, platform);
            String spExtension = this.GetExtension(FileType.RSC4MetaData, platform);
            String clothExtension = this.GetExtension(FileType.Cloth, platform);
            String simpleCloth = this.GetExtension(FileType.SimpleCloth, platform);

            // Lookups for single-file assets are exact, case-sensitive string matches.
            HashSet<String> entrySet = new HashSet<String>(entries);

            HashSet<String> componentSet = new HashSet<String>();
            foreach (String entry in entries)
            {
                if (entry.Contains("/") == false)
                    continue;
                // The first path segment names a component ped; "a_m_y/head.x" adds "a_m_y".
                componentSet.Add(entry.Substring(0, entry.IndexOf("/")));
            }

            // 1. Loop over the characters (peds and props) checking all associated file paths against it.
            List<String> notFound = new List<String>();
            foreach (GameCharacter character in characters.Characters)
            {
                String pedName = character.Name;
                String propsName = character.PropsName;

                /// The main data type that should have data existing.
                String path = pedName + spExtension;
                // A component ped stored as a folder satisfies both metadata checks without its
                // own file.
                if (!entrySet.Contains(path) && !componentSet.Contains(pedName))
                    notFound.Add(path);

                /// Meta data
                path = pedName + mpExtension;
                if (!entrySet.Contains(path) && !componentSet.Contains(pedName))
                    notFound.Add(path);

                /// Simple cloth data
                path = pedName + simpleCloth;
                // Both cloth checks ignore componentSet, so each ped needs loose cloth files of
                // both kinds to pass.
                if (!entrySet.Contains(path))
                    notFound.Add(path);

                /// High detail cloth
                path = pedName + clothExtension;
                if (!entrySet.Contains(path))
                    notFound.Add(path);
            }

            return notFound;
        }

        /// <summary>
        /// Returns all of the paths from the entries that aren't referenced by any character.
        /// </summary>
        /// <param name="entries">
        /// The paths that need to be checked.
        /// </param>
        /// <returns>
        /// All of the paths that have not been referenced inside a ped definition.
        /// </returns>
        private List<String> NotReferenced(LORVIVIO.Platform.Platform platform, GameCharacters characters, RpfEntries entries)
        {
            // 0. Create a single hashset that contains all the paths we have
            List<String> notReferenced = new List<string>();
            HashSet<String> characterReferences = new HashSet<String>();
            foreach (GameCharacter character in characters.Characters)
            {
                characterReferences.Add(character.Name);
                // Characters without props contribute only their own name.
                if (character.PropsName != null)
                    characterReferences.Add(character.PropsName);
            }
            

            // 1. Loop over the entries in the specified collection checking each path to see if it is
            //    referenced.
            foreach (var kvp in entries)
            {
                foreach (String path in kvp.Value)
                {
                    // Manifest entries are never reported.
                    if (path.StartsWith("_manifest"))
                        continue;

                    String checkPath = path;
                    String componentPath = null;
                    int slashIndex = checkPath.IndexOf("/");
                    if (slashIndex != -1)
                    {
                        // The substring keeps the leading slash; GetFileNameWithoutExtension then
                        // strips it, so "comp/x.ydd" checks "x".
                        checkPath = path.Substring(slashIndex, checkPath.Length - slashIndex);
                        componentPath = path.Substring(0, slashIndex);
                    }

                    checkPath = Path.GetFileNameWithoutExtension(checkPath);
                    // "+hi" variants are matched against the base name, so "ped+hi" counts as
                    // "ped".
                    checkPath = checkPath.Replace("+hi", "");
                    if (!characterReferences.Contains(checkPath))
                    {
                        // A file inside a referenced component folder counts as referenced even if
                        // its own name is not.
                        if (componentPath == null || !characterReferences.Contains(componentPath))
                            notReferenced.Add(path);
                    }
                }
            }

            return notReferenced;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="platform"></param>
        private String GetExtension(LORVIVIO.Platform.FileType type, LORVIVIO.Platform.Platform platform)
        {
            String extension = null;
            extension = LORVIVIO.Platform.FileTypeUtils.CreateExtensionForPlatform(type, platform);
            // The dot is prepended here, so callers append the result directly to a ped name, as
            // in name + ".ext".
            return "." + extension;
        }

        #endregion // Private Methods
    } // CharacterAssetUsageReport
} // LORVIVIO.Model.Report2.Reports.GameAssetUsage
