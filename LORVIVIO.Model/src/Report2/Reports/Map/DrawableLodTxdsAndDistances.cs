/*
 * Exports a CSV listing each high-detail entity whose archetype is in the drawable LOD hierarchy,
 * with its location, PS3 memory sizes and LOD distance. The cached GenerationTask runs two steps:
 * EnsureDataLoaded loads archetype and entity stats for every map section, then GenerateReport
 * collects the qualifying HD entities by archetype and passes them to WriteCsvFile. WriteCsvData
 * regroups those archetypes by section and opens each section's built PS3 RPF, found through
 * GetProcessedRpfPath. It sums geometry and texture dictionary sizes per archetype name before
 * writing one row per entity, and archetypes whose RPF or entries cannot be found show zero sizes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Report;
using LORVIVIO.ManagedRage;
using LORVIVIO.Platform;
using System;

namespace LORVIVIO.Model.Report2.Reports.Map
{
    /// <summary>
    /// Needs a DynamicLevelReportContext and a Filename set before the task runs; with any other
    /// context type both steps return without output.
    /// </summary>
    public class DrawableLodTxdsAndDistances : CSVReport, IDynamicLevelReport
    {
        #region Constants

        const string Name = "Drawable Lod Txds & Distances";
        const string Description = "Exports a csv report that lists the objects with drawable lods along with their memory footprint and draw distances.";
        #endregion

        #region Fields

        /// <summary>
        /// Created on first read of GenerationTask and reused afterwards.
        /// </summary>
        private ITask _generationTask;
        #endregion

        #region Constructors

        public DrawableLodTxdsAndDistances()
            : base(Name, Description)
        {
        }
        #endregion

        #region IReport Interface

        public ITask GenerationTask
        {
            get
            {
                if (_generationTask == null)
                {
                    // Loading is added first because GenerateReport iterates section.Archetypes
                    // and archetype.Entities, which EnsureDataLoaded loads through LoadStats.
                    CompositeTask task = new CompositeTask("Generate Report");
                    task.AddSubTask(new ActionTask("Loading data", EnsureDataLoaded));
                    task.AddSubTask(new ActionTask("Generating report", GenerateReport));
                    _generationTask = task;
                }
                return _generationTask;
            }
        }
        #endregion

        #region IDynamicReportImplementation

        public IEnumerable<StreamableStat> RequiredStats
        {
            get
            {
                // Nothing is requested up front; EnsureDataLoaded loads what the report needs per
                // section.
                return null;
            }
        }
        #endregion

        #region Task Methods

        private void EnsureDataLoaded(ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicLevelReportContext levelContext = context as DynamicLevelReportContext;
            // A null or differently typed context ends the step quietly; so does a level without a
            // hierarchy or section list below.
            if (levelContext == null)
            {
                return;
            }

            IMapHierarchy hierarchy = levelContext.Level.MapHierarchy;
            if (hierarchy == null || hierarchy.AllSections == null)
            {
                return;
            }

            // Load all the stats for all the map sections
            List<IMapSection> sections = hierarchy.AllSections.ToList();
            // Each section reports an equal share: with 4 sections the step is 0.25.
            float percentageStep = 1.0f / sections.Count();
            string template = "Loading {0}";
            foreach (IMapSection section in sections)
            {
                // Checked before each section, so a cancel stops between sections and leaves
                // earlier sections loaded.
                context.Token.ThrowIfCancellationRequested();
                string message = String.Format(template, section.Name);
                progress.Report(new TaskProgress(percentageStep, true, message));

                // Loads the archetype and entity stats that the gathering step walks.
                section.LoadStats(new List<StreamableStat>()
                                {
                                    StreamableMapSectionStat.Archetypes,
                                    StreamableMapSectionStat.Entities
                                });
            }
        }

        private void GenerateReport(ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicLevelReportContext levelContext = context as DynamicLevelReportContext;
            if (levelContext == null)
            {
                return;
            }

            IMapHierarchy hierarchy = levelContext.Level.MapHierarchy;
            if (hierarchy == null || hierarchy.AllSections == null)
            {
                return;
            }

            // Keys are archetype objects, so each qualifying archetype gets its own list even when
            // another archetype shares its name.
            Dictionary<IMapArchetype, List<IEntity>> validEntities = new Dictionary<IMapArchetype, List<IEntity>>();

            // Any exception while gathering, including cancellation, is rethrown, so no CSV is
            // written from partial results.
            try
            {
                List<IMapSection> sections = hierarchy.AllSections.ToList();
                float percentageStep = 1.0f / sections.Count();
                string template = "Processing {0}";
                foreach (IMapSection section in sections)
                {
                    context.Token.ThrowIfCancellationRequested();
                    string message = String.Format(template, section.Name);
                    progress.Report(new TaskProgress(percentageStep, true, message));
                
                    if (section != null && section.Archetypes != null)
                    {
                        foreach (IMapArchetype archetype in section.Archetypes)
                        {
                            // Only archetypes flagged IsInDrawableLodHierarchy count, and of their
                            // entities only those at LodLevel.HD, so lower-LOD entities of the
                            // same archetype are left out.
                            if (archetype != null && archetype.IsInDrawableLodHierarchy == true && archetype.Entities != null)
                            {
                                foreach (IEntity entity in archetype.Entities)
                                {
                                    if (entity != null && entity.LodLevel == LodLevel.HD)
                                    {
                                        List<IEntity> list = null;
                                        // The first HD entity of an archetype creates its list and
                                        // later ones append; an archetype with three HD entities
                                        // ends up as one key holding three entities.
                                        if (validEntities.TryGetValue(archetype, out list) == false)
                                        {
                                            list = new List<IEntity>();
                                            validEntities.Add(archetype, list);
                                        }
                                        list.Add(entity);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                Trace.Write("fdsfadsafd");
                throw;
            }

            // Runs when gathering completes, even when nothing matched, so the file always holds
            // at least the header row.
            WriteCsvFile(validEntities, levelContext.GameView,levelContext.Level.Name);
        }

        #endregion

        #region Write CSV Methods
        private void WriteCsvFile(Dictionary<IMapArchetype, List<IEntity>> validEntities, LORVIVIO.Base.ConfigParser.ConfigGameView gv, string levelName)
        {
            // StreamWriter creates or overwrites Filename, so Filename must be set before the task
            // runs.
            using (StreamWriter writer = new StreamWriter(this.Filename))
            {
                // The header names 15 columns, and each row in WriteCsvData writes 15 values in
                // this order.
                writer.WriteLine("Entity Name,Section,Parent Area,Grandparent Area,X,Y,Z,Archetype Name,Virtual PS3 Geomerty Size,Virtual PS3 txd Size,Total Virtual PS3 Size,Physical PS3 Geomerty Size,Physical PS3 txd Size,Total Physical PS3 Size,Lod Distance");
                WriteCsvData(writer, validEntities, gv, levelName);
            }
        }
        /// <summary>
        /// Sizes read from packfile entries for one archetype; a default instance is all zeros,
        /// which is what rows show when no sizes were found.
        /// </summary>
        private struct ArchetypeSizes
        {
            public ulong VirtualGeometry { get; set; }
            public ulong VirtualTexture { get; set; }
            public ulong PhysicalGeometry { get; set; }
            public ulong PhysicalTexture { get; set; }
        }

        private void WriteCsvData(StreamWriter writer, Dictionary<IMapArchetype, List<IEntity>> validEntities, LORVIVIO.Base.ConfigParser.ConfigGameView gv, string levelName)
        {
            // Regroups archetypes by ParentSection so each section's RPF is loaded once.
            Dictionary<IMapSection, List<IMapArchetype>> groups = new Dictionary<IMapSection, List<IMapArchetype>>();
            foreach (KeyValuePair<IMapArchetype, List<IEntity>> archetypeEntities in validEntities)
            {
                List<IMapArchetype> sectionArchetypes = null;
                if (groups.TryGetValue(archetypeEntities.Key.ParentSection, out sectionArchetypes) == false)
                {
                    sectionArchetypes = new List<IMapArchetype>();
                    groups.Add(archetypeEntities.Key.ParentSection, sectionArchetypes);
                }
                sectionArchetypes.Add(archetypeEntities.Key);
            }

            // Keyed by archetype name: a second archetype with the same name makes Add throw
            // ArgumentException, and archetypes from sections without an RPF get no entry.
            Dictionary<string, ArchetypeSizes> archetypeSizesByName = new Dictionary<string, ArchetypeSizes>();
            {
                // Extensions are built for the PS3 build character by replacing '?' in the
                // platform extension template, matching the ps3 build folder the packfiles are
                // read from.
                char platformCharacter = PlatformUtils.PlatformRagebuilderCharacter(LORVIVIO.Platform.Platform.PS3);
                string drawableExt = FileTypeUtils.GetPlatformExtension(FileType.Drawable).Replace('?', platformCharacter);
                string fragmentExt = FileTypeUtils.GetPlatformExtension(FileType.Fragment).Replace('?', platformCharacter);
                string textureExt = FileTypeUtils.GetPlatformExtension(FileType.TextureDictionary).Replace('?', platformCharacter);
                
                foreach (KeyValuePair<IMapSection, List<IMapArchetype>> section in groups)
                {
                    string sectionName = section.Key.Name;
                    // Null when the content tree has no processed output for the section; such
                    // sections, and those whose RPF file is absent, add no sizes.
                    string rpfFile = GetProcessedRpfPath(gv, sectionName);
                    if (rpfFile != null && File.Exists(rpfFile) == true)
                    {
                        Packfile packFile = new Packfile();
                        // One Packfile serves all of this section's archetypes and their txds, so
                        // a txd is only found if it is in the same section's RPF.
                        packFile.Load(rpfFile);

                        foreach (IMapArchetype archetype in section.Value)
                        {
                            ArchetypeSizes archetypeSizes = new ArchetypeSizes();
                            // The entry name is the archetype name plus a platform extension: the
                            // fragment extension for IFragmentArchetype, the drawable extension
                            // otherwise.
                            string archetypeName = archetype.Name+".";
                            
                            if (archetype is IFragmentArchetype)
                            {
                                archetypeName += fragmentExt;
                            }
                            else
                            {
                                archetypeName += drawableExt;
                            }

                            // A missing entry leaves both geometry sizes at zero.
                            PackEntry archetypeEntry = packFile.FindEntry(archetypeName, true);
                            if (archetypeEntry != null)
                            {
                                archetypeSizes.PhysicalGeometry = (UInt64)archetypeEntry.PhysicalSize;
                                archetypeSizes.VirtualGeometry = (UInt64)archetypeEntry.VirtualSize;
                            }

                            // Texture sizes are summed over the keys of TxdExportSizes, and its
                            // values are not used. Two txds with physical sizes 200 and 300 give
                            // PhysicalTexture 500, and a txd absent from the RPF adds nothing.
                            foreach (string txd in archetype.TxdExportSizes.Keys)
                            {
                                string txdName = txd + "." + textureExt;
                                PackEntry txdEntry = packFile.FindEntry(txdName, true);

                                if (txdEntry != null)
                                {
                                    archetypeSizes.PhysicalTexture += (UInt64)txdEntry.PhysicalSize;
                                    archetypeSizes.VirtualTexture += (UInt64)txdEntry.VirtualSize;
                                }
                            }
                            archetypeSizesByName.Add(archetype.Name,archetypeSizes);
                        }
                    }
                }

                // Rows are written by iterating validEntities, separately from the per-section
                // size loop above.
                foreach (KeyValuePair<IMapArchetype, List<IEntity>> entry in validEntities)
                {
                    if (entry.Key != null && entry.Value != null)
                    {
                        ArchetypeSizes entryData;
                        // A missing name leaves entryData at its default, so all six size columns
                        // print 0.
                        archetypeSizesByName.TryGetValue(entry.Key.Name, out entryData);
                        foreach (IEntity entity in entry.Value)
                        {
                            // For an entity whose parent is a room, the section comes from the
                            // room's parent archetype. That archetype is cast to IMapArchetype, so
                            // any other archetype type throws InvalidCastException.
                            IMapSection parentSection = entity.Parent as IMapSection;
                            if (parentSection == null)
                            {
                                IRoom room = entity.Parent as IRoom;
                                if (room != null)
                                {
                                    IArchetype entityArch = room.ParentArchetype;
                                    if (entityArch != null)
                                    {
                                        parentSection = ((IMapArchetype)entityArch).ParentSection;
                                    }
                                }
                            }

                            // A missing link in the section, area and grandparent chain prints n/a
                            // for that column and every column after it in the chain.
                            IMapArea parentArea = parentSection != null ? parentSection.ParentArea : null;

                            IMapArea grandparentArea = parentArea != null ? parentArea.ParentArea : null;

                            string entryString = String.Format("{0},{1},{2},{3},", entity.Name, parentSection != null ? parentSection.Name : "n/a", parentArea != null ? parentArea.Name : "n/a", grandparentArea != null ? grandparentArea.Name : "n/a");
                            // Coordinates here and the LOD distance below are formatted with the
                            // current culture.
                            entryString += String.Format("{0},{1},{2},", entity.Position.X, entity.Position.Y, entity.Position.Z);
                            entryString += String.Format("{0},", entry.Key.Name);
                            // Totals are plain sums: virtual geometry 1000 and virtual txd 500
                            // give 1500.
                            entryString += String.Format("{0},{1},{2},", entryData.VirtualGeometry, entryData.VirtualTexture, entryData.VirtualGeometry + entryData.VirtualTexture);
                            entryString += String.Format("{0},{1},{2},", entryData.PhysicalGeometry, entryData.PhysicalTexture, entryData.PhysicalGeometry + entryData.PhysicalTexture);
                            entryString += String.Format("{0}",entity.LodDistance);
                            writer.WriteLine(entryString);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the content tree from the map node for the section to its first output, a map zip,
        /// then to that zip's first output, a processed zip. It returns null if a link is missing
        /// or of another type. The first node is cast directly, so a node of another type there
        /// throws InvalidCastException.
        /// </summary>
        private string GetProcessedRpfPath(LORVIVIO.Base.ConfigParser.ConfigGameView gv, string name)
        {
            ContentNodeMap contentTreeNode = (ContentNodeMap)gv.Content.Root.FindAll(name, "map").FirstOrDefault();
            if (contentTreeNode == null)
            {
                return null;
            }

            ContentNodeMapZip mapZipTreeNode = contentTreeNode.Outputs.FirstOrDefault() as ContentNodeMapZip;
            if (mapZipTreeNode == null)
            {
                return null;
            }

            ContentNodeMapProcessedZip procTreeNode = mapZipTreeNode.Outputs.FirstOrDefault() as ContentNodeMapProcessedZip;
            if (procTreeNode == null)
            {
                return null;
            }

            string curPath = procTreeNode.Filename;
            if (curPath == null)
            {
                return null;
            }

            // Changes the extension to .rpf, makes the path absolute, then swaps the processed
            // folder for the ps3 build folder, so <ProcessedDir>\x\sec.zip becomes
            // <BuildDir>\ps3\x\sec.rpf. The replace is case-sensitive, so a path whose folder
            // differs in case from ProcessedDir is returned unchanged.
            curPath = System.IO.Path.ChangeExtension(curPath, ".rpf");
            curPath = System.IO.Path.GetFullPath(curPath);
            return curPath.Replace(gv.ProcessedDir, System.IO.Path.Combine(gv.BuildDir, "ps3"));
        }
        #endregion
    }
}
