/*
 * Finds archetypes whose shadow-mesh proxy sits at a different position or rotation from the
 * archetype's single entity, and writes them to a CSV. GenerationTask runs EnsureDataLoaded, which
 * loads archetype and entity stats for every section of the level. It then runs GenerateReport,
 * which walks those sections, collects offset entities into a dictionary keyed by archetype, and
 * hands that dictionary to WriteCsvFile and WriteCsvData. Both steps return without doing anything
 * when the context is not a DynamicLevelReportContext or the level has no hierarchy or section
 * list. GenerateReport reads the stats the loading step brought in, so the two steps must run in
 * that order.
 */
using System;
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
using LORVIVIO.Platform;
using LORVIVIO.SceneXml;

namespace LORVIVIO.Model.Report2.Reports.Map
{
    /// <summary>
    /// Report that lists all of the shadow proxies which are offset to their drawable hierarchy 
    /// root mesh.
    /// </summary>
    public class OffsetProxiesReport : CSVReport, IDynamicLevelReport
    {
        #region Constants

        private const String Name = "Offset Reflection & Shadow Proxies";
        private const String Description =
            "Exports a csv report that lists the shadow proxies which have a pivot offset to " +
            "their drawable hierarchy root mesh.";

        #endregion // Constants

        #region Fields

        /// <summary>
        /// Private field for the <see cref="GenerationTask"/> property.
        /// </summary>
        private ITask _generationTask;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Returns the task that is used to generate this report.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                // Built once and cached, so every read returns the same two-step composite task.
                if (_generationTask == null)
                {
                    ActionTask loadingTask = new ActionTask(
                        "Loading data", 
                        this.EnsureDataLoaded);
                    ActionTask generateReportTask = new ActionTask(
                        "Generating report",
                        this.GenerateReport);

                    CompositeTask generationTask = new CompositeTask("Generate Report");
                    generationTask.AddSubTask(loadingTask);
                    generationTask.AddSubTask(generateReportTask);

                    _generationTask = generationTask;
                }

