/*
 * Turns scene objects into archetype definitions, sorts them into type containers and builds the
 * XML for map types, archetypes and extensions. The constructor stores its inputs and then calls
 * the derived class's Reset. Derived classes drive the export through Process, Serialise and
 * WriteManifestData. Scenes flow through ProcessScenes, ProcessScene and ProcessObject into the
 * recursive ProcessSceneObject, which creates Archetype objects for plain objects and milos.
 * AddArchetype places each archetype in one container, chosen by the shared container fields and
 * the CurrentInteriorITYPContainer set while a milo's children are walked. The static As* helpers
 * then turn archetypes and extensions into XElements.
 */
using System;
using LORVIVIO.Configuration;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.SceneXml.MapExport.Framework.Collections;
using LORVIVIO.SceneXml.MapExport.AssetCombine;
using LORVIVIO.SceneXml.MapExport.Util;

using System.Xml.Linq;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.SceneXml.MapExport.Framework
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class SceneSerialiserITYP<ContainerClass> : SceneSerialiserBase
        where ContainerClass : ITYPContainer
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public Scene[] Scenes
        {
            // Readable by anyone, but only this class and derived classes can replace the array.
            get;
            protected set;
        }

        /// <summary>
        /// 
        /// </summary>
        public ContainerClass Container;

        /// <summary>
        /// 
        /// </summary>
        public ContainerClass StreamedContainer;

        /// <summary>
        /// 
        /// </summary>
        public Dictionary<string, ContainerClass> InteriorContainerMap;

        /// <summary>
        /// 
        /// </summary>
        public ContainerClass PermanentContainer;

        /// <summary>
        /// The branch for the project we are exporting.
        /// </summary>
        public AssetFile AssetFile;

        #endregion

        #region Instance Member Data

        /// <summary>
        /// 
        /// </summary>
        protected InteriorContainerNameMap InteriorNameMap;

        /// <summary>
        /// 
        /// </summary>
        protected string AudioCollisionFilename = null;

        /// <summary>
        /// The current interior type container that objects should be written to.
        /// </summary>
        protected ITYPContainer CurrentInteriorITYPContainer = null;

        /// <summary>
        /// Stored exactly as passed to the constructor; it may be null.
        /// </summary>
        protected IDictionary<string, IEnumerable<ArchetypeLite>> CoreArchetyopeObjects = null;

        #endregion // Instance Member Data

        #region Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="scenes"></param>
        /// <param name="af"></param>
        /// <param name="interiorNameMap"></param>
        /// <param name="audioCollisionFilename"></param>
        /// <param name="coreArchetypeObjects"></param>
        public SceneSerialiserITYP(LORVIVIO.Configuration.IBranch branch, Scene[] scenes, AssetFile af,
            InteriorContainerNameMap interiorNameMap, String audioCollisionFilename, IDictionary<string, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
            : base(branch)
        {
            // Every field is set before Reset runs, so a derived Reset can read Scenes, AssetFile,
            // the interior name map and the core archetypes.
            Scenes = scenes;
            AssetFile = af;
            InteriorNameMap = interiorNameMap;
            AudioCollisionFilename = audioCollisionFilename;
            CoreArchetyopeObjects = coreArchetypeObjects;
            // Reset is abstract, so the derived override runs here before the derived
            // constructor's own body has run.
            Reset();
        }
        #endregion // Constructor(s)

        #region Abstract Controller Methods

        /// <summary>
        /// Process a map, any scene overrides and scene xmls
        /// </summary>
        /// <param name="pathname"></param>
        /// <returns></returns>
        public abstract bool Process(String pathname);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pathname"></param>
        /// <returns></returns>
        public abstract bool Serialise(String pathname);

        /// <summary>
        /// Abstract like Process and Serialise; each derived serialiser decides what manifest
        /// content goes into the given document.
        /// </summary>
        public abstract bool WriteManifestData(XDocument xmlDoc);

        #endregion

        #region Protected Abstract Methods

        /// <summary>
        /// 
        /// </summary>
        protected abstract void Reset();

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected abstract ContainerClass CreateITYPContainer();

        #endregion // Abstract Methods

        #region Protected Static Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        protected static XElement AsFwMapTypes(String name, ITYPContainer container)
        {
            // Builds only the outer map-types element: its name plus empty archetypes and
            // extensions elements for callers to fill.
            XElement xmlDef = new XElement(name);
            Xml.CreateElementWithText(xmlDef, "name", container.Name);
            xmlDef.Add(new XElement("archetypes"));
            xmlDef.Add(new XElement("extensions"));
            return xmlDef;
        }

        /// <summary>
        /// Serialise an archetype into a fwArchetypeDef element.
        /// </summary>
        /// <param name="archetype"></param>
        /// <param name="assetFile"></param>
        /// <param name="coreArchetype"></param>
        /// <returns></returns>
        protected static XElement AsFwArchetypeDef(Archetype archetype, AssetFile assetFile, ArchetypeLite coreArchetype)
        {
            // The sphere comes from the same local box, so bbMin/bbMax and bsCentre/bsRadius
            // describe the same local extents.
            BoundingBox3f localBox = archetype.Object.GetLocalBoundingBox();
            BoundingSpheref localSphere = new BoundingSpheref(localBox);
            XElement xmlDef = Xml.CreateElementWithAttribute<String>((XElement)null, "Item", "type", "::rage::fwArchetypeDef");
            Xml.CreateElementWithText(xmlDef, "name", archetype.Name);
            Xml.CreateElementWithText(xmlDef, "assetName", archetype.Name);
            Xml.CreateElementWithValueAttribute<float>(xmlDef, "lodDist", archetype.LODDistance);
            Xml.CreateElementWithVectorAttributes(xmlDef, "bbMin", localBox.Min);
            Xml.CreateElementWithVectorAttributes(xmlDef, "bbMax", localBox.Max);
            Xml.CreateElementWithVectorAttributes(xmlDef, "bsCentre", localSphere.Centre);
            Xml.CreateElementWithValueAttribute<float>(xmlDef, "bsRadius", localSphere.Radius);
            // hdTextureDist is written only when the archetype has one; otherwise the element is
            // left out.
            if (archetype.HasHDTextureDistance)
                Xml.CreateElementWithValueAttribute<float>(xmlDef, "hdTextureDist", archetype.HDTextureDistance);
            Xml.CreateElementWithValueAttribute<int>(xmlDef, "specialAttribute", archetype.SpecialAttribute);

            // An object counts as new content if the project forces all content to be new or the
            // object itself is flagged as new DLC.
            bool newDlcObject = (Archetype.Branch.Project.ForceFlags.AllNewContent || archetype.Object.IsNewDLCObject());
            // Only DLC objects that are not new content use core-game dictionaries. Non-DLC
            // projects and new DLC content both take the LOD-level switch below.
            if (Archetype.Branch.Project.IsDLC && !newDlcObject)
            {
                // When a matching core archetype exists, all dictionary names come from it and
                // none come from this archetype.
                if (null != coreArchetype)
                {
                    // Object comes from the core game; reference its dictionaries.
                    Xml.CreateElementWithText(xmlDef, "textureDictionary", coreArchetype.TXD);
                    Xml.CreateElementWithText(xmlDef, "drawableDictionary", coreArchetype.ModelDictionary);
                    if (!String.IsNullOrEmpty(coreArchetype.PhysicsDictionary))
                        Xml.CreateElementWithText(xmlDef, "physicsDictionary", coreArchetype.PhysicsDictionary);
                }
                else
                {
                    // With no core archetype, only interior and prop scenes fall back to the
                    // archetype's own dictionaries.
                    SceneType sceneType = archetype.Object.MyScene.SceneType;
                    if (sceneType == SceneType.EnvironmentInterior || sceneType == SceneType.EnvironmentProps)
                    {
                        Xml.CreateElementWithText(xmlDef, "textureDictionary", archetype.TextureDictionary);
                        Xml.CreateElementWithText(xmlDef, "drawableDictionary", archetype.ModelDictionary);
                        if (!String.IsNullOrEmpty(archetype.PhysicsDictionary))
                            Xml.CreateElementWithText(xmlDef, "physicsDictionary", archetype.PhysicsDictionary);
                    }
                    else
                    {
                        // Any other scene type gets a warning and no texture, drawable or physics
                        // elements at all.
                        Log.Log__WarningCtx(archetype.Name, "Archetype found and not flagged as 'New DLC' but it doesn't have a core game archetype.  Should it be flagged as 'New DLC'?");
                    }
                }
            }
            else
            {
                // The dictionary layout depends on LOD level. LOD, SLOD1-3 and ORPHANHD archetypes
                // may use combined asset dictionaries, while every other level gets an empty
                // drawable dictionary.
                switch (archetype.Object.LODLevel)
                {
                    case ObjectDef.LodLevel.LOD:
                    case ObjectDef.LodLevel.SLOD1:
                    case ObjectDef.LodLevel.SLOD2:
                    case ObjectDef.LodLevel.SLOD3:
                    case ObjectDef.LodLevel.ORPHANHD:
                        // Combined dictionaries are looked up by RawName. Only the drawable map is
                        // checked here, and the texture lookup relies on the same key being
                        // present.
                        if (null != assetFile && assetFile.InputDrawableDictionaries.ContainsKey(archetype.RawName))
                        {
                            // Combined asset dictionaries.
                            String textureDictionary = assetFile.InputTextureDictionaries[archetype.RawName];
                            String drawableDictionary = assetFile.InputDrawableDictionaries[archetype.RawName];
                            Xml.CreateElementWithText(xmlDef, "textureDictionary", textureDictionary);
                            Xml.CreateElementWithText(xmlDef, "drawableDictionary", drawableDictionary);
                        }
                        else if (null != assetFile)
                        {
                            // An asset file is given but has no entry for this archetype, so the
                            // drawable dictionary is written empty.
                            Xml.CreateElementWithText(xmlDef, "textureDictionary", archetype.TextureDictionary);
                            Xml.CreateElementWithText(xmlDef, "drawableDictionary", String.Empty);
                        }
                        else
                        {
                            // With no asset file, the archetype's own texture and model
                            // dictionaries are used.
                            Xml.CreateElementWithText(xmlDef, "textureDictionary", archetype.TextureDictionary);
                            Xml.CreateElementWithText(xmlDef, "drawableDictionary", archetype.ModelDictionary);
                        }
                        // No physics dictionary is written for any of these LOD levels.
                        break;
                    default:
                        // HD and other levels keep their own texture dictionary, get an empty
                        // drawable dictionary and get physics only when it is set.
                        Xml.CreateElementWithText(xmlDef, "textureDictionary", archetype.TextureDictionary);
                        Xml.CreateElementWithText(xmlDef, "drawableDictionary", String.Empty);
                        if (!String.IsNullOrEmpty(archetype.PhysicsDictionary))
                            Xml.CreateElementWithText(xmlDef, "physicsDictionary", archetype.PhysicsDictionary);
                        break;
                }
            }

            // clipDictionary is added only for animated objects, after all dictionary elements.
            if (archetype.Object.IsAnimObject())
                Xml.CreateElementWithText(xmlDef, "clipDictionary", archetype.ClipDictionary);
            return xmlDef;
        }

        /// <summary>
        /// Serialise an extension into a fwExtensionDef element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsFwExtensionDef(Extension extension)
        {
            // Extension definitions carry only a name. It is taken from the extension's Parent,
            // not from the extension object itself.
            XElement xmlDef = Xml.CreateElementWithAttribute<String>((XElement)null, "Item", "type", "::rage::fwExtensionDef");
            Xml.CreateElementWithText(xmlDef, "name", extension.Parent.GetObjectName());
            return xmlDef;
        }
        #endregion

        #region Processing Object Instances
        /// <summary>
        /// Process each scene.
        /// </summary>
        /// <param name="scenes"></param>
        protected virtual void ProcessScenes(IEnumerable<Scene> scenes)
        {
            // Scenes are processed in enumeration order, so containers receive archetypes in that
            // order.
            foreach (Scene scene in scenes)
                ProcessScene(scene);
        }

        /// <summary>
        /// Process each object in a scene.
        /// </summary>
        /// <param name="scene"></param>
        protected virtual void ProcessScene(Scene scene)
        {
            // Only the scene's top-level objects are handed to ProcessObject; children are reached
            // through ProcessSceneObject's recursion.
            foreach (TargetObjectDef obj in scene.Objects)
                ProcessObject(obj);
        }

        /// <summary>
        /// Process a top-level scene object.
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void ProcessObject(TargetObjectDef obj)
        {
            // Ignore definitions that are flagged not to be exported.
            if (obj.DontExport() || obj.DontExportIDE() || SceneOverrideIntegrator.Instance.IsObjectMarkedForDeletion(obj))
                return;

            // Light effects flagged not to export are filtered only at this top level.
            // ProcessSceneObject does not repeat this test for children.
            if (obj.Is2dfxLightEffect() && obj.DontExportLightEffect())
                return;

            // We don't export objects that have these properties.
            if (obj.HasDrawableLODChildren() ||
                obj.HasRenderSimParent() ||
                obj.HasShadowMeshLink())
                return;

            // The export and LOD-link checks are repeated inside ProcessSceneObject because its
            // recursion into children does not pass back through ProcessObject.
            ProcessSceneObject(obj);
        }

        /// <summary>
        /// Process a scene object into an instance representation
        /// (not neccessarily 1:1, e.g. XRef==IncludeRef==MapUnique).
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void ProcessSceneObject(TargetObjectDef obj)
        {
            // Ignore definitions that are flagged not to be exported.
            if (obj.DontExport() || obj.DontExportIDE() || SceneOverrideIntegrator.Instance.IsObjectMarkedForDeletion(obj))
                return;

            // We don't export objects that have these properties.
            if (obj.HasDrawableLODChildren() ||
                obj.HasRenderSimParent() ||
                obj.HasShadowMeshLink())
                return;

            // The first matching test in this chain decides the object's handling, so its order
            // matters. For milo triangles, only the children are processed and the object itself
            // adds nothing.
            if (obj.IsMiloTri())
            {
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
            }
            else if (obj.IsXRef())
            {
                // Reference-type, block, 2dfx, car generator, collision and anim proxy objects
                // produce no archetype here. 2dfx objects are gathered as extensions by
                // ProcessSceneExtensions instead.
                return;
            }
            else if (obj.IsRefObject())
            {
                return;
            }
            else if (obj.IsInternalRef())
            {
                return;
            }
            else if (obj.IsContainerLODRefObject())
            {
                return;
            }
            else if (obj.IsRefInternalObject())
            {
                return;
            }
            else if (obj.IsBlock())
            {
                return;
            }
            else if (obj.Is2dfx())
            {
                return;
            }
            else if (obj.IsCarGen())
            {
                return;
            }
            else if (obj.IsCollision())
            {
                return;
            }
            else if (obj.IsAnimProxy())
            {
                return;
            }
            else if (obj.IsIMAPGroupDefinition())
            {
                // IMAP group definitions add nothing themselves; only their children are
                // processed.
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
            }
            else if (obj.IsObject())
            {
                // Normal object: just add; will exclude dupes.
                Archetype ityparch = new Archetype(obj);
                AddArchetype(ityparch);
                // The same object is passed as both parent and start object, so its whole child
                // tree is searched for 2dfx extensions.
                ProcessSceneExtensions(obj, ityparch, obj);
            }
            else if (obj.IsMilo())
            {
                // With no interior map, the milo archetype goes straight into Container, bypassing
                // AddArchetype's routing. Its children still go through AddArchetype.
                if (null == InteriorContainerMap)
                {
                    Container.AddArchetype(new Archetype(obj));
                    foreach (TargetObjectDef child in obj.Children)
                        ProcessSceneObject(child);
                }
                else
                {
                    String interiorBaseName = this.InteriorNameMap.GetContainerNameFromObject(obj); // Interior name e.g. "vb_18_casino_carpark1".
                    // Dictionary.Add throws if two milos give the same container name, so each
                    // interior name must be unique within one run.
                    InteriorContainerMap.Add(interiorBaseName, CreateITYPContainer());
                    ITYPContainer mapContainer = InteriorContainerMap[interiorBaseName];
                    mapContainer.AddArchetype(new Archetype(obj));

                    // Pointing CurrentInteriorITYPContainer at the new container makes
                    // AddArchetype send the children's non-permanent archetypes there.
                    CurrentInteriorITYPContainer = InteriorContainerMap[interiorBaseName];
                    foreach (TargetObjectDef child in obj.Children)
                        ProcessSceneObject(child);
                    // Cleared after the children, so objects processed later go back to the
                    // default container routing.
                    CurrentInteriorITYPContainer = null;
                }
            }
            else if (obj.IsMloPortal() || obj.IsMloRoom())
            {
                // Portals, rooms, containers and prop groups are passed through: only their
                // children can add archetypes.
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
            }
            else if (obj.IsContainer())
            {
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
            }
            else if (obj.IsPropGroup())
            {
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
            }
            else if (obj.IsIMAPGroupDummy())
            {
                // Ignore these.
            }
            else if (obj.IsDummy())
            {
                // A dummy's children are not visited, so anything grouped under it is skipped
                // along with it.
                Log.Log__Warning("Ignoring Dummy {0} as this is how 3dsmax represents Groups.", obj);
            }
            else if (obj.IsTimeCycleBox() || obj.IsTimeCycleSphere())
            {
                // Ignore these altogether
            }
            else if (obj.IsEditableSpline() || obj.IsText() || obj.IsLine())
            {
                // We ignore these
            }
            else if (obj.IsStreamingExtentsOverrideBox())
            {
                // We ignore these too, at least for ITYP export (post processing handles this)
            }
            else if (obj.IsPointHelper())
            {
                // We ignore these too
            }
            else if (obj.IsCableProxy())
            {
                // We ignore these too (so far as scene xml concerned)
            }
            else
            {
                // Unrecognised types are logged and their children are not visited.
                Log.Log__WarningCtx(obj.Name, "Ignoring {0} {1} as type not recognised by ITYP serialiser.", obj.Name, obj.Class);
            }
        }

        /// <summary>
        /// Process a scene object for extensions (2dfx objects).
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="archetype"></param>
        /// <param name="obj"></param>
        protected virtual void ProcessSceneExtensions(TargetObjectDef parent, Archetype archetype, TargetObjectDef obj)
        {
            // Ignore definitions that are flagged not to be exported.
            if (archetype.Object.DontExport() || archetype.Object.DontExportIDE() || SceneOverrideIntegrator.Instance.IsObjectMarkedForDeletion(archetype.Object))
                return;

            // Extensions attach to the archetype passed down from the top, however deep the 2dfx
            // object sits.
            if (obj.Is2dfx())
                archetype.AddExtension(new Extension(obj, parent));
            foreach (TargetObjectDef childObj in obj.Children)
                ProcessSceneExtensions(parent, archetype, childObj);

            // When a skeleton root is set, its children are searched too, so 2dfx objects under
            // the skeleton hierarchy are included.
            if (obj.SkeletonRootGuid != System.Guid.Empty)
            {
                foreach (TargetObjectDef childObj in obj.SkeletonRoot.Children)
                    ProcessSceneExtensions(parent, archetype, childObj);
            }
        }

        /// <summary>
        /// Add an Archetype definition to the relevant ITYPContainer
        /// </summary>
        /// <param name="archetype"></param>
        protected void AddArchetype(Archetype archetype)
        {
            // Routing order: the permanent flag wins if a PermanentContainer exists. Next comes
            // the current interior, then Container when there is no streamed container, and last
            // the stream mode.
            bool permanentArchetype = archetype.Object.GetAttribute(AttrNames.OBJ_PERMANENT_ARCHTYPE, AttrDefaults.OBJ_PERMANENT_ARCHTYPE);
            if (permanentArchetype && null != PermanentContainer)
            {
                PermanentContainer.AddArchetype(archetype);
            }
            else if (null != CurrentInteriorITYPContainer)
            {
                CurrentInteriorITYPContainer.AddArchetype(archetype);
            }
            else if (null == StreamedContainer)
            {
                Container.AddArchetype(archetype);
            }
            else
            {
                // Only Streamed archetypes go to StreamedContainer; every other stream mode stays
                // in Container.
                switch (archetype.StreamMode)
                {
                    case Archetype.StreamModeType.Streamed:
                        StreamedContainer.AddArchetype(archetype);
                        break;
                    default:
                        Container.AddArchetype(archetype);
                        break;
                }
            }
        }

        #endregion // Processing Object Instances
    }

} // LORVIVIO.SceneXml.MapExport.Framework namespace
