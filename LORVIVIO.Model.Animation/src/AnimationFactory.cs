using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Ionic.Zip;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Platform;

namespace LORVIVIO.Model.Animation
{
    /// <summary>
    /// Factory class for creating any of the anim-based models from it's default data source.
    /// </summary>
    public partial class AnimationFactory : IAnimationFactory
    {
        #region Constants
        /// <summary>
        /// The cutscene directory name that is relative to the assets directory.
        /// </summary>
        private const string c_cutsceneDirectory = @"$(export)/anim/cutscene";

        /// <summary>
        /// The cutscene exclusion file name that is relative to the cutscene directory.
        /// </summary>
        private const string c_cutsceneExclusionFile = @"$(toolsconfig)/config/cutscene/dev/excludedscenes.txt";

        /// <summary>
        /// The cutscene extra data file that is relative to the build root directory.
        /// </summary>
        private const string c_cutsceneExtraDataFile = @"$(toolsconfig)/config/statistics/cutscenes.xml";

        /// <summary>
        /// The wildcard used for cutscene part zip files.
        /// </summary>
        private const string c_cutscenePartZipWildcard = @"*.icd.zip";

        /// <summary>
        /// The cutscene concat directory name that is relative to the assets directory.
        /// </summary>
        private const string c_cutsceneConcatDirectory = @"$(assets)/cuts/!!Cutlists";

        /// <summary>
        /// The file extension used for concat files.
        /// </summary>
        private const string c_cutsceneConcatExtension = ".concatlist";

        /// <summary>
        /// The name of the subdirectory that all the generated animations are sitting in
        /// </summary>
        private const string c_animationDirectory = @"$(export)/anim";

        /// <summary>
        /// The extension used for zips containing animations exported 
        /// </summary>
        private const string c_animationZipExtension = @".icd.zip";

        private const string c_animationExtension = @".anim";

        private const string c_clipExtension = @".clip";

        private const string c_cutsceneExtension = @".cut";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Gets the Log object used to log any errors encountered while trying
        /// to produce the cutscene collection.
        /// </summary>
        private LORVIVIO.Base.Logging.ILog Log { get; set; }

        /// <summary>
        /// Project object that all loaded data is relative to.
        /// </summary>
        private IBranch Branch { get; set; }

