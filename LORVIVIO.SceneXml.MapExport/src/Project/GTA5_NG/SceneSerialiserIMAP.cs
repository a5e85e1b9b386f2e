/*
 * Turns one or more exported scenes into IMAP map-data XML files and into the manifest entries
 * that describe them. Process must run first. It calls ProcessScenes, which sorts each scene
 * object into the static container, the three scene-streamed containers, named IMAP group
 * containers or per-interior containers, then links LOD parents and children. Process then splits
 * the streamed containers with a quad tree and gives them ITYP dependencies. Serialise writes
 * every container through Write, which builds one CMapData element per container with the AsC*
 * helpers, and WriteManifestData emits IMAPGroup, IMAPDependency and IMAPDependency2 elements from
 * the same containers. When occlusion data was found, Process and Serialise both stop after the
 * occlusion step and write only occlusion IMAPs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security;
using System.Text;
using System.Xml.Linq;
using System.Threading.Tasks;
using LORVIVIO.Configuration;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Serialization;
using LORVIVIO.Metadata.Util;
using LORVIVIO.ManagedRage;
using LORVIVIO.Platform;
using LORVIVIO.SceneXml.MapExport.Algorithm;
using LORVIVIO.SceneXml.MapExport.Util;
using LORVIVIO.SceneXml.MapExport.Occlusion;
using LORVIVIO.SceneXml.MapExport.Framework.Collections;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Algorithm;
using LORVIVIO.SceneXml.MapExport.Framework;
using LORVIVIO.Model.Map.SceneOverride;
using LORVIVIO.Model.Common;
using System.Diagnostics;
using IMAPContainer = LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections.IMAPContainer;
using ITYPContainer = LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections.ITYPContainer;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG
{
    /// <summary>
    /// Project-level IMAP serialiser that uses IMAPContainer as its container type.
    /// StaticContainer, the streamed containers, OcclusionContainer and the scene walk are
    /// inherited. This class overrides the per-scene and per-object steps, the naming and linking
    /// after the walk, and all XML output.
    /// </summary>
    public class SceneSerialiserIMAP : Framework.SceneSerialiserIMAP<IMAPContainer>
    {
        #region Constants
        /// <summary>
        /// Map section version (MAP_MAJOR_VER and MAP_MINOR_VER); which must
        /// match RMC data tool; yet is allowed to be different to build.
        /// This IMAP_VERSION line is the single-point in the source to change
        /// it for all exported IMAP data (i.e. for all tools).
        /// </summary>
        /// <see cref="CMapData::SERIALISER_VERSION"/>
        /// <see cref="CMapTypesContents::MAP_MAJOR_VER"/>
        /// <see cref="CMapTypesContents::MAP_MINOR_VER"/>
        protected const int IMAP_VERSION = 2;

        /// <summary>
        /// Standard .NET format specifier for a full date with short time; it is used only for the
        /// block export time written by AsCBlockDesc.
        /// </summary>
        protected const string DATETIME_FORMAT = "f";
        protected const string HREF_DUPE_LOD_HIERARCHIES = 
            "https://wiki.example/wiki/index.php/Map_Export_Errors#Object_has_LOD_Children_and_Container_LODs_Defined";
        protected const string HREF_INVALID_CONTAINER =
            "https://wiki.example/wiki/index.php/Map_Export_Errors#Invalid_Container_LOD";
        /// <summary>
        /// Help link quoted in the warning that AsManifestIMAPDependency logs when an interior
        /// entity is neither embedded, an internal reference nor a reference object.
        /// </summary>
        protected const string HREF_INVALID_INTERIOR_ENTITY =
            "https://wiki.example/wiki/index.php/Map_Export_Errors#Invalid_Interior_Entity";
        /// <summary>
        /// Help link quoted in the AsCMapData error for an entity that has a LOD parent but no
        /// resolved parent Entity, so no parent index can be computed.
        /// </summary>
        protected const string HREF_EMPTY_PARENT_ENTITY =
           "https://wiki.example/wiki/index.php/Map_Export_Errors#IMAP_Empty_Parent_Entity";
        /// <summary>
        /// Help link quoted in the AsManifestIMAPDependency warning when the interior file name
        /// resolves to null or empty.
        /// </summary>
        private const string HREF_INTERIOR_NOT_FOUND_ENTITY =
           "https://wiki.example/wiki/index.php/Map_Export_Errors#Interior_File_.27name.27_could_not_be_found";

        /// <summary>
        /// Maximum number of entities per IMAP group; for performance.
        /// </summary>
        protected const int MAX_ENTITIES_PER_IMAP_GROUP = 1000;

        /// <summary>
        /// Extension definition door prefix.
        /// </summary>
        protected const string EXTENSION_DEF_DOOR_PREFIX = "D_";
        #endregion // Constants

        #region Member Data

        /// <summary>
        /// IMAP parent container.
        /// </summary>
        protected Dictionary<String, IMAPGroupContainer> GroupContainers;

        /// <summary>
        /// IMAP parent container.
        /// </summary>
        protected Dictionary<String, IMAPContainer> InteriorContainerMap;

        /// <summary>
        /// IMAP interior streaming only container.
        /// </summary>
        private List<IMAPContainer> manualStreamInteriorIMAPs_ = new List<IMAPContainer>();
        #endregion // Member Data

        #region Member Data

        /// <summary>
        /// IMAP container splitting algorithm.
        /// </summary>
        private IIMAPSplitAlgorithm<IMAPContainer> m_splitAlgorithm;

        /// <summary>
        /// Static ITYP container.
        /// </summary>
        private ITYPContainer itypContainer_;

        /// <summary>
        /// Streamed ITYP container.
        /// </summary>
        private ITYPContainer itypStreamedContainer_;

        /// <summary>
        /// Shared serialiser used by the static CEntityDef helper.
        /// </summary>
        private static SceneSerialiserIMAP ms_ImapSerialiser;
        #endregion // Member Data

        #region Constructor(s)
        
        /// <summary>
        /// Constructor; specifying target directory.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="scenes"></param>
        /// <param name="itypContainer"></param>
        /// <param name="itypStreamedContainer"></param>
        /// <param name="imapStreamDir"></param>
        /// <param name="builddir"></param>
        /// <param name="interiorNameMap"></param>
        /// <param name="nonSerialisedTimeCycleTypes"></param>
        ///
        public SceneSerialiserIMAP(IBranch branch, Scene[] scenes,
            ITYPContainer itypContainer, ITYPContainer itypStreamedContainer, string imapStreamDir, string builddir,
            InteriorContainerNameMap interiorNameMap, string[] nonSerialisedTimeCycleTypes)
            : base(branch, scenes, imapStreamDir, builddir, interiorNameMap, nonSerialisedTimeCycleTypes)
        {
            // Either ITYP container may be null. Process checks both for null and for a zero
            // archetype count before adding any dependency on them, so a null here only means
            // fewer dependencies.
            itypContainer_ = itypContainer;
            itypStreamedContainer_ = itypStreamedContainer;

            // Reset creates GroupContainers and InteriorContainerMap. Neither is initialised where
            // it is declared, so without this call the first ProcessSceneObject that touches a
            // group or an interior would hit a null dictionary.
            Reset();
        }


        /// <summary>
        /// Minimal instance with no scenes, empty directories and no ITYP containers. It exists so
        /// the static _AsCEntityDef helper can reach the instance XML methods, and its ITYP fields
        /// stay null.
        /// </summary>
        private SceneSerialiserIMAP(IBranch branch)
            : base(branch, new Scene[0], String.Empty, String.Empty, new InteriorContainerNameMap(), new string[0])
        {
            Reset();
        }
        #endregion  // Constructor(s)

        #region Controller Methods
        
        /// <summary>
        /// Process LORVIVIO.SceneXml.Scene into IMAP data structures.
        /// </summary>
        /// <param name="pathname"></param>
        /// <returns></returns>
        ///
        public override bool
        Process(String pathname)
        {
            // Logs the list of input scenes first, so every later message in the log can be traced
            // back to the files that fed this run.
            LORVIVIO.Base.Logging.Log.Log__Message("Starting IMAP processing:");
            LORVIVIO.Base.Logging.Log.Log__Message("\tScenes ({0}):", Scenes.Length);
            foreach (Scene scene in Scenes)
            {
                LORVIVIO.Base.Logging.Log.Log__Message("\t\t{0}", scene.Filename);
            }

            // Takes the bare file name. For example, a pathname ending in 'foo.xml' gives 'foo',
            // which becomes the static container name after AppendMapPrefixIfRequired and the stem
            // of every split container name below.
            string mapName = Path.GetFileNameWithoutExtension(pathname);
            StaticContainer.Name = MapAsset.AppendMapPrefixIfRequired(Branch.Project, mapName);
            // The static container is its own parent, so AsCMapData resolves the LOD parent
            // indices of its entities inside itself. The split containers below point at it
            // instead.
            StaticContainer.Parent = StaticContainer;

            // Process the scene structures and collate into IMAP container(s).
            ProcessScenes(Scenes);

            // Sort the static entities so they are streamed in per building, not per LOD.
            StaticContainer.Entities.Sort();

            // If occlusion data is provided, we only export that for certain map datasets.
            // Otherwise we'd quickly go over the 2MB limit on IMAP data.
            if (OcclusionContainer.HasData)
            {
                // This early return skips the splitting and the ITYP dependencies, so the split
                // lists are never filled. Serialise makes the same HasData check and writes only
                // occlusion IMAPs, so it never reads those lists.
                LORVIVIO.Base.Logging.Log.Log__Message("Processed occlusion data. Skipping any other data.");
                return (true);
            }

            // IMAP split algorithm.
            String streamedMapName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, String.Format("{0}_strm", mapName));
            // A new quad-tree splitter is created for each run. The same instance splits all three
            // streamed sets, each under its own name suffix (_strm, _long, _critical) and stream
            // mode. The boolean argument is true only for the long set.
            m_splitAlgorithm = new IMAPSplitQuadTree();
            // Fills StreamedContainers from SceneStreamedContainer. It must come before the parent
            // assignment loops below, which walk the output lists.
            m_splitAlgorithm.Split(streamedMapName,
                SceneStreamedContainer, out StreamedContainers, false, Entity.StreamModeType.Streamed);
            // Stem for the long set: 'foo' becomes 'foo_long' before the map prefix step.
            String longMapName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, String.Format("{0}_long", mapName));
            // Add cargens that do not have a container to the SceneStreamedLongContainer
            foreach (CarGen cargen in SceneStreamedContainer.CarGens)
            {
                // Car generators in SceneStreamedContainer that report no container are added to
                // the long set before that set is split, so they reach a _long IMAP. Nothing here
                // removes them from the streamed set's list.
                if (!cargen.HasContainer)
                {
                    SceneStreamedLongContainer.AddCarGen(cargen);
                }
            }
            // Splits the long set, now including those car generators, into
            // StreamedLongContainers. It must follow the loop above or those car generators would
            // be missed.
            m_splitAlgorithm.Split(longMapName,
                SceneStreamedLongContainer, out StreamedLongContainers, true, Entity.StreamModeType.StreamedLong);
            String criticalMapName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, String.Format("{0}_critical", mapName));
            // The critical set is split last. Its split does not depend on the two before it.
            m_splitAlgorithm.Split(criticalMapName,
                SceneStreamedCriticalContainer, out StreamedCriticalContainers, false, Entity.StreamModeType.StreamedCritical);

            // Set container parents for split staticed containers
            foreach (IMAPContainer container in this.StreamedContainers)
            {
                // Every split container of all three kinds takes the static container as its
                // parent, so AsCMapData resolves the LOD parent indices of their entities by
                // position among the static entities.
                container.Parent = StaticContainer;
            }
            foreach (IMAPContainer container in this.StreamedLongContainers)
            {
                container.Parent = StaticContainer;
            }
            foreach (IMAPContainer container in this.StreamedCriticalContainers)
            {
                container.Parent = StaticContainer;
            }

            #region ITYP Streamed Dependencies

            // The static ITYP becomes a dependency of the static container whenever it holds any
            // archetype, without checking which entities actually use it.
            if (itypContainer_ != null && itypContainer_.ArchetypeCount > 0)
            {
                AddContainerDependency(StaticContainer, itypContainer_);
            }
            // Streamed ITYP dependencies go only to split containers that hold at least one entity
            // whose object is not a reference. A container holding only references, or an empty
            // one, gets none.
            if (itypStreamedContainer_ != null && itypStreamedContainer_.ArchetypeCount > 0)
            {
                foreach (var container in StreamedContainers)
                {
                    bool contains = container.Entities.Any(e => !e.Object.IsRefObject());
                    if (contains)
                    {
                        AddContainerDependency(container, itypStreamedContainer_);
                    }
                }
                foreach (var container in StreamedLongContainers)
                {
                    bool contains = container.Entities.Any(e => !e.Object.IsRefObject());
                    if (contains)
                    {
                        AddContainerDependency(container, itypStreamedContainer_);
                    }
                }
                foreach (var container in StreamedCriticalContainers)
                {
                    bool contains = container.Entities.Any(e => !e.Object.IsRefObject());
                    if (contains)
                    {
                        AddContainerDependency(container, itypStreamedContainer_);
                    }
                }
            }

            // Handle IMAP groups.
            foreach (IMAPGroupContainer group in GroupContainers.Values)
            {
                // Group containers follow the same rule. Each part depends on an ITYP only when it
                // has a non-reference entity and that ITYP exists with archetypes. StaticSLOD and
                // Static use the static ITYP, and Streamed uses the streamed one.
                bool containsStreamSLOD = group.StaticSLOD.Entities.Any(e => !e.Object.IsRefObject());
                bool containsStatic = group.Static.Entities.Any(e => !e.Object.IsRefObject());
                bool containsStreamed = group.Streamed.Entities.Any(e => !e.Object.IsRefObject());

                if (containsStreamSLOD && itypContainer_ != null && itypContainer_.ArchetypeCount > 0)
                {
                    AddContainerDependency(group.StaticSLOD, itypContainer_);
                }

                if (containsStatic && itypContainer_ != null && itypContainer_.ArchetypeCount > 0)
                {
                    AddContainerDependency(group.Static, itypContainer_);
                }

                if (containsStreamed && itypStreamedContainer_ != null && itypStreamedContainer_.ArchetypeCount > 0)
                {
                    AddContainerDependency(group.Streamed, itypStreamedContainer_);
                }
            }

            #endregion // ITYP Streamed Dependencies

            // Both return paths report true. Problems found during processing are logged rather
            // than returned.
            return (true);
        }

        /// <summary>
        /// Convenience overload that records the ITYP container's name as the dependency.
        /// </summary>
        private void AddContainerDependency(IMAPContainer container, ITYPContainer itypContainer)
        {
            AddContainerDependency(container, itypContainer.Name);
        }

        /// <summary>
        /// Records the dependency by name only. This is why callers can depend on IMAPs or ITYPs
        /// that this run never builds, as ProcessSceneObject does with interior IMAP names.
        /// </summary>
        private void AddContainerDependency(IMAPContainer container, String itypName)
        {
            container.AddDependency(itypName);
        }

        /// <summary>
        /// Serialize IMAP data structures to XML file(s).
        /// </summary>
        /// <param name="pathname"></param>
        /// <returns></returns>
        ///
        public override bool
        Serialise(String pathname)
        {
            // Serialise must follow Process, which fills every container written here and, on the
            // normal path, produces the split lists.
            LORVIVIO.Base.Logging.Log.Log__Message("Starting IMAP serialisation:");

            // When occlusion data exists, this branch writes only occlusion IMAPs and returns,
            // matching the early exit in Process. The caller's pathname is not written at all on
            // this path.
            if (OcclusionContainer.HasData)
            {
                // Placeholders gathered in ProcessSceneObject are resolved against the scenes
                // first. DataSize is read only after this step.
                OcclusionContainer.TranslatePlaceholders(Scenes);
                // A zero size after translation means no occluder produced data. The run then
                // fails instead of writing empty occlusion IMAPs.
                if (OcclusionContainer.DataSize == 0)
                {
                    Log.Log__ErrorCtx(StaticContainer.Name, "Occluders within {0} does not have any data within it.  Occluders may not have exported correctly.", StaticContainer.Name);
                    return (false);
                }

                // Occlusion has to be in the region directory as its streamed is
                // and region only.
                Node[] nodes = OcclusionContainer.Split(maxOcclusionNodeDataSize_);
                // Node counter used for the name suffix. It is formatted with '00', so nodes are
                // named '<static>_00', '<static>_01' and so on; index 100 would give '_100'.
                uint i = 0;
                foreach (Node node in nodes)
                {
                    string nodeName = String.Format("{0}_{1}", StaticContainer.Name, i.ToString("00"));
                    // Each occlusion node gets a fresh container holding only that node. Its
                    // entity box and streaming box both start from the node's world bounds.
                    var container = new IMAPContainer(nodeName);
                                                
                    container.OcclusionNode = node;
                    container.EntityBoundingBox.Expand(node.WorldBoundingBox);
                    container.StreamingBoundingBox.Expand(node.WorldBoundingBox);
                    // The optional override box, set in ProcessSceneObject from a
                    // streaming-extents object, widens only the streaming box and never the entity
                    // box.
                    if (OcclusionContainer.StreamingExtentsOverride != null)
                    {
                        container.StreamingBoundingBox.Expand(OcclusionContainer.StreamingExtentsOverride);
                    }
                    // Occlusion IMAPs go to the stream directory alongside the other streamed
                    // IMAPs, named after the node.
                    String nodeFilename = Path.Combine(IMAPStreamDirectory, nodeName + ".imap");
                    Write(nodeFilename, container);
                    ++i;
                }

                // Serialise the Group small data Occluders into container;
                // each will be small; and as the IMAP is only loaded through
                // the CInteriorProxy checks on group activation/deactivation
                // we don't need to remove them as the data will be loaded
                // after any CVerifiedMapTypes memory consumer is reloaded.
                var imapOccOnlyNode = OcclusionContainer.GetIMAPGroupNodes();
                // Group occluder nodes come as pairs of name and node. Each one is written under
                // its own name with no index suffix.
                foreach (var occNode in imapOccOnlyNode)
                {
                    string nodeName = occNode.Item1;
                    var container = new IMAPContainer(nodeName);

                    // Unlike the region nodes above, these containers carry the manual-stream-only
                    // flag. Their bounds are set up the same way.
                    container.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
                    container.OcclusionNode = occNode.Item2;
                    container.EntityBoundingBox.Expand(occNode.Item2.WorldBoundingBox);
                    container.StreamingBoundingBox.Expand(occNode.Item2.WorldBoundingBox);
                    if (OcclusionContainer.StreamingExtentsOverride != null)
                    {
                        container.StreamingBoundingBox.Expand(OcclusionContainer.StreamingExtentsOverride);
                    }
                    string nodeFilename = Path.Combine(IMAPStreamDirectory, nodeName + ".imap");
                    Write(nodeFilename, container);
                }
                // The occlusion path ends here, so no static, split, interior or group IMAP is
                // written in the same run.
                return (true);
            }

            // Normal path: the static container is written to the caller's pathname itself, and
            // every other container goes to IMAPStreamDirectory.
            Write(pathname, StaticContainer);

            // The index restarts at 0 for each of the three kinds. For a pathname ending in
            // 'foo.xml' the files are foo_strm_0.imap and foo_strm_1.imap, then foo_long_0.imap,
            // then foo_critical_0.imap.
            int streamedIndex = 0;
            foreach (IMAPContainer container in this.StreamedContainers)
            {
                string containerFilename = Path.Combine(IMAPStreamDirectory,
                    Path.GetFileNameWithoutExtension(pathname)) + string.Format("_strm_{0}.imap", streamedIndex++);
                Write(containerFilename, container);
            }
            streamedIndex = 0;
            foreach (IMAPContainer container in this.StreamedLongContainers)
            {
                string containerFilename = Path.Combine(IMAPStreamDirectory,
                    Path.GetFileNameWithoutExtension(pathname)) + string.Format("_long_{0}.imap", streamedIndex++);
                Write(containerFilename, container);
            }
            streamedIndex = 0;
            foreach (IMAPContainer container in this.StreamedCriticalContainers)
            {
                string containerFilename = Path.Combine(IMAPStreamDirectory,
                    Path.GetFileNameWithoutExtension(pathname)) + string.Format("_critical_{0}.imap", streamedIndex++);
                Write(containerFilename, container);
            }

            foreach (KeyValuePair<String, IMAPContainer> kvp in InteriorContainerMap)
            {
                string containerFilename = null;
                if (IsManualStreamInteriorIMAP(kvp.Value))
                {
                    containerFilename = kvp.Key + ".imap";
                }
                else
                {
                    containerFilename = Path.GetFileNameWithoutExtension(pathname) + "_" + kvp.Key + ".imap";
                }
                string containerPathname = Path.Combine(IMAPStreamDirectory, containerFilename);
                Write(containerPathname, kvp.Value);
            }
            foreach (IMAPGroupContainer group in GroupContainers.Values)
            {
                // For a DLC build, the group name goes through AppendMapPrefixIfRequired only when
                // none of the group's parts or interiors holds a new DLC object. Groups with new
                // content keep the name they were stored under, which ProcessSceneObject may
                // already have prefixed.
                string groupName = group.Name;
                bool newStaticSLOD = group.StaticSLOD.Entities.Any(e => e.Object.IsNewDLCObject());
                bool newStatic = group.Static.Entities.Any(e => e.Object.IsNewDLCObject());
                bool newStreamed = group.Streamed.Entities.Any(e => e.Object.IsNewDLCObject());
                bool newInterior = group.InteriorContainerMap.Any(c => c.Value.Entities.Any(e => e.Object.IsNewDLCObject()));
                if (IsDLC && !newStaticSLOD && !newStatic && !newStreamed && !newInterior)
                {
                    groupName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, groupName);
                }

                // The _slod file is written only when there are SLOD entities. Otherwise Static
                // becomes its own parent, so AsCMapData resolves the LOD parent indices of its
                // entities within Static.
                if (group.StaticSLOD.Entities.Count > 0)
                {
                    string groupFilename = Path.Combine(IMAPStreamDirectory, string.Format("{0}_slod.imap", groupName));
                    // Sorting right before Write matters because AsCMapData computes LOD parent
                    // indices by position in the parent container. StaticSLOD and Static are
                    // sorted and written here, before Streamed is written further down.
                    group.StaticSLOD.Entities.Sort();

                    Write(groupFilename, group.StaticSLOD);
                }
                else
                {
                    group.Static.Parent = group.Static;
                }

                // The same pattern one level down: the _lod file is written only when Static has
                // entities, and otherwise Streamed becomes its own parent.
                if (group.Static.Entities.Count > 0)
                {
                    string groupFilename = Path.Combine(IMAPStreamDirectory, string.Format("{0}_lod.imap", groupName));
                    group.Static.Entities.Sort();

                    Write(groupFilename, group.Static);
                }
                else
                {
                    group.Streamed.Parent = group.Streamed;
                }

                // Ensure IMAP group has some entities attached; or we'll end up with at 
                // least some level of IMAP group data duplication.
                if (group.NumEntities() == 0)
                {
                    // An empty group only warns. A group over MAX_ENTITIES_PER_IMAP_GROUP, for
                    // example one with 1001 entities, logs an error but is still written in full.
                    LORVIVIO.Base.Logging.Log.Log__WarningCtx(group.Name,
                           "IMAP Group definition {0} has no objects attached. Misspelled group name?",
                           group.Name);
                }
                else if (group.NumEntities() > MAX_ENTITIES_PER_IMAP_GROUP)
                {
                    LORVIVIO.Base.Logging.Log.Log__ErrorCtx(group.Name,
                           "IMAP Group {0} has {1} entities attached.  There should be no more than {2}. Please split up.",
                           group.Name, group.NumEntities(), MAX_ENTITIES_PER_IMAP_GROUP);
                }

                // The streamed part is written as '<group>.imap' only when it has entities. The
                // file name goes through AppendMapPrefixIfRequired again, this time with
                // this.Project.
                if (group.Streamed.Entities.Any())
                {
                    string groupFilename = Path.Combine(IMAPStreamDirectory,
                        MapAsset.AppendMapPrefixIfRequired(this.Project,
                                                           string.Format("{0}.imap", groupName)));
                    Write(groupFilename, group.Streamed);
                }

                // Each interior inside a group is written under its key, which goes through the
                // map prefix step, and the resulting '<key>.imap' goes through it again.
                foreach (KeyValuePair<String, IMAPContainer> kvp in group.InteriorContainerMap)
                {
                    string containerFilename = MapAsset.AppendMapPrefixIfRequired(Branch.Project, kvp.Key);
                    string streamFilename = MapAsset.AppendMapPrefixIfRequired(this.Project,
                                                                               string.Format("{0}.imap", containerFilename));
                    string containerPathname = Path.Combine(IMAPStreamDirectory, streamFilename);
                    Write(containerPathname, kvp.Value);
                }
            }
            // Every write above returns true, so this path reports success once all containers are
            // on disk.
            LORVIVIO.Base.Logging.Log.Log__Message("Done.");
            return (true);
        }

        /// <summary>
        /// Serialize the instance map data.
        /// </summary>
        /// <param name="instanceContainer"></param>
        /// <param name="pathname"></param>
        public void WriteInstanceMapDataContainer(IMAPContainer instanceContainer, String pathname)
        {
            // Turns on unlimited parallel entity serialisation in AsCMapData for this one write
            // and turns it off afterwards. Parallelise is static, so every instance sees the
            // change while the write runs.
            Parallelise = true;  
            // The container is kept in InstanceMapDataContainer before writing, so it stays
            // reachable from this serialiser after the call.
            InstanceMapDataContainer = instanceContainer;
            Write(pathname, InstanceMapDataContainer);
            Parallelise = false;
        }

        /// <summary>
        /// Write an empty IMAP file with CMapData.
        /// </summary>
        /// <param name="pathname"></param>
        ///
        public void
        WriteEmptyIMAPFile(String pathname)
        {
            // Writes a container as constructed by default, through the same Write path.
            // AsCMapData still adds the entity, car generator and time cycle wrapper elements, and
            // adds block and instanced data only if the container has them.
            Write(pathname, new IMAPContainer());
        }

        /// <summary>
        /// Reports the static container's name with BoundsXYZ as its entity bounds. The name is
        /// only set once Process has run.
        /// </summary>
        public MapDataInfo GetMapDataInfo()
        {
            MapDataInfo info = new MapDataInfo(StaticContainer.Name);
            info.EntityBoundingBox = BoundsXYZ;
            
            return info;
        }

        /// <summary>
        /// Add a new dependency to the Static container.
        /// </summary>
        /// <param name="depName"></param>
        public void AddStaticDependency(String depName)
        {
            // Adds the dependency to the static container only. Split, interior and group
            // containers are not touched.
            StaticContainer.AddDependency(depName);
        }

        /// <summary>
        /// Replace containers' dependency.
        /// </summary>
        /// <param name="sourceName"></param>
        /// <param name="targetName"></param>
        public void ReplaceDependency(String sourceName, String targetName)
        {
            // Renames a dependency in the static container, in every split container and in every
            // group. Containers in InteriorContainerMap are not visited.
            StaticContainer.ReplaceDependency(sourceName, targetName);
            foreach (IMAPContainer container in this.StreamedContainers)
                container.ReplaceDependency(sourceName, targetName);
            foreach (IMAPContainer container in this.StreamedLongContainers)
                container.ReplaceDependency(sourceName, targetName);
            foreach (IMAPContainer container in this.StreamedCriticalContainers)
                container.ReplaceDependency(sourceName, targetName);

            // Handle IMAP groups.
            foreach (IMAPGroupContainer group in GroupContainers.Values)
                group.ReplaceDependency(sourceName, targetName);
        }

        /// <summary>
        /// Replace dependancy for static container.
        /// </summary>
        /// <param name="sourceName"></param>
        /// <param name="targetNames"></param>
        public void ReplaceStaticDependency(String sourceName, IEnumerable<String> targetNames)
        {
            // Swaps one source name for several targets, in the static container and in each
            // group. Split streamed containers keep the source name.
            StaticContainer.ReplaceDependency(sourceName, targetNames);

            // Handle IMAP groups.
            foreach (var group in GroupContainers.Values)
            {
                group.ReplaceDependencies(sourceName, targetNames);
            }
        }

        /// <summary>
        /// Add on the dependencies from COREGAME or DLC from the objects in the SectionProcessContext.
        /// COREGAME or DLC is added depending on the scene type.
        /// </summary>
        /// <param name="archetypeToITYPMap"></param>
        public void AddDependenciesForCoreGame(IDictionary<String, String> archetypeToITYPMap)
        {
            // Walks the containers that Serialise writes, except the interiors nested inside
            // groups, and adds core-game ITYP names for each entity through the private overload.
            AddDependenciesForCoreGame(StaticContainer, archetypeToITYPMap);

            foreach (IMAPContainer container in this.StreamedContainers)
            {
                AddDependenciesForCoreGame(container, archetypeToITYPMap);
            }
            foreach (IMAPContainer container in this.StreamedLongContainers)
            {
                AddDependenciesForCoreGame(container, archetypeToITYPMap);
            }
            foreach (IMAPContainer container in this.StreamedCriticalContainers)
            {
                AddDependenciesForCoreGame(container, archetypeToITYPMap);
            }
            foreach (KeyValuePair<String, IMAPContainer> interior in InteriorContainerMap)
            {
                AddDependenciesForCoreGame(interior.Value, archetypeToITYPMap);
            }
            // Handle IMAP groups.
            foreach (IMAPGroupContainer group in GroupContainers.Values)
            {
                // All three parts of each group are walked, even empty ones; the private overload
                // simply adds nothing for a container with no entities.
                AddDependenciesForCoreGame(group.StaticSLOD, archetypeToITYPMap);
                AddDependenciesForCoreGame(group.Static, archetypeToITYPMap);
                AddDependenciesForCoreGame(group.Streamed, archetypeToITYPMap);
            }
        }

        /// <summary>
        /// Write the manifest data (IMAP groups and IMAP dependencies).
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="additionalDependencies"></param>
        /// <returns></returns>
        public override bool
        WriteManifestData(XDocument xmlDoc, IEnumerable<ManifestDependency> additionalDependencies)
        {
            // Elements are appended to the root in a fixed order: each group with that group's
            // interior dependencies, then the top-level interior dependencies, then
            // IMAPDependency2 entries, then the caller's extra entries.
            foreach (IMAPGroupContainer group in GroupContainers.Values)
            {
                // AsManifestIMAPGroup returns null for a group with no entities, so such a group
                // is left out of the manifest.
                XElement xGroup = AsManifestIMAPGroup(group);
                if (xGroup != null)
                {
                    xmlDoc.Root.Add(xGroup);
                }

                foreach (KeyValuePair<String, IMAPContainer> kvp in group.InteriorContainerMap)
                {
                    // The manifest name of a group interior is the static container name joined to
                    // its key, for example 'foo_int_a' for static 'foo' and key 'int_a'.
                    String imapName = String.Format("{0}_{1}", StaticContainer.Name, kvp.Key);
                    XElement xDependency = AsManifestIMAPDependency(imapName, kvp.Value);
                    if (xDependency != null)
                    {
                        xmlDoc.Root.Add(xDependency);
                    }
                }
            }

            foreach (KeyValuePair<String, IMAPContainer> kvp in InteriorContainerMap)
            {
                String imapName;
                // A manual-stream interior uses its bare key and any other uses '<static>_<key>'.
                // This is the same rule ProcessScenes used when renaming these containers.
                if (IsManualStreamInteriorIMAP(kvp.Value))
                {
                    imapName = kvp.Key;
                }
                else
                {
                    imapName = String.Format("{0}_{1}", StaticContainer.Name, kvp.Key);
                }
                XElement xDependency = AsManifestIMAPDependency(imapName, kvp.Value);
                if (xDependency != null)
                {
                    xmlDoc.Root.Add(xDependency);
                }
            }

            // Adds IMAPDependency2 entries for the static, split, group and interior containers
            // that have entities.
            WriteIMAPDependencyManifestData(xmlDoc);

            // Caller-supplied dependencies are optional. Each one is added only if
            // AsManifestIMAPDependency2 accepts it, meaning it is an interior or has ITYP names.
            if (additionalDependencies != null)
            {
                foreach (ManifestDependency dependency in additionalDependencies)
                {
                    XElement xDependency2 = AsManifestIMAPDependency2(dependency);
                    if (xDependency2 != null)
                    {
                        xmlDoc.Root.Add(xDependency2);
                    }
                }
            }
            // Every path returns true. Entries that cannot be built are left out rather than
            // failing the call.
            return (true);
        }

        #endregion Controller Methods

        #region Static XML Methods
        
        /// <summary>
        /// Return overriden serializable CEntityDef parent.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="parent"></param>
        /// <param name="entityIndex"></param>
        /// <returns></returns>
        ///
        public static XElement
        _AsCEntityDef(IBranch branch, Entity entity, Entity parent = null, int entityIndex = -1)
        {
            // Creates one shared serialiser from the first caller's branch. Later calls reuse that
            // instance, whatever branch they pass.
            if (ms_ImapSerialiser == null)
            {
                ms_ImapSerialiser = new SceneSerialiserIMAP(branch);
            }
            // Delegates to the instance AsCEntityDef, so the extension output matches what Write
            // produces for the same entity.
            return (ms_ImapSerialiser.AsCEntityDef(entity, parent, entityIndex));
        }

        #endregion // Static XML Methods

        #region Serialisation Methods

        /// <summary>
        /// Write a single IMAP container to an XML file.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public bool
        Write(String filename, IMAPContainer container)
        {
            // These two calls change the container itself, adding physics dictionaries for its
            // entities and checking its extents, before any XML is built.
            container.AddPhysicsDictionariesForEntities();
            container.CheckExtentsConsistency();
            // Time cycle box extents are folded in only while the streaming box is still empty,
            // for example in a container that holds only modifier boxes. A container whose
            // streaming box is already set keeps it unchanged.
            if (container.StreamingBoundingBox.IsEmpty && container.TimeCycleModifierBoxes.Length > 0)
            {
                container.IncorporateTimeCycleBoxExtents();
            }

            XDocument xmlDoc = new XDocument(new XDeclaration("1.0", "utf-8", null));

            // Header comment listing the source scenes.
            StringBuilder header = new StringBuilder();
            // The header lists every scene of this run, not only those that fed this container,
            // followed by the container's entity and car generator counts.
            header.Append("IMAP file generated from SceneXml files:\n");
            foreach (Scene scene in Scenes)
            {
                header.AppendFormat("\t\t{0}{1}", scene.Filename, Environment.NewLine);
            }
            header.AppendFormat("{0} entities, {1} cargens.", container.Entities.Count, container.CarGens.Length);
            xmlDoc.Add(new XComment(header.ToString()));

            // serialiserVersion is appended after AsCMapData has filled in everything else, so it
            // is the last child of CMapData.
            XElement xMapData = AsCMapData("CMapData", container);
            Xml.CreateElementWithValueAttribute(xMapData, "serialiserVersion", IMAP_VERSION);
            xmlDoc.Add(xMapData);
            // XDocument.Save replaces any file already at filename.
            xmlDoc.Save(filename);
            // Always true here; a failure to save surfaces as an exception from Save rather than
            // through this return value.
            return (true);
        }

        /// <summary>
        /// Return serializable CMapData XML element for an IMAP container.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        protected XElement
        AsCMapData(String name, IMAPContainer container)
        {
            // AsFwMapData builds the base element, which must already contain an 'entities' child.
            // First throws if it does not.
            XElement xMapData = AsFwMapData(name, container);
            XElement xEntities = xMapData.Elements().First(element => element.Name.LocalName == "entities");

            // The counter and the lock pair each entity's FileIndex with the position at which its
            // XML is added, even when entities finish out of order.
            int entityIndex = 0;
            object counterLock = new object();
            ParallelOptions options = new ParallelOptions();
            // -1 lets Parallel.ForEach use any number of workers, and 1 keeps it to one worker.
            // With Parallelise on, the entity order in the file can differ from the container
            // order, and FileIndex follows the file order.
            options.MaxDegreeOfParallelism = Parallelise ? -1 : 1;
            Parallel.ForEach(container.Entities, options, entity =>
            {
                // LOD parent index: an entity that is not SLOD1 uses the position of its parent
                // Entity in the parent container's list, while a SLOD1 entity gets its index from
                // InterContainerLODManager's SLOD2 lookup.
                if (entity.Object.HasLODParent())
                {
                    if (entity.Object.LODLevel != ObjectDef.LodLevel.SLOD1)
                    {
                        // A missing parent Entity is only logged. LODParentIndex keeps whatever
                        // value it already had, and the entity is still written.
                        if (entity.Parent != null)
                        {
                            entity.LODParentIndex = container.Parent.Entities.IndexOf(entity.Parent);
                        }
                        else
                        {
                            Log.Log__ErrorCtx(entity.Object.Name,
                                "[art] Entity {0} has empty parent entity; is it set to Don't Export or Don't Add to IPL? (We need its IMAP index).  For more information see {1}.",
                                entity.Object.Name, HREF_EMPTY_PARENT_ENTITY);
                        }
                    }
                    else
                    {
                        entity.LODParentIndex = InterContainerLODManager.Instance.GetSLOD2ParentIndex(entity.Object);
                    }
                }

                XElement xEntity = null;
                // Interior entities become CMloInstanceDef elements and everything else becomes
                // CEntityDef, both built outside the lock.
                if (entity is InteriorEntity)
                {
                    xEntity = AsCMloInstanceDef(entity as InteriorEntity, null);
                }
                else
                {
                    xEntity = AsCEntityDef(entity);
                }

                lock (counterLock)
                {
                    entity.FileIndex = (uint)entityIndex;
                    xEntities.Add(xEntity);
                    ++entityIndex;
                }
            });

            // Car generators, time cycle boxes and blocks are serialised one at a time after the
            // entities, each in container order. Empty lists still produce their wrapper element.
            XElement xCarGens = new XElement("carGenerators");
            foreach (CarGen cargen in container.CarGens)
            {
                xCarGens.Add(AsCCarGen(cargen));
            }
            xMapData.Add(xCarGens);

            XElement xTimeCycleModifiers = new XElement("timeCycleModifiers");
            foreach (TargetObjectDef box in container.TimeCycleModifierBoxes)
            {
                xTimeCycleModifiers.Add(AsCTimeCycleModifierBox(box));
            }
            xMapData.Add(xTimeCycleModifiers);

            // Only the first block is written, named after the container, even when several scenes
            // each added a block in ProcessScene.
            if (container.Blocks.Length > 0)
            {
                xMapData.Add(AsCBlockDesc(container.Blocks[0], container.Name));
            }

            // The instancedData element appears only when instance data was set on the container.
            if (container.InstanceEntityData != null)
            {
                xMapData.Add(AsCInstancedMapData(container.InstanceEntityData));
            }
            return (xMapData);
        }

        #endregion // Serialisation Methods

        #region Private Static Methods

        /// <summary>
        /// Reorders the entities in the instance lists so that they get added to the instance list in a more efficient order
        /// for the nextgen GPUs. The number of batches has to be divisible by the reorder value. 
        /// </summary>
        /// <param name="splitSize"></param>
        /// <param name="entityLists"></param>
        /// <returns></returns>
        private List<InstancedEntityList> ReorderInstanceLists(int splitSize, List<InstancedEntityList> entityLists)
        {
            // Interleaves each list. Entries are taken column by column with a stride of
            // splitSize, then the leftover tail is appended in order. For 10 entries and splitSize
            // 3, the new order is 0,3,6,1,4,7,2,5,8,9.
            List<InstancedEntityList> results = new List<InstancedEntityList>();

            foreach (InstancedEntityList entityList in entityLists)
            {
                InstancedEntityList orderedEntityList = new InstancedEntityList();

                // splitSize must be positive, since 0 would throw on the division and modulo.
                int numberOfColumns = entityList.Count / splitSize;
                int numberOfRemainingItems = entityList.Count % splitSize;
                for (int batchIndex = 0; batchIndex < splitSize; ++batchIndex)
                {
                    // When Count is below splitSize, numberOfColumns is 0, so this loop adds
                    // nothing and every entry arrives through the remainder loop in its original
                    // order.
                    for (int remainderIndex = 0; remainderIndex < numberOfColumns; ++remainderIndex)
                    {
                        int arrayIndex = remainderIndex * splitSize + batchIndex;

                        InstancedEntity entity = entityList[arrayIndex];
                        orderedEntityList.Add(entity);
                    }
                }

                // Stick the remainder items on the end in order
                for (int remainingItemsIndex = entityList.Count - numberOfRemainingItems; remainingItemsIndex < entityList.Count; ++remainingItemsIndex)
                {
                    InstancedEntity entity = entityList[remainingItemsIndex];
                    orderedEntityList.Add(entity);
                }

                // Process the list again to pass on the original bounding box
                orderedEntityList.Process(entityList.ArchetypeBoundingBox, entityList.LODDistance, entityList.LODFadeStartDistance,
                    entityList.LODInstFadeRange, entityList.OrientToTerrain, new Vector3f(entityList.MinScale, entityList.MaxScale,
                    entityList.RandomScale), entityList.Brightness);

                // Each reordered copy was re-processed above with the source list's bounding box,
                // LOD, fade, terrain, scale and brightness settings, so it carries the same batch
                // data. The source lists are not changed here.
                results.Add(orderedEntityList);
            }

            return results;
        }

        /// <summary>
        /// Return overriden serializable CEntityDef PARENT.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="entityIndex"></param>
        /// <returns></returns>
        /// 
        protected XElement
        AsCEntityDef(Entity entity, Entity parent = null, int entityIndex = -1)
        {
            // We call our base here as we manually always export the same
            // parent node with different type attributes.
            int ambientOcclusionMultiplier = 
                entity.Object.GetAttribute<int>(AttrNames.OBJ_AMBIENT_OCCLUSION_MULTIPLIER, AttrDefaults.OBJ_AMBIENT_OCCLUSION_MULTIPLIER);
            // All four values are read before the base element is built. Each one falls back to
            // its AttrDefaults value when the object lacks the attribute.
            int artificialAmbientOcclusion =
                entity.Object.GetAttribute<int>(AttrNames.OBJ_ARTIFICIAL_AMBIENT_OCCLUSION_MULTIPLIER, AttrDefaults.OBJ_ARTIFICIAL_AMBIENT_OCCLUSION_MULTIPLIER);
            int tintValue = entity.Object.GetAttribute<int>(AttrNames.OBJ_TINT, AttrDefaults.OBJ_TINT);
            int lightGroup = entity.Object.GetAttribute<int>(AttrNames.OBJ_LIGHT_GROUP, AttrDefaults.OBJ_LIGHT_GROUP);

            // The base builds the entity body and its type attribute is set to CEntityDef here.
            // AsCMloInstanceDef overwrites it again for interiors.
            XElement xEntityDef = AsFwEntityDef(entity, parent, entityIndex);
            xEntityDef.SetAttributeValue("type", "CEntityDef");
            Xml.CreateElementWithValueAttribute(xEntityDef, "ambientOcclusionMultiplier", ambientOcclusionMultiplier);
            Xml.CreateElementWithValueAttribute(xEntityDef, "artificialAmbientOcclusion", artificialAmbientOcclusion);
            Xml.CreateElementWithValueAttribute(xEntityDef, "tintValue", tintValue);
            Xml.CreateElementWithValueAttribute(xEntityDef, "lightGroup", lightGroup);

            // Walk object children for any 2dfx attached, and create CExtensionDef children.
            XElement xExtensions = new XElement("extensions");
            // Extensions come from every 2dfx descendant of the object and from its cloth
            // collision links, gathered recursively into this one element.
            WalkChildren4Extensions(xExtensions, entity.Object);
            // The extensions element is attached only when something was added to it.
            if (!xExtensions.IsEmpty)
                xEntityDef.Add(xExtensions);

            return (xEntityDef);
        }

        /// <summary>
        /// Return MLO serializable CMloInstanceDef parent.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        ///
        protected XElement
        AsCMloInstanceDef(InteriorEntity instance, ITarget target)
        {
            // Can't just take MLO-archetype from object, since we need it in
            // the same format as is output by SceneSerialiserITYP.cs for
            // consistency.

            Archetype archetype = null;
            // These defaults apply to an object that matches none of the three cases below. Such
            // an object is still written, with these defaults and no exit portals, after a
            // warning.
            int groupId = AttrDefaults.MILOTRI_GROUPID;
            int floorId = AttrDefaults.MILOTRI_FLOORID;
            // A MiloTri uses its own archetype and its own MiloTri group and floor attributes.
            if (instance.Object.IsAttributeClass(AttrClass.MILOTRI))
            {
                archetype = new Archetype(instance.Object);
                groupId = instance.Object.GetAttribute<int>(AttrNames.MILOTRI_GROUPID, AttrDefaults.MILOTRI_GROUPID);
                floorId = instance.Object.GetAttribute<int>(AttrNames.MILOTRI_FLOORID, AttrDefaults.MILOTRI_FLOORID);
            }
            else if (instance.Object.RefObject != null &&
                instance.Object.RefObject.IsAttributeClass(AttrClass.MILOTRI))
            {
                // Find the archetype from the parent scene as we have been given a refernence.
                String refObjectName = instance.Object.RefObject.GetObjectName();
                // For a reference to a MiloTri, the archetype comes from the object with the same
                // name in the referenced scene. The group is read from the instance's general
                // group attribute, and the floor from the referenced object.
                TargetObjectDef archetypeObj = instance.Object.RefObject.MyScene.FindObject(refObjectName);
                archetype = new Archetype(archetypeObj);
                groupId = instance.Object.GetAttribute<int>(AttrNames.OBJ_GROUPID, AttrDefaults.OBJ_GROUPID);
                floorId = instance.Object.RefObject.GetAttribute<int>(AttrNames.MILOTRI_FLOORID, AttrDefaults.MILOTRI_FLOORID);
            }
            else if (instance.Object.IsMilo())
            {
                // An embedded Milo uses its own Milo group attribute, and the floor stays at the
                // MiloTri default.
                archetype = new Archetype(instance.Object);
                groupId = instance.Object.GetAttribute<int>(AttrNames.MILO_GROUPID, AttrDefaults.MILO_GROUPID);
                floorId = AttrDefaults.MILOTRI_FLOORID; // Milo's don't have floor IDs.
            }
            else
            {
                LORVIVIO.Base.Logging.Log.Log__WarningCtx(instance.Object.Name, "Adding CMloInstanceDef for object '{0}' that is neither a Milo, MiloTri nor a reference to a MiloTri.",
                    instance.Object.Name);
            }

            IEnumerable<String> entitySets;
            // Default entity sets are read only for entity objects. The ';'-separated string drops
            // blank tokens, so 'a;;b; ' gives 'a' and 'b'.
            if (instance.Object.IsEntity())
            {
                String defaultEntitySets = instance.Object.GetAttribute<String>(
                    AttrNames.OBJ_DEFAULT_ENTITY_SETS, AttrDefaults.OBJ_DEFAULT_ENTITY_SETS);
                String[] tokens = defaultEntitySets.Split(new char[1] { ';' });
                entitySets = tokens.Where(token => !String.IsNullOrWhiteSpace(token));
            }
            else
            {
                entitySets = new String[0];
            }

            // Count portals exported for this instance
            int numExitPortals = 0;
            // Exit portals are counted with the room and portal pre-parse helpers from
            // SceneSerialiserITYP, so the instance sees the same rooms and portals as the ITYP
            // export.
            if (archetype != null)
            {
                Dictionary<TargetObjectDef, MiloRoom> rooms;
                String[] groupNames;
                TargetObjectDef portalContainer;
                List<Archetype> children;
                SceneSerialiserITYP.MiloPreParseRooms(archetype, out rooms, out groupNames, out portalContainer, out children);

                Dictionary<TargetObjectDef, MiloPortal> portals;
                SceneSerialiserITYP.MiloPreParsePortals(archetype, portalContainer, ref rooms, out portals);

                // A portal counts as an exit when it is not flagged as an MLO link and at least
                // one of its two rooms is missing. A portal with RoomB null counts; one with both
                // rooms set does not.
                numExitPortals = portals.Values.Count(portal => !portal.Portal.GetAttribute<bool>(AttrNames.MLOPORTAL_MLO_LINK, AttrDefaults.MLOPORTAL_MLO_LINK) && ((portal.RoomA == null) || (portal.RoomB == null)));
            }

            // Parent is "CEntityDef" type which we override to be CMloInstanceDef.
            XElement xmlInstance = AsCEntityDef(instance);
            xmlInstance.SetAttributeValue("type", "CMloInstanceDef");
            Xml.CreateElementWithValueAttribute(xmlInstance, "groupId", groupId);
            Xml.CreateElementWithValueAttribute(xmlInstance, "floorId", floorId);
            // defaultEntitySets is written only when at least one name survives the filter.
            if (entitySets.Any())
            {
                XElement defaultEntitySetsXmlElem = new XElement("defaultEntitySets");
                foreach (String entitySet in entitySets)
                {
                    Xml.CreateElementWithText(defaultEntitySetsXmlElem, "Item", entitySet);
                }
                xmlInstance.Add(defaultEntitySetsXmlElem);
            }
            Xml.CreateElementWithValueAttribute(xmlInstance, "numExitPortals", numExitPortals);

            // MLOInstflags are built from the instance object by Flags.GetMiloInstanceFlags and
            // written last.
            uint MLOInstflags = Flags.GetMiloInstanceFlags(instance.Object);
            Xml.CreateElementWithValueAttribute(xmlInstance, "MLOInstflags", MLOInstflags);

            return (xmlInstance);
        }

        /// <summary>
        /// Return serializable CCarGen XML element for a SceneXml object marked
        /// entity to be exported to an IMAP file.
        /// </summary>
        /// <param name="cargen"></param>
        /// <returns></returns>
        ///
        protected XElement
        AsCCarGen(CarGen cargen)
        {
            // Pull in our attribute data; we load this upfront so we have a
            // consistent XML-element format.
            Vector3f pos = cargen.Object.NodeTransform.Translation;
            // Every attribute falls back to its AttrDefaults value, so each car generator element
            // has the same set of children.
            String carModel = cargen.Object.GetAttribute<String>(
                AttrNames.CARGEN_MODEL, AttrDefaults.CARGEN_MODEL);
            int colour1 = cargen.Object.GetAttribute<int>(
                AttrNames.CARGEN_COLOUR1, AttrDefaults.CARGEN_COLOUR1);
            int colour2 = cargen.Object.GetAttribute<int>(
                AttrNames.CARGEN_COLOUR2, AttrDefaults.CARGEN_COLOUR2);
            int colour3 = cargen.Object.GetAttribute<int>(
                AttrNames.CARGEN_COLOUR3, AttrDefaults.CARGEN_COLOUR3);
            int colour4 = cargen.Object.GetAttribute<int>(
                AttrNames.CARGEN_COLOUR4, AttrDefaults.CARGEN_COLOUR4);
            int alarmChance = cargen.Object.GetAttribute<int>(
                AttrNames.CARGEN_ALARM_CHANCE, AttrDefaults.CARGEN_ALARM_CHANCE);
            int lockedChance = cargen.Object.GetAttribute<int>(
                AttrNames.CARGEN_LOCKED_CHANCE, AttrDefaults.CARGEN_LOCKED_CHANCE);

            // Flags are combined from the object by Flags.GetCarGenFlags. Width and depth are
            // parameters, not attributes, and have their own defaults.
            uint flags = Flags.GetCarGenFlags(cargen.Object);
            float width = cargen.Object.GetParameter<float>(
                ParamNames.CARGEN_WIDTH, ParamDefaults.CARGEN_WIDTH);
            float depth = cargen.Object.GetParameter<float>(
                ParamNames.CARGEN_DEPTH, ParamDefaults.CARGEN_DEPTH);

            String popGroup = cargen.Object.GetAttribute<String>(
                AttrNames.CARGEN_MODEL_SET, AttrDefaults.CARGEN_MODEL_SET);

            // Removes the height value from the cargens.
            Matrix34f transform = cargen.Object.NodeTransform.Inverse();
            // Clearing the translation leaves only the inverse rotation, and any scale, to act on
            // the two vectors below.
            transform.Translation = new Vector3f();
            // Depth lies along local Y and width along local X, and both are turned by the inverse
            // transform. orientX and orientY are the X and Y of the depth vector, so its Z is
            // dropped. With no rotation and a depth of 5 they are 0 and 5.
            Vector3f dirLength = new Vector3f(0, depth, 0);
            Vector3f perpLength = new Vector3f(width, 0, 0);
            dirLength = transform * dirLength;
            perpLength = transform * perpLength;

            XElement xCarGen = new XElement("Item");
            // Position is the node's world translation with height included; only the orientation
            // vectors lose Z.
            Xml.CreateElementWithVectorAttributes(xCarGen, "position", pos);
            Xml.CreateElementWithValueAttribute(
                xCarGen, "orientX", dirLength.X);
            Xml.CreateElementWithValueAttribute(
                xCarGen, "orientY", dirLength.Y);
            // perpendicularLength is the length of the turned width vector. A pure rotation keeps
            // that length, so a width of 2 gives 2.
            Xml.CreateElementWithValueAttribute(
                xCarGen, "perpendicularLength", perpLength.Magnitude());
            Xml.CreateElementWithText(xCarGen, "carModel", carModel);
            Xml.CreateElementWithValueAttribute(xCarGen, "flags", flags);
            Xml.CreateElementWithValueAttribute(xCarGen, "alarmChance", alarmChance);
            Xml.CreateElementWithValueAttribute(xCarGen, "lockedChance", lockedChance);
            Xml.CreateElementWithValueAttribute(xCarGen, "bodyColorRemap1", colour1);
            Xml.CreateElementWithValueAttribute(xCarGen, "bodyColorRemap2", colour2);
            Xml.CreateElementWithValueAttribute(xCarGen, "bodyColorRemap3", colour3);
            Xml.CreateElementWithValueAttribute(xCarGen, "bodyColorRemap4", colour4);
            Xml.CreateElementWithText(xCarGen, "popGroup", popGroup);
            return (xCarGen);
        }

        /// <summary>
        /// Return serializable CTimeCycleModifierBox XML element for a SceneXml
        /// object marked entity to be exported to an IMAP file.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        /// 
        protected XElement
        AsCTimeCycleModifierBox(TargetObjectDef obj)
        {
            // Pull in our attribute data; we load this upfront so we have a
            // consistent XML-element format.
            float percentage = obj.GetAttribute<float>(
                AttrNames.TWODFX_TCYC_BOX_PERCENTAGE, AttrDefaults.TWODFX_TCYC_BOX_PERCENTAGE);
            // Each value falls back to its AttrDefaults entry. The id string becomes the box name,
            // and the hours and range are written as read.
            int startHour= obj.GetAttribute<int>(
                AttrNames.TWODFX_TCYC_BOX_START_HOUR, AttrDefaults.TWODFX_TCYC_BOX_START_HOUR);
            int endHour = obj.GetAttribute<int>(
                AttrNames.TWODFX_TCYC_BOX_END_HOUR, AttrDefaults.TWODFX_TCYC_BOX_END_HOUR);
            String type = obj.GetAttribute<String>(
                AttrNames.TWODFX_TCYC_BOX_IDSTRING, AttrDefaults.TWODFX_TCYC_BOX_IDSTRING);
            float range = obj.GetAttribute<float>(
                AttrNames.TWODFX_TCYC_BOX_RANGE, AttrDefaults.TWODFX_TCYC_BOX_RANGE);

            // The world box corners are read as given and reordered per axis below. For example,
            // Min (5,0,0) and Max (2,4,1) give minExtents (2,0,0) and maxExtents (5,4,1).
            Vector3f boundingBoxMin = obj.WorldBoundingBox.Min;
            Vector3f boundingBoxMax = obj.WorldBoundingBox.Max;

            // It is likely that the max is smaller than the min on some axis due to the rotation - so we do some checking here
            Vector3f min = new Vector3f(Math.Min(boundingBoxMin.X, boundingBoxMax.X), Math.Min(boundingBoxMin.Y, boundingBoxMax.Y), Math.Min(boundingBoxMin.Z, boundingBoxMax.Z));
            Vector3f max = new Vector3f(Math.Max(boundingBoxMin.X, boundingBoxMax.X), Math.Max(boundingBoxMin.Y, boundingBoxMax.Y), Math.Max(boundingBoxMin.Z, boundingBoxMax.Z));
            
            // Child order is name, extents, percentage, range, startHour, endHour.
            XElement xTimeCycleModifierBox = new XElement("Item");
            Xml.CreateElementWithText(xTimeCycleModifierBox, "name", type);
            Xml.CreateElementWithVectorAttributes(xTimeCycleModifierBox, "minExtents", min);
            Xml.CreateElementWithVectorAttributes(xTimeCycleModifierBox, "maxExtents", max);
            Xml.CreateElementWithValueAttribute(xTimeCycleModifierBox, "percentage", percentage);
            Xml.CreateElementWithValueAttribute(xTimeCycleModifierBox, "range", range);
            Xml.CreateElementWithValueAttribute(xTimeCycleModifierBox, "startHour", startHour);
            Xml.CreateElementWithValueAttribute(xTimeCycleModifierBox, "endHour", endHour);
            return (xTimeCycleModifierBox);
        }

        /// <summary>
        /// Returns serialisable single CBlockDesc XML element.
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        protected XElement
        AsCBlockDesc(Block block, string blockName)
        {
            // The block version is always 0. The name is the container name passed in by
            // AsCMapData, not anything stored on the block.
            XElement xBlock = new XElement("block");

            Xml.CreateElementWithValueAttribute(xBlock, "version", 0);
            // The 'd' format writes the flags as a decimal number, for example 3 rather than flag
            // names.
            Xml.CreateElementWithValueAttribute(xBlock, "flags", block.Flags.ToString("d"));
            Xml.CreateElementWithText(xBlock, "name", blockName);
            // The export user and timestamp come from the scene that created the block; the
            // timestamp uses DATETIME_FORMAT.
            Xml.CreateElementWithText(xBlock, "exportedBy", block.Scene.ExportUser);
            Xml.CreateElementWithText(xBlock, "owner", block.Owner);
            Xml.CreateElementWithText(xBlock, "time", block.Scene.ExportTimestamp.ToString(DATETIME_FORMAT));
            return (xBlock);
        }

        /// <summary>
        /// Return serializable XML element for a CExtensionDef type.
        /// Common code: used in bigbase and for IMAP's Door XML.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        /// 
        protected XElement 
        AsCExtensionDefCommon(Extension extension)
        {
            // The base extension element is retyped to CExtensionDef. Callers such as
            // AsCExtensionDefDoor retype it again.
            XElement xExtDef = AsFwExtensionDef(extension);
            xExtDef.SetAttributeValue("type", "CExtensionDef");

            // GTA V: Despite us not supporting XZ ordered scale conversion
            // in our platform the local matrix transpose is required here
            // to ensure that the offset position is correct.
            // 
            // This code can be pulled from Matrix34f in C++ at revision 763311
            Matrix34f parentTransform = new Matrix34f();
            // Without a parent, parentTransform stays as constructed, so the local transform is
            // the node transform times that matrix.
            if (extension.Object.HasParent())
                parentTransform = extension.Object.Parent.NodeTransform.Inverse();
            Matrix34f localTransform = extension.Object.NodeTransform * parentTransform;

            // Only the translation of the local transform is written here; the door variant adds
            // the rotation itself.
            Vector3f position = localTransform.Translation;
            Xml.CreateElementWithVectorAttributes(xExtDef, "offsetPosition", position);
            return (xExtDef);
        }

        /// <summary>
        /// Return serializable XML element for a CExtensionDef type that is
        /// a light instance override.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        /// 
        protected XElement
        AsCExtensionDefLightEffect(Extension extension)
        {
            // Don't output extension (this is useful if artists are testing a 2dFX)
            bool noExport = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_LIGHT_DONT_EXPORT, 
                AttrDefaults.TWODFX_LIGHT_DONT_EXPORT);
            // A null result tells AsCExtensionDef to add nothing for this light.
            if (noExport)
            {
                return null;
            }

            // An unresolved reference leaves nothing to inherit values from. The warning names the
            // extension's parent, and nothing is written.
            if (extension.Object.RefObject == null)
            {
                LORVIVIO.Base.Logging.Log.Log__WarningCtx(extension.Object.Name,
                    "LightInstance override for '{0}' is not resolved.  Ignoring.",
                    extension.Parent.Name);
                return null;
            }

            // This is a legacy phase of refactoring - it effectively pre-parses the LORVIVIO.SceneXML again and
            // references everything manually. This might not be the final architecture of this export process.
            Dictionary<String, Object> paramBlocks = ((extension.Object.ParamBlocks[0])); 
            // Names of instance-level parameter overrides, lower-cased. A missing array leaves the
            // list empty. The key literal is lower-cased before the lookup.
            Object[] extensionInstanceNames = paramBlocks["instancePropNameArray".ToLower()] as object[];
            List<String> extensionInstances = new List<string>();
            if (extensionInstanceNames != null)
            {
                for (int i = 0; i < extensionInstanceNames.Length; i++)
                    extensionInstances.Add(((String)extensionInstanceNames[i]).ToLower());
            }

            // Create a list of attribute overrides
            Object[] attributeOverridenNames = ((extension.Object.ParamBlocks[0]))["instanceAttributeNameArray".ToLower()] as object[];
            // Names of attribute overrides, also lower-cased. The array stays empty when none are
            // listed.
            String[] extensionAttributes = new String[0];
            if (attributeOverridenNames != null)
            {
                extensionAttributes = new String[attributeOverridenNames.Length];
                for (int i = 0; i < attributeOverridenNames.Length; ++i)
                {
                    extensionAttributes[i] = ((string)attributeOverridenNames[i]).ToLower();
                }
            }

            // A light instance that overrides neither parameters nor attributes produces no
            // element.
            if (!extensionInstances.Any() && !extensionAttributes.Any())
            {
                return null;
            }

            // Pull in our attributes; we pre-load this data so we don't output
            // it in a strange order (if we did it in lexical order).
            int flashiness = GetLightInstanceAttribute<int>(
                extension.Object, AttrNames.TWODFX_LIGHT_FLASHINESS, 
                AttrDefaults.TWODFX_LIGHT_FLASHINESS, extensionAttributes);
            // Each attribute comes from the instance when its name is in extensionAttributes, and
            // otherwise from the referenced light, through GetLightInstanceAttribute.
            float volumeIntensity = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_VOLUME_INTENSITY,
                AttrDefaults.TWODFX_LIGHT_VOLUME_INTENSITY, extensionAttributes);
            float volumeSizeScale = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_VOLUME_SIZE,
                AttrDefaults.TWODFX_LIGHT_VOLUME_SIZE, extensionAttributes);
            int boneId = GetLightInstanceAttribute<int>(
                extension.Object, AttrNames.TWODFX_LIGHT_ATTACH, 
                AttrDefaults.TWODFX_LIGHT_ATTACH, extensionAttributes);
            float coronaSize = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_CORONA_SIZE,
                AttrDefaults.TWODFX_LIGHT_CORONA_SIZE, extensionAttributes);
            float coronaIntensity = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_CORONA_INTENSITY,
                AttrDefaults.TWODFX_LIGHT_CORONA_INTENSITY, extensionAttributes);
            float coronaZBias = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_CORONA_ZBIAS,
                AttrDefaults.TWODFX_LIGHT_CORONA_ZBIAS, extensionAttributes);
            float lodDistance = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.OBJ_LOD_DISTANCE,
                AttrDefaults.OBJ_LOD_DISTANCE, extensionAttributes);
            // The shadow name falls back to AttrDefaults.TWODFX_LIGHTPHOTO_SHADOW_NAME. Comparing
            // against that value below is how the code tells whether a shadow name was set.
            String shadowName = GetLightInstanceAttribute<String>(
                extension.Object, AttrNames.TWODFX_LIGHT_SHADOW_NAME,
                AttrDefaults.TWODFX_LIGHTPHOTO_SHADOW_NAME, extensionAttributes);
            int lightFadeDistance = GetLightInstanceAttribute<int>(
                extension.Object, AttrNames.TWODFX_LIGHT_LIGHT_FADE_DISTANCE,
                AttrDefaults.TWODFX_LIGHT_LIGHT_FADE_DISTANCE, extensionAttributes);
            int volumetricFadeDistance = GetLightInstanceAttribute<int>(
                extension.Object, AttrNames.TWODFX_LIGHT_VOLUME_FADE_DISTANCE,
                AttrDefaults.TWODFX_LIGHT_VOLUME_FADE_DISTANCE, extensionAttributes);
            int shadowFadeDistance = GetLightInstanceAttribute<int>(
                extension.Object, AttrNames.TWODFX_LIGHT_SHADOW_FADE_DISTANCE,
                AttrDefaults.TWODFX_LIGHT_SHADOW_FADE_DISTANCE, extensionAttributes);
            int specularFadeDistance = GetLightInstanceAttribute<int>(
                extension.Object, AttrNames.TWODFX_LIGHT_SPECULAR_FADE_DISTANCE,
                AttrDefaults.TWODFX_LIGHT_SPECULAR_FADE_DISTANCE, extensionAttributes);
            float shadowNearClipOverride = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_SHADOW_NEAR_CLIP,
                AttrDefaults.TWODFX_LIGHT_SHADOW_NEAR_CLIP, extensionAttributes);
            // Blur is multiplied by 255 and truncated toward zero, so 0.5 gives 127. It is then
            // capped at 255 below.
            int shadowBlur = (int)(255.0f * GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_SHADOW_BLUR,
                AttrDefaults.TWODFX_LIGHT_SHADOW_BLUR, extensionAttributes));
            // The four fade distances are clamped into 0 to 255, so 300 becomes 255 and -4 becomes
            // 0.
            lightFadeDistance = Math.Max(lightFadeDistance, 0);
            lightFadeDistance = Math.Min(lightFadeDistance, 255);
            volumetricFadeDistance = Math.Max(volumetricFadeDistance, 0);
            volumetricFadeDistance = Math.Min(volumetricFadeDistance, 255);
            shadowFadeDistance = Math.Max(shadowFadeDistance, 0);
            shadowFadeDistance = Math.Min(shadowFadeDistance, 255);
            specularFadeDistance = Math.Max(specularFadeDistance, 0);
            specularFadeDistance = Math.Min(specularFadeDistance, 255);
            shadowBlur = Math.Min(shadowBlur, 255);
            // The projection texture comes from the parameters, looked up against
            // extensionInstances.
            String projectedTextureName = ParamHelpers.GetLightInstanceParameter<String>(extension.Object,
                ParamNames.TWODFX_LIGHT_SHADOW_MAP, ParamDefaults.TWODFX_LIGHT_SHADOW_MAP, extensionInstances);
            // A missing file only produces a warning; its name is still used below.
            if (projectedTextureName != null && !System.IO.File.Exists(projectedTextureName))
            {
                LORVIVIO.Base.Logging.Log.Log__WarningCtx(extension.Object.Name, "The light's ({0}) projection texture {1} does not exist on your machine. Won't be considered.", extension.Object.Name, projectedTextureName);
            }
            // A projection texture replaces the shadow name only while the shadow attribute is at
            // its default. A non-default shadow name wins, and the texture is reported as
            // overridden.
            if (shadowName == AttrDefaults.TWODFX_LIGHTPHOTO_SHADOW_NAME && projectedTextureName != null)
            {
                shadowName = projectedTextureName;
            }
            else if ( projectedTextureName != null )
            {
                LORVIVIO.Base.Logging.Log.Log__WarningCtx(extension.Object.Name, "Shadow map ATTRIBUTE on light {0} is set to non-default {1}. Overriding the artist's defined Projection map {2}!\n",
                    extension.Object.Name, shadowName, projectedTextureName);
            }
            // The path and extension are dropped before hashing, so 'tex/spot.dds' becomes 'spot'.
            shadowName = Path.GetFileNameWithoutExtension(shadowName);
            UInt32 projectedTextureKey = 0;
            // The key stays 0 while the name is still the default. Otherwise it is atStringHash of
            // the file stem, with 0u as the second argument.
            if (shadowName != AttrDefaults.TWODFX_LIGHTPHOTO_SHADOW_NAME)
            {
                projectedTextureKey = StringHashUtil.atStringHash(shadowName, 0u);
            }
            float capsuleLength = ParamHelpers.GetLightInstanceParameter<float>(extension.Object,
                ParamNames.TWODFX_LIGHT_CAPSULE_WIDTH, ParamDefaults.TWODFX_LIGHT_CAPSULE_WIDTH, extensionInstances);
            Vector3f colour = ParamHelpers.GetLightInstanceParameter<Vector3f>(extension.Object,
                ParamNames.TWODFX_LIGHT_COLOUR, ParamDefaults.TWODFX_LIGHT_COLOUR, extensionInstances);
            // Colour components are scaled by 255 and converted to integers, so (1,0,0) becomes
            // (255,0,0). The volume outer colour below is converted the same way.
            Vector3i colourInt = (colour * 255.0f).ToVector3i();
            float innerConeAngle = ParamHelpers.GetLightInstanceParameter<float>(extension.Object,
                ParamNames.TWODFX_LIGHT_HOTSPOT, ParamDefaults.TWODFX_LIGHT_HOTSPOT, extensionInstances);
            float outerConeAngle = ParamHelpers.GetLightInstanceParameter<float>(extension.Object,
                ParamNames.TWODFX_LIGHT_FALLSIZE, ParamDefaults.TWODFX_LIGHT_FALLSIZE, extensionInstances);
            float intensity = ParamHelpers.GetLightInstanceParameter<float>(extension.Object,
                ParamNames.TWODFX_LIGHT_INTENSITY, ParamDefaults.TWODFX_LIGHT_INTENSITY, extensionInstances);
            float falloff = ParamHelpers.GetLightInstanceParameter<float>(extension.Object,
                ParamNames.TWODFX_LIGHT_ATTENUATION_END, ParamDefaults.TWODFX_LIGHT_ATTENUATION_END, extensionInstances);
            Vector4f cullingPlane = ParamHelpers.GetLightInstanceParameter<Vector4f>(extension.Object,
                ParamNames.TWODFX_LIGHT_CULLPLANE, ParamDefaults.TWODFX_LIGHT_CULLPLANE, extensionInstances);
            bool useCullingPlane = ParamHelpers.GetLightInstanceParameter<bool>(extension.Object,
                ParamNames.TWODFX_LIGHT_USE_CULLPLANE, AttrDefaults.TWODFX_LIGHT_USE_CULLPLANE, extensionInstances);
            // Without an enabled culling plane, W carries the attenuation end instead, so a
            // falloff of 8 gives W = 8. X, Y and Z are still rotated below.
            if (!useCullingPlane)
            {
                cullingPlane.W = falloff;
            }
            Vector3f volumeOutColour = ParamHelpers.GetLightInstanceParameter<Vector3f>(extension.Object,
                ParamNames.TWODFX_LIGHT_VOL_OUTER_COLOUR, ParamDefaults.TWODFX_LIGHT_VOL_OUTER_COLOUR, extensionInstances);
            Vector3i volumeOutColourInt = (volumeOutColour * 255.0f).ToVector3i();
            float volumeOutColourIntensity = ParamHelpers.GetLightInstanceParameter<float>(extension.Object,
                ParamNames.TWODFX_LIGHT_VOL_OUTER_COLOUR_INTEN, ParamDefaults.TWODFX_LIGHT_VOL_OUTER_COLOUR_INTEN, extensionInstances);
            float volumeOutExponent = ParamHelpers.GetLightInstanceParameter<float>(extension.Object,
                ParamNames.TWODFX_LIGHT_VOL_OUTER_COLOUR_EXP, ParamDefaults.TWODFX_LIGHT_VOL_OUTER_COLOUR_EXP, extensionInstances);

            // Light cone angles are exported as half angles.
            innerConeAngle = innerConeAngle / 2.0f;
            outerConeAngle = outerConeAngle / 2.0f;

            UInt32 flags = Flags.GetLightFlags(extension.Object);
            // Time flags are masked with the constant shown before the zero check, so only those
            // bits decide whether the warning fires.
            int timeFlags = (int)(Flags.GetTimeFlags(extension.Object, (UInt32)0xFE0007));
            // Warnings for wrongly set lights (that will 99.99% of the time not be seen)
            if (0 == timeFlags)
            {
                // This is only a warning; the light is still exported with zero time flags.
                Log.Log__WarningCtx(extension.Object.Name,
                    "Lightinstance {0} reference object {1} has no time set. The light won't be visible.",
                    extension.Object.RefObject.Name, extension.Object.Name);
            }

            // The light type comes from the light parameter, not from the instance overrides.
            // Values up to 1 stay standard, 6 becomes capsule, and any other value above 1 becomes
            // spot, so 2 gives spot.
            int typeValue = ParamHelpers.GetLightParam<int>(extension.Object,
                ParamNames.TWODFX_LIGHT_TYPE, ParamDefaults.TWODFX_LIGHT_TYPE);
            Flags.TwodfxLightTypes lightTypeFlag = Flags.TwodfxLightTypes.TWODFX_LIGHT_STANDARD;
            if (typeValue > 1)
            {
                if (typeValue == 6)
                {
                    lightTypeFlag = Flags.TwodfxLightTypes.TWODFX_LIGHT_CAPSULE;
                }
                else
                {
                    lightTypeFlag = Flags.TwodfxLightTypes.TWODFX_LIGHT_SPOT;
                }
            }
            float falloffExponent = ParamHelpers.GetLightInstanceParameter<float>(extension.Object,
                ParamNames.TWODFX_LIGHT_EXP_FALLOFF, ParamDefaults.TWODFX_LIGHT_EXP_FALLOFF, extensionInstances);
            
            // Built on the base extension element rather than AsCExtensionDefCommon, so no
            // offsetPosition is added; the position goes into posn instead.
            XElement xExtDef = AsFwExtensionDef(extension);
            xExtDef.SetAttributeValue("type", "CLightAttr");

            // Light Attr
            TargetObjectDef currentInstance = extension.Object;

            // The node and parent transforms are transposed before they are combined. The local
            // matrix is the node matrix times the inverse of the transposed parent; with no
            // parent, that inverse stays as constructed.
            Matrix34f m = currentInstance.NodeTransform.Transpose();
            Matrix34f parentMatrix = new Matrix34f();
            Matrix34f parentInverted = new Matrix34f();
            if (currentInstance.HasParent())
            {
                parentMatrix = currentInstance.Parent.NodeTransform.Transpose();
                parentInverted = parentMatrix.Inverse();
            }
            Matrix34f local = m * parentInverted;

            Quaternionf orientation = new Quaternionf(local);

            // Direction and tangent are the negated C and A axes of the local matrix.
            Vector3f dir = (-local.C);
            Vector3f tangent = (-local.A);

            // Processing separated out
            bool lightEnabled = ParamHelpers.GetLightInstanceParameter<bool>(extension.Object, ParamNames.TWODFX_LIGHT_ENABLED,
                ParamDefaults.TWODFX_LIGHT_ENABLED, extensionInstances);
            // A disabled light keeps its override but with zero intensity; it is not dropped.
            if (!lightEnabled)
            {
                intensity = 0.0f;
                Log.Log__WarningCtx(extension.Object.Name,
                    "The light {0} is set to not be enabled, which will still create extra overhead for the light override. Please make sure you know what you're doing.",
                    extension.Object.Name);
            }

            // Position
            Vector3f position = local.Translation;

            // Hash
            byte lightHash = extension.Object.RefObject.AttributeGuid.ToByteArray()[0];

            // The plane normal before rotation. lightHash above is the first byte of the
            // referenced object's attribute GUID, as returned by Guid.ToByteArray.
            Vector3f cullingPlaneNormal = new Vector3f(cullingPlane.X, cullingPlane.Y, cullingPlane.Z);

            // The normal is rotated by the node transform combined with the inverse of the parent
            // transform, both transposed, with the translation removed.
            Matrix34f invTransform = extension.Object.Parent.NodeTransform.Inverse();
            Matrix34f transform = extension.Object.NodeTransform;

            // The culling plane is based in object space referenced to the attributes;
            // the runtime uses a column fixed version.
            invTransform = invTransform.Transpose();
            transform = transform.Transpose();

            // The combined rotation is node times inverted parent; this order is what makes the
            // normal parent-relative, and reversing it would give a different rotation.
            Matrix34f rotateBy = transform * invTransform;
            rotateBy.Translation = new Vector3f();
            rotateBy.Transform(cullingPlaneNormal);
            // Normalising after the rotation keeps X, Y and Z a unit vector even if the transforms
            // carry scale. W, the plane distance or the falloff, is left alone.
            cullingPlaneNormal.Normalise();

            cullingPlane.X = cullingPlaneNormal.X;
            cullingPlane.Y = cullingPlaneNormal.Y;
            cullingPlane.Z = cullingPlaneNormal.Z;

            // Making a manual extension, but hopefully there won't be to many of these
            XElement xIgnored = new XElement("posn");
            // The remaining children are written in the fixed order below. posn, colour,
            // cullingPlane, volOuterColour, direction, tangent and extents are built by hand, with
            // one attribute per component.
            Xml.CreateElementWithValueAttribute(xIgnored, "x", position.X);
            Xml.CreateElementWithValueAttribute(xIgnored, "y", position.Y);
            Xml.CreateElementWithValueAttribute(xIgnored, "z", position.Z);
            xExtDef.Add(xIgnored);

            xIgnored = new XElement("colour");
            Xml.CreateElementWithValueAttribute(xIgnored, "r", colourInt.X);
            Xml.CreateElementWithValueAttribute(xIgnored, "g", colourInt.Y);
            Xml.CreateElementWithValueAttribute(xIgnored, "b", colourInt.Z);
            xExtDef.Add(xIgnored);

            Xml.CreateElementWithValueAttribute(xExtDef, "intensity", intensity);

            Xml.CreateElementWithValueAttribute(xExtDef, "flashiness", flashiness);

            Xml.CreateElementWithValueAttribute(xExtDef, "flags", flags);

            Xml.CreateElementWithValueAttribute(xExtDef, "boneTag", boneId);

            Xml.CreateElementWithValueAttribute(xExtDef, "lightType", (UInt32)lightTypeFlag);

            // groupId, volOuterIntensity and the three coronaSizeAdjust values are written as
            // fixed zeros rather than read from the object.
            Xml.CreateElementWithValueAttribute(xExtDef, "groupId", 0);

            Xml.CreateElementWithValueAttribute(xExtDef, "timeFlags", timeFlags);

            xIgnored = new XElement("cullingPlane");
            Xml.CreateElementWithValueAttribute(xIgnored, "x", cullingPlane.X);
            Xml.CreateElementWithValueAttribute(xIgnored, "y", cullingPlane.Y);
            Xml.CreateElementWithValueAttribute(xIgnored, "z", cullingPlane.Z);
            Xml.CreateElementWithValueAttribute(xIgnored, "w", cullingPlane.W);
            xExtDef.Add(xIgnored);

            Xml.CreateElementWithValueAttribute(xExtDef, "shadowBlur", shadowBlur);
            Xml.CreateElementWithValueAttribute(xExtDef, "falloff", falloff);
            Xml.CreateElementWithValueAttribute(xExtDef, "falloffExponent", falloffExponent);
            Xml.CreateElementWithValueAttribute(xExtDef, "volIntensity", volumeIntensity);
            Xml.CreateElementWithValueAttribute(xExtDef, "volSizeScale", volumeSizeScale);


            xIgnored = new XElement("volOuterColour");
            Xml.CreateElementWithValueAttribute(xIgnored, "r", volumeOutColourInt.X);
            Xml.CreateElementWithValueAttribute(xIgnored, "g", volumeOutColourInt.Y);
            Xml.CreateElementWithValueAttribute(xIgnored, "b", volumeOutColourInt.Z);
            xExtDef.Add(xIgnored);


            Xml.CreateElementWithValueAttribute(xExtDef, "volOuterColourIntensity", volumeOutColourIntensity);
            Xml.CreateElementWithValueAttribute(xExtDef, "volOuterExponent", volumeOutExponent);
            Xml.CreateElementWithValueAttribute(xExtDef, "lightHash", lightHash);

            Xml.CreateElementWithValueAttribute(xExtDef, "volOuterIntensity", 0);


            Xml.CreateElementWithValueAttribute(xExtDef, "lightFadeDistance", lightFadeDistance);
            Xml.CreateElementWithValueAttribute(xExtDef, "volumetricFadeDistance", volumetricFadeDistance);

            Xml.CreateElementWithValueAttribute(xExtDef, "shadowNearClip", shadowNearClipOverride);

            Xml.CreateElementWithValueAttribute(xExtDef, "shadowFadeDistance", shadowFadeDistance);
            Xml.CreateElementWithValueAttribute(xExtDef, "specularFadeDistance", specularFadeDistance);

            Xml.CreateElementWithValueAttribute(xExtDef, "coronaSize", coronaSize);
            Xml.CreateElementWithValueAttribute(xExtDef, "coronaSizeAdjustNear", 0.0f );
            Xml.CreateElementWithValueAttribute(xExtDef, "coronaSizeAdjustFar", 0.0f);
            Xml.CreateElementWithValueAttribute(xExtDef, "coronaSizeAdjustDistance", 0.0f);
            Xml.CreateElementWithValueAttribute(xExtDef, "coronaIntensity", coronaIntensity);
            Xml.CreateElementWithValueAttribute(xExtDef, "coronaZBias", coronaZBias);
            // This is 0 when neither a shadow name nor a projection texture was set.
            Xml.CreateElementWithValueAttribute(xExtDef, "projectedTextureKey", projectedTextureKey);

            xIgnored = new XElement("direction");
            Xml.CreateElementWithValueAttribute(xIgnored, "x", dir.X);
            Xml.CreateElementWithValueAttribute(xIgnored, "y", dir.Y);
            Xml.CreateElementWithValueAttribute(xIgnored, "z", dir.Z);
            xExtDef.Add(xIgnored);


            Xml.CreateElementWithValueAttribute(xExtDef, "coneInnerAngle", innerConeAngle);

            xIgnored = new XElement("tangent");
            Xml.CreateElementWithValueAttribute(xIgnored, "x", tangent.X);
            Xml.CreateElementWithValueAttribute(xIgnored, "y", tangent.Y);
            Xml.CreateElementWithValueAttribute(xIgnored, "z", tangent.Z);
            xExtDef.Add(xIgnored);

            Xml.CreateElementWithValueAttribute(xExtDef, "coneOuterAngle", outerConeAngle);

            // Only X of extents carries a value, the capsule width parameter; Y and Z are zero.
            xIgnored = new XElement("extents");
            Xml.CreateElementWithValueAttribute(xIgnored, "x", capsuleLength);
            Xml.CreateElementWithValueAttribute(xIgnored, "y", 0.0f);
            Xml.CreateElementWithValueAttribute(xIgnored, "z", 0.0f);
            xExtDef.Add(xIgnored);

            return (xExtDef);
        }

        /// <summary>
        /// Return serializable XML element for a CExtensionDef type that is
        /// an 2dFX spawn point
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        /// 
        protected XElement
        AsCExtensionDefSpawnpointOverride(Extension extension)
        {
            // Overrides are measured against the referenced spawn point, so with no reference
            // nothing is written.
            if (extension.Object.RefObject == null)
            {
                LORVIVIO.Base.Logging.Log.Log__WarningCtx(extension.Object.Name,
                    "SpawnPoint override for '{0}' is not resolved.  Ignoring.",
                    extension.Parent.Name);
                return null;
            }

            XElement xExtDef = AsFwExtensionDef(extension);
            xExtDef.SetAttributeValue("type", "CExtensionDefSpawnPointOverride");

            // Each field reads the reference value first and uses it as the instance's default. A
            // field the instance does not set therefore compares equal and is skipped, and only
            // differing fields are written.
            String refScenarioType = extension.Object.RefObject.GetParameter<string>(ParamNames.TWODFX_SPAWNPOINT_SPAWNTYPE,
                ParamDefaults.TWODFX_SPAWNPOINT_SPAWNTYPE);
            String instScenarioType = extension.Object.GetParameter<string>(ParamNames.TWODFX_SPAWNPOINT_SPAWNTYPE,
                refScenarioType);
            // String fields compare without regard to case, so 'Sit' on the instance against 'sit'
            // on the reference writes nothing.
            if (!refScenarioType.Equals(instScenarioType, StringComparison.OrdinalIgnoreCase))
            {
                Xml.CreateElementWithText(xExtDef, "ScenarioType", instScenarioType);
            }

            String refGroup = extension.Object.RefObject.GetParameter<string>(ParamNames.TWODFX_SPAWNPOINT_GROUPTYPE,
                ParamDefaults.TWODFX_SPAWNPOINT_GROUPTYPE);
            String instGroup = extension.Object.GetParameter<string>(ParamNames.TWODFX_SPAWNPOINT_GROUPTYPE,
                refGroup);
            if (!refGroup.Equals(instGroup, StringComparison.OrdinalIgnoreCase))
            {
                Xml.CreateElementWithText(xExtDef, "Group", instGroup);
            }

            int refStartTime = extension.Object.RefObject.GetAttribute<int>(AttrNames.TWODFX_SPAWNPOINT_START_TIME,
                AttrDefaults.TWODFX_SPAWNPOINT_START_TIME);
            int instStartTime = extension.Object.GetAttribute<int>(AttrNames.TWODFX_SPAWNPOINT_START_TIME, 
                refStartTime);
            if (refStartTime != instStartTime)
            {
                Xml.CreateElementWithValueAttribute(xExtDef, "iTimeStartOverride", instStartTime);
            }

            int refEndTime = extension.Object.RefObject.GetAttribute<int>(AttrNames.TWODFX_SPAWNPOINT_END_TIME,
                AttrDefaults.TWODFX_SPAWNPOINT_END_TIME);
            int instEndTime = extension.Object.GetAttribute<int>(AttrNames.TWODFX_SPAWNPOINT_END_TIME, 
                refEndTime);
            if (refEndTime != instEndTime)
            {
                Xml.CreateElementWithValueAttribute(xExtDef, "iTimeEndOverride", instEndTime);
            }

            String refModelSet = extension.Object.RefObject.GetAttribute<String>(AttrNames.TWODFX_SPAWNPOINT_MODEL_SET,
                AttrDefaults.TWODFX_SPAWNPOINT_MODEL_SET);
            String instModelSet = extension.Object.GetAttribute<string>(AttrNames.TWODFX_SPAWNPOINT_MODEL_SET,
                refModelSet);
            if (!refModelSet.Equals(instModelSet, StringComparison.OrdinalIgnoreCase))
            {
                Xml.CreateElementWithText(xExtDef, "ModelSet", instModelSet);
            }

            int refAvailabilityInMpSp = extension.Object.RefObject.GetAttribute<int>(AttrNames.TWODFX_SPAWNPOINT_AVAILABILITY,
                AttrDefaults.TWODFX_SPAWNPOINT_AVAILABILITY);
            int instAvailabilityInMpSp = extension.Object.GetAttribute<int>(AttrNames.TWODFX_SPAWNPOINT_AVAILABILITY, 
                refAvailabilityInMpSp);
            if (refAvailabilityInMpSp != instAvailabilityInMpSp)
            {
                // Availability is written as the name of the instance's enum value, not as its
                // number.
                SpawnPointAvailability instPointAvailability = (SpawnPointAvailability)instAvailabilityInMpSp;
                Xml.CreateElementWithText(xExtDef, "AvailabilityInMpSp", instPointAvailability.ToString());
            }

            float refTimeTillPedLeaves = extension.Object.RefObject.GetAttribute<float>(AttrNames.TWODFX_SPAWNPOINT_TIME_TILL_PED_LEAVES,
                AttrDefaults.TWODFX_SPAWNPOINT_TIME_TILL_PED_LEAVES);
            float instTimeTillPedLeaves = extension.Object.GetAttribute<float>(AttrNames.TWODFX_SPAWNPOINT_TIME_TILL_PED_LEAVES, 
                refTimeTillPedLeaves);
            // Single.Epsilon is the smallest positive float, so any nonzero difference counts as
            // an override.
            if (Math.Abs(refTimeTillPedLeaves - instTimeTillPedLeaves) > Single.Epsilon)
            {
                Xml.CreateElementWithValueAttribute(xExtDef, "TimeTillPedLeaves", instTimeTillPedLeaves);
            }

            float refRadius = extension.Object.RefObject.GetAttribute<float>(AttrNames.TWODFX_SPAWNPOINT_RADIUS,
                AttrDefaults.TWODFX_SPAWNPOINT_RADIUS);
            float instRadius = extension.Object.GetAttribute<float>(AttrNames.TWODFX_SPAWNPOINT_RADIUS, refRadius);
            if (Math.Abs(refRadius - instRadius) > Single.Epsilon)
            {
                Xml.CreateElementWithValueAttribute(xExtDef, "Radius", instRadius);
            }

            // Flags are compared as whole values. When they differ, the instance's full flag
            // string is written, not just the bits that changed.
            CScenarioPointFlags refScenarioPointFlags = SpawnPointFlags.Get(extension.Object.RefObject);
            CScenarioPointFlags instScenarioPointFlags = SpawnPointFlags.Get(extension.Object);
            if (refScenarioPointFlags != instScenarioPointFlags)
            {
                Xml.CreateElementWithText(xExtDef, "Flags", SpawnPointFlags.GetEnumString(extension.Object));
            }

            // The element is returned only when it has more than one child element; otherwise the
            // result is null and AsCExtensionDef adds nothing for it.
            if (xExtDef.Elements().Count() > 1)
                return xExtDef;

            return null;
        }

        /// <summary>
        /// Return serializable XML element for a CExtensionDef type that is
        /// an 2dFX door.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        /// 
        protected XElement
        AsCExtensionDefDoor(Extension extension)
        {
            // Starts from AsCExtensionDefCommon, so offsetPosition is already present, and then
            // retypes the element to CExtensionDefDoor.
            XElement xExtDef = AsCExtensionDefCommon(extension);
            xExtDef.SetAttributeValue("type", "CExtensionDefDoor");

            // GTA V: Despite us not supporting XZ ordered scale conversion
            // in our platform the local matrix transpose is required here
            // to ensure that the offset position is correct.
            // 
            // This code can be pulled from Matrix34f in C++ at revision 763311
            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
                parentTransform = extension.Object.Parent.NodeTransform.Inverse();
            // The local transform is rebuilt as in AsCExtensionDefCommon to get the rotation that
            // the common method leaves out.
            Matrix34f localTransform = extension.Object.NodeTransform * parentTransform;
            Quaternionf orientation = new Quaternionf(localTransform);

            Xml.CreateElementWithVectorAttributes(xExtDef, "offsetRotation", orientation);

            // Yuck, unpleasant attributes to load values up for.
            bool enableLimitAngle = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_DOOR_ENABLE_LIMIT_ANGLE,
                AttrDefaults. TWODFX_DOOR_ENABLE_LIMIT_ANGLE);
            bool startsLocked = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_DOOR_STARTS_LOCKED,
                AttrDefaults.TWODFX_DOOR_STARTS_LOCKED);
            bool canBreak = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_DOOR_CAN_BREAK,
                AttrDefaults.TWODFX_DOOR_CAN_BREAK);
            float limitAngle = extension.Object.GetAttribute<float>(AttrNames.TWODFX_DOOR_LIMIT_ANGLE, 
                AttrDefaults.TWODFX_DOOR_LIMIT_ANGLE);
            float doorTargetRatio = extension.Object.GetAttribute<float>(AttrNames.TWODFX_DOOR_DOOR_TARGET_RATIO, 
                AttrDefaults.TWODFX_DOOR_DOOR_TARGET_RATIO);
            // The audio hash text is the prefix plus the parent object's name, so a parent named
            // 'door01' gives 'D_door01'.
            String audioHash = String.Format("{0}{1}",
                EXTENSION_DEF_DOOR_PREFIX, extension.Parent.GetObjectName());
            // The limit angle is authored in degrees and written in radians, so 90 becomes about
            // 1.5708.
            float degToRad = (float)(Math.PI / 180.0f);

            Xml.CreateElementWithValueAttribute(xExtDef, "enableLimitAngle", enableLimitAngle);
            Xml.CreateElementWithValueAttribute(xExtDef, "startsLocked", startsLocked);
            Xml.CreateElementWithValueAttribute(xExtDef, "canBreak", canBreak);
            Xml.CreateElementWithValueAttribute(xExtDef, "limitAngle", limitAngle * degToRad);
            Xml.CreateElementWithValueAttribute(xExtDef, "doorTargetRatio", doorTargetRatio);
            Xml.CreateElementWithText(xExtDef, "audioHash", audioHash);
            return (xExtDef);
        }

        /// <summary>
        /// Return serializable XML element for instanced group
        /// </summary>
        /// <param name="instancedEntityData"></param>
        /// <returns></returns>
        ///
        protected XElement 
        AsCInstancedMapData(InstancedEntityData instancedEntityData)
        {
            XElement xInstancedData = new XElement("instancedData");

            // ImapLink is written only when a link is set.
            if (instancedEntityData.IMAPLink != null)
            {
                Xml.CreateElementWithText(xInstancedData, "ImapLink", instancedEntityData.IMAPLink);
            }

            #region Tree Instancing
            // Tree lists are grouped by platform: one PropInstanceList per platform key, with one
            // Item per entity list.
            XElement listElem = null;
            foreach (String platform in instancedEntityData.TreeEntitiesList.Keys)
            {
                listElem = new XElement("PropInstanceList");
                listElem.SetAttributeValue("platform", platform);
                xInstancedData.Add(listElem);

                List<InstancedEntityList> entityLists = instancedEntityData.TreeEntitiesList[platform];
                foreach (InstancedEntityList entityList in entityLists)
                {
                    XElement archElem = new XElement("Item");
                    XElement instanceListElem = new XElement("InstanceList");
                    // The instance list is attached before the descriptive fields, so InstanceList
                    // comes before archetypeName in each tree Item. Grass items below use the
                    // opposite order.
                    foreach (InstancedPropEntity instancedEntity in entityList)
                    {
                        XElement instElem = AsFwInstancedPropEntityDef(instancedEntity);
                        instanceListElem.Add(instElem);
                    }
                    archElem.Add(instanceListElem);
                    listElem.Add(archElem);

                    // Archetype names are taken from the first entry, so every list reaching here
                    // must hold at least one entity.
                    Xml.CreateElementWithText(archElem, "archetypeName", entityList[0].ArchetypeName);
                    Xml.CreateElementWithText(archElem, "hdArchetypeName", entityList[0].HighDetailArchetypeName);
                    Xml.CreateElementWithValueAttribute(archElem, "lodDist", entityList.LODDistance);
                    Xml.CreateAABBElementForBoundingBox(archElem, "BatchAABB", entityList.BoundingBox);
                }
            }
            #endregion // Tree Instancing

            #region Grass Instancing
            foreach (String platform in instancedEntityData.GrassEntitiesList.Keys)
            {
                listElem = new XElement("GrassInstanceList");
                listElem.SetAttributeValue("platform", platform);
                xInstancedData.Add(listElem);

                List<InstancedEntityList> entityLists = instancedEntityData.GrassEntitiesList[platform];

                // Only platforms named in NextGenPlatformSplits get the interleaved order from
                // ReorderInstanceLists; the others keep the list order.
                if (instancedEntityData.NextGenPlatformSplits.Contains(platform))
                {
                    entityLists = ReorderInstanceLists(instancedEntityData.NextGenSplitSize, entityLists);
                }
                 
                foreach (InstancedEntityList entityList in entityLists)
                {
                    XElement archElem = new XElement("Item");

                    Xml.CreateElementWithText(archElem, "archetypeName", entityList[0].ArchetypeName);
                    Xml.CreateElementWithValueAttribute(archElem, "lodDist", entityList.LODDistance);
                    Xml.CreateAABBElementForBoundingBox(archElem, "BatchAABB", entityList.BoundingBox);
                    Xml.CreateElementWithVectorAttributes(archElem, "ScaleRange", new Vector3f(entityList.MinScale, entityList.MaxScale, entityList.RandomScale));
                    Xml.CreateElementWithValueAttribute(archElem, "LodFadeStartDist", entityList.LODFadeStartDistance);
                    Xml.CreateElementWithValueAttribute(archElem, "LodInstFadeRange", entityList.LODInstFadeRange);
                    Xml.CreateElementWithValueAttribute(archElem, "OrientToTerrain", entityList.OrientToTerrain);

                    XElement instanceListElem = new XElement("InstanceList");
                    // Each grass instance is written with its list's bounding box passed in
                    // alongside it.
                    foreach (InstancedGrassEntity instancedEntity in entityList)
                    {
                        XElement instElem = AsFwInstancedGrassEntityDef(instancedEntity, entityList.BoundingBox);
                        instanceListElem.Add(instElem);
                    }
                    archElem.Add(instanceListElem);
                    listElem.Add(archElem);
                }
            }
            #endregion // Grass Instancing

            return xInstancedData;
        }

        /// <summary>
        /// Return Extension for an object if it relates to anything handled in AsCExtensionDef.
        /// </summary>
        /// <param name="extension"></param>
        /// <param name="extensionXmlNode"></param>
        /// 
        protected void 
        AsCExtensionDef(Extension extension, XElement extensionXmlNode)
        {
            // Dispatches on the 2dfx kind. Only the first matching kind is handled, in the order
            // light instance, spawn point instance, door.
            if (extension.Object.Is2dfx())
            {
                if (extension.Object.IsLightInstance())
                {
                    XElement xLightEffect = AsCExtensionDefLightEffect(extension);
                    if (xLightEffect != null)
                    {
                        // In the current code the extensions are serialized in a custom way
                        // by grouping them in instances and items list. We need to find here
                        // where the lights are supposed to be as there might already some
                        // extensions added.
                        XElement xLightEffectItems = Xml.FindChildNodeWithAttr(extensionXmlNode, "type", "CExtensionDefLightEffect");
                        // All light overrides for one entity share a single Item typed
                        // CExtensionDefLightEffect, created on first use with an empty instances
                        // child.
                        if (xLightEffectItems == null)
                        {
                            xLightEffectItems = Xml.CreateElementWithAttribute<string>(extensionXmlNode, "Item", "type", "CExtensionDefLightEffect");
                            xLightEffectItems.Add(new XElement("instances"));
                        }

                        // The first child is the instances element, so each new light is appended
                        // there.
                        xLightEffectItems = xLightEffectItems.Elements().First();
                        xLightEffectItems.Add(xLightEffect);
                    }
                }
                else if (extension.Object.IsSpawnPointInstance())
                {
                    XElement xSpawnPointOverride = AsCExtensionDefSpawnpointOverride(extension);
                    if (xSpawnPointOverride != null)
                    {
                        extensionXmlNode.Add(xSpawnPointOverride);
                    }
                }
                else if (extension.Object.Is2dfxDoor())
                {
                    extensionXmlNode.Add(AsCExtensionDefDoor(extension));
                }
            }
            // Cloth bounds are handled only when the branch has a target for the platform tested
            // here. This check is separate from the 2dfx check above, so cloth collision children
            // also reach it.
            if (Entity.Branch.Targets.ContainsKey(LORVIVIO.Platform.Platform.PS4))
            {
                if (extension.Parent.IsCloth())
                {
                    // Any CollisionData already under the extensions is reused, so several
                    // collision objects of one cloth end up in one list.
                    XElement collision = extensionXmlNode.Descendants("CollisionData").FirstOrDefault();
                    // Collision Data is new data and may not exist
                    XElement clothBoundsExtension = null;
                    if (collision == null)
                    {
                        // If we need to make a new Cloth CollisionData item we make a new extension
                        clothBoundsExtension = Xml.CreateElementWithAttribute<string>(null, "Item", "type", "rage__phVerletClothCustomBounds");
                        clothBoundsExtension.Add(collision = new XElement("CollisionData"));
                    }
                    XElement clothExtensionNode = AsFwClothBoundsExtensionDef(extension);
                    if (clothExtensionNode != null)
                    {
                        collision.Add(clothExtensionNode);
                    }

                    // A newly built cloth bounds item is attached only if it received at least one
                    // element; a reused one is already in place.
                    if (clothBoundsExtension != null && collision.Elements().Any())
                    {
                        extensionXmlNode.Add(clothBoundsExtension);
                    }
                }
            }
        }
        
        /// <summary>
        /// Walk object children to find any relevant object types and return as
        /// a list of CMapData.Extensions for specialist extension types.
        /// </summary>
        /// <param name="extensionXmlNode"></param>
        /// <param name="entityObj"></param>
        /// <returns></returns>
        /// 
        private void 
        WalkChildren4Extensions(XElement extensionXmlNode, TargetObjectDef entityObj)
        {
            // Depth-first over all descendants. Each 2dfx is wrapped with its immediate parent as
            // the extension's parent, and non-2dfx children are still searched.
            foreach (TargetObjectDef childObj in entityObj.Children)
            {
                if (childObj.Is2dfx())
                {
                    AsCExtensionDef(new Extension(childObj, entityObj), extensionXmlNode);
                }       
                WalkChildren4Extensions(extensionXmlNode, childObj);
            }
            // Cloth collision objects linked through the scene are passed as extensions of the
            // cloth object itself; null links are skipped with a warning.
            if (entityObj.IsCloth() && entityObj.SceneLinks.ContainsKey(LinkChannel.Cloth_Collision_Properties))
            {
                foreach (TargetObjectDef collision in entityObj.SceneLinks[LinkChannel.Cloth_Collision_Properties].Children)
                {
                    if(collision == null)
                    {
                        Log.Log__WarningCtx(entityObj.Name, "The Cloth_Collision hierarchy of {0} contains a null child",entityObj.Name);
                        continue;
                    }
                    AsCExtensionDef(new Extension(collision, entityObj), extensionXmlNode);                    
                }
            }
        }

        /// <summary>
        /// Return the manifest IMAPGroup element.
        /// </summary>
        /// <param name="imapGroup"></param>
        /// <returns></returns>
        /// 
        protected XElement
        AsManifestIMAPGroup(IMAPGroupContainer imapGroup)
        {
            // Group names are lower-cased in the manifest.
            XElement xmlIMAPGroup = Xml.CreateElementWithAttribute<string>(null, "IMAPGroup", "name", imapGroup.Name.ToLower());
            // Activation, weather and hour entries appear only when they are set; ActiveHours of 0
            // is treated as unset.
            if (null != imapGroup.ActivationTypes && imapGroup.ActivationTypes.Any())
            {
                foreach (String activationType in imapGroup.ActivationTypes)
                {
                    Xml.CreateElementWithAttribute<string>(xmlIMAPGroup, "ActivationType", "value", activationType);
                }
            }
            if (null != imapGroup.ActiveWeather && imapGroup.ActiveWeather.Any())
            {
                foreach (String weatherType in imapGroup.ActiveWeather)
                {
                    Xml.CreateElementWithAttribute<string>(xmlIMAPGroup, "ActiveWeatherType", "value", weatherType);
                }
            }
            if (imapGroup.ActiveHours != 0)
            {
                Xml.CreateElementWithAttribute<int>(xmlIMAPGroup, "ActiveHours", "value", imapGroup.ActiveHours);
            }

            // If the static container has no entities - we don't export it as there is no point for it to exist
            if (imapGroup.NumEntities() > 0)
            {
                // The element is built first but discarded for a group with no entities, so
                // WriteManifestData leaves that group out.
                return xmlIMAPGroup;
            }

            return null;
        }

        #region Manifest IMAPDependency (old style)
        /// <summary>
        /// Return the manifest IMAPDependencyerialized XML element (containing
        /// "name" and "interiorFilename" for an IMAP container.  This is 
        /// required in the maketxpn configuration file.
        /// </summary>
        /// <param name="kvp"></param>
        /// <returns></returns>
        /// 
        protected XElement 
        AsManifestIMAPDependency(KeyValuePair<String, IMAPContainer> kvp)
        {
            // Thin wrapper that splits a map entry into its name and container.
            String name = kvp.Key;
            IMAPContainer container = kvp.Value;
            return (AsManifestIMAPDependency(name, container));
        }

        /// <summary>
        /// Return the manifest IMAPDependency serialized XML element (containing
        /// "name" and "interiorFilename" for an IMAP container.  This is 
        /// required in the maketxpn configuration file.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        /// 
        protected XElement 
        AsManifestIMAPDependency(String name, IMAPContainer container)
        {
            // Only the first entity decides. A dependency is emitted only when that entity is a
            // MiloTri or a Milo; empty containers and other kinds yield null.
            if (0 < container.Entities.Count)
            {
                if (container.Entities[0].Object.IsMiloTri() || container.Entities[0].Object.IsMilo())
                {
                    String rpfFilename;
                    // This can be set-up in InteriorContainer, here as well
                    if (container.Entities[0].Object.IsMilo() || container.Entities[0].Object.IsInternalRef())
                    {
                        // Embedded interior definition; name is interior LODs name.
                        rpfFilename = container.Name;
                    }
                    else if (container.Entities[0].Object.IsRefObject())
                    {
                        // A reference takes the referenced file's name without its extension, so
                        // 'interiors/int_a.xml' gives 'int_a'.
                        rpfFilename = Path.GetFileNameWithoutExtension(
                            container.Entities[0].Object.RefFile);
                    }
                    else
                    {
                        Log.Log__WarningCtx(container.Entities[0].Object.Name, 
                            "Invalid interior entity {0} ({1}).  See {2} for more information.",
                            container.Entities[0].Object.Name,
                            container.Entities[0].Object.Class,
                            HREF_INVALID_INTERIOR_ENTITY);
                        return (null);
                    }

                    if (String.IsNullOrEmpty(rpfFilename))
                    {
                        Log.Log__WarningCtx(container.Entities[0].Object.Name,
                            "Interior file '{0}' could not be found. See {1} for more information.",
                            container.Entities[0].Object.Name,
                            HREF_INTERIOR_NOT_FOUND_ENTITY);
                        return null;
                    }

                    // If this is a DLC we want to remove this so that it actually points at the right map file in the m_stream
                    if (IsDLC && !container.Entities[0].Object.IsNewDLCObject())
                    {
                        // For DLC builds, objects that are not new DLC content lose the project's
                        // map prefix from the file name, matched without regard to case.
                        string mapPrefix = MapAsset.GetMapProjectPrefix(Branch.Project);
                        if (!string.IsNullOrEmpty(mapPrefix))
                        {
                            rpfFilename = StringExtensions.Replace(rpfFilename, mapPrefix, "", StringComparison.OrdinalIgnoreCase);
                        }
                    }
                    
                    // Attribute order is interiorFilename then imapName.
                    XElement xIMAPDep = new XElement("IMAPDependency");
                    xIMAPDep.Add(new XAttribute("interiorFilename", rpfFilename));
                    xIMAPDep.Add(new XAttribute("imapName", name));
                    return (xIMAPDep);
                }
            }
            return (null);
        }
        #endregion // Manifest IMAPDependency (old style)

        #region Manifest IMAPDependency2 (new style)
        /// <summary>
        /// Return the manifest IMAPDependency2 serialized XML element (
        /// containing "name" and "interiorFilename" for an IMAP container.  
        /// This is required in the maketxpn configuration file.
        /// </summary>
        /// <param name="dependency"></param>
        /// <returns></returns>
        /// 
        protected XElement 
        AsManifestIMAPDependency2(ManifestDependency dependency)
        {
            // Debug.Assert checks only in debug builds; in other builds a null dependency fails on
            // the next member access.
            Debug.Assert(null != dependency);
            bool isInterior = dependency.IsInterior;
            bool hasITYPDependencies = (dependency.ITYPDependencies.Length > 0);
            // Entries are written only for interiors or for IMAPs with ITYP dependencies. The IMAP
            // name is the file name without its extension.
            if (isInterior || hasITYPDependencies)
            {
                String imapName = Path.GetFileNameWithoutExtension(dependency.IMAPFile);
                XElement xIMAPDep2 = AsManifestIMAPDependency2(
                    isInterior, imapName, dependency.ITYPDependencies.ToArray());
                return (xIMAPDep2);
            }
            return (null);
        }

        /// <summary>
        /// Return the manifest IMAPDependency2 serialized XML element (
        /// containing "name" and "interiorFilename" for an IMAP container.  
        /// This is required in the maketxpn configuration file.
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        /// 
        protected XElement 
        AsManifestIMAPDependency2(IMAPContainer container)
        {
            // A container counts as an interior only when it holds exactly one entity and that
            // entity is an InteriorEntity. A container holding two interiors counts as not
            // interior.
            bool isInterior = ((1 == container.Entities.Count) &&
                (1 == container.Entities.Count(entity => (entity as InteriorEntity) != null)));
            bool hasITYPDependencies = (container.Dependencies.Length > 0);
            if (isInterior || hasITYPDependencies)
            {
                XElement xIMAPDep2 = AsManifestIMAPDependency2(
                    isInterior, container.Name, container.Dependencies);
                return (xIMAPDep2);
            }
            return (null);
        }

        /// <summary>
        /// Return the manifest IMAPDependency2 serialized XML element (
        /// containing "name" and "interiorFilename" for an IMAP container.  
        /// This is required in the maketxpn configuration file.
        /// </summary>
        /// <param name="isInterior"></param>
        /// <param name="containerName"></param>
        /// <param name="dependencies"></param>
        /// <returns></returns>
        /// 
        protected XElement 
        AsManifestIMAPDependency2(bool isInterior, String containerName, String[] dependencies)
        {
            // ITYP names are sorted and joined with ';', so ['b','a'] gives 'a;b'. A null or empty
            // list writes an empty itypNames attribute, so the attribute is always present.
            bool hasITYPDependencies = (dependencies != null && dependencies.Length > 0);
            XElement xIMAPDep2 = new XElement("IMAPDependency2");
            // isInterior is written through bool.ToString, giving 'True' or 'False'.
            xIMAPDep2.Add(new XAttribute("isInterior", isInterior.ToString()));
            xIMAPDep2.Add(new XAttribute("imapName", containerName));
            if (hasITYPDependencies)
            {
                List<String> itypDependencies = new List<String>(dependencies);
                itypDependencies.Sort();
                xIMAPDep2.Add(new XAttribute("itypNames", String.Join(";", itypDependencies)));
            }
            else
            {
                xIMAPDep2.Add(new XAttribute("itypNames", ""));
            }
            return (xIMAPDep2);
        }
        #endregion

        #endregion // Private Static Methods

        #region Controller Methods
        /// <summary>
        /// Reset the container.
        /// </summary>
        protected override void
        Reset()
        {
            // The base state is reset first. Then the two dictionaries this class owns are
            // replaced, dropping all groups and interiors from any earlier run.
            base.Reset();

            GroupContainers = new Dictionary<String,IMAPGroupContainer>();
            InteriorContainerMap = new Dictionary<String, IMAPContainer>();
        }

        /// <summary>
        /// Process array of LORVIVIO.SceneXml.Scene into IMAP CMapData structure.
        /// </summary>
        /// <param name="scenes"></param>
        ///
        protected override void
        ProcessScenes(IEnumerable<Scene> scenes)
        {
            // Fills the containers first; the naming and linking below need every object already
            // in place.
            base.ProcessScenes(scenes);

            foreach (KeyValuePair<String, IMAPContainer> kvp in InteriorContainerMap)
            {
                // A manual-stream interior keeps its key as its name and gets the manual-stream
                // flag. Any other interior is renamed '<static>_<key>', parented to the static
                // container, and its entities are linked through SetParentEntity with the static
                // container. For static 'foo' and key 'int_a' the name is 'foo_int_a'.
                if (IsManualStreamInteriorIMAP(kvp.Value))
                {
                    kvp.Value.Name = kvp.Key;
                    kvp.Value.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
                }
                else
                {
                    kvp.Value.Parent = StaticContainer;
                    kvp.Value.Name = String.Format("{0}_{1}", StaticContainer.Name, kvp.Key);
                    foreach (Entity entity in kvp.Value.Entities)
                    {
                        SetParentEntity(entity, StaticContainer);
                    }
                }
            }

            // Process all IMAP LOD and child parent indices.
            // This has to be done here as we want to have all Entities serialised
            // to have been processed in the SceneToIMAPContainerFilter elsewhere.
            foreach (IMAPGroupContainer group in GroupContainers.Values)
            {
                 // Group streamed entities pass their own group's Streamed container to
                 // SetParentEntity, while the interiors above pass the static container.
                 foreach ( Entity entity in group.Streamed.Entities)
                    SetParentEntity(entity, group.Streamed);
                
                 foreach ( Entity entity in group.Static.Entities )
                 {
                     // Only SLOD1 and LOD entities in Static are linked. SLOD1 takes its children
                     // from Static and Streamed and looks for its parent in StaticSLOD. LOD takes
                     // its children from the same two and looks for its parent in Static. Other
                     // levels are not linked.
                     switch (entity.Object.LODLevel)
                     {
                         // defined SLOD entity.
                         case ObjectDef.LodLevel.SLOD1:
                             SetChildEntities(entity, new Framework.Collections.IMAPContainer[] { group.Static, group.Streamed });
                             SetParentEntityFromContainer(entity, group.StaticSLOD);
                             break;

                         // Regular LOD entity.
                         case ObjectDef.LodLevel.LOD:
                             SetChildEntities(entity, new Framework.Collections.IMAPContainer[] { group.Static, group.Streamed });
                             SetParentEntityFromContainer(entity, group.Static);
                             break;

                         case ObjectDef.LodLevel.HD:
                         case ObjectDef.LodLevel.SLOD2:
                         case ObjectDef.LodLevel.SLOD3:
                         case ObjectDef.LodLevel.DEFAULT:
                             break;
                     }
                 }

                 // Every StaticSLOD entity takes its children from StaticSLOD and Static and its
                 // parent from StaticSLOD, whatever its LOD level.
                 foreach (Entity entity in group.StaticSLOD.Entities)
                 {
                     SetChildEntities(entity, new Framework.Collections.IMAPContainer[] { group.StaticSLOD, group.Static });
                     SetParentEntityFromContainer(entity, group.StaticSLOD);
                 }
            }
        }

        /// <summary>
        /// Process a single LORVIVIO.SceneXml.Scene into CMapData structure.
        /// </summary>
        /// <param name="scene"></param>
        ///
        protected override void 
        ProcessScene(Scene scene)
        {
            // One block per scene is added to the static container before that scene's objects are
            // processed. AsCMapData later writes only the first block.
            StaticContainer.AddBlock(new Block(scene));
            base.ProcessScene(scene);
        }

        /// <summary>
        /// Process a single LORVIVIO.SceneXml.TargetObjectDef into CMapData structure.
        /// </summary>
        /// <param name="o"></param>
        /// 
        protected override void 
        ProcessSceneObject(TargetObjectDef o)
        {
            // Skip objects which have been dynamically excluded
            if (IsExcluded(o))
                return;

            // Skip objects marked as don't export or generally for deletion
            if (o.DontExport() || o.DontExportIPL() || SceneOverrideIntegrator.Instance.IsObjectMarkedForDeletion(o))
                return;

            // Defer exporting LOD Children, which are handled in IMPORT for standard exports
            if (o.HasDrawableLODChildren() || o.HasRenderSimParent() || o.HasShadowMeshLink())
                return;

            // Skip LOD containers as they are handled by their associated ref objects
            if (o.IsContainer()) 
            {
                // A container object produces nothing itself. Its children are processed as if
                // they sat at top level, and each passes the same filters.
                foreach (TargetObjectDef sub_obj in o.Children)
                    ProcessSceneObject(sub_obj);
                return;
            }
            
            // A time cycle box is added only when its type is not listed in
            // NonSerialisedTimeCycleTypes, ignoring case. A listed box is dropped, because the
            // else-if chain ends here.
            if (o.IsTimeCycleBox())
            {
                String type = o.GetAttribute<String>(AttrNames.TWODFX_TCYC_BOX_IDSTRING, AttrDefaults.TWODFX_TCYC_BOX_IDSTRING);
                if (!NonSerialisedTimeCycleTypes.Any(t => t.Equals(type, StringComparison.OrdinalIgnoreCase)))
                {
                    StaticContainer.AddTimeCycleModifierBox(o);
                    return;
                }
            }
            else if (o.IsMiloTri() || (o.IsMilo() && SceneType.EnvironmentInterior == o.MyScene.SceneType))
            {
                // Add object to an interior container (MiloTri) or group container (IPL Defined)
                string group = o.GetAttribute<string>(AttrNames.OBJ_IPL_GROUP, AttrDefaults.OBJ_IPL_GROUP).ToLower();
                // An interior whose group name is neither empty nor the default goes into that
                // IMAP group's Streamed part; otherwise it gets its own interior container below.
                bool groupAdded = !String.IsNullOrEmpty(group) && !group.Equals(AttrDefaults.OBJ_IPL_GROUP, StringComparison.OrdinalIgnoreCase);

                if (groupAdded)
                {
                    // AllNewContent makes every object count as new DLC content.
                    bool isNewDLCObject = Branch.Project.ForceFlags.AllNewContent || o.IsNewDLCObject();

                    // Make sure to append the map postfix on the IPL group for milos
                    if (IsDLC)
                    {
                        if (isNewDLCObject)
                        {
                            group = MapAsset.AppendMapPrefixIfRequired(Branch.Project, group);
                        }
                    }

                    // Find map group given IPL group name.
                    IMAPGroupContainer groupContainer = null;
                    // Groups are created on first use and shared by every later object with the
                    // same final name.
                    if (GroupContainers.ContainsKey(group))
                    {
                        groupContainer = GroupContainers[group];
                    }
                    else
                    {
                        groupContainer = new IMAPGroupContainer(group);
                        GroupContainers.Add(group, groupContainer);
                    }

                    // For a MiloTri, a streaming-extents child sets the instance's override box
                    // and object children become entities inside the instance; anything else is
                    // warned about and skipped. A grouped Milo warns about each child and keeps
                    // none.
                    InteriorEntity instance = new InteriorEntity(o);
                    if (o.IsMiloTri())
                    {
                        foreach (TargetObjectDef child in o.Children)
                        {
                            if (child.IsStreamingExtentsOverrideBox())
                                instance.StreamingExtentsOverride = child.WorldBoundingBox;
                            else if (child.IsObject())
                                instance.AddEntity(new Entity(child));
                            else
                            {
                                Log.Log__WarningCtx(o.Name, "Interior with IPL Group '{0}' has unsupported sub-object '{1}'.  Ignoring.",
                                    o.Name, child.Name);
                            }
                        }
                    }
                    else if (o.IsMilo())
                    {
                        foreach (TargetObjectDef child in o.Children)
                        {
                            Log.Log__WarningCtx(o.Name, "Interior with IPL Group '{0}' has unsupported sub-object '{1}'.  Ignoring.",
                                o.Name, child.Name);
                        }
                    }
                    groupContainer.Streamed.AddEntity(instance);

                    // We append a further interior container so that the map ver YML processing stays the same and the
                    // SM IMAP Processing determines how which containers go in the DLC m_stream and which go in the base game map_s
                    String interiorContainerName = InteriorNameMap.GetContainerNameFromObject(instance.Object);

                    // Only Milos get an interior IMAP dependency. When the object's DLC status
                    // matches the build, meaning a base object in a base build or a new object in
                    // a DLC build, or all content is forced new, the name is
                    // '<static>_<interior>'. Otherwise the static name first loses the map prefix.
                    if (o.IsMilo())
                    {
                        if (IsDLC == o.IsNewDLCObject() || Branch.Project.ForceFlags.AllNewContent)
                        {
                            // DLC IPL group depends on base game IMAP group.
                            String imapDependency = String.Format("{0}_{1}", 
                                StaticContainer.Name, interiorContainerName);
                            AddContainerDependency(groupContainer.Streamed, imapDependency);                        }
                        else
                        {
                            // Remove the map project prefix
                            string mapPrefix = MapAsset.GetMapProjectPrefix(Branch.Project);
                            string containerName = StaticContainer.Name;
                            if (!string.IsNullOrEmpty(mapPrefix))
                            {
                                containerName = StringExtensions.Replace(containerName, mapPrefix, "", StringComparison.OrdinalIgnoreCase);
                            }
                            
                            // We're likely in coregame, so we reference in the dependency map_s
                            String imapDependency = String.Format("{0}_{1}", 
                                containerName, interiorContainerName);
                                AddContainerDependency(groupContainer.Streamed, imapDependency);
                        }                        
                            
                    }
                }
                else
                {
                    // An ungrouped interior gets a fresh container holding one InteriorEntity. Car
                    // generators under the interior go into that container instead of the scene
                    // lists, and a Milo keeps only its car generator children.
                    IMAPContainer interiorContainer = new IMAPContainer();
                    InteriorEntity threeddEntity = new InteriorEntity(o);
                    if (o.IsMiloTri())
                    {
                        foreach (TargetObjectDef child in o.Children)
                        {
                            if (child.IsStreamingExtentsOverrideBox())
                                threeddEntity.StreamingExtentsOverride = child.WorldBoundingBox;
                            else if (child.IsObject())
                                threeddEntity.AddEntity(new Entity(child));
                            else if (child.IsCarGen())
                                interiorContainer.AddCarGen(new CarGen(child));
                        }
                    }
                    else if (o.IsMilo())
                    {
                        foreach (TargetObjectDef child in o.Children)
                        {
                            if (child.IsCarGen())
                                interiorContainer.AddCarGen(new CarGen(child));
                        }

                    }
                    interiorContainer.AddEntity(threeddEntity);
                    
                    // We append a further interior container so that the map ver YML processing stays the same and the
                    // SM IMAP Processing determines how which containers go in the DLC m_stream and which go in the base game map_s
                    String interiorContainerName = InteriorNameMap.GetContainerNameFromObject(threeddEntity.Object);

                    // The same dependency rule as for grouped Milos, applied to this interior
                    // container.
                    if (o.IsMilo())
                    {
                        if (IsDLC == o.IsNewDLCObject() || Branch.Project.ForceFlags.AllNewContent)
                        {
                            // DLC IPL group depends on base game IMAP group.
                            String imapDependency = String.Format("{0}_{1}", 
                                StaticContainer.Name, interiorContainerName);
                            AddContainerDependency(interiorContainer, imapDependency);                            
                        }
                        else
                        {
                            // Remove the map project prefix
                            string mapPrefix = MapAsset.GetMapProjectPrefix(Branch.Project);
                            string containerName = StaticContainer.Name;
                            if(!string.IsNullOrEmpty(mapPrefix))
                            {
                                containerName = StringExtensions.Replace(containerName, mapPrefix, "", StringComparison.OrdinalIgnoreCase);
                            }
                            
                            // We're likely in coregame, so we reference in the dependency map_s
                            String imapDependency = String.Format("{0}_{1}", 
                                containerName, interiorContainerName);
                                AddContainerDependency(interiorContainer, imapDependency);
                        }
                    }
                    // Dictionary.Add throws when two interiors map to the same container name, so
                    // InteriorNameMap must give each interior a distinct name.
                    InteriorContainerMap.Add(interiorContainerName, interiorContainer);
                }
            }
            else if (o.IsCarGen())
            {
                // A car generator with a group goes to that group's Streamed part. Others go to
                // the scene streamed container, from which Process later adds the container-less
                // ones to the long set.
                CarGen cargen = new CarGen(o);
                
                // Find if we've got an IPL Group parameter.
                String carGenPropGroup = o.GetAttribute<string>(
                    AttrNames.OBJ_IPL_GROUP, AttrDefaults.OBJ_IPL_GROUP).ToLower();
                bool groupAdded = !String.IsNullOrEmpty(carGenPropGroup) &&
                                        !carGenPropGroup.Equals(AttrDefaults.OBJ_IPL_GROUP, StringComparison.OrdinalIgnoreCase);

                // The map prefix step runs on every car generator's group name, whether or not the
                // object is new DLC content, before the group lookup.
                carGenPropGroup = MapAsset.AppendMapPrefixIfRequired(Branch.Project, carGenPropGroup);

                // Find map group given IPL group name.
                IMAPGroupContainer groupContainer = null;
                if (groupAdded)
                {
                    // Creates the group if needed, then reads it back from the dictionary in both
                    // cases.
                    if (!GroupContainers.ContainsKey(carGenPropGroup))
                    {
                        groupContainer = new IMAPGroupContainer(carGenPropGroup);
                        GroupContainers.Add(carGenPropGroup, groupContainer);
                    }

                    groupContainer = GroupContainers[carGenPropGroup];
                    groupContainer.Streamed.AddCarGen(cargen);
                }
                else
                {
                    SceneStreamedContainer.AddCarGen(cargen);
                }
            }
            else if (o.IsOcclusion())
            {
                // Occluders are stored as placeholders and resolved later in Serialise. Any other
                // occlusion type logs an error and is dropped.
                if (o.IsOcclusionBox())
                {
                    OcclusionContainer.AddBoxPlaceholder(o);
                }
                else if (o.IsOcclusionMesh())
                {
                    OcclusionContainer.AddMeshPlaceholder(o);
                }
                else
                {
                    Log.Log__ErrorCtx(o.Name, "Object has unknown occlusion type.");
                }
            }
            else if (o.IsStreamingExtentsOverrideBox())
            {
                // A streaming-extents box outside an interior sets the single override on the
                // occlusion container; a later box replaces an earlier one.
                OcclusionContainer.StreamingExtentsOverride = o.WorldBoundingBox;
            }
            // Geometry that is defined as part of a group. Could be LOD or Business
            else if (o.IsIMAPGroupDefinition())
            {
                // For a group definition, the name comes from a parameter, is lower-cased and, for
                // new DLC content, gets the prefix. Its activation, weather and hour settings
                // replace any set by an earlier definition of the same group.
                string groupName = o.GetParameter<string>(ParamNames.OBJECT_GROUP_NAME, ParamDefaults.OBJECT_GROUP_NAME).ToLower();
                bool isNewDLCObject = Branch.Project.ForceFlags.AllNewContent || o.IsNewDLCObject();

                if (Branch.Project.IsDLC)
                {
                    if (isNewDLCObject)
                    {
                        groupName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, groupName);
                    }
                }

                IMAPGroupContainer group = null;
                if (!GroupContainers.ContainsKey(groupName))
                {
                    group = new IMAPGroupContainer(groupName);
                    GroupContainers.Add(groupName, group);
                }
                else
                {
                    group = GroupContainers[groupName];
                }

                object[] activationsObj = o.GetParameter<object[]>(ParamNames.IMAP_GROUP_TYPES, ParamDefaults.IMAP_GROUP_TYPES);
                // Each entry is converted with 'as string', so any entry that is not a string
                // becomes null in the array.
                String[] activations = new String[activationsObj.Length];
                for (int index = 0; index < activationsObj.Length; ++index)
                {
                    activations[index] = activationsObj[index] as string;
                }
                group.ActivationTypes = activations;

                object[] weatherObj = o.GetParameter<object[]>(
                    ParamNames.IMAP_GROUP_WEATHER_TYPES, ParamDefaults.IMAP_GROUP_WEATHER_TYPES);
                String[] weather = new String[weatherObj.Length];
                for (int index = 0; index < weatherObj.Length; ++index)
                {
                    weather[index] = weatherObj[index] as string;
                }
                group.ActiveWeather = weather;

                group.ActiveHours = o.GetParameter<int>(
                    ParamNames.IMAP_GROUP_TIME, ParamDefaults.IMAP_GROUP_TIME);

                // Process the children
                foreach (TargetObjectDef child in o.Children)
                {
                    // Children are processed normally, so each one lands in a group by its own IPL
                    // group attribute, not by this definition's name.
                    ProcessSceneObject(child);
                }
            }
            else if (o.IsObject())
            {
                // Find if we've got an IPL Group parameter.
                String iplGroupName = o.GetAttribute<string>(AttrNames.OBJ_IPL_GROUP, AttrDefaults.OBJ_IPL_GROUP).ToLower();
                // A group name that is empty or equal to the default means no group; new DLC
                // content gets the prefix below.
                bool iplGroupAssigned = 
                    !String.IsNullOrEmpty(iplGroupName) && 
                    !iplGroupName.Equals(AttrDefaults.OBJ_IPL_GROUP, StringComparison.OrdinalIgnoreCase);
                bool isNewDLCObject = Branch.Project.ForceFlags.AllNewContent || o.IsNewDLCObject();

                if (Branch.Project.IsDLC)
                {
                    if (isNewDLCObject)
                    {
                        iplGroupName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, iplGroupName);
                    }
                }

                // Find map group given IPL group name.
                IMAPGroupContainer iplGroup = null;
                // iplGroup stays null when no group is assigned, and every use of it below is
                // guarded by iplGroupAssigned.
                if (iplGroupAssigned && !GroupContainers.ContainsKey(iplGroupName))
                {
                    iplGroup = new IMAPGroupContainer(iplGroupName);
                    GroupContainers.Add(iplGroupName, iplGroup);
                }
                else if (iplGroupAssigned)
                {
                    iplGroup = GroupContainers[iplGroupName];
                }
                
                Entity entity = new Entity(o);

                // Routing by LOD level: SLOD2, SLOD3 and ORPHANHD go to the group's StaticSLOD or
                // the static container; LOD and SLOD1 go to the group's Static or the static
                // container; HD and DEFAULT are routed by stream mode. Other LOD levels are not
                // added anywhere.
                switch (o.LODLevel)
                {
                    case ObjectDef.LodLevel.SLOD2:
                    case ObjectDef.LodLevel.SLOD3:
                    case ObjectDef.LodLevel.ORPHANHD: // Add ORPHANHD to SLOD exports.
                        if (iplGroupAssigned)
                            iplGroup.StaticSLOD.AddEntity(entity);
                        else
                            StaticContainer.AddEntity(entity);
                        break;

                    case ObjectDef.LodLevel.LOD:
                    case ObjectDef.LodLevel.SLOD1:
                        if (iplGroupAssigned)
                            iplGroup.Static.AddEntity(entity);
                        else
                            StaticContainer.AddEntity(entity);
                        break;

                    case ObjectDef.LodLevel.HD:
                    case ObjectDef.LodLevel.DEFAULT: // Not LOD's ; default to HD
                        // Within a group, all three streamed modes share the group's Streamed
                        // part, and NotStreamed goes to its Static part. Ungrouped entities keep
                        // the three scene streamed sets apart, so a StreamedLong HD object with no
                        // group goes to SceneStreamedLongContainer.
                        switch (entity.StreamMode)
                    {
                        case Entity.StreamModeType.Streamed:
                            if (iplGroupAssigned)
                                iplGroup.Streamed.AddEntity(entity);
                            else
                                SceneStreamedContainer.AddEntity(entity);
                            break;
                        case Entity.StreamModeType.StreamedLong:
                            if (iplGroupAssigned)
                                iplGroup.Streamed.AddEntity(entity);
                            else
                                SceneStreamedLongContainer.AddEntity(entity);
                            break;
                        case Entity.StreamModeType.StreamedCritical:
                            if (iplGroupAssigned)
                                iplGroup.Streamed.AddEntity(entity);
                            else
                                SceneStreamedCriticalContainer.AddEntity(entity);
                            break;
                        case Entity.StreamModeType.NotStreamed:
                            if (iplGroupAssigned)
                                iplGroup.Static.AddEntity(entity);
                            else
                                StaticContainer.AddEntity(entity);
                            break;
                        }
                        break;
                }
            }
            else if (o.IsContainerLODRefObject() &&
                (null != o.LOD) && o.LOD.Children.Any())
            {
                // Record the LOD container name from the source SLOD2 object.
                TargetObjectDef parentContainedObj = InterContainerLODManager.Instance.GetSourceSLOD2ObjectDef(o);
                // The LOD container name is the source scene's file name, or '<iplgroup>_slod'
                // when the source SLOD2 object has an IPL group attribute; group 'farm' gives
                // 'farm_slod'.
                if (null != parentContainedObj)
                {
                    String fn = Path.GetFileNameWithoutExtension(parentContainedObj.MyScene.Filename);

                    // Extract the IPL group name for the parent container to determine
                    // if we are to parent it under a specific SLOD level.
                    if (parentContainedObj.Attributes.ContainsKey(AttrNames.OBJ_IPL_GROUP))
                    {
                        String parentIPLGroup = parentContainedObj.GetAttribute<string>(AttrNames.OBJ_IPL_GROUP, AttrDefaults.OBJ_IPL_GROUP).ToLower();
                        fn = String.Format("{0}_slod", parentIPLGroup);
                    }

                    // Only the first name found is kept; a different later name produces a warning
                    // and is ignored.
                    if (String.IsNullOrEmpty(lodContainerName_))
                    {
                        lodContainerName_ = fn;
                    }
                    else if (fn != lodContainerName_)
                    {
                        Log.Log__Warning("Found a second LOD container named {0} when another named {1} had already been found.", fn, lodContainerName_);
                    }
                }
                else
                {
                    Log.Log__ErrorCtx(o.Name, "Failed to look up the source SLOD2 object for {0}, in {1}.",
                        o.Name, o.Parent.Name);
                }
            }
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Adds an ITYP dependency for each entity whose archetype is core-game content; reference
        /// objects, Milos and new DLC objects are skipped. Names are lower-cased before the lookup,
        /// so the map's keys must be lower case. A missing entry logs an error and adds nothing.
        /// </summary>
        private void
        AddDependenciesForCoreGame(IMAPContainer container, IDictionary<String, String> archetypeToITYPMap)
        {
            foreach (Entity entity in container.Entities)
            {
                if (!entity.Object.IsRefObject() && !entity.Object.IsMilo())
                {
                    bool isNewDLCObject = Branch.Project.ForceFlags.AllNewContent || entity.Object.IsNewDLCObject();
                    if (!isNewDLCObject)
                    {
                        string archetypeName = entity.Object.GetObjectName().ToLower();
                        String itypName;
                        // TryGetValue leaves itypName null on a miss, which the null check below
                        // relies on.
                        archetypeToITYPMap.TryGetValue(archetypeName, out itypName);
                        if (itypName != null)
                        {
                            container.AddDependency(itypName);
                        }
                        else
                        {
                            Log.Log__Error("Failed to find archetype ITYP for '{0}'.", archetypeName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write manifest IMAP dependency data.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// 
        private void
        WriteIMAPDependencyManifestData(XDocument xmlDoc)
        {
            // Write static data.
            XElement xDependency = AsManifestIMAPDependency2(StaticContainer);
            // A container produces an entry only when it has entities and
            // AsManifestIMAPDependency2 accepts it. The order is static, split streamed, groups,
            // then interiors.
            if (xDependency != null && StaticContainer.Entities.Count > 0)
            {
                xmlDoc.Root.Add(xDependency);
            }

            #region Write streamed data
            foreach (IMAPContainer container in StreamedContainers)
            {
                if (container.Entities.Count == 0)
                    continue;
                xDependency = AsManifestIMAPDependency2(container);
                if (xDependency != null)
                {
                    xmlDoc.Root.Add(xDependency);
                }
            }
            foreach (IMAPContainer container in StreamedLongContainers)
            {
                if (container.Entities.Count == 0)
                    continue;
                xDependency = AsManifestIMAPDependency2(container);
                if (xDependency != null)
                {
                    xmlDoc.Root.Add(xDependency);
                }
            }
            foreach (IMAPContainer container in StreamedCriticalContainers)
            {
                if (container.Entities.Count == 0)
                    continue;
                xDependency = AsManifestIMAPDependency2(container);
                if (xDependency != null)
                {
                    xmlDoc.Root.Add(xDependency);
                }
            }
            #endregion // Write streamed data

            #region Write IMAP-group data.
            // For groups, the three parts are checked separately, in the order StaticSLOD, Static,
            // Streamed.
            foreach (KeyValuePair<String, IMAPGroupContainer> kvp in GroupContainers)
            {
                // Add manifest IMAP dependancy entries for the static data.
                xDependency = AsManifestIMAPDependency2(kvp.Value.StaticSLOD);
                if (xDependency != null && kvp.Value.StaticSLOD.Entities.Count > 0)
                {
                    xmlDoc.Root.Add(xDependency);
                }

                xDependency = AsManifestIMAPDependency2(kvp.Value.Static);
                if (xDependency != null && kvp.Value.Static.Entities.Count > 0)
                {
                    xmlDoc.Root.Add(xDependency);
                }

                XElement xDependency2 = AsManifestIMAPDependency2(kvp.Value.Streamed);
                if (xDependency2 != null && kvp.Value.Streamed.Entities.Count > 0)
                {
                    xmlDoc.Root.Add(xDependency2);
                }
            }
            #endregion // Write IMAP-group data.

            #region Write interior container data.
            // Interior containers from InteriorContainerMap come last; a group's own interiors are
            // not listed here.
            foreach (KeyValuePair<String, IMAPContainer> kvp in InteriorContainerMap)
            {
                if (kvp.Value.Entities.Count == 0)
                    continue;

                xDependency = AsManifestIMAPDependency2(kvp.Value);
                if (xDependency != null)
                {
                    xmlDoc.Root.Add(xDependency);
                }
            }
            #endregion // Write interior container data.
        }
        #endregion // Private Methods

        #region Private Helper Methods

        /// <summary>
        /// Same lookup as GetLightInstanceAttribute, but for properties.
        /// </summary>
        private T 
        GetLightInstanceProperty<T>(TargetObjectDef instObj, string propKey, T defaultVal, string[] instProps)
        {
            if (instProps.Contains(propKey))
            {
                return instObj.GetProperty<T>(propKey, defaultVal);
            }
            return instObj.RefObject.GetProperty<T>(propKey, defaultVal);
        }

        /// <summary>
        /// Uses the instance's own value when attrKey is in the override list and the referenced
        /// object's value otherwise. Contains is an exact, case-sensitive match and the list was
        /// lower-cased in AsCExtensionDefLightEffect, so attrKey must be lower case to match.
        /// </summary>
        private T
        GetLightInstanceAttribute<T>(TargetObjectDef instObj, string attrKey, T defaultVal, string[] instAttrs)
        {
            if (instAttrs.Contains(attrKey))
            {
                return instObj.GetAttribute<T>(attrKey, defaultVal);
            }
            return instObj.RefObject.GetAttribute<T>(attrKey, defaultVal);
        }

        #endregion Private Helper Methods

        #region IMAPManualStreamHelpers

        /// <summary>
        /// True when the container is in manualStreamInteriorIMAPs_. List Contains compares using
        /// the container type's equality.
        /// </summary>
        private bool
        IsManualStreamInteriorIMAP(IMAPContainer imapContainer)
        {
            return manualStreamInteriorIMAPs_.Contains(imapContainer);
        }
		
		#endregion // IMAPManualStreamHelpers
		
        #region Constants
        /// <summary>
        /// Maximum node data size.
        /// </summary>
        private static readonly int maxOcclusionNodeDataSize_ = 32768;
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Static, so it is shared by every instance, including the one behind _AsCEntityDef.
        /// AsCMapData reads it to choose between one worker and unlimited workers.
        /// </summary>
        public static bool Parallelise = false;
        #endregion
    } // SceneSerialiserIMAP
} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG
