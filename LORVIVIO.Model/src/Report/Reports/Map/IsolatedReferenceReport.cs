/*
 * Builds a CSV of map entities that were not found within range of another exterior entity of the
 * same archetype, along with PS3 packfile sizes for that archetype. GenerationTask runs
 * EnsureDataLoaded to stream archetype and entity stats into every section, then GenerateReport,
 * which calls GenerateIsolatedReferenceReport. That method pairs entities whose padded LOD spheres
 * overlap, keeps the unpaired ones per archetype, and passes them to WriteCsvFile. WriteCsvData
 * groups the archetypes by section and opens each section's processed RPF, located by
 * GetProcessedRpfPath, once to total geometry and texture sizes. It then writes one row per kept
 * entity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Platform;

namespace LORVIVIO.Model.Report.Reports.Map
{
    public class IsolatedReferenceReport : CSVReport, IDynamicLevelReport
    {
        #region Constants
        private const string c_name = "Isolated Reference Report";
        private const string c_description = "Generate and display a isolated reference report.";
        #endregion // Constants

        #region Fields
        /// <summary>
        /// Cached by GenerationTask, so the composite task is built on first access and the same
        /// instance is returned afterwards.
        /// </summary>
        private ITask m_task;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Gets the task that is used to generate the report.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                // The loading step is added first, with weight 50, because generation reads the
                // Archetypes and Entities stats it streams in. Both lambdas cast the context to
                // DynamicLevelReportContext, so any other context type fails with
                // InvalidCastException.
                if (m_task == null)
                {
                    CompositeTask mainTask = new CompositeTask("Generate Report");
                    mainTask.AddSubTask(
                        new ActionTask("Loading data",
                            (context, progress) => EnsureDataLoaded((DynamicLevelReportContext)context, progress)),
                        50);
                    mainTask.AddSubTask(
                        new ActionTask("Generating report",
                            (context, progress) => GenerateReport((DynamicLevelReportContext)context, progress)));
                    m_task = mainTask;
                }
                return m_task;
            }
        }

        /// <summary>
        /// Gets or sets the required statistics that this report needs in order to run
        /// correctly.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            get { return null; }
        }
        #endregion // Properties

        #region Structure
        /// <summary>
        /// Per-archetype sizes read from packfile entries. Geometry comes from one entry, and
        /// texture is summed over every texture dictionary the archetype exports. Totals are added
        /// at write time, and a default instance, with all sizes zero, stands for an archetype
        /// whose sizes were never found.
        /// </summary>
        private struct ArchetypeSizes
        {
            public ulong VirtualGeometry { get; set; }

            public ulong VirtualTexture { get; set; }

            public ulong PhysicalGeometry { get; set; }

            public ulong PhysicalTexture { get; set; }
        }
        #endregion //Structure

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="IsolatedReferenceReport" /> class.
        /// </summary>
        public IsolatedReferenceReport()
            : base(c_name, c_description)
        {            
        }
        #endregion // Constructor

        #region Methods

        private void EnsureDataLoaded(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            IMapHierarchy hierarchy = context.Level.MapHierarchy;
            if (hierarchy != null)
            {
                // Each section gets an equal share of progress; for example, four sections report
                // 0.25 each. Cancellation is checked before each section, so a cancel stops
                // loading between sections rather than partway through one.
                float reportStepValue = 1.0f / hierarchy.AllSections.Count();
                foreach (IMapSection section in hierarchy.AllSections)
                {
                    context.Token.ThrowIfCancellationRequested();
                    string loadingMessage = String.Format("Loading {0}", section.Name);
                    progress.Report(new TaskProgress(reportStepValue, true, loadingMessage));
                    section.LoadStats(new List<StreamableStat>()
                        {
                            StreamableMapSectionStat.Archetypes,
                            StreamableMapSectionStat.Entities,                             
                        });
                }
            }
        }

        /// <summary>
        /// Runs the report generation.
        /// </summary>
        private void GenerateReport(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            // The progress reporter is not passed on, so generation reports no progress of its
            // own.
            GenerateIsolatedReferenceReport(context.Level, context.GameView);
        }

        //store a map of map archetypes to lists of entities that use the archetype within the range to ensure isolated reference
        public void GenerateIsolatedReferenceReport(ILevel level, ConfigGameView gv)
        {
            //Get the section container
            IMapHierarchy hierarchy = level.MapHierarchy;

            // With no hierarchy or no section list, the method returns without writing any file,
            // not even a header.
            if ((hierarchy == null) || (hierarchy.AllSections == null))
            {
                return;
            }

            //radius to add on to the lod distance value
            float r = 20.0f;
           
            //dictionary to store the lists that we find and store once we parse the data
            Dictionary<IMapArchetype, List<IEntity>> validEntities = new Dictionary<IMapArchetype, List<IEntity>>();
            try
            {
                //Filter out sections that export entities
                List<IMapSection> sectionsList = hierarchy.AllSections.Where(item => !item.ExportEntities).ToList();
                
                foreach (IMapSection exSection in sectionsList)
                {
                    //check the section, [should] make sure we don't get any null references
                    if (exSection != null
                        && exSection.NonInteriorArchetypes != null)
                    {
                        foreach (IMapArchetype currentArchetype in exSection.NonInteriorArchetypes)
                        {                            
                            //Check the archetype, stop null references
                            if (currentArchetype != null
                                && currentArchetype.ExteriorEntities != null)
                            {
                                //We should get to the list and start to isolate locations
                                HashSet<IEntity> checkedEntities = new HashSet<IEntity>();

                                // Copied to a list for index access. Because j starts at i + 1,
                                // each unordered pair is tested at most once.
                                List<IEntity> workingList = currentArchetype.ExteriorEntities.ToList();
                                for (int i = 0; i < workingList.Count; i++)
                                {
                                    IEntity currentEntity = workingList[i];
                                    float r1 = currentEntity.LodDistance + r;
                                    Vector3f point1 = currentEntity.Position;
                                    // An entity already paired with an earlier one skips its own
                                    // comparisons against later entries.
                                    if (!checkedEntities.Contains(currentEntity))
                                    {
                                        // for each other entity, compare the distances
                                        for (int j = i + 1; j < workingList.Count; j++)
                                        {
                                            IEntity otherEntity = workingList[j];

                                            //Get the distance from this entity to the other entity
                                            float r2 = otherEntity.LodDistance + r;
                                            Vector3f point2 = otherEntity.Position;

                                            //get difference vectors
                                            float rsq = (r1 * r1) + (2.0f * r1 * r2) + (r2 * r2);
                                            float dx = point2.X - point1.X;
                                            float dy = point2.Y - point1.Y;
                                            float dz = point2.Z - point1.Z;
                                            float distsq = dx * dx + dy * dy + dz * dz;

                                            //check for distance criteria
                                            if (distsq <= rsq)
                                            {
                                                //the entities are in range, add the entities to the list
                                                checkedEntities.Add(currentEntity);
                                                checkedEntities.Add(otherEntity);
                                            }
                                        }
                                    }
                                }

                                //Get the entities
                                List<IEntity> entityList = null;

                                // Every archetype visited gets an entry, even when all its
                                // entities are paired and the list stays empty. An archetype
                                // reached again through another section appends to its existing
                                // list.
                                if (!validEntities.TryGetValue(currentArchetype, out entityList))
                                {
                                    //No entities have been added for this archetype yet, create the list
                                    entityList = new List<IEntity>();
                                    validEntities.Add(currentArchetype, entityList);
                                }
                                // Except yields the distinct exterior entities that were never
                                // paired with another.
                                entityList.AddRange(currentArchetype.ExteriorEntities.Except(checkedEntities));                                
                            }
                        }
                    }
                }                
                //Now that we have out list we should be good to go and export the data to a csv file
            }
            catch
            {
                // Any exception stops the scan and is rethrown, so no file is written from
                // partial results.
                Trace.Write("fdsfadsafd");
                throw;
            }
            // Runs only when the scan completes, so a file is always produced then, possibly with
            // a header only.
            WriteCsvFile(validEntities, gv, level.Name);
        }
       
        #endregion // Methods
        
        #region File Writing

        /// <summary>
        /// Creates or overwrites the file at this.Filename and writes the header before any data
        /// row.
        /// </summary>
        private void WriteCsvFile(Dictionary<IMapArchetype, List<IEntity>> validEntities, ConfigGameView gv, string levelName)
        {
            using (StreamWriter writer = new StreamWriter(this.Filename))
            {
                writer.WriteLine("Entity Name,Section,Parent Area,Grandparent Area,X,Y,Z,Archetype Name,Virtual PS3 Geomerty Size,Virtual PS3 txd Size,Total Virtual PS3 Size,Physical PS3 Geomerty Size,Physical PS3 txd Size,Total Physical PS3 Size,PriorityLod Distance,Is Orphaned HD");
                WriteCsvData(writer, validEntities, gv, levelName);
            }
        }

        private void WriteCsvData(StreamWriter writer, Dictionary<IMapArchetype, List<IEntity>> validEntities, ConfigGameView gv, string levelName)
        {
            // Group the archetypes by the section they belong to
            Dictionary<IMapSection, List<IMapArchetype>> sectionMap = new Dictionary<IMapSection, List<IMapArchetype>>();
            foreach (KeyValuePair<IMapArchetype, List<IEntity>> item in validEntities)
            {
                List<IMapArchetype> archs = null;
                if (!sectionMap.TryGetValue(item.Key.ParentSection, out archs))
                {
                    archs = new List<IMapArchetype>();
                    sectionMap.Add(item.Key.ParentSection, archs);
                }

                archs.Add(item.Key);
            }
                                    
            // Open the compiled section packfiles to harvest the size information from them
            Dictionary<string, ArchetypeSizes> archetypeSizesMap = new Dictionary<string, ArchetypeSizes>();

            // Each extension template has its '?' replaced by the PS3 platform character, so the
            // lookups below match PS3 packfile entry names.
            char platformRageBuilderCharacter = PlatformUtils.PlatformRagebuilderCharacter(Platform.Platform.PS3);
            String geometryFilenameExt = FileTypeUtils.GetPlatformExtension(FileType.ZipArchive).Replace('?', platformRageBuilderCharacter);
            String geometryFilenameFragmentExt = FileTypeUtils.GetPlatformExtension(FileType.Fragment).Replace('?', platformRageBuilderCharacter);
            String txdFilenameExt = FileTypeUtils.GetPlatformExtension(FileType.TextureDictionary).Replace('?', platformRageBuilderCharacter);
            foreach (KeyValuePair<IMapSection, List<IMapArchetype>> item in sectionMap)
            {
                String sectionName = item.Key.Name;
                String processedRpfFilename = GetProcessedRpfPath(gv, sectionName);

                // A section with no processed RPF path, or whose file does not exist, is skipped,
                // and its archetypes keep zero sizes.
                if (processedRpfFilename != null && System.IO.File.Exists(processedRpfFilename))
                {
                    LORVIVIO.ManagedRage.Packfile pf = new LORVIVIO.ManagedRage.Packfile();
                    pf.Load(processedRpfFilename);

                    // Iterate over the archetypes to find the sizes of the assets they include
                    foreach (IMapArchetype archetype in item.Value)
                    {
                        // Sizes are cached by archetype name, so the first archetype with a given
                        // name decides the sizes for every row that uses that name.
                        if (!archetypeSizesMap.ContainsKey(archetype.Name))
                        {
                            ArchetypeSizes archetypeSizes = new ArchetypeSizes();
                            String geometryFilename = archetype.Name + ".";
                            // Fragment archetypes are looked up under the fragment extension; all
                            // other archetypes use the zip archive extension.
                            if (archetype is IFragmentArchetype)
                            {
                                // Load the .frag
                                geometryFilename += geometryFilenameFragmentExt;
                            }
                            else
                            {
                                // Load the .idr.zip or .icd.zip
                                geometryFilename += geometryFilenameExt;
                            }

                            LORVIVIO.ManagedRage.PackEntry geometryEntry = pf.FindEntry(geometryFilename, true);
                            // A missing geometry entry leaves both geometry sizes at zero.
                            if (geometryEntry != null)
                            {
                                archetypeSizes.PhysicalGeometry = (UInt64)geometryEntry.PhysicalSize;
                                archetypeSizes.VirtualGeometry = (UInt64)geometryEntry.VirtualSize;
                            }

                            // Load the .itd.zips
                            foreach (String txdName in archetype.TxdExportSizes.Keys)
                            {
                                String textureFilename = txdName + "." + txdFilenameExt;
                                LORVIVIO.ManagedRage.PackEntry textureEntry = pf.FindEntry(textureFilename, true);

                                if (textureEntry != null)
                                {
                                    archetypeSizes.PhysicalTexture += (UInt64)textureEntry.PhysicalSize;
                                    archetypeSizes.VirtualTexture += (UInt64)textureEntry.VirtualSize;
                                }
                            }
                            archetypeSizesMap.Add(archetype.Name, archetypeSizes);
                        }
                    }
                }
            }

            // Rows are written per archetype in the dictionary's enumeration order, skipping any
            // pair with a null key or null list.
            foreach (KeyValuePair<IMapArchetype, List<IEntity>> item in validEntities)
            {
                if ((item.Key != null) && (item.Value != null))
                {
                    ArchetypeSizes archetypeSizes;
                    // On a miss, the out value is the default struct, so every size column prints
                    // 0.
                    archetypeSizesMap.TryGetValue(item.Key.Name, out archetypeSizes);

                    foreach (IEntity entity in item.Value)
                    {
                        // The entity's section is its direct parent when that parent is a map
                        // section. Otherwise it is the section of the archetype owning the room
                        // the entity is parented to. If neither resolves, the section and area
                        // columns print n/a.
                        IMapSection mapSection = entity.Parent as IMapSection;
                        if (mapSection == null)
                        {
                            // If the parent is null it may be directly parented to a room
                            IRoom room = entity.Parent as IRoom;
                            if (room != null)
                            {
                                if (room.ParentArchetype != null)
                                {
                                    mapSection = room.ParentArchetype.ParentSection;
                                }
                            }
                        }

                        // areaOne is the section's parent area and areaTwo is that area's parent,
                        // giving the Parent Area and Grandparent Area columns.
                        IMapArea areaOne = (mapSection != null ? mapSection.ParentArea : null);
                        IMapArea areaTwo = (areaOne != null ? areaOne.ParentArea : null);
                        String firstPart = String.Format("{0},{1},{2},{3},",
                                              entity.Name,
                                              mapSection != null ? mapSection.Name : "n/a",
                                              areaOne != null ? areaOne.Name : "n/a",
                                              areaTwo != null ? areaTwo.Name : "n/a");
                        firstPart += String.Format("{0},{1},{2},", entity.Position.X, entity.Position.Y, entity.Position.Z);
                        firstPart += String.Format("{0},", item.Key.Name);
                        // Each total is geometry plus texture; for example, 4096 virtual geometry
                        // and 8192 virtual texture give 12288.
                        firstPart += String.Format("{0},{1},{2},", archetypeSizes.VirtualGeometry, archetypeSizes.VirtualTexture, archetypeSizes.VirtualGeometry + archetypeSizes.VirtualTexture);
                        firstPart += String.Format("{0},{1},{2},", archetypeSizes.PhysicalGeometry, archetypeSizes.PhysicalTexture, archetypeSizes.PhysicalGeometry + archetypeSizes.PhysicalTexture);
                        // The row ends with the priority level, the LOD distance, and True only
                        // when the entity's LodLevel is OrphanHD.
                        firstPart += String.Format("{0},{1},{2}", entity.PriorityLevel, entity.LodDistance, entity.LodLevel == LodLevel.OrphanHD ? "True" : "False");
                        writer.WriteLine(firstPart);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the content tree from the first map node named after the section, through its
        /// first output (expected to be the map zip), to that zip's first output (expected to be
        /// the processed zip). Any missing or differently typed link returns null.
        /// </summary>
        private String GetProcessedRpfPath(ConfigGameView gv, String name)
        {
            ContentNodeMap map = (ContentNodeMap)gv.Content.Root.FindAll(name, "map").FirstOrDefault();
            if (map == null)
            {
                return null;
            }

            ContentNodeMapZip mapZip = map.Outputs.FirstOrDefault() as ContentNodeMapZip;
            if (mapZip == null)
            {
                return null;
            }

            ContentNodeMapProcessedZip mapProcessedZip = mapZip.Outputs.FirstOrDefault() as ContentNodeMapProcessedZip;
            if (mapProcessedZip == null)
            {
                return null;
            }

            String filename = mapProcessedZip.Filename;
            if (filename == null)
            {
                return null;
            }

            // The processed zip path becomes an absolute .rpf path. Then the ProcessedDir text is
            // replaced with the build directory's ps3 subfolder, using case-sensitive matching. If
            // ProcessedDir does not occur in the path, the path is returned unchanged.
            filename = System.IO.Path.ChangeExtension(filename, ".rpf");
            filename = System.IO.Path.GetFullPath(filename);
            return filename.Replace(gv.ProcessedDir, System.IO.Path.Combine(gv.BuildDir, "ps3"));
        }
        #endregion // File Writing
    }
}
