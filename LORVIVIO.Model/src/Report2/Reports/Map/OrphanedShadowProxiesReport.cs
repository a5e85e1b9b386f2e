/*
 * Builds a CSV listing every entity whose archetype has shadow proxies, across all map sections of
 * a level, along with its location and the packed size of its archetype's geometry and texture
 * dictionaries. GenerationTask runs two steps in order: EnsureDataLoaded loads archetype and
 * entity stats for each section, then GenerateReport groups the qualifying entities by archetype
 * and hands them to WriteCsvFile. WriteCsvData opens each section's packfile in the PS3 build
 * folder once, sums the entry sizes per archetype, and writes one row per entity. Both steps need
 * a DynamicLevelReportContext and return without doing anything when given another context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Report;
using LORVIVIO.ManagedRage;
using LORVIVIO.Platform;

namespace LORVIVIO.Model.Report2.Reports.Map
{
    /// <summary>
    /// Produces the report through CSVReport, which supplies the output Filename, and plugs into
    /// level reports through IDynamicLevelReport.
    /// </summary>
    public class OrphanedShadowProxiesReport : CSVReport, IDynamicLevelReport
    {
        #region Properties
        private const string Name = "Orphaned Reflection & Shadow Proxies";
        private const string Description = "Exports a csv report that lists the orphaned objects that are setup as shadow or reflection proxies";
        #endregion // Properties

        #region Fields
        /// <summary>
        /// Cached composite task, created the first time GenerationTask is read.
        /// </summary>
        private LORVIVIO.Base.Tasks.ITask _generationTask;
        #endregion // Fields

        #region Constructor(s)
        public OrphanedShadowProxiesReport()
            : base(Name, Description)
        {
        }
        #endregion // Constructor(s)

        #region IReport implementation
        /// <summary>
        /// Gets the task that loads the data and generates the report.
        /// </summary>
        public LORVIVIO.Base.Tasks.ITask GenerationTask
        {
            get
            {
                // The task is built only once, so every caller gets the same instance. Its
                // subtasks run in the order they are added, which means loading finishes before
                // generation starts.
                if (_generationTask == null)
                {
                    CompositeTask task = new CompositeTask("Generate Report");
                    task.AddSubTask(new ActionTask("Loading data", EnsureDataLoaded));
                    task.AddSubTask(new ActionTask("Generating report", GenerateReport));
                    _generationTask = task;
                }
                return _generationTask;
            }
        }

        public IEnumerable<StreamableStat> RequiredStats
        {
            // No stats are requested through this property; EnsureDataLoaded loads the stats this
            // report needs itself.
            get { return null; }
        }
        #endregion // IReport implementation

        #region Methods
        /// <summary>
        /// Ensures the data required to run this report is loaded.
        /// </summary>
        private void EnsureDataLoaded(LORVIVIO.Base.Tasks.ITaskContext context, IProgress<TaskProgress> progress)
        {
            // A context of any other type ends the step quietly, and GenerateReport makes the same
            // check. Neither step reports progress in that case.
            DynamicLevelReportContext loadContext = context as DynamicLevelReportContext;
            if (loadContext == null)
            {
                return;
            }

            IMapHierarchy hierarchy = loadContext.Level.MapHierarchy;
            if (hierarchy == null || hierarchy.AllSections == null)
            {
                return;
            }

            List<IMapSection> sections = hierarchy.AllSections.ToList();
            // Each section advances progress by an equal share. For example, 4 sections give 0.25
            // each. With zero sections the float division gives infinity, but the loop never runs,
            // so that value is never reported.
            float step = 1.0f / sections.Count;

            string loadingMessage = "Loading {0}";
            foreach (IMapSection section in sections)
            {
                // Cancellation is checked before each section, so a cancelled run stops between
                // section loads by throwing.
                context.Token.ThrowIfCancellationRequested();

                string message = String.Format(loadingMessage, section.Name);
                progress.Report(new TaskProgress(step, true, message));

                // Requests the archetype and entity stats, which GenerateReport later reads
                // through section.Archetypes and archetype.Entities.
                section.LoadStats(new List<StreamableStat>() 
                {
                     StreamableMapSectionStat.Archetypes,
                     StreamableMapSectionStat.Entities
                });
            }
        }

        private void GenerateReport(LORVIVIO.Base.Tasks.ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicLevelReportContext loadContext = context as DynamicLevelReportContext;
            if (loadContext == null)
            {
                return;
            }

            IMapHierarchy hierarchy = loadContext.Level.MapHierarchy;
            if (hierarchy == null || hierarchy.AllSections == null)
            {
                return;
            }
            
            // Maps each archetype that has shadow proxies to its non-null entities. An archetype
            // gets a key only once its first non-null entity is found, so an archetype with no
            // entities never appears.
            Dictionary<IMapArchetype, List<IEntity>> validEntities = new Dictionary<IMapArchetype, List<IEntity>>();
            try
            {
                List<IMapSection> sections = hierarchy.AllSections.ToList();
                float step = 1.0f / sections.Count;

                string processingMessage = "Processing {0}";
                foreach (IMapSection section in sections)
                {
                    context.Token.ThrowIfCancellationRequested();

                    string message = String.Format(processingMessage, section.Name);
                    progress.Report(new TaskProgress(step, true, message));

                    // Sections with no archetype list are skipped, and the same goes for
                    // archetypes with no entity list below.
                    if (section == null || section.Archetypes == null)
                    {
                        continue;
                    }

                    foreach (IMapArchetype archetype in section.Archetypes)
                    {
                        if (archetype == null || archetype.Entities == null)
                        {
                            continue;
                        }

                        // This flag is the only filter on archetypes; every non-null entity of a
                        // flagged archetype becomes a row.
                        if (!archetype.HasShadowProxies)
                        {
                            continue;
                        }

                        foreach (IEntity entity in archetype.Entities)
                        {
                            if (entity == null)
                            {
                                continue;
                            }

                            List<IEntity> entities = null;
                            // The list for an archetype is created on its first entity and then
                            // reused for the rest of its entities.
                            if (!validEntities.TryGetValue(archetype, out entities))
                            {
                                entities = new List<IEntity>();
                                validEntities.Add(archetype, entities);
                            }
                            entities.Add(entity);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during the scan, cancellation included, is written to the trace and
                // rethrown with its stack intact, so no CSV is written.
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                throw;
            }

            // The file is written only after every section has been scanned.
            WriteCsvFile(validEntities, loadContext.GameView, loadContext.Level.Name);
        }

        private void WriteCsvFile
        (
            Dictionary<IMapArchetype, List<IEntity>> validEntities,
            ConfigGameView gv,
            string levelName
        )
        {
            // Opening the writer on Filename creates the file or overwrites an existing one.
            using (StreamWriter writer = new StreamWriter(this.Filename))
            {
                // The header has 16 columns. Each row written by WriteCsvData has the same count:
                // 4 location fields, 3 coordinates, the archetype name, 3 virtual sizes, 3
                // physical sizes, the LOD distance and the HD flag.
                writer.WriteLine("Entity Name,Section,Parent Area,Grandparent Area,X,Y,Z,Archetype Name,Virtual PS3 Geomerty Size,Virtual PS3 txd Size,Total Virtual PS3 Size,Physical PS3 Geomerty Size,Physical PS3 txd Size,Total Physical PS3 Size,Lod Distance,Is Orphaned HD");
                WriteCsvData(writer, validEntities, gv, levelName);
            }
        }

        private void WriteCsvData
        (
            StreamWriter writer,
            Dictionary<IMapArchetype, List<IEntity>> validEntities,
            ConfigGameView gv,
            string levelName
        )
        {
            // Archetypes are grouped by their parent section so each section's packfile is loaded
            // only once, however many of its archetypes qualify.
            Dictionary<IMapSection, List<IMapArchetype>> sectionArchetypes = new Dictionary<IMapSection, List<IMapArchetype>>();
            foreach (KeyValuePair<IMapArchetype, List<IEntity>> kvp in validEntities)
            {
                List<IMapArchetype> archetypes = null;
                if (!sectionArchetypes.TryGetValue(kvp.Key.ParentSection, out archetypes))
                {
                    archetypes = new List<IMapArchetype>();
                    sectionArchetypes.Add(kvp.Key.ParentSection, archetypes);
                }
                archetypes.Add(kvp.Key);
            }

            Dictionary<string, ArchetypeSizes> archetypeSizes = new Dictionary<string, ArchetypeSizes>();
            // Extensions are built from the PS3 ragebuilder character, matching the archive
            // path below, which points at the ps3 build folder. Entry lookups depend on these two
            // agreeing.
            char platformExtension = PlatformUtils.PlatformRagebuilderCharacter(Platform.Platform.PS3);
            // The platform extension patterns use '?' as a placeholder, which is filled with the
            // PS3 ragebuilder character to form the actual packfile entry extensions.
            string drawableExtension = FileTypeUtils.GetPlatformExtension(FileType.Drawable).Replace('?', platformExtension);
            string fragmentExtension = FileTypeUtils.GetPlatformExtension(FileType.Fragment).Replace('?', platformExtension);
            string txdExtension = FileTypeUtils.GetPlatformExtension(FileType.TextureDictionary).Replace('?', platformExtension);
            foreach (KeyValuePair<IMapSection, List<IMapArchetype>> sec in sectionArchetypes)
            {
                string sectionName = sec.Key.Name;
                string processedRpfPath = this.GetProcessedRpfPath(gv, sectionName);

                // When a section has no resolvable path or its file does not exist, none of its
                // archetypes get an entry in archetypeSizes. Their rows then show zero sizes.
                if (processedRpfPath == null || !File.Exists(processedRpfPath))
                {
                    continue;
                }

                Packfile rpfFile = new Packfile();
                rpfFile.Load(processedRpfPath);

                foreach (IMapArchetype archetype in sec.Value)
                {
                    ArchetypeSizes sizes = new ArchetypeSizes();

                    // The geometry entry name is the archetype name, a dot, and then the fragment
                    // extension for fragment archetypes or the drawable extension for all others.
                    string geoLookupName = archetype.Name + ".";
                    if (archetype is IFragmentArchetype)
                    {
                        geoLookupName += fragmentExtension;
                    }
                    else
                    {
                        geoLookupName += drawableExtension;
                    }

                    PackEntry geoFileEntry = rpfFile.FindEntry(geoLookupName, true);
                    if (geoFileEntry != null)
                    {
                        // The geometry sizes are set only when the entry exists; otherwise they
                        // stay at the struct's zero defaults.
                        sizes.PhysicalGeometry = (UInt64)geoFileEntry.PhysicalSize;
                        sizes.VirtualGeometry = (UInt64)geoFileEntry.VirtualSize;
                    }

                    // Texture sizes are summed over every texture dictionary named in
                    // TxdExportSizes, and dictionaries missing from the packfile add nothing. For
                    // example, dictionaries with physical sizes 100 and 50 give PhysicalTexture
                    // 150.
                    foreach (string txdName in archetype.TxdExportSizes.Keys)
                    {
                        string txdLookupName = txdName + "." + txdExtension;
                        PackEntry txdFileEntry = rpfFile.FindEntry(txdLookupName, true);
                        if (txdFileEntry != null)
                        {
                            sizes.PhysicalTexture += (UInt64)txdFileEntry.PhysicalSize;
                            sizes.VirtualTexture += (UInt64)txdFileEntry.VirtualSize;
                        }
                    }

                    // The sizes are keyed by archetype name rather than by archetype object.
                    // Dictionary.Add throws if a second archetype with the same name is added,
                    // even from another section.
                    archetypeSizes.Add(archetype.Name, sizes);
                }
            }

            foreach (KeyValuePair<IMapArchetype, List<IEntity>> kvp in validEntities)
            {
                if (kvp.Key == null || kvp.Value == null)
                {
                    continue;
                }

                ArchetypeSizes sizes;
                // When no sizes were recorded for the name, TryGetValue leaves sizes at its
                // default, so every size column prints 0.
                archetypeSizes.TryGetValue(kvp.Key.Name, out sizes);

                foreach (IEntity entity in kvp.Value)
                {
                    // An entity placed directly in a section uses that section. An entity inside a
                    // room falls back to the section of the room's parent archetype. Otherwise the
                    // section and both area columns print n/a.
                    IMapSection section = entity.Parent as IMapSection;
                    if (section == null)
                    {
                        IRoom room = (entity.Parent as IRoom);
                        if (room != null && room.ParentArchetype != null)
                        {
                            section = room.ParentArchetype.ParentSection;
                        }
                    }

                    IMapArea area = (section != null ? section.ParentArea : null);
                    IMapArea gParentArea = (area != null ? area.ParentArea : null);

                    string csvString = String.Format("{0},{1},{2},{3},",
                        entity.Name,
                        (section != null ? section.Name : "n/a"),
                        (area != null ? area.Name : "n/a"),
                        (gParentArea != null ? gParentArea.Name : "n/a"));

                    csvString += String.Format("{0},{1},{2},",
                        entity.Position.X,
                        entity.Position.Y,
                        entity.Position.Z);

                    csvString += String.Format("{0},", kvp.Key.Name);

                    // Each total is the sum of its two columns. For example, virtual geometry 2048
                    // and virtual texture 1024 give a total of 3072.
                    csvString += String.Format("{0},{1},{2},",
                        sizes.VirtualGeometry,
                        sizes.VirtualTexture,
                        sizes.VirtualGeometry + sizes.VirtualTexture);

                    csvString += String.Format("{0},{1},{2},",
                        sizes.PhysicalGeometry,
                        sizes.PhysicalTexture,
                        sizes.PhysicalGeometry + sizes.PhysicalTexture);

                    // The last column is True only when the entity's LOD level is HD.
                    csvString += String.Format("{0},{1}",
                        entity.LodDistance,
                        (entity.LodLevel == LodLevel.HD ? "True" : "False"));
                    writer.WriteLine(csvString);
                }
            }
        }

        /// <summary>
        /// Walks the content tree from the first map node with this name, through its first output
        /// as a zip node, to that node's first output as a processed zip node. It returns null as
        /// soon as any link is missing or has the wrong type.
        /// </summary>
        private string GetProcessedRpfPath(ConfigGameView gv, string name)
        {
            ContentNodeMap sectionNode = (ContentNodeMap)gv.Content.Root.FindAll(name, "map").FirstOrDefault();
            if (sectionNode == null)
            {
                return null;
            }

            ContentNodeMapZip zipNode = sectionNode.Outputs.FirstOrDefault() as ContentNodeMapZip;
            if (zipNode == null)
            {
                return null;
            }

            ContentNodeMapProcessedZip procZipNode = zipNode.Outputs.FirstOrDefault() as ContentNodeMapProcessedZip;
            if (procZipNode == null)
            {
                return null;
            }

            string zipFilename = procZipNode.Filename;
            if (zipFilename == null)
            {
                return null;
            }
            // The processed zip path is given an .rpf extension and made absolute, so that the
            // processed directory prefix can be matched by plain string replacement.
            zipFilename = Path.ChangeExtension(zipFilename, ".rpf");
            zipFilename = Path.GetFullPath(zipFilename);

            // The case-sensitive Replace swaps the processed directory for the ps3 folder under
            // the build directory. When ProcessedDir does not appear in the path, the path is
            // returned unchanged.
            return zipFilename.Replace(gv.ProcessedDir, Path.Combine(gv.BuildDir, "ps3"));
        }
        #endregion // Methods

        #region Archetype Size Structure
        /// <summary>
        /// Holds the summed byte sizes for one archetype. Its default value has every size at zero,
        /// which is what rows print when no packfile entry was found.
        /// </summary>
        private struct ArchetypeSizes
        {
            public ulong VirtualGeometry { get; set; }
            public ulong VirtualTexture { get; set; }
            public ulong PhysicalGeometry { get; set; }
            public ulong PhysicalTexture { get; set; }
        }
        #endregion // Archetype Size Structure
    }
} // LORVIVIO.Model.Report2.Reports.Map namespace