                return _generationTask;
            }
        }

        #region Fields Requiring Full Included Data

        /// <summary>
        /// Required statistics for the report.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            // Returns null. The Archetypes and Entities stats this report reads are loaded section
            // by section in EnsureDataLoaded instead.
            get { return null; }
        }

        #endregion // Fields Requiring Full Included Data

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="OffsetProxiesReport"/> class.
        /// </summary>
        public OffsetProxiesReport()
            : base(Name, Description)
        {
        }

        #endregion // Constructor

        #region ITask Delegates

        /// <summary>
        /// Ensures that the required data is loaded before generating the report.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="progress"></param>
        private void EnsureDataLoaded(ITaskContext context, IProgress<TaskProgress> progress)
        {
            // The delegate receives the general ITaskContext, so a context of any other type makes
            // this step a no-op rather than throwing.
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

            List<IMapSection> allSections = hierarchy.AllSections.ToList();
            // Each section reports 1 divided by the section count. With 8 sections, each report
            // carries 0.125.
            float progressDiff = 1.0f / allSections.Count;
            String progressFormat = "Loading {0}";
            String progressMessage = "";

            foreach (IMapSection section in allSections)
            {
                context.Token.ThrowIfCancellationRequested();
                progressMessage = String.Format(progressFormat, section.Name);
                progress.Report(new TaskProgress(progressDiff, true, progressMessage));
                // Loads the two stats behind the section.Archetypes and archetype.Entities
                // collections that GenerateReport walks.
                section.LoadStats(new List<StreamableStat>() { StreamableMapSectionStat.Archetypes, StreamableMapSectionStat.Entities });
            }
        }

        /// <summary>
        /// Generates the report and dumps it out to a csv file.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="progress"></param>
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

            // Maps each archetype to its offset entities. An archetype gets a key only once at
            // least one of its entities is found to be offset.
            Dictionary<IMapArchetype, List<IEntity>> offsetEntities = 
                new Dictionary<IMapArchetype, List<IEntity>>();
            // Any failure or cancellation during analysis is traced and rethrown, so no csv is
            // written from partial results.
            try
            {
                #region Data Analysis
                List<IMapSection> allSections = hierarchy.AllSections.ToList();
                float progressDiff = 1.0f / allSections.Count;
                String progressFormat = "Processing {0}";
                String progressMessage = "";

                foreach (IMapSection section in allSections)
                {
                    context.Token.ThrowIfCancellationRequested();
                    progressMessage = String.Format(progressFormat, section.Name);
                    progress.Report(new TaskProgress(progressDiff, true, progressMessage));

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

                        // Only archetypes flagged as having shadow proxies and carrying a
                        // "ShadowMesh" scene link are checked. The proxy transform is taken from
                        // that link's parent node.
                        if (archetype.HasShadowProxies)
                        {
                            if (archetype.SceneLinks.ContainsKey("ShadowMesh"))
                            {
                                // An archetype with more than one entity is traced and skipped
                                // entirely, so at most one entity per archetype is ever compared
                                // against the proxy.
                                if (archetype.Entities.Count > 1)
                                {
                                    Trace.Write(archetype.Name + " has a shadow proxy but multiple entities defined: " + String.Join(",", archetype.Entities));
                                    continue;
                                }

                                Matrix34f archetypeTransform = archetype.SceneLinks["ShadowMesh"].Parent.NodeTransform;

                                foreach (IEntity entity in archetype.Entities)
                                {
                                    if (entity == null)
                                    {
                                        continue;
                                    }

                                    // The distance is the Euclidean gap between the entity
                                    // position and the proxy translation. An entity at (10,0,0)
                                    // with a proxy at (10,0,0.005) gives 0.005, which is under the
                                    // 0.01 threshold. A proxy at (10,0,0.02) gives 0.02, so the
                                    // entity counts as offset.
                                    double dist = (entity.Position - archetypeTransform.Translation).Magnitude();
                                    // Multiplying the proxy transform by the inverse of the entity
                                    // transform gives the identity rotation when both share one
                                    // orientation, so IsIdentity below tests whether the rotations
                                    // match.
                                    Quaternionf rotDiff = new Quaternionf(archetypeTransform * entity.Transform.Inverse());
                                    // An entity is skipped only when both position and rotation
                                    // match. A difference in either one records the entity.
                                    if (dist < 0.01 && rotDiff.IsIdentity())
                                    {
                                        continue;
                                    }

                                    List<IEntity> entCol = null;
                                    // On an archetype's first offset entity, its list is created
                                    // and stored. Later entities are appended to that same list.
                                    if (!offsetEntities.TryGetValue(archetype, out entCol))
                                    {
                                        entCol = new List<IEntity>();
                                        offsetEntities.Add(archetype, entCol);
                                    }

                                    entCol.Add(entity);
                                }
                            }
                        }
                    }
                }
                #endregion // Data Analysis
            }
            catch ( Exception ex )
            {
                Trace.Write("Error occured during data anlysis: " + ex.StackTrace);
                throw;
            }

            WriteCsvFile(offsetEntities, levelContext.GameView, levelContext.Level.Name);
        }


        #endregion // ITask Delegates

        #region CVS Helpers

        /// <summary>
        /// Writes the csv file directly into the report output folder.
        /// </summary>
        /// <param name="offsetEntities"></param>
        /// <param name="gv"></param>
        /// <param name="levelName"></param>
        private void WriteCsvFile(Dictionary<IMapArchetype, List<IEntity>> offsetEntities, ConfigGameView gv, string levelName)
        {
            using (StreamWriter writer = new StreamWriter(Filename))
            {
                // Columns are separated by a comma followed by a tab. The extra commas after each
                // position and rotation heading reserve cells for the X, Y, Z and X, Y, Z, W
                // values, so the data lines up under the headings.
                writer.WriteLine("Archetype Name,\tEntity Name,\tSection,\tProxy Name,\tEntity Position,,,\tProxy Position,,,\tEntity Rotation,,,,\tProxy Rotation,,,,");
                 
                 WriteCsvData(writer, offsetEntities, gv, levelName);
            }
        }

        /// <summary>
        /// Writes all of the offset entities into the csv file.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="offsetEntities"></param>
        /// <param name="gv"></param>
        /// <param name="levelName"></param>
        private void WriteCsvData(StreamWriter writer, Dictionary<IMapArchetype, List<IEntity>> offsetEntities, ConfigGameView gv, string levelName)
        {
            Dictionary<string, ArchetypeSizes> doneRpfFiles = new Dictionary<string, ArchetypeSizes>();

            // In each platform extension template, the '?' is replaced by the PS3 platform
            // character.
            char platformChar = PlatformUtils.PlatformRagebuilderCharacter(LORVIVIO.Platform.Platform.PS3);
            String vgmExt = FileTypeUtils.GetPlatformExtension(FileType.Drawable).Replace('?', platformChar);
            String vgmTexExt = FileTypeUtils.GetPlatformExtension(FileType.TextureDictionary).Replace('?', platformChar);
            String pgmTexExt = FileTypeUtils.GetPlatformExtension(FileType.TextureDictionary).Replace('?', platformChar);

            foreach (KeyValuePair<IMapArchetype, List<IEntity>> item in offsetEntities)
            {
                if (item.Key == null || item.Value == null)
                {
                    continue;
                }

                IMapArchetype archetype = item.Key;
                // The proxy position and rotation come from the same "ShadowMesh" parent node that
                // GenerateReport compared against, so the written values match what was tested.
                // Every archetype in the dictionary passed that link check, so the lookup finds
                // the link.
                TargetObjectDef shadowMesh = item.Key.SceneLinks["ShadowMesh"].Parent;
                Vector3f archetypeTrans = shadowMesh.NodeTransform.Translation;
                Quaternionf archetypeRot = new Quaternionf(archetype.SceneLinks["ShadowMesh"].Parent.NodeTransform);

                foreach (IEntity ent in item.Value)
                {
                    // The section is taken from the entity's parent. For an entity inside a room,
                    // it falls back to the section of the room's parent archetype, and the row
                    // shows "n/a" when neither resolves.
                    IMapSection sec = ent.Parent as IMapSection;
                    if (sec == null)
                    {
                        var room = ent.Parent as IRoom;
                        if (room != null)
                        {
                            IMapArchetype mayParentArch = room.ParentArchetype;
                            if (mayParentArch != null)
                            {
                                sec = mayParentArch.ParentSection;
                            }
                        }
                    }

                    // Each row carries 18 values in this order: archetype, entity, section and
                    // proxy names; entity then proxy X, Y, Z positions; entity then proxy X, Y, Z,
                    // W rotations. This matches the header layout.
                    string line = String.Format("{0},\t{1},\t{2},\t" + 
                        "{3},\t{4},{5},{6},\t{7},{8},{9},\t" +
                        "{10},{11},{12},{13},\t{14},{15},{16},{17}",
                        archetype.Name, ent.Name, sec == null ? "n/a" : sec.Name,
                        shadowMesh.Name, ent.Position.X, ent.Position.Y, ent.Position.Z, archetypeTrans.X, archetypeTrans.Y, archetypeTrans.Z,
                        ent.Rotation.X, ent.Rotation.Y, ent.Rotation.Z, ent.Rotation.W, archetypeRot.X, archetypeRot.Y, archetypeRot.Z, archetypeRot.W);
                    writer.WriteLine(line);
                }
            }
        }

        #endregion // CSV Helpers

        #region Private Helpers

        /// <summary>
        /// Returns the processed rpf path in the ps3 build folder for the named map, or null if it can't be found.
        /// </summary>
        /// <param name="gv"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private string GetProcessedRpfPath(ConfigGameView gv, String name)
        {
            // Takes the first content node found for name and "map". No match gives null, while a
            // match that is not a ContentNodeMap makes the direct cast throw InvalidCastException.
            ContentNodeMap outputMap = (ContentNodeMap)gv.Content.Root.FindAll(name, "map").FirstOrDefault();
            if (outputMap == null)
            {
                return null;
            }

            // Each step follows only the first output. A missing output, or one of a different
            // type, ends the walk with null.
            ContentNodeMapZip rpfNode = outputMap.Outputs.FirstOrDefault() as ContentNodeMapZip;
            if (rpfNode == null)
            {
                return null;
            }

            ContentNodeMapProcessedZip processRpfNode = rpfNode.Outputs.FirstOrDefault() as ContentNodeMapProcessedZip;
            if (processRpfNode == null)
            {
                return null;
            }

            string filepath = processRpfNode.Filename;
            if (filepath == null)
            {
                return null;
            }

            filepath = Path.ChangeExtension(filepath, ".rpf");
            filepath = Path.GetFullPath(filepath);
            // The processed root is swapped for the build folder's ps3 subfolder by plain string
            // replacement. With ProcessedDir "X:\processed" and BuildDir "X:\build", the path
            // "X:\processed\a\b.zip" becomes "X:\build\ps3\a\b.rpf". Replace is case-sensitive, so
            // a root written with different casing is left unchanged.
            return filepath.Replace(gv.ProcessedDir, Path.Combine(gv.BuildDir, "ps3"));
        }

        #endregion // Private Helpers

        #region Private Structs

        /// <summary>
        /// Internal structure that contains all the required file size per archetype.
        /// </summary>
        private struct ArchetypeSizes
        {
            #region Properties

            public ulong VirtualGeometry
            {
                get;
                set;
            }

            public ulong VirtualTexture
            {
                get;
                set;
            }

            public ulong PhysicalGeometry
            {
                get;
                set;
            }

            public ulong PhysicalTexture
            {
                get;
                set;
            }

            #endregion // Properties
        } // End of ArchetypeSizes struct

        #endregion // Private Structs
    } // End of OffsetProxiesReport class
} // End of LORVIVIO.Model.Report2.Reports.Map namespace
