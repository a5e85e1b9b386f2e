/*
 * Builds a text IDE file from one or more SceneXml scenes. Write empties seven definition lists
 * and walks each scene's top-level objects. For each object it links skinned meshes to their
 * skeleton roots, files the object into the list for its kind and gathers 2dfx children. It then
 * sorts the lists and prints each one as a tagged block closed by "end". WriteObject2dfx reuses
 * the linking and 2dfx passes for one named object in the first scene, checks light GUID hashes
 * for clashes and writes only light effects. The lists are instance state shared by both paths,
 * and only Write clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.SceneXml.MapExport
{

    /// <summary>
    /// IDE File Serialiser for XGE Map Export: top level handling.
    /// </summary>
    public class SceneSerialiserIDE : MultipleSceneSerialiserMap
    {
        #region Private Member Data
        /// <summary>
        /// Each list feeds one output block; ProcessSceneObject or ProcessScene2DFX fills them and
        /// Reset empties them at the start of every Write.
        /// </summary>
        private List<Definition> m_lObjects;
        private List<Definition> m_lTimeObjects;
        private List<Definition> m_lAnimObjects;
        private List<Definition> m_lTimeAnimObjects;
        private List<Definition> m_lMilos;
        /// <summary>
        /// Only ProcessScene2DFX fills this list, and SortLists leaves it alone, so 2dfx entries
        /// keep the order in which the hierarchy was walked.
        /// </summary>
        private List<Definition> m_l2dfx;
        private List<Definition> m_lAudioMaterials;
        #endregion // Private Member Data

        #region Constructor(s)
        public SceneSerialiserIDE(IBranch branch, Scene[] scenes)
            : base(branch, scenes)
        {
            // The lists must exist before Write or WriteObject2dfx touch them; Init only allocates
            // them, and Reset empties them later.
            Init();
        }
        #endregion // Constructor(s)

        #region Static Constant Members

        /// <summary>
        /// These are the section headers written before each block; objs, tobj, anim, tanm, mlo and
        /// end are the same strings IDEReaderBasic.ParseFile matches when it reads these files
        /// back.
        /// </summary>
        readonly String TAG_OBJS = "objs";
        readonly String TAG_TOBJ = "tobj";
        readonly String TAG_ANIM = "anim";
        readonly String TAG_TANM = "tanm";
        readonly String TAG_MLO = "mlo";
        readonly String TAG_2DFX = "2dfx";
        readonly String TAG_AMAT = "amat";
        readonly String TAG_TXD = "txdp";
        readonly String TAG_END = "end";
        #endregion // Static Constant Members

        #region ISceneSerialiser Interface Methods
        public override bool Write(String filename)
        {
            return (Write(filename, new Dictionary<String, object>()));
        }

        public override bool Write(String filename, Dictionary<String, Object> options)
        {
            Log.Log__Message("Starting IDE serialisation:");
            Log.Log__Message("\tDestination: {0}", filename);
            Log.Log__Message("\tScenes ({0}):", Scenes.Length);
            foreach (Scene scene in Scenes)
                Log.Log__Message("\t\t{0}", scene.Filename);

            // The lists are fields, so without this a second Write on the same instance would
            // append to the previous run's definitions.
            Reset();

            // Process each scene.  Do not include XRefs here as we may end up with
            // duplicate entries.
            foreach (Scene scene in Scenes)
            {
                foreach (TargetObjectDef obj in scene.Objects)
                {
                    // Skips objects flagged not to export, and non-object light-effect 2dfx
                    // flagged not to export their light effect; a skip here also drops the whole
                    // subtree from the linking and 2dfx passes below.
                    if ((obj.IsObject() && obj.DontExport()) || (!obj.IsObject() && obj.Is2dfxLightEffect() && obj.DontExportLightEffect()))
                        continue;
                    
                    if (obj.DontExportIDE())
                        continue;

                    // An object with drawable LOD children or a render-sim parent is left out
                    // together with everything under it, including its 2dfx; ProcessSceneObject
                    // repeats this test for objects it reaches by recursion.
                    if (obj.HasDrawableLODChildren() || obj.HasRenderSimParent())
                        continue;

                    // Linking runs before both collection passes, so SkinObj is already set on
                    // skeleton roots when definitions are created from them.
                    ProcessLinking(obj);
                    ProcessSceneObject(obj);
                    ProcessScene2DFX(obj);
                }
            }

            // Orders each block with DefinitionIDEComparer, so the output does not follow the
            // order of objects in the scenes.
            SortLists();

            Log.Log__Message("Writing {0}...", filename);
            // File.CreateText replaces any existing file, and I/O failures come out as exceptions,
            // never as a false return.
            using (StreamWriter sw = File.CreateText(filename))
            {
                sw.WriteLine("# IDE generated from SceneXml files:");
                foreach (Scene scene in Scenes)
                    sw.WriteLine("#\t{0}", Path.GetFileName(scene.Filename), Path.GetFileName(scene.ExportFilename));

                // Every block is written even when its list is empty, as a tag line followed
                // directly by end.
                sw.WriteLine(TAG_OBJS);
                foreach (Definition o in m_lObjects)
                    sw.WriteLine(o.ToIDEObject());
                sw.WriteLine(TAG_END);

                sw.WriteLine(TAG_TOBJ);
                foreach (Definition o in m_lTimeObjects)
                    sw.WriteLine(o.ToIDETimeObject());
                sw.WriteLine(TAG_END);

                sw.WriteLine(TAG_ANIM);
                foreach (Definition o in m_lAnimObjects)
                    sw.WriteLine(o.ToIDEAnimObject());
                sw.WriteLine(TAG_END);

                sw.WriteLine(TAG_TANM);
                foreach (Definition o in m_lTimeAnimObjects)
                    sw.WriteLine(o.ToIDETimeAnimObject());
                sw.WriteLine(TAG_END);

                sw.WriteLine(TAG_MLO);
                // Milo lines are the only ones formatted with an extra argument, the scene that
                // owns the object.
                foreach (Definition o in m_lMilos)
                    sw.WriteLine(o.ToIDEMilo(o.Object.MyScene));
                sw.WriteLine(TAG_END);

                sw.WriteLine(TAG_2DFX);
                foreach (Definition o in m_l2dfx)
                    sw.WriteLine(o.ToIDE2dfx());
                sw.WriteLine(TAG_END);

                sw.WriteLine(TAG_AMAT);
                foreach (Definition o in m_lAudioMaterials)
                    sw.WriteLine(o.ToIDEAudioMaterial());
                sw.WriteLine(TAG_END);

                sw.Close();
            }
            Log.Log__Message("Done.");
            return (true);
        }
        /// <summary>
        /// There are no manifest relationships in the ide file so we don't need to do anything.
        /// </summary>
        public override bool WriteManifestData(XDocument xmlDoc)
        {
            return (true);
        }

        /// <summary>
        /// Walk dead-end test; stops at 3dsmax groups.
        /// </summary>
        private static bool DeadEndFunc(TargetObjectDef obj)
        {
            if (obj.IsMAXGroup())
                return (true);
            return (false);
        }

        /// <summary>
        /// Write out 2DFX using targeted scene (if specified).
        /// </summary>
        /// <param name="filename"></param>
        public bool WriteObject2dfx(String filename, String objectName)
        {
            Log.Log__Message("Starting object IDE serialisation:");
            Log.Log__Message("  Scene:       {0}", Scenes[0].Filename);
            Log.Log__Message("  Object:      {0}", objectName);
            Log.Log__Message("  Destination: {0}", filename);

            // Find our target object definition in the scene.
            TargetObjectDef obj = null;
            // Searches only the first scene, walking upward with groups as dead ends; the first
            // case-insensitive name match wins, so a later object with the same name is never
            // used.
            foreach (TargetObjectDef walkObj in Scenes[0].Walk(Scene.WalkMode.UpHierarchy, SceneSerialiserIDE.DeadEndFunc))
            {
                if (walkObj.Name.Equals(objectName, StringComparison.OrdinalIgnoreCase))
                {
                    obj = walkObj;
                    break;
                }
            }

            // With no match, an error is logged and false returned before any file is created.
            if (null == obj)
            {
                String message = String.Format("Failed to find object {0} in SceneXml.  Aborting.",
                    objectName);
                Log.Log__Error(message);
                return (false);
            }

            // Build object lists for exporting.
            ProcessLinking(obj);
            // No Reset happens here and ProcessSceneObject is not called, so this call adds only
            // to the 2dfx list, on top of whatever it already holds.
            ProcessScene2DFX(obj);

            // Counts light effects while checking their hashes; a zero count means nothing is
            // written.
            int num2dfx = 0;
            byte instanceHash;
            Dictionary<byte, List<TargetObjectDef>> hashMap = new Dictionary<byte, List<TargetObjectDef>>();
            foreach (Definition o in m_l2dfx)
            {
                if(o.Object.Is2dfxLightEffect())
                {
                    num2dfx++;
                    
                    // The hash clash check runs only for environment container scenes.
                    if (SceneType.EnvironmentContainer == Scenes[0].SceneType)
                    {
                        // The hash is the first byte of the light's attribute GUID, so there are
                        // only 256 values and unrelated lights can share one; e.g. two GUIDs whose
                        // byte arrays both start with 0x3A collide.
                        instanceHash = o.Object.AttributeGuid.ToByteArray()[0];
                        if (hashMap.ContainsKey(instanceHash))
                        {
                            String otherLightsNames = "";
                            foreach (TargetObjectDef other in hashMap[instanceHash])
                            {
                                // A clash is reported only against earlier lights with the same
                                // parent. E.g. lights A then B under one object with equal first
                                // bytes: A is stored, then B logs an error naming "A,". Clashes
                                // across different parents are not reported.
                                if (other.Parent == o.Object.Parent)
                                    otherLightsNames += other.Name + ",";
                            }
                            if (otherLightsNames.Length > 0)
                            {
                                Log.Log__ErrorCtx(o.Object.Name, "Light {0} has an instance hash which is already existent on object {1}. "
                                    + "https://docs.example/wiki/index.php/Map_Export_Errors#Duplicate_Light_hash",
                                    o.Object.Name, otherLightsNames);
                            }                                                        
                        }
                        else
                        {
                            hashMap.Add(instanceHash, new List<TargetObjectDef>());
                        }
                        // Every light is recorded under its hash, clashing or not, so a third
                        // light with that hash lists both earlier ones.
                        hashMap[instanceHash].Add(o.Object);
                    }                    
                }
            }
            // Returns true without creating a file when no light effects were found, so the return
            // value alone does not show whether a file was written.
            if (num2dfx == 0)
                return (true);

            Log.Log__Message("Writing {0}...", filename);
            using (StreamWriter sw = File.CreateText(filename))
            {
                sw.WriteLine("# IDE generated from SceneXml file {0}, 3dsmax file {1}",
                    Path.GetFileName(obj.MyScene.Filename), Path.GetFileName(obj.MyScene.ExportFilename));
                sw.WriteLine(TAG_2DFX);
                foreach (Definition o in m_l2dfx)
                {
                    // 2dfx that are not light effects are collected but filtered out here,
                    // matching the count taken above.
                    if (o.Object.Is2dfxLightEffect())
                        sw.WriteLine(o.ToIDE2dfx());
                }
                sw.WriteLine(TAG_END);
                sw.Close();
            }
            Log.Log__Message("Done.");
            return (true);
        }
        #endregion // ISceneSerialiser Interface Methods

        #region Private Methods
        private void Init()
        {
            m_lObjects = new List<Definition>();
            m_lTimeObjects = new List<Definition>();
            m_lAnimObjects = new List<Definition>();
            m_lTimeAnimObjects = new List<Definition>();
            m_lMilos = new List<Definition>();
            m_l2dfx = new List<Definition>();
            m_lAudioMaterials = new List<Definition>();
        }

        private void Reset()
        {
            m_lObjects.Clear();
            m_lTimeObjects.Clear();
            m_lAnimObjects.Clear();
            m_lTimeAnimObjects.Clear();
            m_lMilos.Clear();
            m_l2dfx.Clear();
            m_lAudioMaterials.Clear();
        }

        private void ProcessLinking(TargetObjectDef obj)
        {
            // Guid.Empty means no skeleton; otherwise the root is looked up only in the object's
            // own scene, and a missing root is passed over without a message.
            if (Guid.Empty != obj.SkeletonRootGuid)
            {
                TargetObjectDef objSkinParent = obj.MyScene.FindObject(obj.SkeletonRootGuid);
                if (null != objSkinParent)
                {
                    // If several objects name the same root, the last one visited overwrites
                    // SkinObj.
                    objSkinParent.SkinObj = obj;
                }
            }
            // Recurses into every child without checking export flags.
            foreach (TargetObjectDef child in obj.Children)
                ProcessLinking(child);
        }

        private void ProcessSceneObject(TargetObjectDef obj)
        {
            // Repeats Write's export and LOD filters because children reached by recursion never
            // went through Write's checks.
            if (obj.DontExport() || obj.DontExportIDE())
                return;

            if (obj.HasDrawableLODChildren() || obj.HasRenderSimParent())
                return;

            // References, blocks, 2dfx (collected separately), car generators, collision and anim
            // proxies produce no definition here, and their children are not visited.
            if (obj.IsXRef())
                return;

            if (obj.IsRefObject())
                return;

            if (obj.IsInternalRef())
                return;
            if (obj.IsRefInternalObject())
                return;

            if (obj.IsBlock())
                return;

            if (obj.Is2dfx())
                return;

            if (obj.IsCarGen())
                return;

            if (obj.IsCollision())
                return;

            if (obj.IsAnimProxy())
                return;

            // The combined time-and-anim test comes first, so an object with both flags lands only
            // in tanm; IsObject is tested after both, so a plain object never reaches the later
            // branches.
            if (obj.IsTimeObject() && obj.IsAnimObject())
            {
                m_lTimeAnimObjects.Add(new Definition(obj.MyScene, obj));
                return;
            }
            else if (obj.IsTimeObject())
            {
                m_lTimeObjects.Add(new Definition(obj.MyScene, obj));
                return;
            }
            else if (obj.IsAnimObject())
            {
                m_lAnimObjects.Add(new Definition(obj.MyScene, obj));
                return;
            }
            else if (obj.IsObject())
            {
                m_lObjects.Add(new Definition(obj.MyScene, obj));
                return;
            }
            else if (obj.IsMilo())
            {
                // The milo is listed, then its children are classified too, so objects inside an
                // interior also appear in the general blocks.
                m_lMilos.Add(new Definition(obj.MyScene, obj));
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
                return;
            }
            else if (obj.IsMloPortal() || obj.IsMloRoom())
            {
                // Portals, rooms, containers and prop groups write nothing themselves and only
                // pass classification down to their children.
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
                return;
            }
            else if (obj.HasAudioMaterial())
            {
                // Reached only when the object matched none of the object or interior kinds above.
                m_lAudioMaterials.Add(new Definition(obj.MyScene, obj));
                return;
            }
            else if (obj.IsContainer())
            {
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
                return;
            }
            else if (obj.IsPropGroup())
            {
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
                return;
            }
            else if (obj.IsDummy())
            {
                Log.Log__Warning("Ignoring Dummy {0} as this is how 3dsmax represents Groups.", obj);
                return;
            }
            else if (obj.IsEditableSpline() || obj.IsText() || obj.IsLine() || obj.IsTimeCycleBox() || obj.IsOcclusion())
            {
                // These helper types are skipped without a warning.
                return;
            }
            else
            {
                // Anything else is logged with its class and dropped.
                Log.Log__WarningCtx(obj.Name, "Ignoring {0} {1} as type not recognised by IDE serialiser.", obj.Name, obj.Class);
                return;
            }
        }

        private void ProcessScene2DFX(TargetObjectDef obj)
        {
            // A node that is not exported stops the search for its whole subtree.
            if (obj.DontExport() || obj.DontExportIDE())
                return;

            // A 2dfx is kept only when its direct parent is an object; 2dfx under dummies or
            // containers are skipped, but their children are still searched.
            if (obj.Is2dfx() && obj.HasParent() && obj.Parent.IsObject())
            {
                m_l2dfx.Add(new Definition(obj.MyScene, obj));
            }

            foreach (TargetObjectDef child in obj.Children)
                ProcessScene2DFX(child);
        }
        
        /// <summary>
        /// Sort the lists on object definition full path names.
        /// </summary>
        private void SortLists()
        {
            IComparer<Definition> comparer = new DefinitionIDEComparer();

            m_lObjects.Sort(comparer);
            m_lTimeObjects.Sort(comparer);
            m_lAnimObjects.Sort(comparer);
            m_lTimeAnimObjects.Sort(comparer);
            m_lMilos.Sort(comparer);
            m_lAudioMaterials.Sort(comparer);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.SceneXml.MapExport namespace