        /// <summary>
        /// Content tree for this animation factory instance.
        /// </summary>
        private IContentTree ContentTree { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="AnimationFactory"/> class.
        /// </summary>
        /// <param name="branch">
        /// The build branch that this animation factory will work relative to.
        /// </param>
        /// <param name="contentTree">
        /// The content tree instance for the content tree this animation factory will work relative to.
        /// </param>
        public AnimationFactory(IBranch branch, IContentTree contentTree)
        {
            this.Log = LogFactory.CreateUniversalLog("Animation Factory");
            this.Branch = branch;
            this.ContentTree = contentTree;
        }
        #endregion // Constructor(s)

        #region IAnimationFactory Implementation
        /// <summary>
        /// Creates a cutscene collection populated with data from the specified source.
        /// </summary>
        /// <param name="source">
        /// The data source to use when loading the cutscenes.
        /// </param>
        /// <param name="buildIdentifier">
        /// The build identifier that identifies the dataset being asked for.
        /// </param>
        /// <returns>
        /// A cutscene collection from the specified source; null if it wasn't able to be
        /// loaded.
        /// </returns>
        public ICutsceneCollection CreateCutsceneCollection(DataSource source, String buildIdentifier = null)
        {
            ICutsceneCollection cutscenes = null;

            // Determine what kind of cutscene collection it is that we should load.
            if (source == DataSource.SceneXml || source == DataSource.SourceControl)
            {
                Log.Profile("AnimationFactory:CreateCutsceneCollection:SceneXml");
                cutscenes = CreateCutsceneCollectionFromExportData();
                Log.ProfileEnd();
            }
            else if (source == DataSource.Database)
            {
                Log.Profile("AnimationFactory:CreateCutsceneCollection:Database");
                cutscenes = CreateCutsceneCollectionFromDatabase(buildIdentifier);
                Log.ProfileEnd();
            }
            else
            {
                throw new ArgumentException(String.Format(
                    "Unknown data source '{0}' specified while creating a cutscene collection.",
                    source.ToString()));
            }

            return cutscenes;
        }

        /// <summary>
        /// Creates a clip dictionary collection populated with data from the
        /// specifed source.
        /// </summary>
        /// <param name="source">
        /// The data source to use when loading the clip dictionaires.
        /// </param>
        /// <param name="buildIdentifier">
        /// The build identifier that identifies the dataset being asked for.
        /// </param>
        /// <returns>
        /// A clip dictionary collection from the specified source; null if it
        /// wasn't able to be loaded.
        /// </returns>
        public IClipDictionaryCollection CreateClipDictionaryCollection(DataSource source, String buildIdentifier = null)
        {
            IClipDictionaryCollection collection = null;

            // Determine what kind of cutscene collection it is that we should load.
            if (source == DataSource.SceneXml || source == DataSource.SourceControl)
            {
                Log.Profile("AnimationFactory:CreateClipDictionaryCollection:SceneXml");
                collection = CreateClipDictionaryCollectionFromExportData();
                Log.ProfileEnd();
            }
            else if (source == DataSource.Database)
            {
                Log.Profile("AnimationFactory:CreateClipDictionaryCollection:Database");
                collection = CreateClipDictionaryCollectionFromDatabase(buildIdentifier);
                Log.ProfileEnd();
            }
            else
            {
                throw new ArgumentException(String.Format(
                    "Unknown data source '{0}' specified while creating a clip dictionary collection.",
                    source.ToString()));
            }

            return collection;
        }

        /// <summary>
        /// Creates a collection of clip dictionary collections populated with cutscene clip dictionaries for every map section lister
        /// in the s:/export/anim/cutscene folder
        /// </summary>
        /// <returns>a collection of clip dictionary collections</returns>
        public IEnumerable<IClipDictionaryCollection> CreateCutsceneClipDictionaryCollectionsFromExportData()
        {
            return CreateClipDictionaryCollectionsFromExportData("cutscene", ClipDictionaryCategory.CUTSCENE);
        }

        /// <summary>
        /// Creates a collection of clip dictionary collections populated with cutscene clip dictionaries for every map section lister
        /// in the s:/export/anim/ingame folder
        /// </summary>
        /// <returns>a collection of clip dictionary collections</returns>
        public IEnumerable<IClipDictionaryCollection> CreateInGameClipDictionaryCollectionsFromExportData()
        {
            return CreateClipDictionaryCollectionsFromExportData("ingame", ClipDictionaryCategory.GAME);
        }
        #endregion // IAnimationFactory Implementation

        #region Private Function(s)
        /// <summary>
        /// Creates a cutscene collection using the export data that is found in
        /// the build.
        /// </summary>
        /// <returns>
        /// A cutscene collection from that represents the export data; null if it wasn't
        /// able to be loaded.
        /// </returns>
        private ICutsceneCollection CreateCutsceneCollectionFromExportData()
        {
            // Find the data that is required when creating the cutscene collection.
            string exclusionFilePath = Branch.Project.Environment.Subst(c_cutsceneExclusionFile);
            if (!File.Exists(exclusionFilePath))
            {
                throw new FileNotFoundException("Cutscenes exclusion file doesn't exist on disk.", exclusionFilePath);
            }

            ISet<string> exclusions = new HashSet<String>();
            // Blank and whitespace-only lines are dropped and names are lowercased, so exclusion
            // matching ignores case; duplicate entries collapse into one in the set.
            exclusions.AddRange(File.ReadAllLines(exclusionFilePath).Where(item => !String.IsNullOrWhiteSpace(item)).Select(item => item.ToLower()));

            String cutsceneDirectory = Branch.Environment.Subst(c_cutsceneDirectory);
            // Checked only after the exclusion file, so a missing exclusion file is reported first
            // even when both are absent.
            if (!Directory.Exists(cutsceneDirectory))
            {
                throw new DirectoryNotFoundException("Cutscene directory doesn't exist on disk.");
            }

            String extraDataFilepath = Branch.Project.Environment.Subst(c_cutsceneExtraDataFile);
            if (!File.Exists(extraDataFilepath))
            {
                throw new FileNotFoundException(
                    "Cutscenes extra data file doesn't exist on disk.", extraDataFilepath);
            }

            // Keyed by lowercased cutscene name; each value holds the friendly name, the mission
            // id and the has-branch flag, in that order.
            IDictionary<String, Tuple<String, String, bool>> cutsceneMap =
                new Dictionary<String, Tuple<String, String, bool>>();

            XDocument extraDataDoc = XDocument.Load(extraDataFilepath);
            foreach (XElement mission in extraDataDoc.XPathSelectElements("/cutscenes/mission"))
            {
                // A mission without an id attribute still contributes its cutscenes, with a null
                // mission id.
                String mission_id = null;
                XAttribute missionIdAttr = mission.Attribute("id");
                if (missionIdAttr != null)
                {
                    mission_id = missionIdAttr.Value;
                }

                foreach (XElement cutscene in mission.Elements("cutscene"))
                {
                    XAttribute nameAttr = cutscene.Attribute("name");
                    XAttribute friendlyNameAttr = cutscene.Attribute("friendly_name");
                    XAttribute hasBranchAttr = cutscene.Attribute("has_branch");

                    // Cutscene elements without a name attribute are skipped without any log
                    // entry.
                    if (nameAttr != null)
                    {
                        String name = nameAttr.Value;
                        String friendlyName = null;
                        bool hasBranch = false;

                        // An empty friendly_name is treated the same as a missing one and stays
                        // null.
                        if (friendlyNameAttr != null && !String.IsNullOrEmpty(friendlyNameAttr.Value))
                        {
                            friendlyName = friendlyNameAttr.Value;
                        }

                        if (hasBranchAttr != null)
                        {
                            // Boolean.Parse accepts only "true" or "false" in any letter case,
                            // with surrounding whitespace allowed; any other value throws and
                            // aborts the whole load.
                            hasBranch = Boolean.Parse(hasBranchAttr.Value);
                        }

                        // Indexer assignment rather than Add, so a name repeated across missions
                        // keeps the data of the last occurrence instead of throwing.
                        cutsceneMap[name.ToLower()] = Tuple.Create(friendlyName, mission_id, hasBranch);
                    }
                }
            }

            // For every part we want to iterate over and create the base objects.
            LocalCutsceneCollection cutscenes = new LocalCutsceneCollection();
            // Only zips one directory level below the cutscene directory are picked up; zips
            // sitting directly in it are ignored.
            foreach (String cutpartDirectory in Directory.GetDirectories(cutsceneDirectory))
            {
                foreach (String cutscenePath in Directory.GetFiles(cutpartDirectory, c_cutscenePartZipWildcard))
                {
                    // Lowercased so the lookups in the exclusion set and the metadata map, both
                    // built lowercased, match whatever case the file has.
                    String name = Filename.GetBasename(cutscenePath).ToLower();
                    if (exclusions.Contains(name))
                    {
                        continue;
                    }

                    // The data file path is built from the lowercased name, so it relies on the
                    // asset folder being found regardless of case.
                    String cutsceneDataFile = Path.Combine(Branch.Assets, "cuts", name, "data.cutxml");
                    String missionId = null;
                    String friendlyName = null;
                    bool hasBranch = false;

                    // Cutscenes with no metadata entry still get added, with null names and no
                    // branch.
                    if (cutsceneMap.ContainsKey(name))
                    {
                        friendlyName = cutsceneMap[name].Item1;
                        missionId = cutsceneMap[name].Item2;
                        hasBranch = cutsceneMap[name].Item3;
                    }

                    Cutscene cutscene = LocalCutscene.CreateFromCutscenePart(
                        new CutscenePart(name, cutsceneDataFile),
                        friendlyName, missionId, hasBranch, cutscenePath, Branch, ContentTree);
                    cutscenes.Add(cutscene);
                }
            }

            // Process cutscene concats to create non-part cutscenes
            {
                string cutscenesConcatDirectory = Branch.Environment.Subst(c_cutsceneConcatDirectory);
                // Throws only after every part cutscene has been built, so all of that work is
                // lost if this directory is absent.
                if (!Directory.Exists(cutscenesConcatDirectory))
                {
                    throw new DirectoryNotFoundException("Cutscene concats directory doesn't exist on disk.");
                }

                // Create a cutscene for each of the concat list files
                foreach (string cutlist in Directory.GetFiles(cutscenesConcatDirectory, String.Format("*{0}", c_cutsceneConcatExtension)))
                {
                    // Concat lists are not filtered by the exclusion set, unlike the part zips
                    // above.
                    String name = Path.GetFileNameWithoutExtension(cutlist).ToLower();
                    String missionId = null;
                    String friendlyName = null;
                    bool hasBranch = false;

                    if (cutsceneMap.ContainsKey(name))
                    {
                        friendlyName = cutsceneMap[name].Item1;
                        missionId = cutsceneMap[name].Item2;
                        hasBranch = cutsceneMap[name].Item3;
                    }

                    // A single bad concat list is logged and skipped so that the other concat
                    // lists are still loaded.
                    try
                    {
                        Cutscene cutscene = LocalCutscene.CreateFromConcatsFile(cutlist, friendlyName, missionId, hasBranch, Branch, ContentTree);
                        if (cutscene != null)
                        {
                            cutscenes.Add(cutscene);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Exception(e, "Failed to create cutscene off of the {0} concats file.", cutlist);
                    }
                }
            }
            return cutscenes;
        }

        /// <summary>
        /// Creates a clip dictionary collection using the export data that is
        /// found in the build.
        /// </summary>
        /// <returns>
        /// A clip dictionary collection from that represents the export data;
        /// null if it wasn't able to be loaded.
        /// </returns>
        private IClipDictionaryCollection CreateClipDictionaryCollectionFromExportData()
        {
            // Create a collection under which we will nest our clip dictionaries collection for the games clip dictionary collecion
            IClipDictionaryCollection gameClipDictionaryCollection = new ClipDictionaryCollection("Clip Dictionaries");

            // Find the data that is required when creating the cutscene collection.
            string animationRootDirectory = Branch.Environment.Subst(c_animationDirectory);

            // Create game clip dictionaries collection...
            // First do MaxClip clip dictionaries (generic clip dictionaries sitting under anim/clipmax)
            gameClipDictionaryCollection.ClipDictionaries.AddRange(GetClipDictionariesInDirectory(Path.Combine(animationRootDirectory, "clipmax"), ClipDictionaryCategory.GENERIC)); // Generics
            // Second do cutscene zips...
            gameClipDictionaryCollection.ClipDictionaries.AddRange(GetClipDictionariesForCutscenes());
            // Third do the ingame directory (ped clip dictionaries found under anim/ingame)
            gameClipDictionaryCollection.ClipDictionaries.AddRange(GetClipDictionariesInDirectory(Path.Combine(animationRootDirectory, "ingame"), ClipDictionaryCategory.GAME)); // Game

            // Get exportdata directory for this branch
            string exportRootDirectory = Branch.Export;

            // Do levels
            gameClipDictionaryCollection.ClipDictionaries.AddRange(GetClipDictionariesInDirectory(Path.Combine(exportRootDirectory, "levels"), ClipDictionaryCategory.SCENARIO)); // Scenario
            
            // Do models
            gameClipDictionaryCollection.ClipDictionaries.AddRange(GetClipDictionariesInDirectory(Path.Combine(exportRootDirectory, "models"), ClipDictionaryCategory.SCENARIO)); // Scenario
            
            return gameClipDictionaryCollection;
        }

        /// <summary>
        /// Gets all the clip dictionaries in a specific directory
        /// </summary>
        /// <param name="dir">The directory to look in</param>
        /// <param name="category">The category to give these clip dictionaries</param>
        /// <returns></returns>
        IEnumerable<IClipDictionary> GetClipDictionariesInDirectory(String dir, ClipDictionaryCategory category)
        {
            // Both passes below add to this one list, so a dictionary reached by both routes can
            // appear twice.
            IList<IClipDictionary> clipDictionaries = new List<IClipDictionary>();

            // First - grab .icd.zip's
            foreach (String dictionaryPath in Directory.GetFiles(dir, String.Format("*{0}", c_animationZipExtension), SearchOption.AllDirectories))
            {
                using (FileStream fs = File.OpenRead(dictionaryPath))
                {
                    // A zip that fails to read comes back as null and is left out, so one bad file
                    // does not stop the scan.
                    IClipDictionary cd = CreateClipDictionaryFromFile(Filename.GetBasename(dictionaryPath), fs, category);
                
                    if (cd != null)
                    {
                        clipDictionaries.Add(cd);
                    }
                }
            }

            // Second - grab each misc icd zip file in the directory and check for any icd.zip's inside it
            foreach (string zipPath in Directory.GetFiles(dir, "*.zip", SearchOption.AllDirectories))
            {
                string[] zipExtensions = Filename.GetExtensions(zipPath);
                // Skips multi-extension names such as "x.icd.zip", which the first pass already
                // handled; only plain ".zip" archives get opened here.
                if (zipExtensions.Length > 1)
                {
                    continue;
                }

                try
                {
                    using (ZipFile zipFile = ZipFile.Read(zipPath))
                    {
                        // Pull out all the asset zips
                        foreach (ZipEntry entry in zipFile.Entries)
                        {
                            String[] extensions = Filename.GetExtensions(entry.FileName);
                            // Extensions are compared in reverse order, so the first element is
                            // the last extension: this keeps only entries ending ".icd.zip", and
                            // the check is case-sensitive.
                            if (extensions.Length != 2 || extensions[0] != ".zip" || extensions[1] != ".icd")
                            {
                                continue;
                            }
                            
                            // The nested archive is buffered in memory because a zip entry's
                            // stream cannot be read as a zip directly.
                            using (MemoryStream ms = new MemoryStream())
                            {
                                entry.Extract(ms);
                                // Rewound after extraction, otherwise the zip reader would start
                                // at the end of the buffer and find nothing.
                                ms.Position = 0;
                                IClipDictionary cd = CreateClipDictionaryFromFile(Filename.GetBasename(entry.FileName), ms, category);
                                if (cd != null)
                                {
                                    clipDictionaries.Add(cd);
                                }
                            }
                        } // foreach zip
                    } // using ZipFile
                }
                catch (Exception e)
                {
                    // Log the error but carry on
                    Log.Exception(e, "Failed to process the '{0}' zip file.", zipPath);
                }
            }

            return clipDictionaries;
        }

        /// <summary>
        /// Builds a dictionary from every ".clip" entry in the archive, comparing the extension
        /// without regard to case; any failure is logged and null is returned.
        /// </summary>
        private IClipDictionary CreateClipDictionaryFromFile(String dictName, Stream fileStream, ClipDictionaryCategory category)
        {
            try
            {
                IClipDictionary clipDictionary = new ClipDictionary(dictName, category);

                using (ZipFile zipFile = ZipFile.Read(fileStream))
                {
                    // Other entries, such as ".anim" files, are ignored, so a zip with no clips
                    // yields an empty dictionary rather than null.
                    foreach (ZipEntry entry in zipFile.Entries.Where(entry => String.Compare(Path.GetExtension(entry.FileName), c_clipExtension, true) == 0))
                    {
                        IClip clip = new Clip(Filename.GetBasename(entry.FileName));
                        clipDictionary.Add(clip);
                    }
                }

                return clipDictionary;
            }
            catch (Exception e)
            {
                Log.Exception(e, "Failed to create clip dictionary '{0}' from stream.", dictName);
            }

            return null;
        }

        /// <summary>
        /// Get all the clip dictionaries specificly for cutscenes
        /// </summary>
        /// <returns></returns>
        IEnumerable<IClipDictionary> GetClipDictionariesForCutscenes()
        {
            // Reads from the processed tree, not from the export cutscene directory that
            // CreateCutsceneCollectionFromExportData uses.
            String cutsceneRootDirectory = System.IO.Path.Combine(Branch.Processed, "anim", "cutscene");
            String[] cutsceneCuts = Directory.GetFiles(cutsceneRootDirectory, c_cutscenePartZipWildcard, SearchOption.AllDirectories);

            // This is an iterator, so the files are only opened when the caller enumerates; the
            // directory listing, however, happens on the first MoveNext.
            foreach (string cutscenePath in cutsceneCuts)
            {
                // Build path to top level anim.zip for this dictionary
                using (FileStream fs = System.IO.File.OpenRead(cutscenePath))
                {
                    IClipDictionary cd = CreateClipDictionaryFromFile(Filename.GetBasename(cutscenePath), fs, ClipDictionaryCategory.CUTSCENE);
                    if (cd != null)
                    {
                        yield return cd;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a number of clip dictionary collections by going through the
        /// export directory (with the topfolder specified) in the animation
        /// directory. Splitting them up by sections.
        /// </summary>
        /// <param name="topFolder">
        /// The name of the directory to go over in the export data. Will be joined
        /// with the root directory
        /// </param>
        /// <param name="category">
        /// The category every clip dictionary created should have.
        /// </param>
        /// <returns>
        /// A collection of collection objects each of which contain clip
        /// dictionaries from that section.
        /// </returns>
        private IEnumerable<IClipDictionaryCollection> CreateClipDictionaryCollectionsFromExportData(
            string topFolder, ClipDictionaryCategory category)
        {
            List<IClipDictionaryCollection> collections = new List<IClipDictionaryCollection>();

            // Find the data that is required when creating the cutscene collection.
            string animationRootDirectory = Branch.Environment.Subst(c_animationDirectory);
            string exportDirectory = System.IO.Path.Combine(animationRootDirectory, topFolder);

            // For every map section.
            if (System.IO.Directory.Exists(exportDirectory))
            {
                string[] collectionDirectories = System.IO.Directory.GetDirectories(exportDirectory, "*", System.IO.SearchOption.TopDirectoryOnly);
                foreach (String collectionDirectoryBase in collectionDirectories)
                {
                    // GetDirectories returns full paths, and Path.Combine keeps the second path
                    // when it is rooted, so the result is just the subdirectory path.
                    String collectionDirectory = System.IO.Path.Combine(animationRootDirectory, collectionDirectoryBase);
                    IClipDictionaryCollection clipDictionaryCollection = new ClipDictionaryCollection(collectionDirectory);

                    // For each of the zip files; create a clip dictionary.
                    string[] dictionaryPaths = System.IO.Directory.GetFiles(collectionDirectory,
                        String.Format("*{0}", c_animationZipExtension),
                        SearchOption.TopDirectoryOnly);
                    foreach (String dictionaryPath in dictionaryPaths)
                    {
                        IClipDictionary clipDictionary = new ClipDictionary(Filename.GetBasename(dictionaryPath), category);
                        using (ZipFile zipFile = ZipFile.Read(dictionaryPath))
                        {
                            // Unlike CreateClipDictionaryFromFile, this comparison is
                            // case-sensitive and there is no try/catch, so a corrupt zip throws
                            // out of the whole method.
                            foreach (ZipEntry entry in zipFile.Entries.Where(entry => String.Compare(System.IO.Path.GetExtension(entry.FileName), c_clipExtension) == 0))
                            {
                                IClip clip = new Clip(Filename.GetBasename(entry.FileName));
                                clipDictionary.Add(clip);
                            }
                        }

                        clipDictionaryCollection.Add(clipDictionary);
                    }

                    // Add the collection to the collections list.
                    collections.Add(clipDictionaryCollection);
                }
            }

            return collections;
        }
        #endregion // Private Function(s)
    } // AnimationFactory
}
