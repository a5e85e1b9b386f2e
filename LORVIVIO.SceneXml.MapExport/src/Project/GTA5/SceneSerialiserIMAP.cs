/*
 * Turns scene objects into map-data XML files and the manifest entries that describe them. Process
 * first names the static container after the output path, then lets ProcessScenes and
 * ProcessSceneObject route each object by type, IPL group, LOD level and stream mode into the
 * static, streamed, long, critical, interior, occlusion or group containers. It then splits the
 * three streamed containers with a quad tree, parents them to the static container and attaches
 * ITYP dependencies. Serialise sends every container through Write, which builds the CMapData tree
 * via AsCMapData and the entity, interior, cargen, time-cycle, block, instanced and extension
 * helpers; scenes that hold occluders write only split occlusion nodes instead. WriteManifestData
 * reads the same containers again, so all three calls share the member dictionaries, the split
 * lists and the static Parallelise flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.SceneXml.MapExport.Framework;
using LORVIVIO.SceneXml.MapExport.Algorithm;
using LORVIVIO.SceneXml.MapExport.Project.GTA5.Algorithm;
using LORVIVIO.Metadata.Util;
using LORVIVIO.SceneXml.MapExport.Project.GTA5.Collections;
using LORVIVIO.SceneXml.MapExport.Util;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.ManagedRage;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.SceneXml.MapExport.Occlusion;
using XmlUtil = LORVIVIO.Metadata.Util.Xml;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5
{
    /// <summary>
    /// Serialises scene objects into map-data containers: one static container, quad-tree split
    /// streamed, long-streamed and critical containers, per-interior containers and named group
    /// containers. Process must run before Serialise and WriteManifestData, because they read the
    /// containers Process fills.
    /// </summary>
    public class SceneSerialiserIMAP
        : LORVIVIO.SceneXml.MapExport.Framework.SceneSerialiserIMAP<IMAPContainer>
    {
        #region Static Constant Members

        /// <summary>
        /// IMAP Version for serialised data.
        /// </summary>
        protected const int IMAP_VERSION = 2;

        /// <summary>
        /// Standard .NET "f" pattern: the full date followed by the short time, in the current
        /// culture. AsCBlockDesc uses it for the block's time element, so the text can differ
        /// between machines with different culture settings.
        /// </summary>
        protected const string DATETIME_FORMAT = "f";

        protected const string HREF_DUPE_LOD_HIERARCHIES =
            "https://wiki.example/index.php/Map_Export_Errors#Object_has_LOD_Children_and_Container_LODs_Defined";
        protected const string HREF_INVALID_CONTAINER =
            "https://wiki.example/index.php/Map_Export_Errors#Invalid_Container_LOD";
        /// <summary>
        /// Help reference added to the warning that AsManifestIMAPDependency logs when the first
        /// entity of an interior container is neither a MILO, an internal reference nor a reference
        /// object.
        /// </summary>
        protected const string HREF_INVALID_INTERIOR_ENTITY =
            "https://wiki.example/index.php/Map_Export_Errors#Invalid_Interior_Entity";
        /// <summary>
        /// Help reference added to the error that AsCMapData logs when an entity needs a LOD parent
        /// index but has no parent entity.
        /// </summary>
        protected const string HREF_EMPTY_PARENT_ENTITY =
            "https://wiki.example/index.php/Map_Export_Errors#IMAP_Empty_Parent_Entity";
        /// <summary>
        /// Help reference added to the warning that AsManifestIMAPDependency logs when an interior
        /// container resolves to a null or empty interior file name.
        /// </summary>
        private const string HREF_INTERIOR_NOT_FOUND_ENTITY =
            "https://wiki.example/index.php/Map_Export_Errors#Interior_File_.27name.27_could_not_be_found";

        /// <summary>
        /// Max entities per IMAP group.
        /// </summary>
        protected const int MAX_ENTITIES_PER_IMAP_GROUP = 1000;

        /// <summary>
        /// Prefix for the door audio hash text that AsCExtensionDefDoor builds from the door's
        /// parent object name.
        /// </summary>
        protected const string EXTENSION_DEF_DOOR_PREFIX = "D_";

        /// <summary>
        /// Maximum occlusion node data size
        /// </summary>
        private readonly static int maxOcclusionNodeDataSize_ = 0x8000;   // 32KB

        #endregion // Static Constant Members

        #region Member Data
        /// <summary>
        /// Constrained/grouped container definitions.
        /// </summary>
        protected Dictionary<string, IMAPGroupContainer> GroupContainers;

        /// <summary>
        /// Interior containers map; key, containerName, value.
        /// </summary>
        protected Dictionary<string, IMAPContainer> InteriorContainerMap;

        /// <summary>
        /// Set in Process to a new quad-tree splitter each time it runs, and used for the streamed,
        /// long and critical splits alike.
        /// </summary>
        private IIMAPSplitAlgorithm<IMAPContainer> m_splitAlgorithm;
        /// <summary>
        /// Interior containers in this list keep their map key as the container and file name and
        /// get the manual-stream flag. ProcessScenes, Serialise and WriteManifestData all test
        /// membership through IsManualStreamInteriorIMAP, so each of them sees the same choice.
        /// </summary>
        private readonly List<IMAPContainer> manualStreamInteriorIMAPs_ = new List<IMAPContainer>();
        /// <summary>
        /// ITYP for non-streamed archetypes. It may be null; Process adds it as a dependency only
        /// when it is non-null and holds at least one archetype.
        /// </summary>
        private ITYPContainer itypContainer_;
        /// <summary>
        /// ITYP for streamed archetypes, added to streamed, long, critical and group streamed
        /// containers under the same non-null and non-empty test.
        /// </summary>
        private ITYPContainer itypStreamedContainer_;
        #endregion

        #region Static Member Data
        /// <summary>
        /// Shared serialiser behind _AsCEntityDef. It is created on the first call and then reused
        /// for every later call in the process.
        /// </summary>
        private static SceneSerialiserIMAP ms_ImapSerialiser;
        /// <summary>
        /// Static, so it is shared by every instance. AsCMapData reads it to choose the degree of
        /// parallelism when it writes entities.
        /// </summary>
        public static bool Parallelise = false;
        #endregion // Static Member Data

        #region Constructor
        /// <summary>
        /// The base class receives the scenes, output directories, interior name map and
        /// non-serialised time-cycle ids; this class keeps only the two ITYP containers.
        /// </summary>
        public SceneSerialiserIMAP(IBranch branch, Scene[] scenes,
            ITYPContainer itypContainer, ITYPContainer itypStreamedContainer,
            string imapStreamDir, string builddir, InteriorContainerNameMap interiorNameMap, 
            string[] nonSerialisedTimeCycleTypes)
            : base(branch, scenes, imapStreamDir, builddir, interiorNameMap, nonSerialisedTimeCycleTypes)
        {
            this.itypContainer_ = itypContainer;
            this.itypStreamedContainer_ = itypStreamedContainer;
            // Reset creates GroupContainers and InteriorContainerMap, so it must run before
            // Process or any accessor that walks those dictionaries.
            Reset();
        }

        /// <summary>
        /// For Instance container serialisation.
        /// </summary>
        private SceneSerialiserIMAP(IBranch branch)
            : base(branch, new Scene[0], String.Empty, String.Empty, new InteriorContainerNameMap(null), new String[0])
        {
            // This instance has no scenes, no output directories and null ITYP containers. It
            // exists only to reach the entity serialisation helpers through _AsCEntityDef.
            Reset();
        }
        #endregion // Constructor

        #region Control Methods
        /// <summary>
        /// Process the Scene(s) into XML data.
        /// </summary>
        public override bool Process(String pathname)
        {
            // Process logs the scene list first, so the log records every scene file even when
            // processing later stops early for occlusion data.
            Log.Log__Message("Starting IMAP processing:");
            Log.Log__Message("\tScenes ({0}):", this.Scenes.Length);
            foreach (Scene scene in this.Scenes)
            {
                Log.Log__Message("\t\t{0}", scene.Filename);
            }

            // Generate StaticContainer from scenes and populate
            // our streaming container objects.
            String filename = Path.GetFileNameWithoutExtension(pathname);
            // The static container takes the output file name without its extension, with the
            // project's map prefix added when AppendMapPrefixIfRequired decides it is needed.
            StaticContainer.Name = MapAsset.AppendMapPrefixIfRequired(this.Branch.Project,
                filename);
            // The static container is its own parent, so LOD parent indices inside it resolve
            // against its own entity list.
            StaticContainer.Parent = StaticContainer;  // We are our own parent
            // ProcessScenes must run after the static name is set, because interior containers and
            // MILO dependency names are built from StaticContainer.Name during it.
            ProcessScenes(this.Scenes);
            // Sorted only here; Serialise writes StaticContainer without sorting it again, so this
            // order is the one written to disk.
            StaticContainer.Entities.Sort();

            // Occlusion scenes produce only occluder data. The streamed containers, parents and
            // dependencies below are never set up for them.
            if (OcclusionContainer.HasData)
            {
                // We're a _occl IMAP.  No streaming containers needed.
                Log.Log__Message("Processed occlusion data. Skipping any other data.");
                // Serialise tests the same HasData flag and takes its occlusion branch, so none of
                // the split lists or dependencies below are needed for this map.
                return (true);
            }

            // Not all containers have data; and shouldn't exhaustingly
            // generate empty files.
            // Just perform splits for available container data.
            String strmInstance = MapAsset.AppendMapPrefixIfRequired(this.Branch.Project, 
                String.Format("{0}_strm", filename));
            // A fresh splitter per Process call; the same instance handles all three splits below.
            this.m_splitAlgorithm = new IMAPSplitQuadTree();
            // The streamed container name gets a "_strm" suffix before the prefix check, so a map
            // "foo" yields split containers named from "foo_strm". The out argument replaces
            // StreamedContainers with the split result.
            this.m_splitAlgorithm.Split(strmInstance, SceneStreamedContainer, 
                out StreamedContainers, false, Entity.StreamModeType.Streamed);

            // carGens without a container go into the _long streamed containers.
            var longInstance =
                MapAsset.AppendMapPrefixIfRequired(this.Branch.Project,
                    String.Format("{0}_long", filename));
            // Only cargens with no container are moved into the long container. They are not
            // removed from SceneStreamedContainer, so they can reach both splits.
            foreach (CarGen carGen in SceneStreamedContainer.CarGens)
            {
                // Cargens that already have a container are left only in the regular streamed
                // split.
                if (!carGen.HasContainer)
                {
                    // The long container receives the cargen object itself, not a copy made here.
                    SceneStreamedLongContainer.AddCarGen(carGen);
                }
            }

            // The boolean argument is true only for the long split.
            this.m_splitAlgorithm.Split(longInstance,
                SceneStreamedLongContainer, out StreamedLongContainers,
                true, Entity.StreamModeType.StreamedLong);


            // Critical container
            String criticalInstance =
                MapAsset.AppendMapPrefixIfRequired(this.Branch.Project,
                    String.Format("{0}_critical", filename));
            // Critical entities get their own split list and later their own "_critical_N" files.
            this.m_splitAlgorithm.Split(criticalInstance,
                SceneStreamedCriticalContainer, out StreamedCriticalContainers,
                false, Entity.StreamModeType.StreamedCritical);

            // Generate Parent/Child relationship data; but only for streamed
            // containers.  This relationship is implicit; and only explicit
            // for the StaticContainer and streamed containers below.
            foreach (IMAPContainer containers in this.StreamedContainers)
            {
                containers.Parent = StaticContainer;
            }
            // Long and critical containers share the static container as parent, just like the
            // regular streamed ones, so LOD parent indices in any of them resolve against the
            // static entity list.
            foreach (IMAPContainer containers in this.StreamedLongContainers)
            {
                containers.Parent = StaticContainer;
            }
            foreach (IMAPContainer containers in this.StreamedCriticalContainers)
            {
                containers.Parent = StaticContainer;
            }

            // Add dependencies.
            if (this.itypContainer_ != null && this.itypContainer_.ArchetypeCount > 0)
            {
                // The static container depends on the static ITYP only when that ITYP holds
                // archetypes, so an empty ITYP never appears in a dependency list.
                AddContainerDependency(this.StaticContainer, this.itypContainer_);
            }

            // The streamed ITYP goes only to the three streamed split lists here; the static
            // container never receives it.
            if (itypStreamedContainer_ != null && itypStreamedContainer_.ArchetypeCount > 0)
            {
                foreach (IMAPContainer containers in this.StreamedContainers)
                {
                    // A streamed container gets the streamed ITYP dependency only when it holds at
                    // least one non-reference object. Containers with only reference objects
                    // depend on other ITYPs.
                    bool containsNativeMapCompObject = containers.Entities.Any(
                        e => !e.Object.IsRefObject());
                    
                    if (containsNativeMapCompObject)
                    {
                        AddContainerDependency(containers, itypStreamedContainer_);
                    }
                }
                foreach (IMAPContainer containers in this.StreamedLongContainers)
                {
                    bool containsNativeMapCompObject = containers.Entities.Any(
                        e => !e.Object.IsRefObject());

                    if (containsNativeMapCompObject)
                    {
                        AddContainerDependency(containers, itypStreamedContainer_);
                    }
                }
                foreach (IMAPContainer containers in this.StreamedCriticalContainers)
                {
                    bool containsNativeMapCompObject = containers.Entities.Any(
                        e => !e.Object.IsRefObject());

                    if (containsNativeMapCompObject)
                    {
                        AddContainerDependency(containers, itypStreamedContainer_);
                    }
                }
            }

            // Each group level is tested on its own. SLOD and Static levels take the static ITYP
            // and the Streamed level takes the streamed ITYP; a level holding only reference
            // objects gets neither. The group's own interior containers are not given dependencies
            // here.
            foreach (IMAPGroupContainer grpContainers in this.GroupContainers.Values)
            {
                bool containsStaticSLODNativeMapCompObject = grpContainers.StaticSLOD.Entities.Any(
                        e => !e.Object.IsRefObject());
                bool containsStaticNativeMapCompObject = grpContainers.Static.Entities.Any(
                        e => !e.Object.IsRefObject());
                bool containsStreamedNativeMapCompObject = grpContainers.Streamed.Entities.Any(
                        e => !e.Object.IsRefObject());

                // The archetype-count test sits next to the content test, so a null ITYP container
                // is never dereferenced.
                if (containsStaticSLODNativeMapCompObject && itypContainer_ != null && itypContainer_.ArchetypeCount > 0)
                {
                    AddContainerDependency(grpContainers.StaticSLOD, itypContainer_);
                }
                if (containsStaticNativeMapCompObject && itypContainer_ != null && itypContainer_.ArchetypeCount > 0)
                {
                    AddContainerDependency(grpContainers.Static, itypContainer_);
                }

                if (containsStreamedNativeMapCompObject && itypStreamedContainer_ != null && itypStreamedContainer_.ArchetypeCount > 0)
                {
                    AddContainerDependency(grpContainers.Streamed, itypStreamedContainer_);
                }
            }

            // Process reports success on every path that returns; failures inside the calls above
            // surface as exceptions, not as false.
            return (true);
        }

        /// <summary>
        /// Adds the dependency by the ITYP container's Name, the same string form the string
        /// overload takes.
        /// </summary>
        private void AddContainerDependency(IMAPContainer container, ITYPContainer itypContainer)
        {
            AddContainerDependency(container, itypContainer.Name);
        }
        /// <summary>
        /// Interior dependencies built in ProcessSceneObject, such as "foo_bar", arrive through
        /// this overload as plain names.
        /// </summary>
        private void AddContainerDependency(IMAPContainer container, string itypName)
        {
            container.AddDependency(itypName);
        }

        /// <summary>
        /// Serialise all processed Scene data to the output directory; including
        /// Scene name subdirectories.
        /// </summary>
        public override bool Serialise(String pathname)
        {
            // The occlusion branch and the standard branch return separately; only the standard
            // branch logs "Done.".
            Log.Log__Message("Starting IMAP serialisation:");

            // A map with occluders writes only occlusion files here; the static, streamed,
            // interior and group containers are not written for it.
            if (OcclusionContainer.HasData)
            {
                // Occlusion map instances are generated separately, with
                // their own node size limits; hence the Split method.  This
                // will generate a list of _occl IMAPContainer objects for
                // the StreamedOcclusionContainers member.
                this.OcclusionContainer.TranslatePlaceholders(this.Scenes);
                // Zero data after placeholder translation fails the whole serialise, and no _occl
                // files are written.
                if (this.OcclusionContainer.DataSize == 0)
                {
                    String msg = String.Format(
                        "Occluders within {0} does not have any data within it.  Occluders may not have exported correctly.",
                        this.StaticContainer.Name);
                    Log.Log__ErrorCtx(StaticContainer.Name, msg);
                    return (false);
                }
                
                // Each returned node is meant to stay within the 32KB node data limit, and each
                // one becomes its own file below.
                Node[] splitNodes = this.OcclusionContainer.Split(
                    maxOcclusionNodeDataSize_);
                // Counter for the two-digit suffix; it starts at 0 for the first split node.
                int n = 0;
                foreach (Node node in splitNodes)
                {
                    // Split occlusion nodes are named with a two-digit counter: name_00, name_01.
                    // Past 99 the counter grows to three digits.
                    String splitNodePath = String.Format("{0}_{1}",
                        this.StaticContainer.Name, n.ToString("00"));
                    // A new container holding nothing but the occlusion node. Write still adds the
                    // scene header comment and an empty entity list.
                    IMAPContainer courierContainer = new IMAPContainer(splitNodePath);
                    courierContainer.OcclusionNode = node;
                    // Both boxes start from the node's world bounds, so the entity extents are
                    // never larger than the streaming extents.
                    courierContainer.EntityBoundingBox.Expand(node.WorldBoundingBox);
                    courierContainer.StreamingBoundingBox.Expand(node.WorldBoundingBox);
                    // The override box only widens the streaming box; it never shrinks it below
                    // the node bounds.
                    if (this.OcclusionContainer.StreamingExtentsOverride != null)
                    {
                        courierContainer.StreamingBoundingBox.Expand(this.OcclusionContainer.StreamingExtentsOverride);
                    }
                    // Occlusion files go to the stream directory, not to the static pathname, and
                    // always use the ".imap" extension.
                    String splitNodeFilename = Path.Combine(this.IMAPStreamDirectory, splitNodePath + ".imap");
                    Write(splitNodeFilename, courierContainer);
                    ++n;
                }

                // Each tuple pairs a node name with its node. The name is used as is, with no
                // static-name prefix and no counter.
                var imapGroupNodes = this.OcclusionContainer.GetIMAPGroupNodes();
                foreach (var imapGroupNode in imapGroupNodes)
                {
                    string nodeName = imapGroupNode.Item1;
                    IMAPContainer courierContainer = new IMAPContainer(nodeName);
                    // Group occlusion nodes are manual-stream only, so they load only when their
                    // group is requested.
                    courierContainer.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
                    courierContainer.OcclusionNode = imapGroupNode.Item2;
                    courierContainer.EntityBoundingBox.Expand(imapGroupNode.Item2.WorldBoundingBox);
                    courierContainer.StreamingBoundingBox.Expand(imapGroupNode.Item2.WorldBoundingBox);
                    if (this.OcclusionContainer.StreamingExtentsOverride != null)
                    {
                        courierContainer.StreamingBoundingBox.Expand(this.OcclusionContainer.StreamingExtentsOverride);
                    }
                    string nodeFilename = Path.Combine(this.IMAPStreamDirectory, nodeName + ".imap");
                    // Group node files are named only by their node name, so two group nodes with
                    // the same name would write to the same file.
                    Write(nodeFilename, courierContainer);
                }

                // Reaching here means every split and group node was written.
                return (true);
            }
            else
            {
                // Standard MapContainer IMAPs are "exclusive" serialisations;
                // we serialise one IMAP at a time; but we then need to force-flush
                // the serialiser to let the GC get the data, so we don't bloat everywhere.
                Write(pathname, StaticContainer);

                // Stream-file numbers follow list order. The Process split decides which data each
                // numbered file holds.
                int n = 0;
                // Stream file numbers start at 0 for each of the three lists, so "_strm_0",
                // "_long_0" and "_critical_0" can all exist together.
                foreach (IMAPContainer container in this.StreamedContainers)
                {
                    // The name comes from the pathname, not from StaticContainer.Name. For
                    // pathname "C:\maps\foo.xml" and stream directory "D:\out", the first file is
                    // "D:\out\foo_strm_0.imap".
                    string containerFilename = Path.Combine(IMAPStreamDirectory,
                        Path.GetFileNameWithoutExtension(pathname)) + String.Format("_strm_{0}.imap", n++);
                    Write(containerFilename, container);
                }
                // Reset so the long files also start at 0.
                n = 0;
                foreach (IMAPContainer container in this.StreamedLongContainers)
                {
                    string containerFilename = Path.Combine(IMAPStreamDirectory,
                        Path.GetFileNameWithoutExtension(pathname)) + String.Format("_long_{0}.imap", n++);
                    Write(containerFilename, container);
                }
                // Reset so the critical files also start at 0.
                n = 0;
                foreach (IMAPContainer container in this.StreamedCriticalContainers)
                {
                    string containerFilename = Path.Combine(IMAPStreamDirectory,
                        Path.GetFileNameWithoutExtension(pathname)) + String.Format("_critical_{0}.imap", n++);
                    Write(containerFilename, container);
                }
                
                // For pathname "foo.xml" and key "int_a", a regular interior is written as
                // "foo_int_a.imap" in the stream directory.
                foreach (var kvp in this.InteriorContainerMap)
                {
                    string interiorIMAPFilename = null;
                    // Manual-stream interiors keep their own key as the file name. All other
                    // interiors are prefixed with the map name, matching the names that
                    // ProcessScenes and WriteManifestData give them.
                    if (IsManualStreamInteriorIMAP(kvp.Value))
                    {
                        interiorIMAPFilename = kvp.Key + ".imap";
                    }
                    else
                    {
                        interiorIMAPFilename = Path.GetFileNameWithoutExtension(pathname) + "_" + kvp.Key + ".imap";
                    }
                    string interiorContainerFilename = Path.Combine(this.IMAPStreamDirectory,
                        interiorIMAPFilename);

                    Write(interiorContainerFilename, kvp.Value);
                }

                // Group files use the group name, not the pathname, so they are named the same no
                // matter which map file is being written.
                foreach (IMAPGroupContainer grpContainer in this.GroupContainers.Values)
                {
                    bool hasNewDLCStaticSLODEntities = grpContainer.StaticSLOD.Entities.Any(e =>
                        e.Object.IsNewDLCObject());
                    bool hasNewDLCStaticEntities = grpContainer.Static.Entities.Any(e =>
                        e.Object.IsNewDLCObject());
                    bool hasNewDLCStreamedEntities = grpContainer.Streamed.Entities.Any(e =>
                        e.Object.IsNewDLCObject());
                    // A group interior counts as DLC content if any of its entities is new DLC
                    // content.
                    bool hasNewDLCInterioirs = grpContainer.InteriorContainerMap.Any(c =>
                        c.Value.Entities.Any(e => e.Object.IsNewDLCObject()));

                    // A DLC build writes a group only when some part of it holds new DLC content,
                    // so base-game groups are not written again.
                    if (!this.IsDLC || hasNewDLCStaticSLODEntities || hasNewDLCStaticEntities ||
                        hasNewDLCStreamedEntities || hasNewDLCInterioirs)
                    {
                        // The group name was already prefixed when the group was created; the
                        // prefix check runs on it again here.
                        string containerName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, 
                            grpContainer.Name);
                        // When a level has no entities, the next level down becomes its own
                        // parent. This happens before the Write calls that follow, so its parent
                        // indices resolve locally.
                        if (grpContainer.StaticSLOD.Entities.Count > 0)
                        {
                            // For group "grp", the SLOD level is written as "grp_slod.imap".
                            string containerFilename = Path.Combine(this.IMAPStreamDirectory,
                                String.Format("{0}_slod.imap", containerName));
                            // Sorting before Write puts the entity elements in sorted order, which
                            // is the order the LOD parent indices of the Static level resolve
                            // against.
                            grpContainer.StaticSLOD.Entities.Sort();
                            Write(containerFilename, grpContainer.StaticSLOD);
                        }
                        else
                        {
                            grpContainer.Static.Parent = grpContainer.Static;  // Make it its own Parent
                        }

                        if (grpContainer.Static.Entities.Count > 0)
                        {
                            // For group "grp", the LOD level is written as "grp_lod.imap".
                            string containerFilename = Path.Combine(this.IMAPStreamDirectory,
                                String.Format("{0}_lod.imap", containerName));
                            // Sorted for the same reason as the SLOD level: the Streamed level
                            // resolves its parent indices against this order.
                            grpContainer.Static.Entities.Sort();
                            Write(containerFilename, grpContainer.Static);
                        }
                        else
                        {
                            grpContainer.Streamed.Parent = grpContainer.Streamed;  // Make it its own Parent
                        }

                        // The count warnings do not stop output: the group is still written.
                        if (grpContainer.NumEntities() == 0)
                        {
                            // NumEntities is called up to three times here; the same count is used
                            // for the test and for the message.
                            Log.Log__WarningCtx(grpContainer.Name, "IMAP Group definition {0} has no objects attached. Misspelled group name?", grpContainer.Name);
                        }
                        else if (grpContainer.NumEntities() > MAX_ENTITIES_PER_IMAP_GROUP)
                        {
                            Log.Log__ErrorCtx(grpContainer.Name, "IMAP Group {0} has {1} entities attached.  There should be no more than {2}. Please split up.", grpContainer.Name, grpContainer.NumEntities(), MAX_ENTITIES_PER_IMAP_GROUP);
                        }
                        
                        // For non-SLOD containers; don't save empty data.
                        if (grpContainer.Streamed.Entities.Any())
                        {
                            // The streamed level has no suffix, so for group "grp" it is
                            // "grp.imap", with the prefix check applied to the file name once
                            // more.
                            string containerFilename = Path.Combine(this.IMAPStreamDirectory,
                                MapAsset.AppendMapPrefixIfRequired(this.Project, String.Format("{0}.imap", 
                                containerName)));
                            Write(containerFilename, grpContainer.Streamed);
                        }
                        // Group interiors are keyed by interior name and written under that name
                        // with the prefix check applied, not under the group name.
                        foreach (var kvp in grpContainer.InteriorContainerMap)
                        {
                            // The prefix check runs on the key, then again on the file name built
                            // from it.
                            string interiorContainerName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, kvp.Key);
                            string strippedInteriorContainerName = MapAsset.AppendMapPrefixIfRequired(this.Project,
                                String.Format("{0}.imap", interiorContainerName));
                            string interiorContainerFilename = Path.Combine(this.IMAPStreamDirectory, 
                                strippedInteriorContainerName);

                            Write(interiorContainerFilename, kvp.Value);
                        }
                    }
                }

                Log.Log__Message("Done.");
                return (true);
            }
        }

        /// <summary>
        /// Writes a single pre-built instance container without running Process; the scenes list
        /// only feeds the header comment in Write.
        /// </summary>
        public void WriteInstanceMapDataContainer(IMAPContainer instanceContainer, 
            string pathname)
        {
            // Parallelizing the async write methods for speed.
            Parallelise = true;
            // Stored on the base class before writing, so the base can reach the container after
            // this call.
            InstanceMapDataContainer = instanceContainer;
            Write(pathname, InstanceMapDataContainer);
            // Because Parallelise is static, every Write running while it is true also uses
            // parallel entity output, not only this one.
            Parallelise = false;
        }

        /// <summary>
        /// Write an empty IMAP container to a pathname.
        /// </summary>
        public void WriteEmptyIMAPFile(String pathname)
        {
            // Even the empty container goes through Write, so the file still gets the header
            // comment, empty sections and the serialiser version.
            Write(pathname, new IMAPContainer());
        }
        #endregion // Control Methods

        #region Accessor Methods
        /// <summary>
        /// The entity bounding box comes from BoundsXYZ on the base class, not from the static
        /// container's own boxes.
        /// </summary>
        public MapDataInfo GetMapDataInfo()
        {
            return new MapDataInfo(this.StaticContainer.Name)
            {
                EntityBoundingBox = this.BoundsXYZ
            };
        }

        /// <summary>
        /// Only the static container gains the dependency; streamed, interior and group containers
        /// keep their lists.
        /// </summary>
        public void AddStaticDependency(string depName)
        {
            this.StaticContainer.AddDependency(depName);
        }

        /// <summary>
        /// Renames a dependency in the static, streamed, long, critical and group containers. The
        /// interior containers in InteriorContainerMap are not visited.
        /// </summary>
        public void ReplaceDependency(string sourceName, string targetName)
        {
            this.StaticContainer.ReplaceDependency(sourceName, targetName);
            foreach (IMAPContainer container in this.StreamedContainers)
            {
                container.ReplaceDependency(sourceName, targetName);
            }
            foreach (IMAPContainer container in this.StreamedLongContainers)
            {
                container.ReplaceDependency(sourceName, targetName);
            }
            foreach (IMAPContainer container in this.StreamedCriticalContainers)
            {
                container.ReplaceDependency(sourceName, targetName);
            }
            foreach (IMAPGroupContainer group in this.GroupContainers.Values)
            {
                group.ReplaceDependency(sourceName, targetName);
            }
        }

        /// <summary>
        /// Replaces one dependency with many, but only in the static container and the groups;
        /// streamed and interior containers keep the old name.
        /// </summary>
        public void ReplaceStaticDependency(string sourceName,
            IEnumerable<string> targetNames)
        {
            this.StaticContainer.ReplaceDependency(sourceName, targetNames);
            foreach (IMAPGroupContainer group in this.GroupContainers.Values)
            {
                group.ReplaceDependencies(sourceName, targetNames);
            }
        }

        /// <summary>
        /// Visits every container kind, including each group level, but not the interior containers
        /// held inside groups.
        /// </summary>
        public void AddDependenciesForCoreGame(IDictionary<string, string> archetypeToITYPMap)
        {
            this.AddDependenciesForCoreGame(this.StaticContainer, archetypeToITYPMap);
            foreach (IMAPContainer container in this.StreamedContainers)
            {
                this.AddDependenciesForCoreGame(container, archetypeToITYPMap);
            }
            foreach (IMAPContainer container in this.StreamedLongContainers)
            {
                this.AddDependenciesForCoreGame(container, archetypeToITYPMap);
            }
            foreach (IMAPContainer container in this.StreamedCriticalContainers)
            {
                this.AddDependenciesForCoreGame(container, archetypeToITYPMap);
            }
            foreach (KeyValuePair<string, IMAPContainer> kvp in this.InteriorContainerMap)
            {
                this.AddDependenciesForCoreGame(kvp.Value, archetypeToITYPMap);
            }
            foreach (IMAPGroupContainer grpContainer in this.GroupContainers.Values)
            {
                this.AddDependenciesForCoreGame(grpContainer.StaticSLOD, archetypeToITYPMap);
                this.AddDependenciesForCoreGame(grpContainer.Static, archetypeToITYPMap);
                this.AddDependenciesForCoreGame(grpContainer.Streamed, archetypeToITYPMap);
            }
        }
        #endregion // Accessor Methods

        #region Manifest Chunk XML Methods
        /// <summary>
        /// Manifest elements are added in a fixed order: group elements with their interior
        /// dependencies, then regular interior dependencies, then IMAPDependency2 entries, then the
        /// extra dependencies passed in.
        /// </summary>
        public override bool WriteManifestData(XDocument xmlDoc, 
            IEnumerable<ManifestDependency> additionalDependencies)
        {
            //
            // Serialise information about our IMAPGroups
            //
            foreach (IMAPGroupContainer group in GroupContainers.Values)
            {
                // A group with no activation types, weather types or hours yields null and adds
                // nothing.
                XElement imapGroupElem = AsManifestIMAPGroup(group);
                if (imapGroupElem != null)
                {
                    xmlDoc.Root.Add(imapGroupElem);
                }

                // Write IMAPDependency for any interior containers in the
                // IMAP group
                foreach (var kvp in group.InteriorContainerMap)
                {
                    // Group interior dependencies are named from the static container name and the
                    // interior key, for example "foo_int_a".
                    string name = String.Format("{0}_{1}", this.StaticContainer.Name, kvp.Key);
                    XElement imapDepElem = AsManifestIMAPDependency(name, kvp.Value);
                    if (imapDepElem != null)
                    {
                        xmlDoc.Root.Add(imapDepElem);
                    }
                }
            }

            // Regular interiors are named the same way Serialise names their files: the key alone
            // when manual-stream, otherwise "{static}_{key}".
            foreach (var kvp in InteriorContainerMap)
            {
                string name = null;
                if (IsManualStreamInteriorIMAP(kvp.Value))
                {
                    name = kvp.Key;
                }
                else
                {
                    name = String.Format("{0}_{1}", this.StaticContainer.Name, kvp.Key);
                }
                XElement imapDepElem = AsManifestIMAPDependency(name, kvp.Value);
                if (imapDepElem != null)
                {
                    xmlDoc.Root.Add(imapDepElem);
                }
            }

            // Writes the IMAPDependency2 entries for the static, streamed, group and interior
            // containers.
            WriteIMAPDependencyManifestData(xmlDoc);

            // A null list is allowed and simply adds nothing.
            if (additionalDependencies != null)
            {
                foreach (ManifestDependency dependency in additionalDependencies)
                {
                    // Extra dependencies that are neither interiors nor hold ITYP names return
                    // null and are skipped.
                    XElement imapDepElem = AsManifestIMAPDependency2(dependency);
                    if (imapDepElem != null)
                    {
                        xmlDoc.Root.Add(imapDepElem);
                    }
                }
            }
            return (true);
        }
        #endregion // Manifest Chunk XML Methods

        #region Static Controller Methods
        /// <summary>
        /// Lets callers build one CEntityDef element without their own serialiser. The parent and
        /// index are passed straight to AsFwEntityDef; the defaults mean no parent and no index.
        /// </summary>
        public static XElement _AsCEntityDef(IBranch branch, Entity entity,
            Entity parent = null, int entityIndex = -1)
        {
            // A lazily created instance is shared by all calls, and the first call's branch is
            // kept for every later one. The check is not locked.
            if (ms_ImapSerialiser == null)
                ms_ImapSerialiser = new SceneSerialiserIMAP(branch);

            // The element comes from the shared instance, which has no scenes and no ITYP
            // containers of its own.
            return ms_ImapSerialiser.AsCEntityDef(entity, parent, entityIndex);
        }
        #endregion // Static Controller Methods

        #region Protected Controller Methods
        /// <summary>
        /// Write IMAP Container data to pathname.
        /// </summary>
        public bool Write(string filename, IMAPContainer container)
        {
            // Physics dictionaries are added and the extents are checked before serialising, so
            // the written data reflects both steps.
            container.AddPhysicsDictionariesForEntities();
            container.CheckExtentsConsistency();

            // Time-cycle box extents are only folded in when nothing else has given the container
            // streaming bounds, so a container that holds only boxes still gets non-empty extents.
            if (container.StreamingBoundingBox.IsEmpty && container.TimeCycleModifierBoxes.Length > 0)
            {
                container.IncorporateTimeCycleBoxExtents();
            }

            // Create root XML document.
            XDocument xmlDoc = new XDocument(
                new XDeclaration("1.0", "utf-8", null)
            );

            // Information comment about the data.
            StringBuilder buffer = new StringBuilder();
            // The header comment lists every processed scene file, even in files that hold data
            // from only some of them, such as a single split node.
            buffer.Append("IMAP file generated from SceneXml files:\n");
            foreach (Scene scene in Scenes)
            {
                buffer.AppendFormat("\t\t{0}{1}", scene.Filename, Environment.NewLine);
            }
            // Counts are taken after the physics and extents steps above, so they match the data
            // being written.
            buffer.AppendFormat("{0} entities, {1} cargens.", container.Entities.Count, container.CarGens.Length);
            XComment xmlComment = new XComment(buffer.ToString());
            xmlDoc.Add(xmlComment);

            // Begin serialisation.
            XElement cmapDataNode = AsCMapData("CMapData", container);
            // Added after AsCMapData returns, so serialiserVersion is the last child of CMapData.
            XmlUtil.CreateElementWithValueAttribute<int>(cmapDataNode, "serialiserVersion", IMAP_VERSION);
            xmlDoc.Add(cmapDataNode);
            // Save overwrites any file already at the path.
            xmlDoc.Save(filename);

            return (true);
        }

        /// <summary>
        /// Convert a StaticContainer object to XML.
        /// </summary>
        protected XElement AsCMapData(String name, IMAPContainer container)
        {
            // The base builds the shared map data and the empty entities element that the loop
            // below fills.
            XElement cmapDataNode = AsFwMapData(name, container);
            // AsFwMapData must already have created an "entities" element; First throws if it is
            // missing.
            XElement entitiesNode = cmapDataNode.Elements().First(
                element => element.Name.LocalName == "entities");
            // n counts elements actually added, so it always equals the number of entity elements
            // written.
            int n = 0;
            Object counterLock = new Object();
            var parOptions = new ParallelOptions();
            // -1 means no limit on parallelism; 1 means the loop runs entities one at a time.
            parOptions.MaxDegreeOfParallelism = Parallelise ? -1 : 1;
            // With Parallelise false the degree of parallelism is 1 and entities are visited one
            // after another. With it true the order of the entity elements, and so the FileIndex
            // values, can differ between runs.
            Parallel.ForEach(container.Entities, parOptions, entity =>
                {
                    // Entities without a LOD parent keep whatever LODParentIndex they already
                    // carry.
                    if (entity.Object.HasLODParent())
                    {
                        if (entity.Object.LODLevel != ObjectDef.LodLevel.SLOD1)
                        {
                            if (entity.Parent != null)
                            {
                                // LODParentIndex is the parent's position in the parent
                                // container's sorted entity list. Process sorts StaticContainer
                                // before the split, and Serialise sorts group containers before
                                // writing, so the indices match the written order.
                                entity.LODParentIndex = container.Parent.Entities.IndexOf(entity.Parent);
                            }
                            else
                            {
                                // Only an error is logged; the entity is still written with its
                                // existing parent index.
                                string msg = String.Format("[art] Entity {0} has empty parent entity; is it set to Don't Export or Don't Add to IPL? (We need its IMAP index).  For more information see {1}.",
                                                entity.Object.Name, HREF_EMPTY_PARENT_ENTITY);
                                Log.Log__ErrorCtx(entity.Object.Name, msg);
                            }
                        }
                        else
                        {
                            // SLOD1 entities take their parent index from the inter-container LOD
                            // manager, because their SLOD2 parent lives in a different container.
                            entity.LODParentIndex = InterContainerLODManager.Instance.GetSLOD2ParentIndex(entity.Object);
                        }
                    }

                    XElement entityNode = null;
                    // Interior entities are written as CMloInstanceDef, which wraps AsCEntityDef
                    // and adds interior fields.
                    if (entity is InteriorEntity)
                    {
                        entityNode = AsCMloInstanceDef(entity as InteriorEntity, null);
                    }
                    else
                    {
                        entityNode = AsCEntityDef(entity);
                    }

                    // FileIndex and the element order are assigned together under the lock, so
                    // every index matches the position of its element in the entities node.
                    lock (counterLock)
                    {
                        entity.FileIndex = (uint)n;
                        entitiesNode.Add(entityNode);
                        ++n;
                    }
                } );
            
            // The carGenerators element is added even when the container has no cargens, so the
            // section always exists.
            XElement carGensNode = new XElement("carGenerators");
            foreach (CarGen cargen in container.CarGens)
            {
                XElement cargenNode = AsCCarGen(cargen);
                carGensNode.Add(cargenNode);
            }
            cmapDataNode.Add(carGensNode);

            // As with cargens, timeCycleModifiers is always present, even when empty.
            XElement tcycleBoxNode = new XElement("timeCycleModifiers");
            foreach (TargetObjectDef tcyclebox in container.TimeCycleModifierBoxes)
            {
                XElement tcycleboxNode = AsCTimeCycleModifierBox(tcyclebox);
                tcycleBoxNode.Add(tcycleboxNode);
            }
            cmapDataNode.Add(tcycleBoxNode);

            // Only the first block is written, even when several scenes each added one through
            // ProcessScene.
            if (container.Blocks.Length > 0)
            {
                // The block is named after the container being written, not after the scene it
                // came from.
                XElement blockNode = AsCBlockDesc(container.Blocks[0], container.Name);
                cmapDataNode.Add(blockNode);
            }

            // Only containers given instanced data, such as through WriteInstanceMapDataContainer,
            // get an instancedData section.
            if (container.InstanceEntityData != null)
            {
                XElement instanceNode = AsCInstancedMapData(container.InstanceEntityData);
                cmapDataNode.Add(instanceNode);
            }

            return (cmapDataNode);
        }

        /// <summary>
        /// Convert a MetaObjectEntry structure to XML.
        /// </summary>
        protected XElement AsCEntityDef(Entity entity, Entity parent = null, int entityIndex = -1)
        {
            // Each of these four values falls back to its attribute default when the object lacks
            // the attribute.
            int aoMultiplier = entity.Object.GetAttribute(AttrNames.OBJ_AMBIENT_OCCLUSION_MULTIPLIER, AttrDefaults.OBJ_AMBIENT_OCCLUSION_MULTIPLIER);
            int artAoMultiplier = entity.Object.GetAttribute(AttrNames.OBJ_ARTIFICIAL_AMBIENT_OCCLUSION_MULTIPLIER, AttrDefaults.OBJ_ARTIFICIAL_AMBIENT_OCCLUSION_MULTIPLIER);
            int tintValue = entity.Object.GetAttribute(AttrNames.OBJ_TINT, AttrDefaults.OBJ_TINT);
            int lightGroup = entity.Object.GetAttribute(AttrNames.OBJ_LIGHT_GROUP, AttrDefaults.OBJ_LIGHT_GROUP);

            // The base entity element is built first, and the type attribute is then set to
            // CEntityDef; callers such as AsCMloInstanceDef may overwrite it again.
            XElement entityNode = AsFwEntityDef(entity, parent, entityIndex);
            entityNode.SetAttributeValue("type", "CEntityDef");

            XmlUtil.CreateElementWithValueAttribute<int>(entityNode, "ambientOcclusionMultiplier", aoMultiplier);
            XmlUtil.CreateElementWithValueAttribute<int>(entityNode, "artificialAmbientOcclusion", artAoMultiplier);
            XmlUtil.CreateElementWithValueAttribute<int>(entityNode, "tintValue", tintValue);
            XmlUtil.CreateElementWithValueAttribute<int>(entityNode, "lightGroup", lightGroup);

            // XElement.IsEmpty stays true until content is added, so an entity with no extension
            // children gets no extensions element.
            XElement extensionNode = new XElement("extensions");
            // The walk visits the entity's whole child tree, so extensions nested under
            // sub-objects also end up in this one element.
            WalkChildren4Extensions(extensionNode, entity.Object);

            if (!extensionNode.IsEmpty)
                entityNode.Add(extensionNode);

            return (entityNode);
        }

        /// <summary>
        /// Convert C MLO instance def to XML.
        /// </summary>
        /// <remarks>
        /// Native CMloDefArray mapping doesn't seem to work.
        /// </remarks>
        protected XElement AsCMloInstanceDef(InteriorEntity instance, ITarget target)
        {
            // If none of the three cases below match, milo stays null, no exits are counted and
            // the group and floor ids keep their MILOTRI defaults.
            Archetype milo = null;
            int groupId = AttrDefaults.MILOTRI_GROUPID;
            int floorId = AttrDefaults.MILOTRI_FLOORID;

            // An object that is itself a MILOTRI takes its own group and floor ids.
            if (instance.Object.IsAttributeClass(AttrClass.MILOTRI))
            {
                milo = new Archetype(instance.Object);
                groupId = instance.Object.GetAttribute(AttrNames.MILOTRI_GROUPID,
                    AttrDefaults.MILOTRI_GROUPID);
                floorId = instance.Object.GetAttribute(AttrNames.MILOTRI_FLOORID,
                    AttrDefaults.MILOTRI_FLOORID);
            }
            else if (instance.Object.RefObject != null &&
                instance.Object.RefObject.IsAttributeClass(AttrClass.MILOTRI))
            {
                // Inter-scene MILOTRI_ interior.
                string objRefName = instance.Object.RefObject.GetObjectName();
                // The archetype is built from the object found by name in the referenced object's
                // scene; group id comes from the instance and floor id from the reference.
                TargetObjectDef objRef = instance.Object.RefObject.MyScene.FindObject(objRefName);
                milo = new Archetype(objRef); // Look up!
                groupId = instance.Object.GetAttribute(AttrNames.OBJ_GROUPID, AttrDefaults.OBJ_GROUPID);
                floorId = instance.Object.RefObject.GetAttribute(AttrNames.MILOTRI_FLOORID, AttrDefaults.MILOTRI_FLOORID);
            }
            else if (instance.Object.IsMilo())
            {
                // A MILO takes its group id from the MILO attribute and always uses the default
                // floor id.
                milo = new Archetype(instance.Object);
                groupId = instance.Object.GetAttribute(AttrNames.MILO_GROUPID, AttrDefaults.MILO_GROUPID);
                floorId = AttrDefaults.MILOTRI_FLOORID;
            }
            else
            {
                Log.Log__WarningCtx(instance.Object.Name,
                    "Adding CMloInstanceDef for object '{0}' that is neither a Milo, MiloTri nor a reference to a MiloTri.",
                    instance.Object.Name);
            }

            // Default entity sets
            IEnumerable<string> defaultEntitySets;
            // Only entity objects can carry default entity sets; other objects write none.
            if (instance.Object.IsEntity())
            {
                string defaultEntitySetsStr = instance.Object.GetAttribute(AttrNames.OBJ_DEFAULT_ENTITY_SETS, AttrDefaults.OBJ_DEFAULT_ENTITY_SETS);
                // For "setA;;setB" the empty middle token is dropped, giving setA and setB. Tokens
                // are not trimmed, so "setA; setB" keeps the leading space on " setB".
                var tokens = defaultEntitySetsStr.Split(';');
                defaultEntitySets = tokens.Where(token => !String.IsNullOrWhiteSpace(token));
            }
            else
            {
                defaultEntitySets = new string[0];
            }

			// Calculate the number of exits from the mlo
			int numExits = 0;
            // Exit portals can only be counted when an archetype was found above.
            if (milo != null)
			{
                // Work out how many rooms have portals going to the outside
	            Dictionary<TargetObjectDef, MiloRoom> mapRoomToObjDef;
	            string[] roomNameList;
	            TargetObjectDef mloTri;
		        List<Archetype> miloTriArchetypeList;
                // The room map produced here is passed by ref to the portal pass, which works from
                // these rooms.
                SceneSerialiserITYP.MiloPreParseRooms(milo, out mapRoomToObjDef, out roomNameList, out mloTri, out miloTriArchetypeList);

                Dictionary<TargetObjectDef, MiloPortal> mapPortalToObjDef;
    			SceneSerialiserITYP.MiloPreParsePortals(milo, mloTri, ref mapRoomToObjDef, out mapPortalToObjDef);

                // A portal is an exit when it is not flagged as an interior link and one of its
                // two rooms is null. For example, three portals where only one has RoomB null give
                // one exit.
                numExits = mapPortalToObjDef.Values.Count(portal => !portal.Portal.GetAttribute(AttrNames.MLOPORTAL_MLO_LINK, AttrDefaults.MLOPORTAL_MLO_LINK) && (portal.RoomA == null || portal.RoomB == null));
            }

            // Wrap around IMAP Entity Definition serialisation.
            XElement entityNode = AsCEntityDef(instance);
            entityNode.SetAttributeValue("type", "CMloInstanceDef");
            XmlUtil.CreateElementWithValueAttribute<int>(entityNode, "groupId", groupId);
            XmlUtil.CreateElementWithValueAttribute<int>(entityNode, "floorId", floorId);
            // The defaultEntitySets element is written only when at least one set name survived
            // the filter.
            if (defaultEntitySets.Any())
            {
                XElement setsNode = new XElement("defaultEntitySets");
                foreach (string entitySetName in defaultEntitySets)
                {
                    XmlUtil.CreateElementWithText(setsNode, "Item", entitySetName);
                }

                entityNode.Add(setsNode);
            }

			XmlUtil.CreateElementWithValueAttribute<int>(entityNode, "numExitPortals", numExits);
			
			// Instance flags are computed from the interior object by the shared flag helper.
			uint miloInstFlags = Flags.GetMiloInstanceFlags(instance.Object);
			XmlUtil.CreateElementWithValueAttribute<uint>(entityNode, "MLOInstflags", miloInstFlags);

			return (entityNode);
        }

        /// <summary>
        /// Convert cargen to XML.
        /// </summary>
        protected XElement AsCCarGen(CarGen cargen)
        {
            // Position is the world translation of the cargen node, written before the orientation
            // values.
            Vector3f position = cargen.Object.NodeTransform.Translation;
            String carModel = cargen.Object.GetAttribute(AttrNames.CARGEN_MODEL, AttrDefaults.CARGEN_MODEL);
            int colour1 = cargen.Object.GetAttribute(AttrNames.CARGEN_COLOUR1, AttrDefaults.CARGEN_COLOUR1);
            int colour2 = cargen.Object.GetAttribute(AttrNames.CARGEN_COLOUR2, AttrDefaults.CARGEN_COLOUR2);
            int colour3 = cargen.Object.GetAttribute(AttrNames.CARGEN_COLOUR3, AttrDefaults.CARGEN_COLOUR3);
            int colour4 = cargen.Object.GetAttribute(AttrNames.CARGEN_COLOUR4, AttrDefaults.CARGEN_COLOUR4);
            int alarmChance = cargen.Object.GetAttribute(AttrNames.CARGEN_ALARM_CHANCE, AttrDefaults.CARGEN_ALARM_CHANCE);
            int lockedChance = cargen.Object.GetAttribute(AttrNames.CARGEN_LOCKED_CHANCE, AttrDefaults.CARGEN_LOCKED_CHANCE);
            // Cargen flags come from the shared flag helper, not from a single attribute.
            uint flags = Flags.GetCarGenFlags(cargen.Object);
            float width = cargen.Object.GetParameter(ParamNames.CARGEN_WIDTH, ParamDefaults.CARGEN_WIDTH);
            float depth = cargen.Object.GetParameter(ParamNames.CARGEN_DEPTH, ParamDefaults.CARGEN_DEPTH);

            String popGroup = cargen.Object.GetAttribute(AttrNames.CARGEN_MODEL_SET,
                AttrDefaults.CARGEN_MODEL_SET);
            
            // Only the inverse rotation is kept. Depth along local Y gives the orientation vector,
            // and width along local X gives perpendicularLength as its length. An unrotated cargen
            // with width 4 and depth 6 gives orient (0,6) and length 4.
            Matrix34f matrix = cargen.Object.NodeTransform.Inverse();
            matrix.Translation = new Vector3f();

            Vector3f v = new Vector3f(0, depth, 0);
            Vector3f p = new Vector3f(width, 0, 0);
            // With translation cleared, the multiplication applies only the inverse rotation to
            // the depth vector.
            v = matrix * v;
            p = matrix * p;

            XElement cgNode = new XElement("Item");
            XmlUtil.CreateElementWithVectorAttributes(cgNode, "position", position);
            XmlUtil.CreateElementWithValueAttribute<float>(cgNode, "orientX", v.X);
            XmlUtil.CreateElementWithValueAttribute<float>(cgNode, "orientY", v.Y);
            // Magnitude returns a double, so perpendicularLength is written with double precision.
            XmlUtil.CreateElementWithValueAttribute<double>(cgNode, "perpendicularLength", p.Magnitude());
            XmlUtil.CreateElementWithText(cgNode, "carModel", carModel);
            XmlUtil.CreateElementWithValueAttribute<uint>(cgNode, "flags", flags);
            XmlUtil.CreateElementWithValueAttribute<int>(cgNode, "alarmChance", alarmChance);
            XmlUtil.CreateElementWithValueAttribute<int>(cgNode, "lockedChance", lockedChance);
            XmlUtil.CreateElementWithValueAttribute<int>(cgNode, "bodyColorRemap1", colour1);
            XmlUtil.CreateElementWithValueAttribute<int>(cgNode, "bodyColorRemap2", colour2);
            XmlUtil.CreateElementWithValueAttribute<int>(cgNode, "bodyColorRemap3", colour3);
            XmlUtil.CreateElementWithValueAttribute<int>(cgNode, "bodyColorRemap4", colour4);
            XmlUtil.CreateElementWithText(cgNode, "popGroup", popGroup);

            return (cgNode);
        }

        protected XElement AsCTimeCycleModifierBox(TargetObjectDef obj)
        {
            // Percentage and range are read and cast to float, so the written values are single
            // precision.
            float percentage = (float)obj.GetAttribute(AttrNames.TWODFX_TCYC_BOX_PERCENTAGE, AttrDefaults.TWODFX_TCYC_BOX_PERCENTAGE);
            int startHour = obj.GetAttribute(AttrNames.TWODFX_TCYC_BOX_START_HOUR, AttrDefaults.TWODFX_TCYC_BOX_START_HOUR);
            int endHour = obj.GetAttribute(AttrNames.TWODFX_TCYC_BOX_END_HOUR, AttrDefaults.TWODFX_TCYC_BOX_END_HOUR);
            string id_str = obj.GetAttribute(AttrNames.TWODFX_TCYC_BOX_IDSTRING, AttrDefaults.TWODFX_TCYC_BOX_IDSTRING);
            float range = (float)obj.GetAttribute(AttrNames.TWODFX_TCYC_BOX_RANGE, AttrDefaults.TWODFX_TCYC_BOX_RANGE);

            LORVIVIO.Base.Math.Vector3f v1 = obj.WorldBoundingBox.Min;
            LORVIVIO.Base.Math.Vector3f v2 = obj.WorldBoundingBox.Max;
            // Min and max are recomputed for each axis, so a bounding box stored with swapped
            // corners still writes ordered extents.
            LORVIVIO.Base.Math.Vector3f min = new LORVIVIO.Base.Math.Vector3f(Math.Min(v1.X, v2.X), Math.Min(v1.Y, v2.Y), Math.Min(v1.Z, v2.Z));
            LORVIVIO.Base.Math.Vector3f max = new LORVIVIO.Base.Math.Vector3f(Math.Max(v1.X, v2.X), Math.Max(v1.Y, v2.Y), Math.Max(v1.Z, v2.Z));

            // Each box becomes one Item under timeCycleModifiers, holding its id string as name
            // and its ordered extents.
            XElement boxNode = new XElement("Item");
            XmlUtil.CreateElementWithText(boxNode, "name", id_str);
            XmlUtil.CreateElementWithVectorAttributes(boxNode, "minExtents", min);
            XmlUtil.CreateElementWithVectorAttributes(boxNode, "maxExtents", max);
            XmlUtil.CreateElementWithValueAttribute<float>(boxNode, "percentage", percentage);
            XmlUtil.CreateElementWithValueAttribute<float>(boxNode, "range", range);
            XmlUtil.CreateElementWithValueAttribute<int>(boxNode, "startHour", startHour);
            XmlUtil.CreateElementWithValueAttribute<int>(boxNode, "endHour", endHour);
            return (boxNode);
        }

        /// <summary>
        /// Convert block to XML.
        /// </summary>
        protected XElement AsCBlockDesc(Block block, String blockName)
        {
            // Version is always 0 and flags are written in decimal through the enum "d" format.
            XElement blockNode = new XElement("block");
            XmlUtil.CreateElementWithValueAttribute<int>(blockNode, "version", 0);
            XmlUtil.CreateElementWithValueAttribute<String>(blockNode, "flags", block.Flags.ToString("d"));
            XmlUtil.CreateElementWithText(blockNode, "name", blockName);
            // The exporting user and time come from the block's scene, so each block reflects the
            // scene it was made from.
            XmlUtil.CreateElementWithText(blockNode, "exportedBy", block.Scene.ExportUser);
            XmlUtil.CreateElementWithText(blockNode, "owner", block.Owner);
            XmlUtil.CreateElementWithText(blockNode, "time",
                block.Scene.ExportTimestamp.ToString(DATETIME_FORMAT));

            return (blockNode);
        }

        /// <summary>
        /// Convert 2dfx extension to XML; path for common data
        /// for all entity types.
        /// </summary>
        protected XElement AsCExtensionDefCommon(Extension extension)
        {
            // The common element holds the offset position; door extensions build on it and then
            // replace the type.
            XElement extensionNode = AsFwExtensionDef(extension);
            extensionNode.SetAttributeValue("type", "CExtensionDef");

            // The offset of the extension from the parent's transform.
            Matrix34f matrix = new Matrix34f(); // Default to identity
            // Without a parent the identity is kept, so the offset is simply the object's own
            // translation.
            if (extension.Object.HasParent())
            {
                matrix = extension.Object.Parent.NodeTransform.Inverse();
            }
            Matrix34f transform = extension.Object.NodeTransform * matrix;
            Vector3f extOffsetPos = transform.Translation;
            XmlUtil.CreateElementWithVectorAttributes(extensionNode, "offsetPosition", extOffsetPos);

            return (extensionNode);
        }

        /// <summary>
        /// Convert a LightEffect extension to XML.
        /// </summary>
        protected XElement AsCExtensionDefLightEffect(Extension extension)
        {
            // A light marked not to export yields null, and AsCExtensionDef then adds nothing for
            // it.
            Boolean isDisabled = extension.Object.GetAttribute(AttrNames.TWODFX_LIGHT_DONT_EXPORT, AttrDefaults.TWODFX_LIGHT_DONT_EXPORT);
            if (isDisabled)
            {
                return (null); // Don't export
            }

            // Light instances depend on their referenced light for every value not overridden, so
            // an unresolved reference drops the light.
            if (extension.Object.RefObject == null)
            {
                Log.Log__WarningCtx(extension.Object.Name, "LightInstance override for '{0}' is not resolved.  Ignoring.", extension.Parent.Name);
                return (null);
            }

            // Light instance are special
            // The reference object has attributes and parameters:
            //  character, flashiness, flags (not relevant), time flags, bone tag, light type, lightgroup,
            // and
            // The ref also has reference to light shadow.

            // All ref objects are parameter block based.
            Dictionary<string, object> paramBlockDict = ((Dictionary<string, object>[])extension.Object.ParamBlocks)[0];
            // Parameter-block keys are stored in lowercase, so both the lookup keys and the name
            // lists are lowercased before they are compared.
            object[] instProps = paramBlockDict["instancePropNameArray".ToLower()] as object[];
            // A missing or null array leaves the list empty, so every property lookup then falls
            // back to the referenced light.
            List<string> instancePropKeys = new List<string>();
            if (instProps != null)
            {
                for (int i = 0; i < instProps.Length; i++)
                    instancePropKeys.Add(((string)instProps[i]).ToLower());
            }

            // The attribute names are read from the same first parameter block as the property
            // names.
            object[] attributes = ((Dictionary<string, object>[])extension.Object.ParamBlocks)[0]["instanceAttributeNameArray".ToLower()] as object[];
            string[] instanceAttrKeys = new string[0];
            if (attributes != null)
            {
                instanceAttrKeys = new string[attributes.Length];
                for (int i = 0; i < attributes.Length; i++)
                    instanceAttrKeys[i] = ((string)attributes[i]).ToLower();
            }

            // Make sure we have at least one instance property or attribute
            if (!instancePropKeys.Any() && !instanceAttrKeys.Any())
            {
                // A light instance that overrides nothing yields null and adds no element.
                return null;
            }

            // Each value here comes from the instance when its lowercase attribute name is in the
            // override list, and otherwise from the referenced light.
            int flashiness = GetLightInstanceAttribute<int>(
                extension.Object, AttrNames.TWODFX_LIGHT_FLASHINESS,
                AttrDefaults.TWODFX_LIGHT_FLASHINESS, instanceAttrKeys);
            float intensity = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_VOLUME_INTENSITY,
                AttrDefaults.TWODFX_LIGHT_VOLUME_INTENSITY, instanceAttrKeys);
            float volSizeScale = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_VOLUME_SIZE,
                AttrDefaults.TWODFX_LIGHT_VOLUME_SIZE, instanceAttrKeys);
            int boneTag = GetLightInstanceAttribute<int>(
                extension.Object, AttrNames.TWODFX_LIGHT_ATTACH,
                AttrDefaults.TWODFX_LIGHT_ATTACH, instanceAttrKeys);
            float coronaSize = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_CORONA_SIZE,
                AttrDefaults.TWODFX_LIGHT_CORONA_SIZE, instanceAttrKeys);
            float coronaIntensity = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_CORONA_INTENSITY,
                AttrDefaults.TWODFX_LIGHT_CORONA_INTENSITY, instanceAttrKeys);
            float coronaZBias = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_CORONA_ZBIAS,
                AttrDefaults.TWODFX_LIGHT_CORONA_ZBIAS, instanceAttrKeys);
            float lodDistance = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.OBJ_LOD_DISTANCE,
                AttrDefaults.OBJ_LOD_DISTANCE, instanceAttrKeys);

            // The default passed here is the one compared against below to decide between the
            // attribute and the projection path.
            string shadowMapName = GetLightInstanceAttribute<string>(
                extension.Object, AttrNames.TWODFX_LIGHT_SHADOW_NAME,
                AttrDefaults.TWODFX_LIGHTPHOTO_SHADOW_NAME, instanceAttrKeys);
            int lightUpdateDistance = GetLightInstanceAttribute<int>(
                extension.Object, AttrNames.TWODFX_LIGHT_LIGHT_FADE_DISTANCE,
                AttrDefaults.TWODFX_LIGHT_LIGHT_FADE_DISTANCE, instanceAttrKeys);
            int volFadeDistance = GetLightInstanceAttribute<int>(
                extension.Object, AttrNames.TWODFX_LIGHT_VOLUME_FADE_DISTANCE,
                AttrDefaults.TWODFX_LIGHT_VOLUME_FADE_DISTANCE, instanceAttrKeys);
            int shadowUpdateDistance = GetLightInstanceAttribute<int>(
                extension.Object, AttrNames.TWODFX_LIGHT_SHADOW_FADE_DISTANCE,
                AttrDefaults.TWODFX_LIGHT_SHADOW_FADE_DISTANCE, instanceAttrKeys);
            int specularFadeDistance = GetLightInstanceAttribute<int>(
                extension.Object, AttrNames.TWODFX_LIGHT_SPECULAR_FADE_DISTANCE,
                AttrDefaults.TWODFX_LIGHT_SPECULAR_FADE_DISTANCE, instanceAttrKeys);
            float shadowNearClip = GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_SHADOW_NEAR_CLIP,
                AttrDefaults.TWODFX_LIGHT_SHADOW_NEAR_CLIP, instanceAttrKeys);
            // Shadow blur is a 0 to 1 fraction scaled to a byte: 0.5 becomes 127 after truncation.
            // Only the upper bound is clamped, so a negative input stays negative.
            int shadowBlur = (int)(255.0f * GetLightInstanceAttribute<float>(
                extension.Object, AttrNames.TWODFX_LIGHT_SHADOW_BLUR,
                AttrDefaults.TWODFX_LIGHT_SHADOW_BLUR, instanceAttrKeys));

            // The fade distances are written as single bytes, so each is clamped to 0..255. For
            // example, 300 becomes 255 and -5 becomes 0.
            lightUpdateDistance = Math.Max(lightUpdateDistance, 0);
            // Clamping to 0 first and 255 second keeps every fade distance in the byte range
            // whatever it starts as.
            lightUpdateDistance = Math.Min(lightUpdateDistance, 255);

            volFadeDistance = Math.Max(volFadeDistance, 0);
            volFadeDistance = Math.Min(volFadeDistance, 255);

            shadowUpdateDistance = Math.Max(shadowUpdateDistance, 0);
            shadowUpdateDistance = Math.Min(shadowUpdateDistance, 255);

            specularFadeDistance = Math.Max(specularFadeDistance, 0);
            specularFadeDistance = Math.Min(specularFadeDistance, 255);
            shadowBlur = Math.Min(shadowBlur, 255);

            // The projection texture path uses the parameter helper, so its lookup follows the
            // instance property list rather than the attribute list.
            string texPath = ParamHelpers.GetLightInstanceParameter<string>(
                extension.Object, ParamNames.TWODFX_LIGHT_SHADOW_MAP,
                ParamDefaults.TWODFX_LIGHT_SHADOW_MAP, instancePropKeys);
            // A missing file only warns; the path can still become the shadow map name and be
            // hashed below.
            if (texPath != null && !System.IO.File.Exists(texPath))
            {
                Log.Log__WarningCtx(extension.Object.Name, "The light's ({0}) projection texture {1} does not exist on your machine. Won't be considered.", extension.Object.Name, texPath);
            }

            // If the projected texture path parameter is defined we 
            // should override any custom defined shadow map texture name.
            if ((shadowMapName == AttrDefaults.TWODFX_LIGHTPHOTO_SHADOW_NAME) && (texPath != null))
            {
                // Don't use the custom ProjectionMapName if the path is now defined.
                shadowMapName = texPath;
            }
            else if (texPath != null)
            {
                Log.Log__WarningCtx(extension.Object.Name,
                    "Shadow map ATTRIBUTE on light {0} is set to non-default {1}. Overriding the artist's defined Projection map {2}!\n",
                    extension.Object.Name, shadowMapName, texPath);
            }

            // Only the file name without extension is hashed. The default name gives key 0, which
            // means no projected texture.
            shadowMapName = Path.GetFileNameWithoutExtension(shadowMapName);
            // Zero stays the key whenever the final name equals the default name.
            uint projectedTextureKey = 0;
            if (shadowMapName != AttrDefaults.TWODFX_LIGHTPHOTO_SHADOW_NAME)
            {
                projectedTextureKey = StringHashUtil.atStringHash(shadowMapName);
            }

            // Capsule width becomes extents X; extents Y and Z are written as zero below.
            float extentsX = ParamHelpers.GetLightInstanceParameter<float>(
                extension.Object, ParamNames.TWODFX_LIGHT_CAPSULE_WIDTH,
                ParamDefaults.TWODFX_LIGHT_CAPSULE_WIDTH, instancePropKeys);

            Vector3f clr = ParamHelpers.GetLightInstanceParameter<Vector3f>(
                extension.Object, ParamNames.TWODFX_LIGHT_COLOUR,
                ParamDefaults.TWODFX_LIGHT_COLOUR, instancePropKeys);
            // Colours are scaled from 0..1 floats to 0..255 integers, so 0.5 becomes about 127 or
            // 128 depending on how ToVector3i rounds.
            Vector3i colour = (clr * 255f).ToVector3i();
            // Hotspot and falloff sizes are full cone angles here and are halved further down.
            float coneInnerAngle = ParamHelpers.GetLightInstanceParameter<float>(
                extension.Object, ParamNames.TWODFX_LIGHT_HOTSPOT,
                ParamDefaults.TWODFX_LIGHT_HOTSPOT, instancePropKeys);
            float coneOuterAngle = ParamHelpers.GetLightInstanceParameter<float>(
                extension.Object, ParamNames.TWODFX_LIGHT_FALLSIZE,
                ParamDefaults.TWODFX_LIGHT_FALLSIZE, instancePropKeys);
            float lightIntensity = ParamHelpers.GetLightInstanceParameter<float>(
                extension.Object, ParamNames.TWODFX_LIGHT_INTENSITY,
                ParamDefaults.TWODFX_LIGHT_INTENSITY, instancePropKeys);
            float falloffDistance = ParamHelpers.GetLightInstanceParameter<float>(
                extension.Object, ParamNames.TWODFX_LIGHT_ATTENUATION_END,
                ParamDefaults.TWODFX_LIGHT_ATTENUATION_END, instancePropKeys);

            Vector4f cullingPlane = ParamHelpers.GetLightInstanceParameter<Vector4f>(
                extension.Object, ParamNames.TWODFX_LIGHT_CULLPLANE,
                ParamDefaults.TWODFX_LIGHT_CULLPLANE, instancePropKeys);
            // The default for this parameter comes from the attribute defaults, not the parameter
            // defaults.
            bool useCullPlane = ParamHelpers.GetLightInstanceParameter<bool>(
                extension.Object, ParamNames.TWODFX_LIGHT_USE_CULLPLANE,
                AttrDefaults.TWODFX_LIGHT_USE_CULLPLANE, instancePropKeys);
            // Without a user culling plane, W is set to the falloff distance.
            if (!useCullPlane)
            {
                cullingPlane.W = falloffDistance;
            }

            Vector3f volOuterCol = ParamHelpers.GetLightInstanceParameter<Vector3f>(
                extension.Object, ParamNames.TWODFX_LIGHT_VOL_OUTER_COLOUR,
                ParamDefaults.TWODFX_LIGHT_VOL_OUTER_COLOUR, instancePropKeys);
            // The outer volume colour is scaled to 0..255 the same way as the main colour.
            Vector3i volOuterColour = (volOuterCol * 255f).ToVector3i();
            float volOuterColourIntensity = ParamHelpers.GetLightInstanceParameter<float>(
                extension.Object, ParamNames.TWODFX_LIGHT_VOL_OUTER_COLOUR_INTEN,
                ParamDefaults.TWODFX_LIGHT_VOL_OUTER_COLOUR_INTEN, instancePropKeys);
            float volOuterExponent = ParamHelpers.GetLightInstanceParameter<float>(
                extension.Object, ParamNames.TWODFX_LIGHT_VOL_OUTER_COLOUR_EXP,
                ParamDefaults.TWODFX_LIGHT_VOL_OUTER_COLOUR_EXP, instancePropKeys);

            // Convert cone angles to half-angles
            coneInnerAngle /= 2.0f;
            // For example, a falloff size of 60 is written as a coneOuterAngle of 30.
            coneOuterAngle /= 2.0f;

            // Determine flags
            uint lightFlags = Flags.GetLightFlags(extension.Object);
            // The second argument is the value the helper falls back to; a result of zero only
            // warns, and the light is still written.
            int timeFlags = (int)Flags.GetTimeFlags(extension.Object, 16646151);
            if (timeFlags == 0)
            {
                Log.Log__WarningCtx(extension.Object.Name, "Lightinstance {0} reference object {1} has no time set. The light won't be visible.", extension.Object.RefObject.Name, extension.Object.Name);
            }
            // Light type - temporary hack for anisotropic lights (so that they work on all platforms)
            int lightTypeInt = ParamHelpers.GetLightParam<int>(extension.Object, ParamNames.TWODFX_LIGHT_TYPE,
                ParamDefaults.TWODFX_LIGHT_TYPE);
            // Light type starts as standard, so values 0 and 1 need no branch.
            Flags.TwodfxLightTypes lightType = Flags.TwodfxLightTypes.TWODFX_LIGHT_STANDARD;
            // Light type values 0 and 1 map to standard lights, 6 maps to a capsule light, and
            // every other value above 1 maps to a spot light.
            if(lightTypeInt > 1)
            {
                if(lightTypeInt == 6)
                {
                    lightType = Flags.TwodfxLightTypes.TWODFX_LIGHT_CAPSULE;
                }
                else
                {
                    lightType = Flags.TwodfxLightTypes.TWODFX_LIGHT_SPOT;
                }
            }
            
            float lightExponent = ParamHelpers.GetLightInstanceParameter<float>(
                extension.Object, ParamNames.TWODFX_LIGHT_EXP_FALLOFF,
                ParamDefaults.TWODFX_LIGHT_EXP_FALLOFF, instancePropKeys);

            // Now serialise instances.
            XElement lightNode = AsFwExtensionDef(extension);
            // A new element for this one light; AsCExtensionDef places it under the shared
            // instances node.
            lightNode.SetAttributeValue("type", "CLightAttr");

            TargetObjectDef instObj = extension.Object;
            // Matrices are transposed before they are multiplied, so the product gives the light's
            // transform relative to its parent in the layout this math library expects.
            Matrix34f localMatrix = instObj.NodeTransform.Transpose();
            Matrix34f parentMatrix = new Matrix34f(); // Default to identity
            Matrix34f parentMatrixInverse = new Matrix34f();
            if (instObj.HasParent())
            {
                parentMatrix = instObj.Parent.NodeTransform.Transpose();
                parentMatrixInverse = parentMatrix.Inverse();
            }
            // The light's matrix relative to its parent; with no parent the inverse stays identity
            // and the light's own matrix is used.
            Matrix34f matrix = localMatrix * parentMatrixInverse;

            Quaternionf quat = new Quaternionf(matrix);

            // Direction is the negated third basis row and tangent the negated first, both taken
            // from the relative matrix.
            Vector3f dir = -matrix.C;
            Vector3f tangent = -matrix.A;

            bool lightEnabled = ParamHelpers.GetLightInstanceParameter<bool>(
                extension.Object, ParamNames.TWODFX_LIGHT_ENABLED,
                ParamDefaults.TWODFX_LIGHT_ENABLED, instancePropKeys);
            // A disabled light is still exported with zero intensity rather than being dropped.
            if (!lightEnabled)
            {
                lightIntensity = 0.0f;
                Log.Log__WarningCtx(extension.Object.Name, "The light {0} is set to not be enabled, which will still create extra overhead for the light override. Please make sure you know what you're doing.", extension.Object.Name);
            }

            // Position is written relative to the parent, taken from the same matrix as the
            // direction.
            Vector3f posn = matrix.Translation;
            // Only the first byte of the reference object's attribute GUID is used, so two lights
            // can share the same hash.
            byte lightHash = extension.Object.RefObject.AttributeGuid.ToByteArray()[0];

            // Transform culling plane into child object space
            Vector3f cpNormal = new Vector3f(cullingPlane.X, cullingPlane.Y, cullingPlane.Z);
            // This assumes the light has a parent. Parent is dereferenced without the HasParent
            // check used above.
            Matrix34f invObjMatrix = extension.Object.Parent.NodeTransform.Inverse();
            Matrix34f objectMatrix = extension.Object.NodeTransform;
            invObjMatrix = invObjMatrix.Transpose();
            objectMatrix = objectMatrix.Transpose();
            Matrix34f transform = objectMatrix * invObjMatrix;
            transform.Translation = new Vector3f();
            // Translation is cleared first, so only the rotation is applied to the plane normal.
            // The normal is renormalised afterwards, and W is left unchanged.
            transform.Transform(cpNormal);
            cpNormal.Normalise();
            cullingPlane.X = cpNormal.X;
            cullingPlane.Y = cpNormal.Y;
            cullingPlane.Z = cpNormal.Z;

            // position
            XElement posnNode = new XElement("posn");
            XmlUtil.CreateElementWithValueAttribute<float>(posnNode, "x", posn.X);
            XmlUtil.CreateElementWithValueAttribute<float>(posnNode, "y", posn.Y);
            XmlUtil.CreateElementWithValueAttribute<float>(posnNode, "z", posn.Z);
            lightNode.Add(posnNode);

            // colour
            XElement colourNode = new XElement("colour");
            // Colour channels are written as integers from the scaled colour vector.
            XmlUtil.CreateElementWithValueAttribute<int>(colourNode, "r", colour.X);
            XmlUtil.CreateElementWithValueAttribute<int>(colourNode, "g", colour.Y);
            XmlUtil.CreateElementWithValueAttribute<int>(colourNode, "b", colour.Z);
            lightNode.Add(colourNode);

            // flags, flashiness, intenesity
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "intensity", lightIntensity);
            XmlUtil.CreateElementWithValueAttribute<int>(lightNode, "flashiness", flashiness);
            XmlUtil.CreateElementWithValueAttribute<uint>(lightNode, "flags", lightFlags);
            XmlUtil.CreateElementWithValueAttribute<int>(lightNode, "boneTag", boneTag);
            // The enum is written as an unsigned number, so standard, spot and capsule become
            // their numeric values.
            XmlUtil.CreateElementWithValueAttribute<uint>(lightNode, "lightType", (uint)lightType);
            // Light group; always 0.
            XmlUtil.CreateElementWithValueAttribute<int>(lightNode, "groupId", 0);

            // Timeflags
            XmlUtil.CreateElementWithValueAttribute<int>(lightNode, "timeFlags", timeFlags);

            // cullingPlane
            XElement cullPlaneNode = new XElement("cullingPlane");
            XmlUtil.CreateElementWithValueAttribute<float>(cullPlaneNode, "x", cullingPlane.X);
            XmlUtil.CreateElementWithValueAttribute<float>(cullPlaneNode, "y", cullingPlane.Y);
            XmlUtil.CreateElementWithValueAttribute<float>(cullPlaneNode, "z", cullingPlane.Z);
            XmlUtil.CreateElementWithValueAttribute<float>(cullPlaneNode, "w", cullingPlane.W);
            lightNode.Add(cullPlaneNode);

            // Shadow blur.
            XmlUtil.CreateElementWithValueAttribute<int>(lightNode, "shadowBlur", shadowBlur);

            // falloff  
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "falloff", falloffDistance);
            // exp falloff  
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "falloffExponent", lightExponent);

            // volIntensity, volSizeScale
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "volIntensity", intensity);
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "volSizeScale", volSizeScale);

            // volOuterColour
            XElement volOuterColourNode = new XElement("volOuterColour");
            XmlUtil.CreateElementWithValueAttribute<int>(volOuterColourNode, "r", volOuterColour.X);
            XmlUtil.CreateElementWithValueAttribute<int>(volOuterColourNode, "g", volOuterColour.Y);
            XmlUtil.CreateElementWithValueAttribute<int>(volOuterColourNode, "b", volOuterColour.Z);
            lightNode.Add(volOuterColourNode);

            // volOuterIntens, volOuterExponent
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "volOuterColourIntensity", volOuterColourIntensity);
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "volOuterExponent", volOuterExponent);
            
            // Light hash - used in netcode
            XmlUtil.CreateElementWithValueAttribute<byte>(lightNode, "lightHash", lightHash);

            // unused data that RAG expects
            XmlUtil.CreateElementWithValueAttribute<int>(lightNode, "volOuterIntensity", 0);
            
            // lightFadeDistance, shadowFadeDistance, specularFadeDistance
            XmlUtil.CreateElementWithValueAttribute<int>(lightNode, "lightFadeDistance", lightUpdateDistance);
            XmlUtil.CreateElementWithValueAttribute<int>(lightNode, "volumetricFadeDistance", volFadeDistance);
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "shadowNearClip", shadowNearClip);
            XmlUtil.CreateElementWithValueAttribute<int>(lightNode, "shadowFadeDistance", shadowUpdateDistance);
            XmlUtil.CreateElementWithValueAttribute<int>(lightNode, "specularFadeDistance", specularFadeDistance);

            // coronaSize, coronaIntensity, coronaSizeAdjust*
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "coronaSize", coronaSize);
            // The three corona size adjustments are always zero; only size, intensity and Z bias
            // come from the light.
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "coronaSizeAdjustNear", 0.0f);
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "coronaSizeAdjustFar", 0.0f);
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "coronaSizeAdjustDistance", 0.0f);
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "coronaIntensity", coronaIntensity);
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "coronaZBias", coronaZBias);

            //projectedTextureHashName
            XmlUtil.CreateElementWithValueAttribute<uint>(lightNode, "projectedTextureKey", projectedTextureKey);

            // direction
            XElement directionNode = new XElement("direction");
            XmlUtil.CreateElementWithValueAttribute<float>(directionNode, "x", dir.X);
            XmlUtil.CreateElementWithValueAttribute<float>(directionNode, "y", dir.Y);
            XmlUtil.CreateElementWithValueAttribute<float>(directionNode, "z", dir.Z);
            lightNode.Add(directionNode);

            // coneInnerAngle
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "coneInnerAngle", coneInnerAngle);

            // tangent
            XElement tangentNode = new XElement("tangent");
            XmlUtil.CreateElementWithValueAttribute<float>(tangentNode, "x", tangent.X);
            XmlUtil.CreateElementWithValueAttribute<float>(tangentNode, "y", tangent.Y);
            XmlUtil.CreateElementWithValueAttribute<float>(tangentNode, "z", tangent.Z);
            lightNode.Add(tangentNode);

            // coneOuterAngle
            XmlUtil.CreateElementWithValueAttribute<float>(lightNode, "coneOuterAngle", coneOuterAngle);

            // extents
            XElement extentsNode = new XElement("extents");
            XmlUtil.CreateElementWithValueAttribute<float>(extentsNode, "x", extentsX);
            // Only the X extent carries data; Y and Z are fixed at zero.
            XmlUtil.CreateElementWithValueAttribute<float>(extentsNode, "y", 0.0f);
            XmlUtil.CreateElementWithValueAttribute<float>(extentsNode, "z", 0.0f);
            lightNode.Add(extentsNode);

            return (lightNode);
        }

        /// <summary>
        /// Convert SpawnPopulation@2DFX extensions to XML
        /// </summary>
        protected XElement AsCExtensionDefSpawnpointOverride(Extension extension)
        {
            // Without a resolved reference there is nothing to compare against, so no override
            // element is made.
            if (extension.Object.RefObject == null)
            {
                Log.Log__WarningCtx(extension.Object.Name, "SpawnPoint override for '{0}' is not resolved.  Ignoring.", extension.Parent.Name);
                return (null);
            }

            XElement spNode = AsFwExtensionDef(extension);
            spNode.SetAttributeValue("type", "CExtensionDefSpawnPointOverride");

            // Scenario Type. Must not ignore local changes      
            string refScenarioType = extension.Object.RefObject.GetParameter(ParamNames.TWODFX_SPAWNPOINT_SPAWNTYPE, ParamDefaults.TWODFX_SPAWNPOINT_SPAWNTYPE);
            // The reference value is both the comparison value and the lookup default, so an
            // instance that never set the parameter always matches.
            string instScenarioType = extension.Object.GetParameter(ParamNames.TWODFX_SPAWNPOINT_SPAWNTYPE, refScenarioType);

            // Each spawn-point field is compared with the referenced object's value, and only
            // fields that differ are written. The reference value is also the default for the
            // instance lookup, so an unset local value never counts as a change.
            if (!refScenarioType.Equals(instScenarioType, StringComparison.OrdinalIgnoreCase))
                XmlUtil.CreateElementWithText(spNode, "ScenarioType", instScenarioType);

            // Group name. Must not ignore local changes. Only an override if group is not empty.
            string refGroup = extension.Object.RefObject.GetParameter(ParamNames.TWODFX_SPAWNPOINT_GROUPTYPE, ParamDefaults.TWODFX_SPAWNPOINT_GROUPTYPE);
            string instGroup = extension.Object.GetParameter(ParamNames.TWODFX_SPAWNPOINT_GROUPTYPE, refGroup);

            if (!refGroup.Equals(instGroup, StringComparison.OrdinalIgnoreCase))
                XmlUtil.CreateElementWithText(spNode, "Group", instGroup);

            // Must not ignore local changes.
            int refStartTime = extension.Object.RefObject.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_START_TIME, AttrDefaults.TWODFX_SPAWNPOINT_START_TIME);
            int instStartTime = extension.Object.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_START_TIME, refStartTime);

            if (refStartTime != instStartTime)
                XmlUtil.CreateElementWithValueAttribute<int>(spNode, "iTimeStartOverride", instStartTime);

            int refEndTime = extension.Object.RefObject.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_END_TIME, AttrDefaults.TWODFX_SPAWNPOINT_END_TIME);
            int instEndTime = extension.Object.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_END_TIME, refEndTime);

            if (refEndTime != instEndTime)
                XmlUtil.CreateElementWithValueAttribute<int>(spNode, "iTimeEndOverride", instEndTime);
            // Model set, must not ignore local changes
            string refModelSet = extension.Object.RefObject.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_MODEL_SET, AttrDefaults.TWODFX_SPAWNPOINT_MODEL_SET);
            string instModelSet = extension.Object.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_MODEL_SET, refModelSet);

            if (!refModelSet.Equals(instModelSet, StringComparison.OrdinalIgnoreCase))
                XmlUtil.CreateElementWithText(spNode, "ModelSet", instModelSet);

            int refAvailabilityInMpSp = extension.Object.RefObject.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_AVAILABILITY, AttrDefaults.TWODFX_SPAWNPOINT_AVAILABILITY);
            int instAvailabilityInMpSp = extension.Object.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_AVAILABILITY, refAvailabilityInMpSp);

            if (refAvailabilityInMpSp != instAvailabilityInMpSp)
            {
                // The integer is cast to the enum, so a value with no enum member is written as
                // its number.
                SpawnPointAvailability instPointAvailability = (SpawnPointAvailability)instAvailabilityInMpSp;
                XmlUtil.CreateElementWithText(spNode, "AvailabilityInMpSp", instPointAvailability.ToString());
            }

            float refTimeTillPedLeaves = extension.Object.RefObject.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_TIME_TILL_PED_LEAVES, AttrDefaults.TWODFX_SPAWNPOINT_TIME_TILL_PED_LEAVES);
            float instTimeTillPedLeaves = extension.Object.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_TIME_TILL_PED_LEAVES, refTimeTillPedLeaves);

            // Float overrides are written only when they differ from the referenced object's value
            // by more than Single.Epsilon, so an equal value is treated as not overridden.
            if (Math.Abs(refTimeTillPedLeaves - instTimeTillPedLeaves) > Single.Epsilon)
                XmlUtil.CreateElementWithValueAttribute<float>(spNode, "TimeTillPedLeaves", instTimeTillPedLeaves);

            float refRadius = extension.Object.RefObject.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_RADIUS, AttrDefaults.TWODFX_SPAWNPOINT_RADIUS);
            float instRadius = extension.Object.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_RADIUS, refRadius);

            if (Math.Abs(refRadius - instRadius) > Single.Epsilon)
                XmlUtil.CreateElementWithValueAttribute<float>(spNode, "Radius", instRadius);

            CScenarioPointFlags refScenarioPointFlags = SpawnPointFlags.Get(extension.Object.RefObject);
            CScenarioPointFlags instScenarioPointFlags = SpawnPointFlags.Get(extension.Object);

            // Flag sets are compared as values; when they differ, the instance's flag names are
            // written as text.
            if (refScenarioPointFlags != instScenarioPointFlags)
                XmlUtil.CreateElementWithText(spNode, "Flags", SpawnPointFlags.GetEnumString(extension.Object));

            // Only the element from AsFwExtensionDef is taken to be present when no field differs
            // from the referenced object. An override with no changed fields returns null and is
            // dropped.
            return (spNode.Elements().Count() > 1 ? spNode : null);
        }

        protected XElement AsCExtensionDefDoor(Extension extension)
        {
            // The common helper adds the offset position first; the door fields follow it.
            XElement doorNode = AsCExtensionDefCommon(extension);
            doorNode.SetAttributeValue("type", "CExtensionDefDoor");

            // Calculate door rotation from offset and node transforms.
            Matrix34f matrix = new Matrix34f(); // Default to identity
            if (extension.Object.HasParent())
            {
                matrix = extension.Object.Parent.NodeTransform.Inverse();
            }
            // Rotation comes from the same parent-relative transform as the offset position in the
            // common helper.
            Matrix34f transform = extension.Object.NodeTransform * matrix;
            Quaternionf extOffsetRot = new Quaternionf(transform);
            XmlUtil.CreateElementWithVectorAttributes(doorNode, "offsetRotation", extOffsetRot);

            // customized properties
            Boolean enableLimitAngle = extension.Object.GetAttribute(AttrNames.TWODFX_DOOR_ENABLE_LIMIT_ANGLE, AttrDefaults.TWODFX_DOOR_ENABLE_LIMIT_ANGLE);
            Boolean startsLocked = extension.Object.GetAttribute(AttrNames.TWODFX_DOOR_STARTS_LOCKED, AttrDefaults.TWODFX_DOOR_STARTS_LOCKED);
            Boolean canBreak = extension.Object.GetAttribute(AttrNames.TWODFX_DOOR_CAN_BREAK, AttrDefaults.TWODFX_DOOR_CAN_BREAK);
            float limitAngle = extension.Object.GetAttribute(AttrNames.TWODFX_DOOR_LIMIT_ANGLE, AttrDefaults.TWODFX_DOOR_LIMIT_ANGLE);
            float doorTargetRatio = extension.Object.GetAttribute(AttrNames.TWODFX_DOOR_DOOR_TARGET_RATIO, AttrDefaults.TWODFX_DOOR_DOOR_TARGET_RATIO);

            // Audio hash name, e.g. D_C_OFFHIGHLITE01_CON
            string audioHashStr = String.Format("{0}{1}", EXTENSION_DEF_DOOR_PREFIX, extension.Parent.GetObjectName());
            
            // Translate angle to radians
            float PIOver180 = (float)System.Math.PI / 180f;

            XmlUtil.CreateElementWithValueAttribute<bool>(doorNode, "enableLimitAngle", enableLimitAngle);
            XmlUtil.CreateElementWithValueAttribute<bool>(doorNode, "startsLocked", startsLocked);
            XmlUtil.CreateElementWithValueAttribute<bool>(doorNode, "canBreak", canBreak);
            // The limit angle is stored in degrees and written in radians: 90 degrees becomes
            // about 1.5708.
            XmlUtil.CreateElementWithValueAttribute<float>(doorNode, "limitAngle", limitAngle * PIOver180);
            XmlUtil.CreateElementWithValueAttribute<float>(doorNode, "doorTargetRatio", doorTargetRatio);
            XmlUtil.CreateElementWithText(doorNode, "audioHash", audioHashStr);

            return (doorNode);
        }

        protected XElement AsCInstancedMapData(InstancedEntityData instancedEntityData)
        {
            // Tree lists come first, then grass lists, each in its own per-platform element.
            XElement instanceNode = new XElement("instancedData");

            // The link element is written only when a link name is set.
            if (instancedEntityData.IMAPLink != null)
            {
                XmlUtil.CreateElementWithText(instanceNode, "ImapLink", instancedEntityData.IMAPLink);
            }

            XElement propEntityLists = null;
            // One PropInstanceList is made for each platform key, each with its own Item per
            // entity list.
            foreach (string platform in instancedEntityData.TreeEntitiesList.Keys)
            {
                propEntityLists = new XElement("PropInstanceList");
                propEntityLists.SetAttributeValue("platform", platform);
                instanceNode.Add(propEntityLists);

                List<InstancedEntityList> entityLists = instancedEntityData.TreeEntitiesList[platform];               
                foreach (InstancedEntityList list in entityLists)
                {
                    XElement item = new XElement("Item");
                    XElement instanceListNode = new XElement("InstanceList");

                    foreach (InstancedPropEntity instanceEntity in list)
                    {             
                        XElement instanceDefNode = AsFwInstancedPropEntityDef(instanceEntity);
                        instanceListNode.Add(instanceDefNode);
                    }

                    item.Add(instanceListNode);
                    propEntityLists.Add(item);

                    // Each list must hold at least one entity, because the archetype names are
                    // read from its first element.
                    XmlUtil.CreateElementWithText(item, "archetypeName", list[0].ArchetypeName);
                    XmlUtil.CreateElementWithText(item, "hdArchetypeName", list[0].HighDetailArchetypeName);
                    XmlUtil.CreateElementWithValueAttribute<float>(item, "lodDist", list.LODDistance);
                    // The batch box is the list's bounding box, written as one AABB element per
                    // Item.
                    XmlUtil.CreateAABBElementForBoundingBox(item, "BatchAABB", list.BoundingBox);
                }
            }    
            
            foreach (string platform in instancedEntityData.GrassEntitiesList.Keys)
            {
                propEntityLists = new XElement("GrassInstanceList");
                propEntityLists.SetAttributeValue("platform", platform);
                instanceNode.Add(propEntityLists);

                List<InstancedEntityList> entityLists = instancedEntityData.GrassEntitiesList[platform];

                // Grass lists are reordered only for platforms named in the split set; other
                // platforms keep the stored order.
                if (instancedEntityData.NextGenPlatformSplits.Contains(platform))
                {
                    entityLists = ReorderInstanceLists(instancedEntityData.NextGenSplitSize, entityLists);
                }

                foreach (InstancedEntityList list in entityLists)
                {
                    XElement item = new XElement("Item");

                    XmlUtil.CreateElementWithText(item, "archetypeName", list[0].ArchetypeName);
                    XmlUtil.CreateElementWithValueAttribute<float>(item, "lodDist", list.LODDistance);
                    XmlUtil.CreateAABBElementForBoundingBox(item, "BatchAABB", list.BoundingBox);
                    // The vector packs the minimum, maximum and random scale into its X, Y and Z.
                    XmlUtil.CreateElementWithVectorAttributes(item, "ScaleRange", new Vector3f(list.MinScale, list.MaxScale, list.RandomScale));                    
                    XmlUtil.CreateElementWithValueAttribute<float>(item, "LodFadeStartDist", list.LODFadeStartDistance);
                    XmlUtil.CreateElementWithValueAttribute<float>(item, "LodInstFadeRange", list.LODInstFadeRange);
                    XmlUtil.CreateElementWithValueAttribute<float>(item, "OrientToTerrain", list.OrientToTerrain);

                    XElement instanceListNode = new XElement("InstanceList");

                    foreach (InstancedGrassEntity grassEntity in list)
                    {
                        // Each grass instance is written with the list's bounding box passed in.
                        XElement instanceDefNode = AsFwInstancedGrassEntityDef(grassEntity, list.BoundingBox);
                        instanceListNode.Add(instanceDefNode);
                    }

                    item.Add(instanceListNode);
                    propEntityLists.Add(item);
                }
            }            

            return instanceNode;
        }

        /// <summary>
        /// Adds any element the extension produces to the given node; results of null from the
        /// helpers add nothing.
        /// </summary>
        protected void AsCExtensionDef(Extension extension, XElement extensionXmlNode)
        {
            if (extension.Object.Is2dfx())
            {
                if (extension.Object.IsLightInstance())
                {
                    XElement lightXmlNode = AsCExtensionDefLightEffect(extension);
                    if (lightXmlNode != null)
                    {
                        // All light instances of one entity share a single
                        // CExtensionDefLightEffect item, which is created on first use with an
                        // "instances" child. First() relies on that child being the item's only
                        // element.
                        XElement lightsXmlNode = XmlUtil.FindChildNodeWithAttr(extensionXmlNode, "type", "CExtensionDefLightEffect");
                        if (lightsXmlNode == null)
                        {
                            lightsXmlNode = XmlUtil.CreateElementWithAttribute<String>(extensionXmlNode, "Item",
                                "type", "CExtensionDefLightEffect");
                            lightsXmlNode.Add(new XElement("instances"));
	                    }
                        lightsXmlNode = lightsXmlNode.Elements().First();
                        lightsXmlNode.Add(lightXmlNode);
                    }
                }
                else if (extension.Object.IsSpawnPointInstance())
                {
                    // Spawn point overrides with no changed fields return null and are skipped.
                    XElement spawnpointOverrideXmlNode = AsCExtensionDefSpawnpointOverride(extension);
                    if (spawnpointOverrideXmlNode != null)
                        extensionXmlNode.Add(spawnpointOverrideXmlNode);
                }
                else if (extension.Object.Is2dfxDoor())
                {
                    // Door extensions are always added, since the door helper builds an element in
                    // every case.
                    extensionXmlNode.Add(AsCExtensionDefDoor(extension));
                }
            }

            // Cloth collision bounds are only exported when the branch has the Ligase target.
            if (Entity.Branch.Targets.ContainsKey(LORVIVIO.Platform.Platform.PS3))
            {
                // Only cloth parents get collision bounds; any other extension skips this block.
                if (extension.Parent.IsCloth())
                {
                    var collisionDataNode = extensionXmlNode.Descendants("CollisionData").FirstOrDefault();
                    XElement customNode = null;

                    // If an earlier pass already created CollisionData, bounds are appended to it.
                    // Otherwise a new custom-bounds item is built, and it is only attached once it
                    // holds at least one bound.
                    if (collisionDataNode == null)
                    {
                        // The custom-bounds item is created detached, so it is only part of the
                        // output once the test below adds it.
                        customNode = XmlUtil.CreateElementWithAttribute<String>(null,
                            "Item",
                            "type", "rage__phVerletClothCustomBounds");

                        customNode.Add(collisionDataNode = new XElement("CollisionData"));
                    }

                    // A null result adds no bound; the detached item then stays empty and is not
                    // attached.
                    var collisionNode = AsFwClothBoundsExtensionDef(extension);

                    if (collisionNode != null)
                    {
                        collisionDataNode.Add(collisionNode);
                    }
                    if ((customNode != null) && (collisionDataNode.Elements().Any()))
                    {
                        extensionXmlNode.Add(customNode);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree depth first. Each 2dfx child is paired with its direct parent in the
        /// walk, so nested extensions get their immediate parent, not the top entity.
        /// </summary>
        private void WalkChildren4Extensions(XElement extensionXmlNode, TargetObjectDef entityObj)
        {
            foreach (TargetObjectDef child in entityObj.Children)
            {
                if (child.Is2dfx())
                {
                    AsCExtensionDef(new Extension(child, entityObj), extensionXmlNode);
                }
                WalkChildren4Extensions(extensionXmlNode, child);
            }

            // Cloth collision objects are linked rather than child objects, so the child recursion
            // above does not reach them.
            if (entityObj.IsCloth() && entityObj.SceneLinks.ContainsKey(LinkChannel.Cloth_Collision))
            {
                foreach (TargetObjectDef child in entityObj.SceneLinks[LinkChannel.Cloth_Collision].Children)
                {
                    if (child == null)
                    {
                        ((ILog)Log.StaticLog).WarningCtx(entityObj.Name,
                            "The Cloth_Collision hierarchy of {0} contains a null child",
                            entityObj.Name);
                    }
                    else
                    {
                        AsCExtensionDef(new Extension(child, entityObj), extensionXmlNode);
                    }
                }
            }
        }
        #endregion // Protected Controller Methods

        #region Protected Serialisation
        /// <summary>
        /// Serialise a ManifestIMAPGroup structure to XML.
        /// </summary>
        protected XElement AsManifestIMAPGroup(IMAPGroupContainer imapGroup)
        {
            // The group name is lowercased for the manifest, whatever case the group container
            // uses.
            XElement imapGroupNode = XmlUtil.CreateElementWithAttribute<string>(null,
                "IMAPGroup", "name", imapGroup.Name.ToLower());
            if (imapGroup.ActivationTypes != null &&
                imapGroup.ActivationTypes.Any())
            {
                foreach (string activationType in imapGroup.ActivationTypes)
                {
                    XmlUtil.CreateElementWithAttribute<String>(imapGroupNode,
                        "ActivationType", "value", activationType);
                }
            }
            if (imapGroup.ActiveWeather != null &&
                imapGroup.ActiveWeather.Any())
            {
                foreach (string weatherType in imapGroup.ActiveWeather)
                {
                    XmlUtil.CreateElementWithAttribute<String>(imapGroupNode,
                        "ActiveWeatherType", "value", weatherType);
                }
            }

            // Zero hours means no ActiveHours element.
            if (imapGroup.ActiveHours != 0)
            {
                XmlUtil.CreateElementWithAttribute<int>(imapGroupNode,
                    "ActiveHours", "value", imapGroup.ActiveHours);
            }

            // A group with no elements returns null, so WriteManifestData adds no IMAPGroup for
            // it.
            if (imapGroupNode.HasElements)
            {
                return imapGroupNode;
            }

            return null;
        }

        /// <summary>
        /// Convenience overload taking a map entry whose key is the manifest name.
        /// </summary>
        protected XElement AsManifestIMAPDependency(KeyValuePair<String, IMAPContainer> kvp)
        {
            string name = kvp.Key;
            IMAPContainer container = kvp.Value;
            return AsManifestIMAPDependency(name, container);
        }
        protected XElement AsManifestIMAPDependency(string name, IMAPContainer container)
        {
            // Containers with no entities, or whose first entity is not an interior, yield null.
            if (container.Entities.Count > 0)
            {
                // Only the first entity decides whether the container is an interior and which
                // file it refers to.
                if ((container.Entities[0].Object.IsMiloTri()) ||
                    (container.Entities[0].Object.IsMilo()))
                {
                    String interiorFilename = null;
                    // MILOs and internal references point at the container itself; reference
                    // objects point at the referenced file's name without extension.
                    if (container.Entities[0].Object.IsMilo() ||
                        container.Entities[0].Object.IsInternalRef())
                    {
                        interiorFilename = container.Name;
                    }
                    else if (container.Entities[0].Object.IsRefObject())
                    {
                        interiorFilename = Path.GetFileNameWithoutExtension(container.Entities[0].Object.RefFile);
                    }
                    else
                    {
                        ((ILog)Log.StaticLog).WarningCtx(container.Entities[0].Object.Name, "Invalid interior entity {0} ({1}).  See {2} for more information.",
                            container.Entities[0].Object.Name, container.Entities[0].Object.Class, HREF_INVALID_INTERIOR_ENTITY);
                        return null;
                    }

                    if (String.IsNullOrEmpty(interiorFilename))
                    {
                        ((ILog)Log.StaticLog).WarningCtx(container.Entities[0].Object.Name,
                            "Interior file '{0}' could not be found. See {1} for more information.",
                            container.Entities[0].Object.Name, HREF_INTERIOR_NOT_FOUND_ENTITY);
                        return null;
                    }

                    // In DLC builds, new content gets the map prefix and base content has the
                    // project prefix removed, so the name matches the data it points at.
                    if (this.IsDLC)
                    {
                        if (container.Entities[0].Object.IsNewDLCObject())
                        {
                            interiorFilename = MapAsset.AppendMapPrefixIfRequired(this.Project, interiorFilename);
                        }
                        else
                        {
                            string prefix = MapAsset.GetMapProjectPrefix(this.Branch.Project);
                            // This Replace overload ignores case and removes every occurrence of
                            // the prefix, not only a leading one.
                            interiorFilename = interiorFilename.Replace(prefix, "", StringComparison.OrdinalIgnoreCase);
                        }
                    }

                    // The element carries the interior file name and the manifest name passed in.
                    XElement imapDepNode = new XElement("IMAPDependency");
                    imapDepNode.Add(new XAttribute("interiorFilename", interiorFilename));
                    imapDepNode.Add(new XAttribute("imapName", name));

                    return imapDepNode;
                }
            }

            return null;
        }

        protected XElement AsManifestIMAPDependency2(ManifestDependency dependency)
        {
            bool isInterior = dependency.IsInterior;
            // An extra dependency is written only if it is an interior or lists at least one ITYP.
            bool hasDependencies = dependency.ITYPDependencies.Length > 0;
            if (isInterior || hasDependencies)
            {
                // The manifest name is the IMAP file name without directory or extension.
                string containerName = System.IO.Path.GetFileNameWithoutExtension(dependency.IMAPFile);
                XElement node = this.AsManifestIMAPDependency2(isInterior, containerName,
                    dependency.ITYPDependencies.ToArray());
                return (node);
            }
            return (null);
        }
        protected XElement AsManifestIMAPDependency2(IMAPContainer container)
        {
            // A container counts as an interior only if it holds exactly one entity and that
            // entity is an interior.
            bool isInterior = (container.Entities.Count == 1 &&
                container.Entities.Count(entity => entity is InteriorEntity) == 1);
            // Containers that are neither interiors nor have dependencies yield null.
            bool hasDependencies = (container.Dependencies.Length > 0);
            if (isInterior || hasDependencies)
            {
                XElement node = this.AsManifestIMAPDependency2(isInterior,
                    container.Name, container.Dependencies);
                return (node);
            }
            return (null);
        }
        protected XElement AsManifestIMAPDependency2(bool isInterior, 
            string containerName, string[] dependencies)
        {
            bool hasDependencies = (dependencies != null && dependencies.Length > 0);
            // The element always carries isInterior and imapName; only the content of itypNames
            // varies.
            XElement limbo = new XElement("IMAPDependency2");
            limbo.Add(new XAttribute("isInterior", isInterior.ToString()));
            limbo.Add(new XAttribute("imapName", containerName));
            if (hasDependencies)
            {
                // Blank names are dropped and the rest sorted, so the itypNames list is the same
                // across runs.
                List<string> sortedDependencies = dependencies.Where(dependency => !String.IsNullOrWhiteSpace(dependency)).ToList();
                sortedDependencies.Sort();
                limbo.Add(new XAttribute("itypNames", String.Join(";", sortedDependencies)));
            }
            else
            {
                // An empty itypNames attribute is still written, so readers can expect it on every
                // element.
                limbo.Add(new XAttribute("itypNames", ""));
            }
            return (limbo);
        }
        #endregion // Protected Serialisation

        #region Protected Convenience Methods
        /// <summary>
        /// The base resets its own containers first; the two dictionaries here are then replaced
        /// with empty ones.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            GroupContainers = new Dictionary<string, IMAPGroupContainer>();
            InteriorContainerMap = new Dictionary<string,IMAPContainer>();
        }

        protected override void ProcessScenes(IEnumerable<Scene> scenes)
        {
            // The base pass fills the containers first; the loops below then fix names, flags and
            // parent links on what it produced.
            base.ProcessScenes(scenes);

            // Interiors were keyed by container name in ProcessSceneObject; that key becomes part
            // of the final name here.
            foreach (var kvp in this.InteriorContainerMap)
            {
                if (IsManualStreamInteriorIMAP(kvp.Value))
                {
                    // Manual-stream interiors keep their key as name and load only on request,
                    // with no static parent.
                    kvp.Value.Name = kvp.Key;
                    kvp.Value.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
                }
                else
                {
                    // Regular interiors are parented to the static container and named after it,
                    // matching the file names written in Serialise.
                    kvp.Value.Parent = this.StaticContainer;
                    kvp.Value.Name = String.Format("{0}_{1}",
                        this.StaticContainer.Name, kvp.Key);

                    foreach (Entity entity in kvp.Value.Entities)
                    {
                        // Each interior entity is linked to a parent in the static container, the
                        // same container its IMAP now has as parent.
                        this.SetParentEntity(entity, this.StaticContainer);
                    }
                }
            }

            foreach (IMAPGroupContainer grpContainers in this.GroupContainers.Values)
            {
                // Fortunately all streamed entities have no parent.
                foreach (Entity entity in grpContainers.Streamed.Entities)
                {
                    // Streamed group entities are looked up against the group's own Streamed
                    // container.
                    this.SetParentEntity(entity, grpContainers.Streamed);
                }

                // Static LOD and SLOD1 entities are linked to their children in the level below
                // and to a parent in the level above. For SLOD1 the parent is in the SLOD
                // container.
                foreach (Entity entity in grpContainers.Static.Entities)
                {
                    // Only LOD and SLOD1 entities get links here; HD, SLOD2, SLOD3, orphan HD and
                    // any other level are left as they are.
                    ObjectDef.LodLevel lod = entity.Object.LODLevel;
                    switch (lod)
                    {
                        case ObjectDef.LodLevel.SLOD1:
                            this.SetChildEntities(entity, grpContainers.Static, grpContainers.Streamed);
                            this.SetParentEntityFromContainer(entity, grpContainers.StaticSLOD);
                            break;
                        case ObjectDef.LodLevel.LOD:
                            this.SetChildEntities(entity, grpContainers.Static, grpContainers.Streamed);
                            this.SetParentEntityFromContainer(entity, grpContainers.Static);
                            break;
                        case ObjectDef.LodLevel.HD:
                            break; // Is a HD; no parent entity
                        case ObjectDef.LodLevel.SLOD2:
                            break;
                        case ObjectDef.LodLevel.SLOD3:
                            break;
                        case ObjectDef.LodLevel.ORPHANHD:
                            break; // No parent entity
                    }
                }

                // SLOD entities find children in the Static level and parents within the SLOD
                // level itself.
                foreach (Entity entity in grpContainers.StaticSLOD.Entities)
                {
                    this.SetChildEntities(entity, grpContainers.StaticSLOD, grpContainers.Static);
                    this.SetParentEntityFromContainer(entity, grpContainers.StaticSLOD);
                }
            }
        }

        protected override void ProcessScene(Scene scene)
        {
            // One block per scene is added before the scene's objects are processed; AsCMapData
            // writes only the first.
            StaticContainer.AddBlock(new Block(scene));

            base.ProcessScene(scene);
        }
        /// <summary>
        /// Process a single scene-object recursively populating our
        /// static and group definition containers.
        /// </summary>
        protected override void ProcessSceneObject(TargetObjectDef o)
        {
            // Exclusion and don't-export checks come first, so skipped objects never create group
            // containers.
            if (IsExcluded(o))
            {
                // Skip excluded objects.
                return;
            }
            // Objects marked for deletion by the override integrator are skipped along with their
            // children.
            if (o.DontExport() || o.DontExportIPL() ||
                SceneOverrideIntegrator.Instance.IsObjectMarkedForDeletion(o))
            {
                // Skip beneath embedded-scenes.
                return;
            }

            // Objects with drawable LOD children, a render-sim parent or a shadow-mesh link are
            // exported at container level. Processing them here as well would export them twice.
            if (o.HasDrawableLODChildren() || o.HasRenderSimParent() || o.HasShadowMeshLink())
            {
                return; // These only make sense at container level, and would be doubly exported.  
            }

            // A container object is not exported itself; only its children are processed.
            if (o.IsContainer())
            {
                foreach (TargetObjectDef child in o.Children)
                    ProcessSceneObject(child);

                return;
            }

            // Note: We shall shortly not be guaranteed to have
            // LOD information in output data; so we should check
            // for LODs.
            if (o.IsTimeCycleBox())
            {
                // The id string is compared with the non-serialised list ignoring case.
                string id_str = o.GetAttribute(AttrNames.TWODFX_TCYC_BOX_IDSTRING, AttrDefaults.TWODFX_TCYC_BOX_IDSTRING);
                // A time-cycle box whose id is in the non-serialised list is not returned here. It
                // falls through with no further branch and is dropped.
                bool isNotSerialised = NonSerialisedTimeCycleTypes.Any(type => type.Equals(id_str, StringComparison.OrdinalIgnoreCase));
                if (!isNotSerialised)
                {
                    this.StaticContainer.AddTimeCycleModifierBox(o);
                    return;
                }
            }
            else if (o.IsMiloTri() || (o.IsMilo() && (SceneType.EnvironmentInterior == o.MyScene.SceneType)))
            {
                // The IPL group name is lowercased, so groups differing only in case share one
                // container.
                string groupName = o.GetAttribute(AttrNames.OBJ_IPL_GROUP,
                    AttrDefaults.OBJ_IPL_GROUP).ToLower();
                // A group is set only when the lowercased IPL group differs from the default
                // value, compared ignoring case.
                bool isGrouped = ((!String.IsNullOrEmpty(groupName)) && 
                    !groupName.Equals(AttrDefaults.OBJ_IPL_GROUP, StringComparison.OrdinalIgnoreCase));
                if (isGrouped)
                {
                    // The force flag treats everything as new content, so nothing is skipped here
                    // when it is set.
                    bool isNewDLCContent = Branch.Project.ForceFlags.AllNewContent || o.IsNewDLCObject();
                    if (IsDLC && !isNewDLCContent)
                    {
                        return; // Don't serialise DLC'd base content
                    }

                    // The prefix check runs before the dictionary lookup, so the key is always the
                    // prefixed name.
                    groupName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, groupName);
                    IMAPGroupContainer grpContainer = null;
                    if (GroupContainers.ContainsKey(groupName))
                    {
                        grpContainer = GroupContainers[groupName];
                    }
                    else
                    {
                        // The first object naming a group creates its container; later ones reuse
                        // it.
                        grpContainer = new IMAPGroupContainer(groupName);
                        GroupContainers.Add(groupName, grpContainer);
                    }

                    // MiloTri definitions are all IMAP Entities.
                    InteriorEntity interior = new InteriorEntity(o);
                    if (o.IsMiloTri())
                    {
                        foreach (TargetObjectDef child in o.Children)
                        {
                            if (child.IsStreamingExtentsOverrideBox())
                            {
                                // With several override boxes, the last one processed wins.
                                interior.StreamingExtentsOverride = child.WorldBoundingBox;
                            }
                            else if (child.IsObject())
                                interior.AddEntity(new Entity(child));
                            else
                                Log.Log__WarningCtx(o.Name, "Interior with IPL Group '{0}' has unsupported sub-object '{1}'.  Ignoring.", o.Name, child.Name);
                        }
                    }
                    else if (o.IsMilo())
                    {
                        foreach (TargetObjectDef child in o.Children)
                        {
                            Log.Log__WarningCtx(o.Name, "Interior with IPL Group '{0}' has unsupported sub-object '{1}'.  Ignoring.", o.Name, child.Name);
                        }
                    }
                    // Grouped interiors always go to the group's Streamed level, whatever their
                    // stream mode.
                    grpContainer.Streamed.AddEntity(interior);

                    // Add a dependency for the interior to the container
                    // it's added to.
                    string interiorName = this.InteriorNameMap.GetContainerNameFromObject(interior.Object);
                    if (o.IsMilo())
                    {
                        // The interior dependency keeps the map prefix when the object's DLC
                        // status matches the build. Otherwise the prefix is removed to name the
                        // base-content interior data.
                        if (this.IsDLC == o.IsNewDLCObject() || Branch.Project.ForceFlags.AllNewContent)
                        {
                            // For static container "foo" and interior "bar" this gives "foo_bar".
                            string dependencyName = String.Format("{0}_{1}",
                                this.StaticContainer.Name, interiorName);
                            AddContainerDependency(grpContainer.Streamed, dependencyName);
                        }
                        else
                        {
                            string prefix = MapAsset.GetMapProjectPrefix(this.Branch.Project);
                            // This Replace is case-sensitive and removes every occurrence of the
                            // prefix in the static name.
                            string trimmedName = this.StaticContainer.Name.Replace(prefix, "");
                            string dependencyName = String.Format("{0}_{1}",
                                trimmedName, interiorName);
                            AddContainerDependency(grpContainer.Streamed, dependencyName);
                        }
                    }

                    return;
                }
                else // MiloTri in a regular IMAP.
                {
                    // Regular interiors each get their own container holding the interior entity
                    // and its cargens.
                    IMAPContainer rawInteriorContainer = new IMAPContainer();
                    // MiloTri definitions are all IMAP Entities.
                    InteriorEntity interior = new InteriorEntity(o);

                    if (o.IsMiloTri())
                    {
                        foreach (TargetObjectDef child in o.Children)
                        {
                            if (child.IsStreamingExtentsOverrideBox())
                            {
                                interior.StreamingExtentsOverride = child.WorldBoundingBox;
                            }
                            else if (child.IsObject())
                                interior.AddEntity(new Entity(child));
                            else if (child.IsCarGen())
                                rawInteriorContainer.AddCarGen(new CarGen(child));
                        }
                    }
                    else if (o.IsMilo())
                    {
                        foreach (TargetObjectDef child in o.Children)
                        {
                            if (child.IsCarGen())
                            {
                                rawInteriorContainer.AddCarGen(new CarGen(child));
                            }
                        }
                    }
                    // The interior entity is added after its children have been attached to it.
                    rawInteriorContainer.AddEntity(interior);
                    
                    string interiorName = this.InteriorNameMap.GetContainerNameFromObject(interior.Object);
                    if (o.IsMilo())
                    {
                        if (this.IsDLC == o.IsNewDLCObject() || Branch.Project.ForceFlags.AllNewContent)
                        {
                            string dependencyName = String.Format("{0}_{1}",
                                this.StaticContainer.Name, interiorName);
                            AddContainerDependency(rawInteriorContainer, dependencyName);
                        }
                        else
                        {
                            string prefix = MapAsset.GetMapProjectPrefix(this.Branch.Project);
                            string trimmedName = this.StaticContainer.Name.Replace(prefix, "");
                            string dependencyName = String.Format("{0}_{1}",
                                trimmedName, interiorName);
                            AddContainerDependency(rawInteriorContainer, dependencyName);
                        }
                    }

                    // Add throws if two interiors resolve to the same container name.
                    InteriorContainerMap.Add(interiorName, rawInteriorContainer);
                    return;
                }
            }
            else if (o.IsCarGen())
            {
                // The cargen is built before the group test so both paths add the same object.
                CarGen carGen = new CarGen(o);
                string groupName = o.GetAttribute(AttrNames.OBJ_IPL_GROUP, 
                    AttrDefaults.OBJ_IPL_GROUP).ToLower();

                bool isGrouped = ((!String.IsNullOrEmpty(groupName)) &&
                    !groupName.Equals(AttrDefaults.OBJ_IPL_GROUP, StringComparison.OrdinalIgnoreCase));
                // The prefix check runs even for ungrouped cargens, where the name is then unused.
                groupName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, groupName);

                IMAPGroupContainer grpContainer = null;
                if (isGrouped)
                {
                    if (!GroupContainers.ContainsKey(groupName))
                    {
                        grpContainer = new IMAPGroupContainer(groupName);
                        GroupContainers.Add(groupName, grpContainer);
                    }

                    // Looking the group up after the create step returns the new container or the
                    // existing one alike.
                    grpContainer = GroupContainers[groupName];
                    grpContainer.Streamed.AddCarGen(carGen);
                    return;
                }
                // Ungrouped cargens join the scene streamed container; Process later copies those
                // without a container into the long container too.
                SceneStreamedContainer.AddCarGen(carGen);  
                return;
            }
            else if (o.IsOcclusion())
            {
                // Only boxes and meshes become placeholders; Serialise translates them into data
                // later.
                if (o.IsOcclusionBox())
                {
                    this.OcclusionContainer.AddBoxPlaceholder(o);
                }
                else if (o.IsOcclusionMesh())
                {
                    this.OcclusionContainer.AddMeshPlaceholder(o);
                }
                else
                {
                    Log.Log__ErrorCtx(o.Name, "Object has unknown occlusion type.");
                }

                return;
            }
            else if (o.IsStreamingExtentsOverrideBox())
            {
                // The override applies to all occlusion files; with several override boxes, the
                // last one wins.
                this.OcclusionContainer.StreamingExtentsOverride = o.WorldBoundingBox;
                return;
            }
            else if (o.IsIMAPGroupDefinition())
            {
                // Start processing child objects
                bool isNewDLCContent = (Branch.Project.ForceFlags.AllNewContent || o.IsNewDLCObject());
                // DLC builds skip base-content group definitions only when they have no children.
                // Groups with children are still processed, so their SLOD trees can be exported.
                if (Branch.Project.IsDLC && !isNewDLCContent && o.Children.Length == 0)
                {
                    return; // Don't serialise IMAP group def of existing IMAP data (and no SLOD trees)
                }

                IMAPGroupContainer grpContainer = null;
                // The group name is lowercased and prefixed, so it matches the names taken from
                // object IPL group attributes.
                string groupName = o.GetParameter(ParamNames.OBJECT_GROUP_NAME, 
                    ParamDefaults.OBJECT_GROUP_NAME).ToLower();
                groupName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, groupName);
                if (!GroupContainers.ContainsKey(groupName))
                {
                    grpContainer = new IMAPGroupContainer(groupName);
                    GroupContainers.Add(groupName, grpContainer);
                }
                else
                {
                    grpContainer = GroupContainers[groupName];
                }

                // Read IMAP group parameters
                object[] types =
                    o.GetParameter(ParamNames.IMAP_GROUP_TYPES,
                        (object[]) ParamDefaults.IMAP_GROUP_TYPES);
                // A non-string parameter entry becomes null through "as", and later reaches the
                // manifest as a null value.
                string[] activationTypes = new string[types.Length];
                for (int i = 0; i < types.Length; ++i)
                    activationTypes[i] = (types[i] as string);
                // Every definition of the same group overwrites these settings, so the last one
                // processed wins.
                grpContainer.ActivationTypes = activationTypes;

                object[] weatherTypes =
                    o.GetParameter(ParamNames.IMAP_GROUP_WEATHER_TYPES,
                        (object[])ParamDefaults.IMAP_GROUP_WEATHER_TYPES);
                string[] activeWeatherTypes = new string[weatherTypes.Length];
                for (int i = 0; i < weatherTypes.Length; ++i)
                    activeWeatherTypes[i] = (weatherTypes[i] as string);
                grpContainer.ActiveWeather = activeWeatherTypes;
                grpContainer.ActiveHours =
                    o.GetParameter(ParamNames.IMAP_GROUP_TIME,
                        ParamDefaults.IMAP_GROUP_TIME);

                // Children are processed like any other object; they join a group through their
                // own IPL group attribute, not by being children here.
                foreach (TargetObjectDef child in o.Children)
                    ProcessSceneObject(child);

                return;
            }
            else if (o.IsObject())
            {
                // Actual object serialisation.
		        string groupName = o.GetAttribute(AttrNames.OBJ_IPL_GROUP, AttrDefaults.OBJ_IPL_GROUP).ToLower();
                bool isGrouped = ((!String.IsNullOrEmpty(groupName)) && 
                                !groupName.Equals(AttrDefaults.OBJ_IPL_GROUP, StringComparison.OrdinalIgnoreCase));

                // Skip IPL objects from DLCs, unless overriden which is deprecated behaviour.
                bool isNewDLCContent = Branch.Project.ForceFlags.AllNewContent || o.IsNewDLCObject();
                if (Branch.Project.IsDLC)
                {
                    if (isGrouped && !isNewDLCContent)
                    {
                        // Base-content grouped objects don't need to be exported.
                        return;
                    }
                }

                groupName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, groupName);

                IMAPGroupContainer grpContainer = null;
                // The container is created only for grouped objects, and only when the prefixed
                // name is new.
                if (isGrouped && !GroupContainers.ContainsKey(groupName))
                {
                    grpContainer = new IMAPGroupContainer(groupName);
                    GroupContainers.Add(groupName, grpContainer);
                }
                else if (isGrouped)
                {
                    grpContainer = GroupContainers[groupName];
                }
                if (isGrouped)
                {
                    Entity entity = new Entity(o);
                    // Any LOD level not listed, with no default case, adds nothing.
                    switch (o.LODLevel)
                    {
                        case ObjectDef.LodLevel.SLOD2:
                        case ObjectDef.LodLevel.SLOD3:
                        case ObjectDef.LodLevel.SLOD4:
                            grpContainer.StaticSLOD.AddEntity(entity);
                            break;
                        case ObjectDef.LodLevel.LOD:
                        case ObjectDef.LodLevel.SLOD1:
                            grpContainer.Static.AddEntity(entity);
                            break;
                        case ObjectDef.LodLevel.HD:
                        case ObjectDef.LodLevel.ORPHANHD:
                            // Grouped HD entities are split only into static and streamed: the
                            // long and critical modes all go to the group's streamed container.
                            switch (entity.StreamMode)
                            {
                                case Entity.StreamModeType.NotStreamed:
                                    grpContainer.Static.AddEntity(entity);
                                    break;
                                case Entity.StreamModeType.Streamed:
                                    grpContainer.Streamed.AddEntity(entity);
                                    break;
                                case Entity.StreamModeType.StreamedLong:
                                    grpContainer.Streamed.AddEntity(entity);
                                    break;
                                case Entity.StreamModeType.StreamedCritical:
                                    grpContainer.Streamed.AddEntity(entity);
                                    break;
                            }
                            break;
                    }
                }
                else
                {
                    Entity entity = new Entity(o);
                    // Every non-HD level goes to the static container; only HD objects are spread
                    // by stream mode.
                    switch (o.LODLevel)
                    {
                        case ObjectDef.LodLevel.SLOD2:
                        case ObjectDef.LodLevel.SLOD3:
                        case ObjectDef.LodLevel.SLOD4:
                            StaticContainer.AddEntity(entity);
                            break;
                        case ObjectDef.LodLevel.LOD:
                        case ObjectDef.LodLevel.SLOD1:
                            StaticContainer.AddEntity(entity);
                            break;
                        case ObjectDef.LodLevel.HD:
                        case ObjectDef.LodLevel.ORPHANHD:                       
                            switch (entity.StreamMode)
                            {
                                case Entity.StreamModeType.NotStreamed:
                                    StaticContainer.AddEntity(entity);
                                    break;
                                case Entity.StreamModeType.Streamed:
                                    // These three containers are the ones Process later splits
                                    // into numbered stream files.
                                    SceneStreamedContainer.AddEntity(entity);
                                    break;
                                case Entity.StreamModeType.StreamedLong:
                                    SceneStreamedLongContainer.AddEntity(entity);
                                    break;
                                case Entity.StreamModeType.StreamedCritical:
                                    SceneStreamedCriticalContainer.AddEntity(entity);
                                    break;
                            }
                            break;
                    }
                }

                return;
            }
            else if (o.IsContainerLODRefObject() && o.LOD != null && o.LOD.Children.Any())
            {
                // Look up the source SLOD2 object for this container LOD reference.
                TargetObjectDef slod3NameDef = InterContainerLODManager.Instance.GetSourceSLOD2ObjectDef(o);
                // A container LOD reference contributes no entity; it only sets the name of the
                // LOD container and possibly a group override.
                if (slod3NameDef != null)
                {
                    // By default the LOD container is named after the scene file holding the
                    // source SLOD2 object.
                    string name = Path.GetFileNameWithoutExtension(slod3NameDef.MyScene.Filename);

                    // See if we are a member of an IMAP group.
                    if (slod3NameDef.Attributes.ContainsKey(AttrNames.OBJ_IPL_GROUP))
                    {
                        string groupName = slod3NameDef.GetAttribute(AttrNames.OBJ_IPL_GROUP, AttrDefaults.OBJ_IPL_GROUP).ToLower();
                        // Here the group name gets the map prefix only in DLC builds, unlike the
                        // other branches, which always call AppendMapPrefixIfRequired.
                        if (IsDLC)
                        {
                            groupName = MapAsset.AppendMapPrefixIfRequired(this.Project, groupName);
                        }

                        IMAPGroupContainer grpContainer = null;
                        if (!this.GroupContainers.TryGetValue(groupName, out grpContainer))
                        {
                            grpContainer = new IMAPGroupContainer(groupName);
                            this.GroupContainers.Add(groupName, grpContainer);
                        }

                        // The grouped LOD container name is the group name with "_slod", matching
                        // the SLOD file name Serialise writes.
                        name = string.Format("{0}_slod", groupName);
                        grpContainer.Static.ParentImapOverride = name;
                    }

                    // The first LOD container name found is kept; a different later one only logs
                    // a warning.
                    if (String.IsNullOrEmpty(lodContainerName_))
                    {
                        // The first name found is kept for the rest of the run.
                        lodContainerName_ = name;
                    }
                    else if (name != lodContainerName_)
                    {
                        Log.Log__Warning("Found a second LOD container named {0} when another named {1} had already been found.", name, lodContainerName_);
                    }
                }
                else
                {
                    // The reference is skipped after the error; no name is recorded for it.
                    Log.Log__ErrorCtx(o.Name, "Failed to look up the source SLOD2 object for {0}, in {1}.", o.Name, o.Parent.Name);
                }
            }
        }

        /// <summary>
        /// Add dependencies for GTA5 IMAPs (Core Mapping Only)
        /// </summary>
        private void AddDependenciesForCoreGame(IMAPContainer container, IDictionary<string, string> archetypeToITYPMap)
        {
            // Each entity adds at most one dependency; repeats are passed to AddDependency each
            // time.
            foreach (Entity entity in container.Entities)
            {
                if (entity.Object.IsRefObject() || entity.Object.IsMilo())
                    continue; // Skip ref objects

                // Dependencies are added only for base-game archetypes. Reference objects, MILOs
                // and new DLC content are skipped.
                bool isNewDLCContent = (Branch.Project.ForceFlags.AllNewContent || entity.Object.IsNewDLCObject());
                if (isNewDLCContent == false)
                {
                    // The lookup uses the lowercase name, so map keys must be lowercase unless the
                    // dictionary's comparer ignores case.
                    string objectName = entity.Object.GetObjectName().ToLower();
                    string itypName;

                    // TryGetValue leaves itypName null on a miss, which leads to the error branch.
                    archetypeToITYPMap.TryGetValue(objectName, out itypName);

                    if (itypName != null)
                    {
                        container.AddDependency(itypName);
                    }
                    else
                    {
                        // A missing archetype only logs; the container is still written without
                        // that dependency.
                        Log.Log__Error("Failed to find archetype ITYP for '{0}'.", objectName);
                    }
                }
            }
        }
        
        #endregion // Protected Convenience Methods

        private void WriteIMAPDependencyManifestData(XDocument xmlDoc)
        {
            // The static entry is built first and then kept only when the static container has
            // entities.
            XElement imapDepNode = AsManifestIMAPDependency2(this.StaticContainer);
            // Empty containers are left out of the manifest, just as Serialise leaves out empty
            // group files.
            if (imapDepNode != null && this.StaticContainer.Entities.Count > 0)
            {
                xmlDoc.Root.Add(imapDepNode);
            }

            // Streamed, long and critical containers without entities are skipped before their
            // entries are built.
            foreach (IMAPContainer container in this.StreamedContainers)
            {
                if (container.Entities.Count == 0)
                    continue;

                imapDepNode = AsManifestIMAPDependency2(container);
                if (imapDepNode != null)
                {
                    xmlDoc.Root.Add(imapDepNode);
                }
            }
            foreach (IMAPContainer container in this.StreamedLongContainers)
            {
                if (container.Entities.Count == 0)
                    continue;

                imapDepNode = AsManifestIMAPDependency2(container);
                if (imapDepNode != null)
                {
                    xmlDoc.Root.Add(imapDepNode);
                }
            }
            foreach (IMAPContainer container in this.StreamedCriticalContainers)
            {
                if (container.Entities.Count == 0)
                    continue;

                imapDepNode = AsManifestIMAPDependency2(container);
                if (imapDepNode != null)
                {
                    xmlDoc.Root.Add(imapDepNode);
                }
            }

            // Each group level gets its own entry, written only when that level has entities.
            foreach(var kvpair in this.GroupContainers)
            {
                imapDepNode = AsManifestIMAPDependency2(kvpair.Value.StaticSLOD);
                if (imapDepNode != null && kvpair.Value.StaticSLOD.Entities.Count > 0)
                {
                    xmlDoc.Root.Add(imapDepNode);
                }

                imapDepNode = AsManifestIMAPDependency2(kvpair.Value.Static);
                if (imapDepNode != null && kvpair.Value.Static.Entities.Count > 0)
                {
                    xmlDoc.Root.Add(imapDepNode);
                }

                imapDepNode = AsManifestIMAPDependency2(kvpair.Value.Streamed);
                if (imapDepNode != null && kvpair.Value.Streamed.Entities.Count > 0)
                {
                    xmlDoc.Root.Add(imapDepNode);
                }
            }

            // Interior containers follow the same rule: no entities, no entry.
            foreach (KeyValuePair<string, IMAPContainer> kvp in this.InteriorContainerMap)
            {
                if (kvp.Value.Entities.Count == 0)
                    continue;

                imapDepNode = AsManifestIMAPDependency2(kvp.Value);
                if (imapDepNode != null)
                {
                    xmlDoc.Root.Add(imapDepNode);
                }
            }
        }

        #region Light Instance Property Retrieval
        /// <summary>
        /// Extracts a property for light instances.  The referenced object will provide defaults.
        /// </summary>
        private T GetLightInstanceProperty<T>(TargetObjectDef instObj, string propKey, T defaultVal, string[] instProps)
        {
            // Values the instance overrides are read from the instance. All others fall back to
            // the referenced object, and the default is used only if that lookup also fails.
            if (instProps.Contains(propKey))
            {
                // The key is matched exactly against the lowercased override names, so only a
                // lowercase key can select the instance value.
                return instObj.GetProperty(propKey, defaultVal);
            }

            return instObj.RefObject.GetProperty(propKey, defaultVal);
        }

        /// <summary>
        /// Extracts an attribute for light instances.  The referenced object will provide defaults.
        /// </summary>
        private T GetLightInstanceAttribute<T>(TargetObjectDef instObj, string attrKey, T defaultVal, string[] instAttrs)
        {
            // Same rule as for properties: an exact match against the lowercased names picks the
            // instance, anything else the referenced light.
            if (instAttrs.Contains(attrKey))
            {
                return instObj.GetAttribute(attrKey, defaultVal);
            }

            return instObj.RefObject.GetAttribute(attrKey, defaultVal);
        }
        #endregion

        #region Other Private Methods
        /// <summary>
        /// Determine if the provided container is to have IMAP name and flags
        /// read from the interior object.
        /// </summary>
        private bool IsManualStreamInteriorIMAP(IMAPContainer imapContainer)
        {
            // Membership is tested with List.Contains on the shared list.
            return (this.manualStreamInteriorIMAPs_.Contains(imapContainer));
        }

        /// <summary>
        /// Split algorithm to reorder the grass entity lists for chunked platforms.
        /// </summary>
        private List<InstancedEntityList> ReorderInstanceLists(int splitSize, List<InstancedEntityList> entityLists)
        {
            // Interleaves each list by stride splitSize so that consecutive chunks of the output
            // each sample the whole list. Example: 10 instances with splitSize 3 give quot 3 and
            // rem 1, so the order is 0,3,6,1,4,7,2,5,8 and then the leftover 9.
            var splitEntityLists = new List<InstancedEntityList>();

            // Each list is rebuilt into a new list; the input lists are not changed.
            foreach (var list in entityLists)
            {
                var splitList = new InstancedEntityList();

                // A list shorter than splitSize gives quot 0, so only the remainder loop runs and
                // the original order is kept.
                int quot = list.Count / splitSize;
                int rem = list.Count % splitSize;

                // The outer loop picks the offset within each stride and the inner loop steps
                // through the strides.
                for (int i = 0; i < splitSize; ++i)
                {
                    for (int j = 0; j < quot; ++j)
                    {
                        // For splitSize 3, offset 1 and stride 2 this reads index 2*3+1 = 7.
                        int index = j * splitSize + i;
                        InstancedEntity e = list[index];
                        splitList.Add(e);
                    }
                }

                // The leftover entries that fill no full stride are appended in their original
                // order.
                for (int i = (list.Count - rem); i < list.Count; ++i)
                {
                    InstancedEntity e = list[i];
                    splitList.Add(e);
                }
                
                // The reordered list is processed again with the source list's settings so that
                // its bounds and fade values match the new order.
                splitList.Process(list.ArchetypeBoundingBox, list.LODDistance, list.LODFadeStartDistance, list.LODInstFadeRange, list.OrientToTerrain, new Vector3f(list.MinScale, list.MaxScale, list.RandomScale), list.Brightness);
                
                // The output keeps one reordered list for each input list, in the same order.
                splitEntityLists.Add(splitList);
            }

            return (splitEntityLists);
        }
        #endregion // Private Methods
    } // SceneSerialiserIMAP class
} // LORVIVIO.SceneXml.MapExport.Project.GTA5 namespace
