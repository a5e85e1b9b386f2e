/*
 * Builds IPL version 6 text files from one or more scenes. Write first sorts every exportable
 * scene object into containers: a static container, two streamed containers split by stream mode,
 * and named IPL groups. It does this with three type-filtered passes of ProcessSceneObjectOnly and
 * then one pass of ProcessSceneObject that handles every object kind. It then caches block names
 * and node GUIDs from the static container, splits each streamed container by area, and packages
 * the non-empty areas into separate containers. Finally it writes the main file, one numbered file
 * per streamed area, and a static and a streamed file per IPL group, each made of tagged sections
 * closed by 'end', with a bounds section computed from instance boxes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Logging;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport.Collections;
using Collections = LORVIVIO.SceneXml.MapExport.Collections;
using Algorithm = LORVIVIO.SceneXml.MapExport.Algorithm;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Object for serialising scene nodes to an IPL v6 file.
    /// </summary>
    public class SceneSerialiserIPL6 : SceneSerialiserIPLBase
    {
        #region Constants
        // Revision History Tags
        private readonly int IPL_VERSION = 6;
        /// <summary>
        /// Section tags: each section in the written files is a tag line, then its entries, then
        /// TAG_END on a line of its own, and the tag text is written exactly as given here.
        /// </summary>
        private readonly string TAG_VERS = "vers";
        private readonly string TAG_BOUND = "bounds";
        private readonly string TAG_INST = "inst";
        private readonly string TAG_MILOINST = "miloinst";
        private readonly string TAG_CULL = "cull";
        private readonly string TAG_PATH = "path";
        private readonly string TAG_GRGE = "grge";
        private readonly string TAG_CARS = "cars";
        private readonly string TAG_TCYC = "tcyc";
        private readonly string TAG_BLOK = "blok";
        private readonly string TAG_VNOD = "vnod";
        private readonly string TAG_LINK = "link";
        private readonly string TAG_PNOD = "pnod";
        private readonly string TAG_PLNK = "plnk";
        private readonly string TAG_MLOP = "mlo+";
        private readonly string TAG_2DFX = "2dfx";
        private readonly string TAG_LODCHILDREN = "lodchildren";
        private readonly string TAG_LIGHTINSTS = "lightinsts";
        private readonly string TAG_MAXLOD = "maxlod";
        private readonly string TAG_END = "end";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Version that the serialiser is writing.
        /// </summary>
        public override int Version
        {
            // Written between TAG_VERS and TAG_END at the top of every file this class produces.
            get { return IPL_VERSION; }
        }
        #endregion // Properties

        #region Member Data
        /// <summary>
        /// Instances whose StreamMode is Streamed, plus car generators when not in single-file
        /// mode; Write splits them by area before writing.
        /// </summary>
        protected StreamedIPL6Container SceneStreamedInstances;
        /// <summary>
        /// Instances whose StreamMode is StreamedBig; they are split and packaged the same way as
        /// the normal streamed ones but into their own list of files.
        /// </summary>
        protected StreamedIPL6Container SceneStreamedBigInstances;
        /// <summary>
        /// Everything bound for the main file; it stays null until the first Write, and the node
        /// caches use that null to choose where they read from.
        /// </summary>
        protected StaticIPL6Container StaticIPL;
        /// <summary>
        /// Running box over the positions of objects placed by ProcessSceneObjectOnly, read again
        /// when a container object is processed; Write does not reset it, so it keeps growing over
        /// repeated writes.
        /// </summary>
        protected BoundingBox3f InstanceBounds;
        /// <summary>
        /// IPL groups keyed by lower-cased group name; each holds a static part and a streamed part
        /// that become two separate files.
        /// </summary>
        protected Dictionary<String, GroupIPL6Container> IPLGroups;
        /// <summary>
        /// Filled by PackageSceneInstancesIntoIPLs with one container per non-empty area of the
        /// split tree, in walk order.
        /// </summary>
        protected List<StreamedIPL6Container> StreamedIPLs;
        protected List<StreamedIPL6Container> StreamedBigIPLs;
        /// <summary>
        /// Vehicle node GUIDs in a fixed order; every vehicle link line is formatted by passing
        /// this list.
        /// </summary>
        protected List<Guid> VehicleNodes;
        /// <summary>
        /// Patrol node GUIDs, built the same way as VehicleNodes and passed to every patrol link
        /// line.
        /// </summary>
        protected List<Guid> PatrolNodes;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor. Set up SerialiseNode function pointers.
        /// </summary>
        /// <param name="branch">Branch to take settings from.</param>
        /// <param name="scenes">Scenes to process.</param>
        /// <param name="iplstream">Streamed IPL folder override.</param>
        /// <param name="builddir">Build folder override.</param>
        /// <param name="single">Single IPL file output.</param>
        public SceneSerialiserIPL6(LORVIVIO.Configuration.IBranch branch,
            Scene[] scenes, String iplstream, String builddir, bool single)
            : base(branch, scenes, iplstream, builddir, single)
        {
            // Node GUIDs are collected here over every scene object, whatever its export flags.
            // They are collected again on each Write from the written nodes. Link lines are
            // written against these lists.
            CacheVehicleNodes();
            CachePatrolNodes();
        }
        #endregion // Constructor(s)

        #region Interface Methods
        /// <summary>
        /// Write method; take filename to which we build.
        /// </summary>
        /// <param name="filename">Destination filename.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public override bool Write(String filename)
        {
            // Delegates with an empty option set.
            return (Write(filename, new Dictionary<String, Object>()));
        }

        /// <summary>
        /// Write method; take filename to which we build.
        /// </summary>
        /// <param name="filename">Destination filename.</param>
        public override bool Write(String filename, Dictionary<String, Object> options)
        {
            // The destination and every source scene are logged before any processing starts.
            Log.Log__Message("Starting IPL6 serialisation:");
            Log.Log__Message("\tDestination: {0}", filename);
            Log.Log__Message("\tScenes ({0}):", Scenes.Length);
            foreach (Scene scene in Scenes)
                Log.Log__Message("\t\t{0}", scene.Filename);

            // Initialise Arrays
            this.StaticIPL = new StaticIPL6Container();
            // The containers are rebuilt on each Write so that a second call does not add
            // instances twice. The node GUID lists are rebuilt after processing.
            this.SceneStreamedInstances = new StreamedIPL6Container();
            this.SceneStreamedBigInstances = new StreamedIPL6Container();
            // Groups are rebuilt too, so group membership comes only from the processing below.
            this.IPLGroups = new Dictionary<String, GroupIPL6Container>();

            // Fills StaticIPL, both streamed containers and IPLGroups; the three cache steps after
            // it read StaticIPL, so this call must come first.
            ProcessSceneObjects();
            // StaticIPL is non-null now, so the node caches are rebuilt from the nodes that will
            // actually be written, not from every scene object as in the constructor.
            CacheVehicleNodes();
            CachePatrolNodes();
            // BlockNames must be ready before any instance line is formatted, because every
            // ToIPLInst and milo call below is given it.
            CacheBlocks();
            {
                // One splitter object serves both streamed containers.
                Algorithm.StreamInstSplitIPL6 split = new Algorithm.StreamInstSplitIPL6();
                Collections.AreaBinaryTree<StreamedIPL6Container> tree =
                    split.Split(this.SceneStreamedInstances);

                // The big instances are split into their own tree so they never share an area file
                // with normal streamed instances.
                Collections.AreaBinaryTree<StreamedIPL6Container> treeBig =
                    split.Split(this.SceneStreamedBigInstances);
                    

                // Each non-empty area becomes one container; the order of these lists fixes the
                // file numbers given below.
                PackageSceneInstancesIntoIPLs(tree, out this.StreamedIPLs);
                PackageSceneInstancesIntoIPLs(treeBig, out this.StreamedBigIPLs);

                // The main file goes to the given filename, while streamed and group files go to
                // IPLStreamDir.
                WriteNonStreamedIPL(filename, this.StaticIPL);
                // One counter runs over both lists, so the big files carry on the numbering; three
                // normal areas and two big ones give suffixes _0 to _2, then _3 and _4.
                int streamedFileIndex = 0;
                foreach (StreamedIPL6Container container in this.StreamedIPLs)
                {
                    // For a filename of 'maps/city.ipl' the first container is written to
                    // IPLStreamDir combined with 'city_0.ipl'; the directory of the given filename
                    // is not used.
                    String streamedfname =
                        Path.Combine(this.IPLStreamDir, Path.GetFileNameWithoutExtension(filename)) +
                            String.Format("_{0}.ipl", streamedFileIndex);
                    WriteStreamedIPL(streamedfname, container);
                    streamedFileIndex++;
                }
                foreach (StreamedIPL6Container container in this.StreamedBigIPLs)
                {
                    // Same name pattern as the normal streamed files, using the continued counter.
                    String streamedfname =
                        Path.Combine(this.IPLStreamDir, Path.GetFileNameWithoutExtension(filename)) +
                            String.Format("_{0}.ipl", streamedFileIndex);
                    WriteStreamedIPL(streamedfname, container);
                    streamedFileIndex++;
                }
                // Each named group produces two files in IPLStreamDir, '<name>.ipl' for the
                // streamed part and '<name>_static.ipl' for the static part.
                foreach (KeyValuePair<string, GroupIPL6Container> iplgroup in this.IPLGroups)
                {
                    // A group with an empty key gets no files; only the error and one warning per
                    // member instance are logged. ProcessSceneObject never creates such a key,
                    // because it tests for an empty name, but the group test in
                    // ProcessSceneObjectOnly only compares against the default name.
                    if (0 == iplgroup.Key.Length)
                    {
                        String e_msg = "IPL Group name is empty.  Invalid IPL Group.";
                        Log.Log__Error(e_msg);
                        foreach (Instance6 inst in iplgroup.Value.Static.Instances)
                        {
                            Log.Log__WarningCtx(inst.Object.Name,
                                "Object '{0}' has an empty IPL Group; default is '{1}'.",
                                inst.Object.Name, AttrDefaults.OBJ_IPL_GROUP);
                        }
                        foreach (Instance6 inst in iplgroup.Value.Streamed.Instances)
                        {
                            Log.Log__WarningCtx(inst.Object.Name,
                                "Object '{0}' has an empty IPL Group; default is '{1}'.",
                                inst.Object.Name, AttrDefaults.OBJ_IPL_GROUP);
                        }
                        continue;
                    }

                    // Group keys were lower-cased when the groups were created, so the file names
                    // are lower case too.
                    String iplgroupfilename = Path.Combine(IPLStreamDir,
                        String.Format("{0}.ipl", iplgroup.Key));
                    WriteIPLGroup(iplgroupfilename, iplgroup.Value);
                }

                // Reached only after every file has been written.
                Log.Log__Message("Done.");
            }

            // Returns true whenever the method completes; a failure to create or write a file
            // surfaces as an exception from the stream calls rather than as a false result.
            return (true);
        }

        /// <summary>
        /// Optionally write IPL-specific manifest data.
        /// </summary>
        public override bool WriteManifestData(XDocument xmlDoc)
        {
            // Adds nothing to the document and reports success.
            return (true);
        }
        #endregion // Interface Methods

        #region Controller Methods
        /// <summary>
        /// Cache the GUIDs of all vehicle nodes in the scenes.
        /// </summary>
        protected virtual void CacheVehicleNodes()
        {
            // Rebuilt from scratch on each call, so repeated calls never duplicate GUIDs.
            VehicleNodes = new List<Guid>();
            // After ProcessSceneObjects the list follows StaticIPL.VehicleNodes, the same order in
            // which the vnod section is written, so the positions in this list match the written
            // node lines.
            if (null != this.StaticIPL)
            {
                foreach (Instance6 node in this.StaticIPL.VehicleNodes)
                    VehicleNodes.Add(node.Object.Guid);
                return;
            }
            // Before any Write there is no static container, so every object in scene.Objects that
            // reports itself a vehicle node is taken, whatever its export flags; Children are not
            // walked here.
            foreach (Scene scene in this.Scenes)
            {
                foreach (TargetObjectDef obj in scene.Objects)
                {
                    if (obj.IsVehicleNode())
                        VehicleNodes.Add(obj.Guid);
                }
            }
        }

        /// <summary>
        /// Cache the GUIDs of all patrol nodes in the scenes.
        /// </summary>
        protected virtual void CachePatrolNodes()
        {
            // Built the same way as VehicleNodes: from StaticIPL when it exists, otherwise from a
            // scan of every scene's objects.
            PatrolNodes = new List<Guid>();
            if (null != this.StaticIPL)
            {
                foreach (Instance6 node in this.StaticIPL.PatrolNodes)
                    PatrolNodes.Add(node.Object.Guid);
                return;
            }
            foreach (Scene scene in this.Scenes)
            {
                foreach (TargetObjectDef obj in scene.Objects)
                {
                    if (obj.IsPatrolNode())
                        PatrolNodes.Add(obj.Guid);
                }
            }
        }

        /// <summary>
        /// Cache block node names (IDs).
        /// </summary>
        protected override void CacheBlocks()
        {
            // Needs StaticIPL, so it can only run after ProcessSceneObjects. The array follows
            // StaticIPL.Blocks order, the same order the blok section is written in, so the third
            // block written has index 2 here.
            this.BlockNames = new String[this.StaticIPL.Blocks.Count];
            int i = 0;
            foreach (Instance6 block in this.StaticIPL.Blocks)
            {
                this.BlockNames[i] = block.Object.Name;
                i++;
            }
        }

        /// <summary>
        /// Packages an instance tree into mutliple IPL containers
        /// </summary>
        protected virtual void PackageSceneInstancesIntoIPLs(
            Collections.AreaBinaryTree<StreamedIPL6Container> tree,
            out List<StreamedIPL6Container> iplContainers)
        {
            // Always produces a new list, which is empty when every area node is empty.
            iplContainers = new List<StreamedIPL6Container>();
            // Nodes are visited in the order tree.Walk(0) yields them, and that order decides
            // which area gets which file number.
            foreach (AreaBinaryTreeNode<StreamedIPL6Container> node in tree.Walk(0))
            {
                // An area with no instances, no car generators and no milo associations is
                // dropped, so no empty streamed file is written for it.
                if (0 == node.Value.Instances.Count &&
                    0 == node.Value.CarGens.Count &&
                    0 == node.Value.MiloPlus.Count )
                    continue;

                // This goes to the console, not to the log used elsewhere.
                System.Console.WriteLine("Node: inst:{0}, cargen:{1}, milo:{2}",
                    node.Value.Instances.Count, node.Value.CarGens.Count,
                    node.Value.MiloPlus.Count);

                // The new container receives new lists holding the node's entries; the Instance6
                // objects themselves are shared with the tree.
                StreamedIPL6Container ipl = new StreamedIPL6Container();
                iplContainers.Add(ipl);

                ipl.Instances.AddRange(node.Value.Instances);
                ipl.CarGens.AddRange(node.Value.CarGens);
                ipl.MiloPlus.AddRange(node.Value.MiloPlus);
            }
        }

        /// <summary>
        /// Writes a non-streamed/main IPL file
        /// </summary>
        protected virtual void WriteNonStreamedIPL(String filename,
            StaticIPL6Container container)
        {
            // Writes the main file: header, bounds, instances, milo instances, then the fixed
            // sequence of remaining sections ending with maxlod.
            Log.Log__Message("Writing {0}...", filename);
            // File.CreateText replaces any existing file, and the using block disposes the writer
            // even if a section throws.
            using (StreamWriter fpFile = File.CreateText(filename))
            {
                // Largest LOD distance among instances written in the inst section; it stays 0
                // when none are written.
                float maxLODDistance = 0;

                /* Write out Header */
                fpFile.WriteLine("# IPL generated from SceneXml files:");
                // One comment line per scene, naming its source file.
                foreach (Scene scene in this.Scenes)
                    fpFile.WriteLine("#\t{0}", Path.GetFileName(scene.Filename), Path.GetFileName(scene.ExportFilename));

                // Header section: the tag, the version number, then end.
                fpFile.WriteLine(this.TAG_VERS);
                fpFile.WriteLine(this.Version);
                fpFile.WriteLine(this.TAG_END);

                /* Write out bounds section. */
                WriteBoundsSection(fpFile, container);

                /* Write out instances section. */
                fpFile.WriteLine(this.TAG_INST);
                // Counts only instances written to this file, so it equals each written line's
                // position within the inst section.
                int index = 0;
                // Each top-level tree is walked depth first; LOD children built by
                // ProcessSceneObjectOnly sit as neighbours under their parent's node.
                foreach (Tree<Instance6> subTree in container.Instances)
                {
                    foreach (TreeNode<Instance6> node in subTree.DepthFirstSearch)
                    {
                        Instance6 inst = node.Value;
                        // Every visited instance gets the current index, including ones skipped
                        // below, so a skipped instance shares the number of the next written one.
                        inst.Index = index;

                        // Instances marked Streamed or StreamedBig are left for the streamed
                        // files, unless single-file output puts everything here.
                        if (inst.StreamMode == InstanceBase.StreamModeType.NotStreamed ||
                            SingleFile)
                        {
                            // Each unit of Indent becomes one leading tab; a child whose parent
                            // has its own LOD parent has Indent 2 and gets two tabs.
                            for (int i = 0; i < inst.Indent; i++)
                                fpFile.Write("\t");

                            fpFile.WriteLine(inst.ToIPLInst(BlockNames, true));

                            // Only written instances feed the maxlod value at the end of the file.
                            if (inst.LODDistance > maxLODDistance)
                                maxLODDistance = inst.LODDistance;

                            // Calculate LOD Hierarchy
                            if (inst.Object.HasLODChildren())
                            {
                                // Every node reached from this one whose LOD parent is this object
                                // gets this instance's index, so a parent written at index 4 marks
                                // its children with LODParentIndex 4.
                                foreach (TreeNode<Instance6> childnode in node.DepthFirstSearch)
                                {
                                    Instance6 child = childnode.Value;
                                    if ( child.Object.LOD.Parent == inst.Object )
                                    child.LODParentIndex = index;
                                }

                                // Milo instances whose LOD parent is this object are pointed at
                                // its index in the inst section too, but only those that will be
                                // written to this file.
                                foreach (Tree<Instance6> instances in container.MiloInstances)
                                {
                                    foreach (TreeNode<Instance6> child in instances.DepthFirstSearch)
                                    {
                                        Instance6 miloinst = child.Value;
                                        if (miloinst.StreamMode == InstanceBase.StreamModeType.NotStreamed ||
                                            SingleFile)
                                        {
                                            if ( miloinst.Object.HasLODParent() &&
                                                miloinst.Object.LOD.Parent == inst.Object )
                                            miloinst.LODParentIndex = index;
                                        }
                                    }
                                }
                            }

                            // Increment index
                            index++;
                        }

                    } // Tree<Instance6> instances in container.Instances ENDS
                } // foreach TreeNode<Instance6> inst in instances ENDS
                // Closes the inst section after all trees are done.
                fpFile.WriteLine(this.TAG_END);


                /* Write our (M)ile(o) I(nte)RI(o)R (Inst)ances. */
                fpFile.WriteLine(this.TAG_MILOINST);
                // Milo instances are numbered separately, starting again at 0.
                index = 0;
                foreach (Tree<Instance6> subTree in container.MiloInstances)
                {
                    foreach (TreeNode<Instance6> node in subTree.DepthFirstSearch)
                    {
                        Instance6 inst = node.Value;

                        // Same stream-mode filter as the inst section.
                        if (inst.StreamMode == InstanceBase.StreamModeType.NotStreamed ||
                            SingleFile)
                        {
                            for (int i = 0; i < inst.Indent; i++)
                                fpFile.Write("\t");

                            // Milo lines do not feed maxLODDistance; only the inst section does.
                            fpFile.WriteLine(inst.ToIPLMiloInst(BlockNames));

                            // Calculate LOD Hierarchy
                            if (inst.Object.HasLODChildren())
                            {
                                // LOD children beneath a milo instance get that instance's index
                                // within the miloinst section.
                                foreach (TreeNode<Instance6> childnode in node.DepthFirstSearch)
                                {
                                    Instance6 child = childnode.Value;
                                    if (child.Object.LOD.Parent == inst.Object)
                                        child.LODParentIndex = index;
                                }
                            }

                            // Advances only for written milo instances.
                            index++;
                        }
                    }
                } // foreach (Tree<Instance6> subTree in container.MiloInstances ENDS
                fpFile.WriteLine(this.TAG_END);

                /* Cull Flags. */
                fpFile.WriteLine(this.TAG_CULL);
                // The cull, path, garage and car generator sections are written as empty pairs of
                // tag and end in the main file; car generators are written in the streamed files.
                fpFile.WriteLine(this.TAG_END);

                /* Path Nodes. */
                fpFile.WriteLine(this.TAG_PATH);
                fpFile.WriteLine(this.TAG_END);

                /* Garges. */
                fpFile.WriteLine(this.TAG_GRGE);
                fpFile.WriteLine(this.TAG_END);

                /* CarGens. */
                fpFile.WriteLine(this.TAG_CARS);
                fpFile.WriteLine(this.TAG_END);

                /* TimeCycle Boxes */
                fpFile.WriteLine(this.TAG_TCYC);
                // One line per time-cycle box, in processing order.
                foreach (Instance6 box in container.TimeCycles)
                    fpFile.WriteLine(box.ToIPLTimeCycle());
                fpFile.WriteLine(this.TAG_END);

                /* Blocks (consumes block Instance6's). */
                fpFile.WriteLine(this.TAG_BLOK);
                // Written in StaticIPL.Blocks order, which is also the BlockNames order used when
                // the instance lines were formatted above.
                foreach (Instance6 block in container.Blocks)
                    fpFile.WriteLine(block.ToIPLBlock());
                fpFile.WriteLine(this.TAG_END);

                /* Vehicle Nodes. */
                fpFile.WriteLine(this.TAG_VNOD);
                // The order here matches the VehicleNodes list that Write rebuilt from this same
                // collection.
                foreach (Instance6 vehnode in container.VehicleNodes)
                    fpFile.WriteLine(vehnode.ToIPLVehicleNode());
                fpFile.WriteLine(this.TAG_END);

                /* Vehicle Links. */
                fpFile.WriteLine(this.TAG_LINK);
                // Links are written against the GUIDs of the nodes written above.
                foreach (Instance6 veh in container.VehicleLinks)
                    fpFile.WriteLine(veh.ToIPLVehicleLink(VehicleNodes));
                fpFile.WriteLine(this.TAG_END);

                /* Patrol Nodes. */
                fpFile.WriteLine(this.TAG_PNOD);
                // Follows StaticIPL.PatrolNodes order, the collection PatrolNodes was rebuilt
                // from.
                foreach (Instance6 patrolnode in container.PatrolNodes)
                    fpFile.WriteLine(patrolnode.ToIPLPatrolNode());
                fpFile.WriteLine(this.TAG_END);

                /* Patrol Links. */
                fpFile.WriteLine(this.TAG_PLNK);
                // Each patrol link line is formatted with the full PatrolNodes list, in the same
                // order as the pnod section above.
                foreach (Instance6 patrol in container.PatrolLinks)
                    fpFile.WriteLine(patrol.ToIPLPatrolLink(PatrolNodes));
                fpFile.WriteLine(this.TAG_END);

                /* Script/Spawn 2dfx. */
                fpFile.WriteLine(this.TAG_2DFX);
                // Holds both script and spawn-point 2dfx objects, in processing order.
                foreach (InstanceBase two in container.Twodfx)
                    fpFile.WriteLine(two.ToIPL2dfx());
                fpFile.WriteLine(this.TAG_END);

                /* LOD Children Containers. */
                fpFile.WriteLine(this.TAG_LODCHILDREN);
                // One tab-indented line per entry: the key, a space, then its integer value.
                foreach (KeyValuePair<String, int> child in container.ContainerLODChildren)
                {
                    fpFile.WriteLine("\t{0} {1}", child.Key, child.Value);
                }
                fpFile.WriteLine(this.TAG_END);

                /* Lights Instances (no longer supported) */
                fpFile.WriteLine(this.TAG_LIGHTINSTS);
                // Only the empty pair of tag and end is written.
                fpFile.WriteLine(this.TAG_END);

                /* Wrap-up. */
                fpFile.WriteLine(this.TAG_MAXLOD);
                // Written with the default float formatting, e.g. 150.5, or 0 when no instance was
                // written.
                fpFile.WriteLine(String.Format("{0}", maxLODDistance));
                fpFile.WriteLine(this.TAG_END);

                fpFile.Close();
            }
        }

        /// <summary>
        /// Writes a streamed IPL file
        /// </summary>
        protected virtual void WriteStreamedIPL(String filename,
            StreamedIPL6Container iplContainer)
        {
            // Writes one streamed area file with only the inst, cars, mlo+, lightinsts and maxlod
            // sections after the header and bounds.
            Log.Log__Message("Writing {0}...", filename);

            // Unlike the main file, every instance in the container is written, with no
            // stream-mode filter and no indentation.
            using (StreamWriter fpFile = File.CreateText(filename))
            {
                float maxLODDistance = 0;

                /* Write out Header */
                fpFile.WriteLine("# IPL generated from SceneXml files:");
                foreach (Scene scene in this.Scenes)
                    fpFile.WriteLine("#\t{0}", Path.GetFileName(scene.Filename),
                        Path.GetFileName(scene.ExportFilename));

                fpFile.WriteLine(this.TAG_VERS);
                fpFile.WriteLine(this.Version);
                fpFile.WriteLine(this.TAG_END);

                /* Write out bounds section. */
                WriteBoundsSection(fpFile, iplContainer);

                // Write out instances
                {
                    /* Write out instances section. */
                    fpFile.WriteLine(this.TAG_INST);

                    // The index restarts at 0 in each streamed file, so indices are local to that
                    // file.
                    int index = 0;
                    foreach (Instance6 inst in iplContainer.Instances)
                    {
                        if (inst.LODDistance > maxLODDistance)
                            maxLODDistance = inst.LODDistance;

                        // Index the instance
                        inst.Index = index;

                        // Export the instance
                        fpFile.WriteLine(inst.ToIPLInst(BlockNames, true));

                        // Increment the index incase it has children
                        index++;
                    }
                    // Closes the inst section; every instance in the container has been written at
                    // this point.
                    fpFile.WriteLine(this.TAG_END);
                }

                // Write out cargens
                {
                    // Car generators are listed in full here; their box is the entry starting with
                    // 1 in this file's bounds section.
                    fpFile.WriteLine(this.TAG_CARS);
                    foreach (Instance6 inst in iplContainer.CarGens)
                    {
                        fpFile.WriteLine(inst.ToIPLCarGen());
                    }
                    fpFile.WriteLine(this.TAG_END);
                }

                // Write out miloplus
                {
                    // Milo associations packaged into this area, each formatted with BlockNames.
                    fpFile.WriteLine(this.TAG_MLOP);
                    foreach (Instance6 child in iplContainer.MiloPlus)
                        fpFile.WriteLine(child.ToIPLMiloPlus(BlockNames));
                    fpFile.WriteLine(this.TAG_END);
                }

                /* Lights Instances (no longer supported) */
                fpFile.WriteLine(this.TAG_LIGHTINSTS);
                // Only the empty pair of tag and end is written.
                fpFile.WriteLine(this.TAG_END);

                /* Wrap-up. */
                fpFile.WriteLine(this.TAG_MAXLOD);
                // Maximum LOD distance over every instance in this file, or 0 for a file with
                // none.
                fpFile.WriteLine(String.Format("{0}", maxLODDistance));
                fpFile.WriteLine(this.TAG_END);

                fpFile.Close();
            }
        }

        /// <summary>
        /// Writes an iplgroup file and its streaming counterpart
        /// </summary>
        protected virtual void WriteIPLGroup(String filename, GroupIPL6Container groupContainer)
        {
            /* First write out the static instances */
            {
                // The static part goes beside the group file with '_static' added, so
                // 'dir/docks.ipl' becomes 'dir/docks_static.ipl'.
                String staticFilename = String.Format("{0}_static.ipl",
                    Path.GetFileNameWithoutExtension(filename));
                staticFilename = Path.Combine(Path.GetDirectoryName(filename), staticFilename);

                Log.Log__Message("Writing {0}...", staticFilename);

                using (StreamWriter fpFile = File.CreateText(staticFilename))
                {
                    int index = 0;
                    // Fed only by static instances that pass the filter below.
                    float maxLODDistance = 0;

                    // The static group file carries a header and bounds but only the inst and
                    // maxlod sections.
                    fpFile.WriteLine("# Static IPL Group generated from SceneXml files:");
                    foreach (Scene scene in this.Scenes)
                        fpFile.WriteLine("#\t{0}", Path.GetFileName(scene.Filename),
                            Path.GetFileName(scene.ExportFilename));

                    fpFile.WriteLine(this.TAG_VERS);
                    fpFile.WriteLine(this.Version);
                    fpFile.WriteLine(this.TAG_END);

                    // Write out bounds section
                    WriteBoundsSection(fpFile, groupContainer.Static);

                    fpFile.WriteLine(this.TAG_INST);
                    // Indices follow the same rule as the main file: every instance receives the
                    // current index, but the index advances only for written ones.
                    foreach (Instance6 inst in groupContainer.Static.Instances)
                    {
                        inst.Index = index;

                        // Streamed-mode instances in the static part are skipped unless
                        // single-file output is on.
                        if (inst.StreamMode == InstanceBase.StreamModeType.NotStreamed ||
                            SingleFile)
                        {
                            for (int i = 0; i < inst.Indent; i++)
                                fpFile.Write("\t");

                            fpFile.WriteLine(inst.ToIPLInst(BlockNames, true));

                            if (inst.LODDistance > maxLODDistance)
                                maxLODDistance = inst.LODDistance;

                            // Calculate LOD Hierarchy
                            if (inst.Object.HasLODChildren())
                            {
                                // Children are looked up through the group container from the
                                // object's LOD children list rather than from a tree; a child not
                                // found in this group is left untouched.
                                foreach (TargetObjectDef xchild in inst.Object.LOD.Children)
                                {
                                    Instance6 child = groupContainer.Find(xchild);
                                    if (null != child)
                                        child.LODParentIndex = index;
                                }
                            }

                            // Advances only for written instances, matching the line positions in
                            // the inst section.
                            index++;
                        }
                    }
                    fpFile.WriteLine(this.TAG_END);

                    /* Wrap-up. */
                    fpFile.WriteLine(this.TAG_MAXLOD);
                    fpFile.WriteLine(String.Format("{0}", maxLODDistance));
                    fpFile.WriteLine(this.TAG_END);
                    fpFile.Close();
                }
            }
            
            /* Second, write out streamed instances */
            Log.Log__Message("Writing {0}...", filename);
            {
            // The streamed part keeps the given filename.
            using (StreamWriter fpFile = File.CreateText(filename))
                {
                    float maxLODDistance = 0;

                    /* Write out Header */
                    fpFile.WriteLine("# Streamed IPL Group generated from SceneXml files:");
                    foreach (Scene scene in this.Scenes)
                        fpFile.WriteLine("#\t{0}", Path.GetFileName(scene.Filename),
                            Path.GetFileName(scene.ExportFilename));

                    fpFile.WriteLine(this.TAG_VERS);
                    fpFile.WriteLine(this.Version);
                    fpFile.WriteLine(this.TAG_END);

                    // Bounds cover the group's streamed part only.
                    WriteBoundsSection(fpFile, groupContainer.Streamed);

                    fpFile.WriteLine(this.TAG_INST);
                    // All streamed group instances are written flat, with no index assigned, no
                    // indentation and no stream-mode filter.
                    foreach (Instance6 inst in groupContainer.Streamed.Instances)
                    {
                        if (inst.LODDistance > maxLODDistance)
                            maxLODDistance = inst.LODDistance;
                        fpFile.WriteLine(inst.ToIPLInst(BlockNames, true));
                    }
                    fpFile.WriteLine(this.TAG_END);

                    /* Wrap-up. */
                    fpFile.WriteLine(this.TAG_MAXLOD);
                    // Maximum LOD distance over the streamed group instances, or 0 when there are
                    // none.
                    fpFile.WriteLine(String.Format("{0}", maxLODDistance));
                    fpFile.WriteLine(this.TAG_END);
                    fpFile.Close();
                }
            }
        }

        /// <summary>
        /// Writes the bounds section for the instances and car generators of a container.
        /// </summary>
        protected virtual void WriteBoundsSection(StreamWriter fpFile,
            IPL6ContainerBase container)
        {
            fpFile.WriteLine(this.TAG_BOUND);
            // The type test picks which GetBoundsForInstances overload handles the instances: a
            // flat list for streamed containers, trees for the static one. A container of any
            // other type gets a section with no entries.
            if (container is StreamedIPL6Container)
            {
                StreamedIPL6Container scontainer = (container as StreamedIPL6Container);
                BoundingBox3f bboxInstances;
                GetBoundsForInstances(scontainer.Instances, out bboxInstances);
                // The entry starting with 0 is the instance box, min corner then max corner; it is
                // left out when no instance contributed.
                if (!bboxInstances.IsEmpty)
                    fpFile.WriteLine("0, {0}, {1}, {2}, {3}, {4}, {5}",
                        bboxInstances.Min.X, bboxInstances.Min.Y, bboxInstances.Min.Z,
                        bboxInstances.Max.X, bboxInstances.Max.Y, bboxInstances.Max.Z);

                BoundingBox3f bboxCarGens;
                GetBoundsForInstances(scontainer.CarGens, out bboxCarGens);
                // The entry starting with 1 is the car generator box, also left out when empty.
                if (!bboxCarGens.IsEmpty)
                    fpFile.WriteLine("1, {0}, {1}, {2}, {3}, {4}, {5}",
                        bboxCarGens.Min.X, bboxCarGens.Min.Y, bboxCarGens.Min.Z,
                        bboxCarGens.Max.X, bboxCarGens.Max.Y, bboxCarGens.Max.Z);
            }
            else if (container is StaticIPL6Container)
            {
                // The static container reports the same two entries, with its instances gathered
                // from every tree node.
                StaticIPL6Container scontainer = (container as StaticIPL6Container);
                BoundingBox3f bboxInstances;
                GetBoundsForInstances(scontainer.Instances, out bboxInstances);
                if (!bboxInstances.IsEmpty)
                    fpFile.WriteLine("0, {0}, {1}, {2}, {3}, {4}, {5}",
                        bboxInstances.Min.X, bboxInstances.Min.Y, bboxInstances.Min.Z,
                        bboxInstances.Max.X, bboxInstances.Max.Y, bboxInstances.Max.Z);

                BoundingBox3f bboxCarGens;
                GetBoundsForInstances(scontainer.CarGens, out bboxCarGens);
                if (!bboxCarGens.IsEmpty)
                    fpFile.WriteLine("1, {0}, {1}, {2}, {3}, {4}, {5}",
                        bboxCarGens.Min.X, bboxCarGens.Min.Y, bboxCarGens.Min.Z,
                        bboxCarGens.Max.X, bboxCarGens.Max.Y, bboxCarGens.Max.Z);
            }
            // Closes the bounds section in every case, including an empty one.
            fpFile.WriteLine(TAG_END);
        }

        /// <summary>
        /// Expands a bounding box by an instance's world bounds, or its position
        /// when it has none.
        /// </summary>
        protected virtual void ExpandBoundsForInstance(Instance6 inst,
            BoundingBox3f localbox, ref BoundingBox3f bbox)
        {
            // An object's world box is preferred when it has one. Otherwise the local box is
            // transformed into the world, or only its position is added when there is none.
            if (null != inst.Object.WorldBoundingBox)
            {
                bbox.Expand(inst.Object.WorldBoundingBox);
                return;
            }
            // A null or empty local box falls through to the position-only case below.
            if (null != localbox && !localbox.IsEmpty)
            {
                // Bits 0, 1 and 2 of i pick Max or Min on X, Y and Z, so the eight values cover
                // every corner; i = 5, binary 101, gives (Max.X, Min.Y, Max.Z).
                for (int i = 0; i < 8; i++)
                {
                    Vector3f corner = new Vector3f(
                        (0 != (i & 1)) ? localbox.Max.X : localbox.Min.X,
                        (0 != (i & 2)) ? localbox.Max.Y : localbox.Min.Y,
                        (0 != (i & 4)) ? localbox.Max.Z : localbox.Min.Z);
                    // Each corner is moved into world space by the node transform, so a rotated
                    // box is bounded by all of its corners.
                    bbox.Expand(inst.Object.NodeTransform * corner);
                }
                return;
            }
            // With neither box available, the world position alone widens the bounds.
            bbox.Expand(inst.Object.NodeTransform.Translation);
        }

        /// <summary>
        /// Calculates the bounds of a list of instances.
        /// </summary>
        protected virtual void GetBoundsForInstances(List<Instance6> insts, 
            out BoundingBox3f bbox)
        {
            // Starts empty; WriteBoundsSection checks IsEmpty to decide whether to write the
            // entry.
            bbox = new BoundingBox3f();
            foreach (Instance6 inst in insts)
            {
                String objName = inst.Object.GetObjectName();
                // Reference-style objects take their size from the IDE data by object name;
                // animation proxies among them, and all other objects, use their own local box.
                if (inst.Object.IsXRef() || inst.Object.IsRefObject() ||
                    inst.Object.IsInternalRef() || inst.Object.IsRefInternalObject())
                {
                    if (!inst.Object.IsAnimProxy())
                    {
                        // We haven't set info.type so we have to go fetch it.
                        if (IDEData.HasBoundingBox(objName))
                        {
                            // The IDE box is local to the object, so ExpandBoundsForInstance
                            // transforms it unless the object already has a world box.
                            BoundingBox3f localbox = IDEData.GetBoundingBox(objName);
                            ExpandBoundsForInstance(inst, localbox, ref bbox);
                        }
                        else
                        {
                            // Without an IDE box the instance still counts, by its position only,
                            // and a warning names the object.
                            String msg = String.Format("Error: please update your independent data, missing IDE files for IPL bounds generation ({0}).", objName);
                            Log.Log__Warning(msg);
                            bbox.Expand(inst.Object.NodeTransform.Translation);
                        }
                    }
                    else // (!inst.Object.IsAnimProxy())
                    {
                        ExpandBoundsForInstance(inst, inst.Object.LocalBoundingBox, 
                            ref bbox);
                    }
                }
                else
                {
                    // Non-reference objects use their own local box, or their world box when they
                    // have one.
                    ExpandBoundsForInstance(inst, inst.Object.LocalBoundingBox, ref bbox);
                }
            }
        }

        /// <summary>
        /// Calculates the bounds of a list of instance trees.
        /// </summary>
        protected virtual void GetBoundsForInstances(List<Tree<Instance6>> insts, 
            out BoundingBox3f bbox)
        {
            // Works like the list overload but walks every node of every tree, and only XRef and
            // RefObject count as references here.
            bbox = new BoundingBox3f();
            foreach (Tree<Instance6> subTree in insts)
            {
                foreach (TreeNode<Instance6> node in subTree.DepthFirstSearch)
                {
                    Instance6 inst = node.Value;
                    String objName = inst.Object.GetObjectName();
                    if (inst.Object.IsXRef() || inst.Object.IsRefObject())
                    {
                        // Milo triangles, like animation proxies, are kept from the IDE lookup and
                        // use their local box.
                        if (!inst.Object.IsAnimProxy() &&
                            !inst.Object.IsMiloTri())
                        {
                            // We haven't set info.type so we have to go fetch it.
                            if (IDEData.HasBoundingBox(objName))
                            {
                                BoundingBox3f localbox = IDEData.GetBoundingBox(objName);
                                ExpandBoundsForInstance(inst, localbox, ref bbox);
                            }
                            else
                            {
                                String msg = String.Format("Missing object definition for '{0}'.  Update your export data, outdated IDE files for IPL bounds generation.", objName);
                                // The warning is logged with the object's name as context, and
                                // only the position is added.
                                Log.Log__WarningCtx(inst.Object.Name, msg);
                                bbox.Expand(inst.Object.NodeTransform.Translation);
                            }
                        }
                        else // (!inst.Object.IsAnimProxy())
                        {
                            ExpandBoundsForInstance(inst, inst.Object.LocalBoundingBox,
                                ref bbox);
                        }
                    }
                    else
                    {
                        // Non-reference objects use their own local box, or their world box when
                        // they have one.
                        ExpandBoundsForInstance(inst, inst.Object.LocalBoundingBox, ref bbox);
                    }
                }
            }
        }

        /// <summary>
        /// Process and set up the instances tree.
        /// </summary>
        protected virtual void ProcessSceneObjects()
        {
            // Grab regular Instances
            foreach (Scene scene in this.Scenes)
            {
                // First pass: only objects of TYPE_INSTANCE are placed, so later passes can find
                // them as LOD parents.
                foreach (TargetObjectDef obj in scene.Objects)
                    ProcessSceneObjectOnly(obj, ObjectDef.InstanceType.TYPE_INSTANCE);
            }

            // Grab instance xrefs
            foreach (Scene scene in this.Scenes)
            {
                // Second pass places references, which can nest under instances placed in the
                // first pass.
                foreach (TargetObjectDef obj in scene.Objects)
                    ProcessSceneObjectOnly(obj, ObjectDef.InstanceType.TYPE_REF);
            }

            // Grab streamed instances
            foreach (Scene scene in this.Scenes)
            {
                // Third pass places streamed objects; one whose LOD parent was placed earlier is
                // nested under it with Indent 1, or Indent 2 when that parent itself has a LOD
                // parent.
                foreach (TargetObjectDef obj in scene.Objects)
                    ProcessSceneObjectOnly(obj, ObjectDef.InstanceType.TYPE_STREAMED);
            }

            // Final pass handles every object kind and fills the streamed containers; it relies on
            // FindInstance to reuse instances made by the earlier passes.
            foreach (Scene scene in this.Scenes)
            {
                foreach (TargetObjectDef obj in scene.Objects)
                {
                    // These are the same checks ProcessSceneObject makes first, applied here to
                    // top-level objects only.
                    if (!obj.DontExport() && !obj.DontExportIPL() &&
                        !obj.HasDrawableLODChildren() && !obj.HasRenderSimParent())
                    {
                        ProcessSceneObject(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Places objects of one instance type and recurses into children; containers and prop
        /// groups pass the type filter so their children are still reached.
        /// </summary>
        protected void ProcessSceneObjectOnly(TargetObjectDef obj, ObjectDef.InstanceType type)
        {
            // Excluded objects are skipped together with their whole subtree.
            if (obj.DontExport() || obj.DontExportIPL())
                return;

            // An object of another type is skipped with its subtree, unless it is a container or
            // prop group.
            if (type != obj.GetInstanceType() && !obj.IsContainer() && !obj.IsPropGroup())
                return;

            // Objects with drawable LOD children and render-sim children are skipped along with
            // their whole subtree.
            if (obj.HasDrawableLODChildren() || obj.HasRenderSimParent())
                return;

            if (obj.IsObject())
            {
                // An instance already in StaticIPL for this object is reused, so
                // ProcessSceneObject later finds the same Instance6.
                TreeNode<Instance6> tn = this.StaticIPL.FindInstance(obj);
                Instance6 inst = null;
                
                if (null == tn)
                    inst = new Instance6(obj.MyScene, obj, this.IDEData);
                else
                    inst = tn.Value;

                // The first object seeds a zero-size box at its position; every later object
                // widens it.
                if (InstanceBounds == null)
                    InstanceBounds = new BoundingBox3f(inst.Object.NodeTransform.Translation, inst.Object.NodeTransform.Translation);
                else
                    InstanceBounds.Expand(inst.Object.NodeTransform.Translation);
                
                if (SingleFile) {
                    /* We deal with SingleFile output by constructing all Instances 
                     * as children underneath a root node.
                     */
                    this.StaticIPL.Instances.Add(
                        new Tree<Instance6>( new TreeNode<Instance6>(inst)));
                }
                else {
                    // Outside single-file mode, placement depends on the instance's type and its
                    // IPL group name.
                    switch (inst.InstType)
                    {
                        case ObjectDef.InstanceType.TYPE_STREAMED:
                            {
                                // Group names are lower-cased, so 'Docks' and 'docks' share one
                                // group; a name equal to the default, ignoring case, means no
                                // group.
                                String groupName = obj.GetAttribute<String>(AttrNames.OBJ_IPL_GROUP,
                                    AttrDefaults.OBJ_IPL_GROUP).ToLower();
                                bool isIplGroup = !(0 == String.Compare(groupName, AttrDefaults.OBJ_IPL_GROUP, true));
                                if (isIplGroup)
                                {
                                    if (!IPLGroups.ContainsKey(groupName))
                                        IPLGroups.Add(groupName, new GroupIPL6Container(groupName));
                                    GroupIPL6Container iplGroup = IPLGroups[groupName];
                                    // Grouped streamed instances go flat into the group's streamed
                                    // part with no LOD nesting.
                                    iplGroup.Streamed.Instances.Add(inst);
                                }
                                else
                                {
                                    // Ungrouped streamed objects with a LOD parent are nested
                                    // under the parent's tree node instead of starting a tree of
                                    // their own.
                                    if (obj.HasLODParent())
                                    {
                                        TreeNode<Instance6> parentNode =
                                            this.StaticIPL.FindInstance(obj.LOD.Parent); ;
                                        // With no parent node the instance is not placed at all;
                                        // the break only leaves the switch, so the LOD parent
                                        // check and child recursion below still run.
                                        if (null == parentNode)
                                        {
                                            String e_msg = String.Format("[art] Didn't find LOD parent instance for {0}.  LOD Parent set to Dont Export or Dont Add to IPL?", obj.ToString());
                                            Log.Log__Error(e_msg);
                                            break;
                                        }

                                        // Indent reflects LOD depth: 1 under a top-level parent, 2
                                        // when the parent is itself a LOD child.
                                        if (parentNode.Value.Object.HasLODParent())
                                            inst.Indent = 2;
                                        else
                                            inst.Indent = 1;
                                        parentNode.Neighbours.Add(new TreeNode<Instance6>(inst));
                                    }
                                    else
                                    {
                                        // Without a LOD parent the instance starts its own tree.
                                        this.StaticIPL.Instances.Add(new Tree<Instance6>(new TreeNode<Instance6>(inst)));
                                    }
                                }
                            }
                            break;

                        case ObjectDef.InstanceType.TYPE_REF:
                            {
                                String groupName = obj.GetAttribute<String>(AttrNames.OBJ_IPL_GROUP,
                                    AttrDefaults.OBJ_IPL_GROUP).ToLower();
                                bool isIplGroup = !(0 == String.Compare(groupName, AttrDefaults.OBJ_IPL_GROUP, true));
                                if (isIplGroup)
                                {
                                    if (!IPLGroups.ContainsKey(groupName))
                                        IPLGroups.Add(groupName, new GroupIPL6Container(groupName));
                                    GroupIPL6Container iplGroup = IPLGroups[groupName];
                                    
                                    // Grouped references stay flat in the group's static list;
                                    // Indent alone marks them as LOD children.
                                    if (obj.HasLODParent())
                                        inst.Indent = 1;
                                    iplGroup.Static.Instances.Add(inst);
                                }
                                else
                                {
                                    if (obj.HasLODParent())
                                    {
                                        TreeNode<Instance6> parentNode =
                                            this.StaticIPL.FindInstance(obj.LOD.Parent); ;
                                        // As for streamed objects, a missing parent node leaves
                                        // the reference unplaced, and processing continues after
                                        // the switch.
                                        if (null == parentNode)
                                        {
                                            String e_msg = String.Format("[art] Didn't find SLOD parent instance for {0}.  LOD Parent set to Dont Export or Dont Add to IPL?", obj.ToString());
                                            Log.Log__Error(e_msg);
                                            break;
                                        }

                                        inst.Indent = 1;
                                        // References always nest one level deep under the parent
                                        // found.
                                        parentNode.Neighbours.Add(new TreeNode<Instance6>(inst));
                                    }
                                    else
                                    {
                                        this.StaticIPL.Instances.Add(new Tree<Instance6>(new TreeNode<Instance6>(inst)));
                                    }
                                }
                            }
                            break;

                        // Plain instances never nest; they go to a group or start their own tree.
                        case ObjectDef.InstanceType.TYPE_INSTANCE:
                            {
                                String groupName = obj.GetAttribute<String>(AttrNames.OBJ_IPL_GROUP,
                                    AttrDefaults.OBJ_IPL_GROUP).ToLower();
                                bool isIplGroup = !(0 == String.Compare(groupName, AttrDefaults.OBJ_IPL_GROUP, true));
                                if (isIplGroup)
                                {
                                    if (!IPLGroups.ContainsKey(groupName))
                                        IPLGroups.Add(groupName, new GroupIPL6Container(groupName));
                                    GroupIPL6Container iplGroup = IPLGroups[groupName];
                                    iplGroup.Static.Instances.Add(inst);
                                }
                                else
                                {
                                    this.StaticIPL.Instances.Add(new Tree<Instance6>(new TreeNode<Instance6>(inst)));
                                }
                            }
                            break;
                        default:
                            // Don't export this to an IPL then!
                            break;
                    }
                }

                // Checked in every mode: an object whose LOD parent is excluded from export is
                // reported against the parent's name.
                if (obj.HasLODParent())
                {
                    TargetObjectDef parent = obj.LOD.Parent;
                    if (parent.DontExport() || parent.DontExportIPL())
                    {
                        String e_msg = String.Format("[art] Object {0}'s LOD parent ({1}) is set to 'Dont Export' or 'Dont Add to IPL' but it is in a LOD hierarchy.", obj.Name, parent.Name);
                        Log.Log__ErrorCtx(parent.Name, e_msg);
                    }
                }
            }
            else if (obj.IsPropGroup() && !obj.GetAttribute<bool>(AttrNames.PROPGROUP_DONT_EXPORT, AttrDefaults.PROPGROUP_DONT_EXPORT))
            {
                // Ignore
            }
            else if (obj.IsDummy())
            {
                // Ignore dummies and their children.
                return;
            }

            // Objects, prop groups and other non-dummy kinds continue into their children with the
            // same type, while dummies returned above and skip their subtree; a prop group with
            // its don't-export flag set still gets here unless it is also a dummy.
            foreach (TargetObjectDef child in obj.Children)
                ProcessSceneObjectOnly(child, type);
        }

        /// <summary>
        /// Recursively process a scene XML object.
        /// </summary>
        /// <param name="obj">Object to process.</param>
        protected void ProcessSceneObject(TargetObjectDef obj)
        {
            // Excluded objects are skipped together with their subtree.
            if (obj.DontExport() || obj.DontExportIPL())
                return;

            // Skip drawable LOD children and render-sim children.
            if (obj.HasDrawableLODChildren() || obj.HasRenderSimParent())
                return;

            // Collision objects and MAX groups are dropped without visiting their children.
            if (obj.IsCollision() || obj.IsMAXGroup())
            {
                return; // Do nothing
            }
            else if (obj.IsMiloTri())
            {
                // Each milo triangle starts its own tree in the miloinst list.
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                this.StaticIPL.MiloInstances.Add(new Tree<Instance6>(
                    new TreeNode<Instance6>(inst)));
            }
            else if (obj.IsObject())
            {
                // Reuses the instance placed by ProcessSceneObjectOnly when there is one, so
                // Indent changes below affect the entry already in a tree.
                TreeNode<Instance6> tn = this.StaticIPL.FindInstance(obj);
                Instance6 inst = null;
                if (null == tn)
                    inst = new Instance6(obj.MyScene, obj, this.IDEData);
                else
                    inst = tn.Value;

                {
                    String groupName = obj.GetAttribute<String>(AttrNames.OBJ_IPL_GROUP,
                        AttrDefaults.OBJ_IPL_GROUP).ToLower();
                    // Unlike ProcessSceneObjectOnly, an empty name is treated as no group here.
                    bool isIplGroup = (String.Compare(groupName, "") != 0) &&
                        !(0 == String.Compare(groupName, AttrDefaults.OBJ_IPL_GROUP, true));
                    if (isIplGroup)
                    {
                        if (!IPLGroups.ContainsKey(groupName))
                            IPLGroups.Add(groupName, new GroupIPL6Container(groupName));
                        GroupIPL6Container iplGroup = IPLGroups[groupName];
                        switch (inst.InstType)
                        {
                            case ObjectDef.InstanceType.TYPE_INSTANCE:
                                {
                                    // The Contains test keeps an instance already added to the
                                    // group by the earlier passes from appearing twice.
                                    if (false == iplGroup.Static.Instances.Contains(inst))
                                        iplGroup.Static.Instances.Add(inst);
                                }
                               break;
                            case ObjectDef.InstanceType.TYPE_REF:
                                {
                                    if (false == iplGroup.Static.Instances.Contains(inst))
                                        iplGroup.Static.Instances.Add(inst);
                                }
                               break;
                            case ObjectDef.InstanceType.TYPE_STREAMED:
                                {
                                    if (false == iplGroup.Streamed.Instances.Contains(inst))
                                        iplGroup.Streamed.Instances.Add(inst);
                                }
                               break;
                                // Other instance types leave the group unchanged.
                                default:
                                return;
                        }
                        // Ignore other instances for what I hope to be the last time
                        return;
                    }

                    // Ungrouped objects are sorted by stream mode; non-streamed ones were placed
                    // by the earlier passes, so only their Indent is adjusted here.
                    switch (inst.StreamMode)
                    {
                        case InstanceBase.StreamModeType.NotStreamed:
                            {
                                switch (obj.GetInstanceType())
                                {
                                    case ObjectDef.InstanceType.TYPE_INSTANCE:
                                        // A plain instance is marked as top level; the break
                                        // leaves it where the first pass put it.
                                        inst.Indent = 0;
                                        break;
                                    case ObjectDef.InstanceType.TYPE_REF:
                                        {
                                            // A reference with a LOD parent is marked as a
                                            // first-level child; without one its Indent keeps
                                            // whatever value it already has.
                                            if (obj.HasLODParent())
                                            {
                                                inst.Indent = 1;
                                            }
                                            else
                                            {
                                                // Ignore; dont export.
                                            }
                                            return;
                                        }
                                    case ObjectDef.InstanceType.TYPE_STREAMED:
                                        {
                                            // A streamed-type object in NotStreamed mode is
                                            // indented by depth: 2 when both a parent and a
                                            // grandparent exist, 1 with only a parent, and the
                                            // return means it joins no streamed container.
                                            if ((obj.HasLODParent()) &&
                                                obj.LOD.Parent.HasLODParent())
                                            {
                                                inst.Indent = 2;
                                            }
                                            else if (obj.HasLODParent())
                                            {
                                                inst.Indent = 1;
                                            }
                                            else
                                            {
                                                // Ignore; dont export.
                                            }
                                            return;
                                        }
                                    default:
                                        // Should not get into this state.  Unhandled enum
                                        // value if so.
                                        return;
                                }
                            }
                            break;
                        case InstanceBase.StreamModeType.Streamed:
                            {
                                // Added to the area split later; the main-file writer skips these
                                // instances unless single-file output is on.
                                this.SceneStreamedInstances.Instances.Add(inst);
                            }
                            break;
                        case InstanceBase.StreamModeType.StreamedBig:
                            {
                                // StreamedBig instances are kept apart and get their own area
                                // split.
                                this.SceneStreamedBigInstances.Instances.Add(inst);
                            }
                            break;
                    }
                }
            }
            else if (obj.IsAnimProxy())
            {
                // Animation proxies start their own tree in StaticIPL, reusing an instance from
                // the earlier passes if one exists.
                TreeNode<Instance6> tn = this.StaticIPL.FindInstance(obj);
                Instance6 inst = null;
                if (null == tn)
                {
                    inst = new Instance6(obj.MyScene, obj, this.IDEData);
                }
                else
                {
                    inst = tn.Value;
                }

                this.StaticIPL.Instances.Add(new Tree<Instance6>(new TreeNode<Instance6>(inst)));
            }
            else if (obj.IsBlock())
            {
                // Blocks are appended in processing order, which fixes both the BlockNames order
                // and the blok section order.
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                this.StaticIPL.Blocks.Add(inst);
            }
            else if (obj.IsZone())
            {
                // Ignore
            }
            else if (obj.IsPickup())
            {
                // Ignore
            }
            else if (obj.IsGarageArea())
            {
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                // Garage areas are collected in StaticIPL.
                this.StaticIPL.GarageAreas.Add(inst);
            }
            else if (obj.IsCarGen())
            {
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                // In single-file mode car generators are dropped, and the main file's cars section
                // is empty.
                if (!SingleFile)
                    this.SceneStreamedInstances.CarGens.Add(inst);
            }
            else if (obj.IsTimeCycleBox())
            {
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                // Written one per line in the main file's tcyc section.
                this.StaticIPL.TimeCycles.Add(inst);
            }
            else if (obj.Is2dfxScript())
            {
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                // Script 2dfx and spawn points share the Twodfx list and the main file's 2dfx
                // section.
                this.StaticIPL.Twodfx.Add(inst);
            }
            else if (obj.Is2dfxSpawnPoint())
            {
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                this.StaticIPL.Twodfx.Add(inst);
            }
            else if (obj.Is2dfx())
            {

            }
            else if (obj.IsMiloAssoc())
            {
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                // Milo associations are collected in the static container's MiloPlus list.
                this.StaticIPL.MiloPlus.Add(inst);
            }
            else if (obj.IsVehicleNode())
            {
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                // Their order here becomes the vnod order and the VehicleNodes order used for
                // links.
                this.StaticIPL.VehicleNodes.Add(inst);
            }
            else if (obj.IsVehicleLink())
            {
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                // Each link is formatted later against the VehicleNodes list.
                this.StaticIPL.VehicleLinks.Add(inst);
            }
            else if (obj.IsPatrolNode())
            {
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                // Their order here becomes the pnod order and the PatrolNodes order used for
                // links.
                this.StaticIPL.PatrolNodes.Add(inst);
            }
            else if (obj.IsPatrolLink())
            {
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                // Each link is formatted later against the PatrolNodes list.
                this.StaticIPL.PatrolLinks.Add(inst);
            }
            else if (obj.IsSlowZone())
            {
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);
                // Slow zones are collected in the static container.
                this.StaticIPL.SlowZones.Add(inst);
            }
            else if (obj.IsPropGroup())
            {
                // Prop groups contribute only through their children.
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
            }
            else if (obj.IsDummy())
            {
                // I'm okay with this, but we need to stop exporting _FOR SURE_ shortly.
                Log.Log__Warning("Ignoring Dummy {0} as this is how 3dsmax represents Groups.", obj);
            }
            else if (obj.IsContainer())
            {
                // Containers are stored among the blocks, so their names enter BlockNames and the
                // blok section.
                Instance6 inst = new Instance6(obj.MyScene, obj, this.IDEData);

                // inside this code, work out the Instance Bounds for this container
                Vector3f vMax = new Vector3f();
                Vector3f vMin = new Vector3f();
                // If no object has been placed yet, the box is just the container's position.
                if (InstanceBounds == null)
                {
                    InstanceBounds = new BoundingBox3f();
                    InstanceBounds.Expand(obj.NodeTransform.Translation);
                    vMin = InstanceBounds.Min;
                    vMax = InstanceBounds.Max;
                }
                else
                {
                    // Otherwise the two stored corners of InstanceBounds are moved by the
                    // container transform, and the per-axis min and max below reorder them;
                    // corners (0,0,0) and (10,5,0) under a transform that flips X give a box from
                    // (-10,0,0) to (0,5,0).
                    vMin = obj.NodeTransform * InstanceBounds.Min;
                    vMax = obj.NodeTransform * InstanceBounds.Max;
                }

                // This code is not requied as the info will be recalculated when
                // the IPL file is written, but we'll keep it in for now as this
                // data might have some use.
                
                // Setup the container's world bounding box
                inst.Object.LocalBoundingBox = InstanceBounds;
                // Each axis takes the smaller and larger of the two moved corners, so the world
                // box is valid even when the transform swaps them.
                inst.Object.WorldBoundingBox = new BoundingBox3f(
                    new Vector3f(Math.Min(vMin.X, vMax.X),
                                Math.Min(vMin.Y, vMax.Y),
                                Math.Min(vMin.Z, vMax.Z)),
                    new Vector3f(Math.Max(vMin.X, vMax.X),
                                Math.Max(vMin.Y, vMax.Y),
                                Math.Max(vMin.Z, vMax.Z)));
                
                // Save the container
                this.StaticIPL.Blocks.Add(inst);

                // Children of a container are processed after the container itself is stored, so
                // the container comes before any block its children add.
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
            }
            else if (obj.IsEditableSpline())
            {
            }
            else if (obj.IsText())
            {
            }
            else if (obj.IsLine())
            {
                // Ignore.
                return;
            }
            else
            {
                // Any unrecognised kind is logged with its name and class and skipped, without
                // visiting its children.
                Log.Log__Warning("Ignoring {0} {1} as type not recognised by IPL6 serialiser.",
                    obj.Name, obj.Class);
            }
        }

        #endregion // Controller Methods
    } // SceneSerialiserIPL6 class
} // LORVIVIO.SceneXml.MapExport namespace
