/*
 * Gathers the objects of one or more scenes into map-data containers and turns those containers
 * and their entities into XML elements. The constructor stores the scenes and calls Reset, which
 * creates an empty container for static entities, one for each streamed mode, and one for
 * occlusion. ProcessScenes sends every scene object through filters and then sorts each exported
 * object into a container by its stream mode. Once every entity exists, it links LOD parents and
 * children. Subclasses supply the Process, Serialise and WriteManifestData steps and build their
 * output with the AsFw helpers. BoundsXY and BoundsXYZ give the union of the entity extents across
 * every container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Metadata.Util;
using LORVIVIO.SceneXml.MapExport.Framework.Collections;
using LORVIVIO.SceneXml.MapExport.Occlusion;
using LORVIVIO.SceneXml.MapExport.Util;

namespace LORVIVIO.SceneXml.MapExport.Framework
{
    /// <summary>
    /// The container type must have a parameterless constructor because Reset creates every
    /// container with new ContainerClass().
    /// </summary>
    public abstract class SceneSerialiserIMAP<ContainerClass> : SceneSerialiserBase 
        where ContainerClass : IMAPContainer, new()
    {
        #region Protected Members

        /// <summary>
        /// Set once by the constructor from the imapStreamDir argument; Reset does not touch it.
        /// </summary>
        protected string IMAPStreamDirectory;

        /// <summary>
        /// Receives NotStreamed entities, and ProcessScenes uses it as the LOD-parent lookup for
        /// entities in all four scene-level containers.
        /// </summary>
        protected ContainerClass StaticContainer;
        /// <summary>
        /// Receives entities whose StreamMode is Streamed; ProcessScenes resolves their LOD parents
        /// against StaticContainer.
        /// </summary>
        protected ContainerClass SceneStreamedContainer;
        /// <summary>
        /// Receives entities whose StreamMode is StreamedLong.
        /// </summary>
        protected ContainerClass SceneStreamedLongContainer;
        /// <summary>
        /// Receives entities whose StreamMode is StreamedCritical.
        /// </summary>
        protected ContainerClass SceneStreamedCriticalContainer;
        /// <summary>
        /// Reset leaves these three lists empty and nothing in this class adds to them, yet every
        /// entry they hold counts toward BoundsXY and BoundsXYZ.
        /// </summary>
        protected List<ContainerClass> StreamedContainers;
        protected List<ContainerClass> StreamedLongContainers;
        protected List<ContainerClass> StreamedCriticalContainers;

        /// <summary>
        /// Holds occlusion box and mesh placeholders plus the streaming-extents override box found
        /// while processing objects.
        /// </summary>
        protected Container OcclusionContainer;
        /// <summary>
        /// Reset replaces it with a fresh empty container like the others.
        /// </summary>
        protected ContainerClass InstanceMapDataContainer;
        protected InteriorContainerNameMap InteriorNameMap;

        /// <summary>
        /// Stored from the constructor argument as given.
        /// </summary>
        protected string[] NonSerialisedTimeCycleTypes;
        #endregion // Protected Members

        #region Protected Members for Datasplitting

        /// <summary>
        /// When non-empty, AsFwMapData can write this name (with the map prefix added if required)
        /// as the parent of containers whose entities hang off a container LOD reference.
        /// </summary>
        protected string lodContainerName_;
        #endregion // Protected Members for Datasplitting

        #region Properties

        /// <summary>
        /// IsExcluded reads every scene's exclusion list, so the scenes set here decide which
        /// objects are skipped.
        /// </summary>
        public Scene[] Scenes
        {
            get;
            protected set;
        }

        /// <summary>
        /// Empty boxes are skipped here, as in BoundsXYZ, so their min and max corners are not
        /// passed to Expand.
        /// </summary>
        public BoundingBox2f BoundsXY
        {
            get
            {
                // All seven container fields must be non-null when this runs; Reset guarantees
                // that from construction onward.
                List<BoundingBox3f> boundingBoxes = new List<BoundingBox3f>();

                boundingBoxes.Add(this.StaticContainer.EntityBoundingBox);
                boundingBoxes.Add(this.SceneStreamedContainer.EntityBoundingBox);
                boundingBoxes.Add(this.SceneStreamedLongContainer.EntityBoundingBox);
                boundingBoxes.Add(this.SceneStreamedCriticalContainer.EntityBoundingBox);
                boundingBoxes.AddRange(this.StreamedContainers.Select(container => container.EntityBoundingBox));
                boundingBoxes.AddRange(this.StreamedLongContainers.Select(container => container.EntityBoundingBox));
                boundingBoxes.AddRange(this.StreamedCriticalContainers.Select(container => container.EntityBoundingBox));

                // Empty boxes are skipped, so if every box is empty the default BoundingBox2f
                // comes back untouched. Example: (0,0,0)-(10,10,5) and (-5,2,1)-(3,20,9) give the
                // XY box (-5,0)-(10,20), and the Z values are dropped.
                BoundingBox2f bb2f = new BoundingBox2f();
                foreach (BoundingBox3f bb in boundingBoxes)
                {
                    if (bb.IsEmpty)
                        continue;
                    bb2f.Expand(new Vector2f(bb.Min.X, bb.Min.Y));
                    bb2f.Expand(new Vector2f(bb.Max.X, bb.Max.Y));
                }
                return bb2f;
            }
        }

        public BoundingBox3f BoundsXYZ
        {
            get
            {
                // Uses the same box list and order as BoundsXY but keeps Z, expanding by whole
                // boxes rather than by corner points.
                BoundingBox3f bb3f = new BoundingBox3f();
                List<BoundingBox3f> boundingBoxes = new List<BoundingBox3f>();

                boundingBoxes.Add(this.StaticContainer.EntityBoundingBox);
                boundingBoxes.Add(this.SceneStreamedContainer.EntityBoundingBox);
                boundingBoxes.Add(this.SceneStreamedLongContainer.EntityBoundingBox);
                boundingBoxes.Add(this.SceneStreamedCriticalContainer.EntityBoundingBox);
                boundingBoxes.AddRange(this.StreamedContainers.Select(container => container.EntityBoundingBox));
                boundingBoxes.AddRange(this.StreamedLongContainers.Select(container => container.EntityBoundingBox));
                boundingBoxes.AddRange(this.StreamedCriticalContainers.Select(container => container.EntityBoundingBox));


                foreach (BoundingBox3f bb in boundingBoxes)
                {
                    if (!bb.IsEmpty)
                    {
                        bb3f.Expand(bb);
                    }
                }
                return bb3f;
            }
        }

        #endregion

        #region IMAP Serialisation functions

        /// <summary>
        /// Builds the header of one map-data element: name, optional parent, flags, physics
        /// dictionaries, extents, an empty entities element and any occlusion models. No entity
        /// items are written here.
        /// </summary>
        protected XElement AsFwMapData(String name, IMAPContainer container)
        {
            XElement xmlMapData = new XElement(name);
            Xml.CreateElementWithText(xmlMapData, "name", container.Name);

            // True when any entity's LOD parent is a container LOD reference object; the chained
            // null checks short-circuit, so entities without an object, LOD or parent count as
            // false.
            bool anyonLODMapData = container.Entities.Any(e => e.Object != null && e.Object.LOD != null && e.Object.LOD.Parent != null && e.Object.LOD.Parent.IsContainerLODRefObject());
            // Parent choice in order of precedence: an explicit override string, then the
            // container's own Parent unless it points to itself, then the LOD container name under
            // the conditions below; otherwise no parent element is written.
            if (!String.IsNullOrEmpty(container.ParentImapOverride))
            {
                Xml.CreateElementWithText(xmlMapData, "parent", container.ParentImapOverride);
            }
            else if (null != container.Parent && container.Parent != container)
            {
                Xml.CreateElementWithText(xmlMapData, "parent", container.Parent.Name);
            }
            else if (!String.IsNullOrEmpty(this.lodContainerName_))
            {
                // this has received its LOD Map Data, so regardless of its content we
                // need to set its parent accordingly
                if (container == StaticContainer && anyonLODMapData
                    || (container.Flags.HasFlag(IMAP_eFlags.F_MANUAL_STREAM_ONLY) && anyonLODMapData))
                {
                    String lodMapDataParentName = MapAsset.AppendMapPrefixIfRequired(this.Project, this.lodContainerName_);
                    Xml.CreateElementWithText(xmlMapData, "parent", lodMapDataParentName);
                }
            }
            // Flags and content flags are cast to uint and written as plain decimal values.
            Xml.CreateElementWithValueAttribute(xmlMapData, "flags", ((uint)container.Flags).ToString("d"));
            Xml.CreateElementWithValueAttribute(xmlMapData, "contentFlags", ((uint)container.ContentFlags).ToString("d"));

            // The physicsDictionaries element is always added, even when the container lists none.
            XElement xmlPhysicsDict = new XElement("physicsDictionaries");
            foreach (String physicsDictionary in container.PhysicsDictionaries)
            {
                Xml.CreateElementWithText(xmlPhysicsDict, "Item", physicsDictionary);
            }
            xmlMapData.Add(xmlPhysicsDict);

            // Extents are written only for non-empty boxes, Max before Min, for both the entity
            // and streaming boxes.
            if (!container.EntityBoundingBox.IsEmpty)
            {
                Xml.CreateElementWithVectorAttributes(xmlMapData, "entitiesExtentsMax", container.EntityBoundingBox.Max);
                Xml.CreateElementWithVectorAttributes(xmlMapData, "entitiesExtentsMin", container.EntityBoundingBox.Min);
            }

            if (!container.StreamingBoundingBox.IsEmpty)
            {
                Xml.CreateElementWithVectorAttributes(xmlMapData, "streamingExtentsMax", container.StreamingBoundingBox.Max);
                Xml.CreateElementWithVectorAttributes(xmlMapData, "streamingExtentsMin", container.StreamingBoundingBox.Min);
            }

            XElement xmlEntities = new XElement("entities");
            xmlMapData.Add(xmlEntities);

            // Occlusion models are appended after the entities element, into the same map-data
            // element.
            if (null != container.OcclusionNode)
                container.OcclusionNode.AddOcclusionModelsToXmlDocument(xmlMapData);

            return xmlMapData;
        }

        /// <summary>
        /// Writes one fwEntityDef item with position and rotation relative to parent; with no
        /// parent the inverse is identity, so world values are written. entityIndex of -1 means no
        /// index comment.
        /// </summary>
        protected virtual XElement AsFwEntityDef(Entity entity, Entity parent = null, int entityIndex = -1)
        {
            Matrix34f parentInvTransform = Matrix34f.Identity;
            if (parent != null)
                parentInvTransform = parent.Object.NodeTransform.Inverse();

            // The world translation is carried into the parent's space by the parent's inverse
            // transform. The rotation below is taken from the product of that inverse with the
            // full node transform.
            Vector3f localPosition = parentInvTransform * entity.Object.NodeTransform.Translation;
            Quaternionf localRotation = new Quaternionf(parentInvTransform * entity.Object.NodeTransform);
            Vector3f localScale = entity.Object.NodeScale;

            // An override's translation and rotation are both made relative to the parent. Scale
            // also comes from the override rather than from the node.
            if (entity.WorldTransformOverride != null)
            {
                localPosition = parentInvTransform * entity.WorldTransformOverride.Translation;
                localRotation = new Quaternionf(parentInvTransform * entity.WorldTransformOverride);
                localScale = entity.ScaleOverride;
            }

            // The inversion runs after any override, so MiloTri objects have their rotation
            // inverted in both cases.
            if (entity.Object.IsMiloTri())
            {
                localRotation.Invert();
            }

            XElement xmlEntity = Xml.CreateElementWithAttribute(null, "Item", "type", "::rage::fwEntityDef");

            // The index is written as an XML comment, not as an element, so it does not add to the
            // entity's data.
            if (entityIndex != -1)
                Xml.CreateComment(xmlEntity, String.Format("<entityIndex>{0}</entityIndex>", entityIndex));

            Xml.CreateElementWithText(xmlEntity, "archetypeName", entity.Name);
            Xml.CreateElementWithValueAttribute(xmlEntity, "flags", ((uint)EntityDefFlags.Get(entity)).ToString("d"));
            Xml.CreateElementWithValueAttribute(xmlEntity, "guid", entity.Hash);
            Xml.CreateElementWithVectorAttributes(xmlEntity, "position", localPosition);
            Xml.CreateElementWithVectorAttributes(xmlEntity, "rotation", localRotation);
            // Only the X component of the scale is written for scaleXY; the Y component is not
            // output.
            Xml.CreateElementWithValueAttribute(xmlEntity, "scaleXY", localScale.X);
            Xml.CreateElementWithValueAttribute(xmlEntity, "scaleZ", localScale.Z);

            fwEntityDef_ePriorityLevel priority = PriorityLevel.Get(entity);
            xmlEntity.Add(PriorityLevel.AsXml(priority));

            // This branch dereferences entity.Object.LOD.Parent, and in the first case
            // entity.Parent too, so both must be set whenever LODParentIndex is not -1.
            if (entity.LODParentIndex != -1)
            {
                if (!entity.Object.LOD.Parent.IsContainerLODRefObject())
                    Xml.CreateComment(xmlEntity, String.Format("ParentObject set to {0}", entity.Parent.Object.Name));
                else
                    Xml.CreateComment(xmlEntity, String.Format("ParentObject set to {0} in LOD container", entity.Object.LOD.Parent.RefName));
            }
            // parentIndex is always written, as -1 when the entity has no LOD parent.
            Xml.CreateElementWithValueAttribute(xmlEntity, "parentIndex", entity.LODParentIndex);
            // Ref and XRef objects write their own distance only when it is per-instance or the
            // referenced object is an anim proxy; otherwise they write -1. Instanced objects
            // always write their own distance.
            if (entity.Object.IsRefObject() || entity.Object.IsXRef())
            {
                bool isAnimProxy = (entity.Object.RefObject != null && entity.Object.RefObject.IsAnimProxy());
                if (entity.InstanceLODDistance || isAnimProxy)
                    Xml.CreateElementWithValueAttribute(xmlEntity, "lodDist", entity.LODDistance);
                else
                    Xml.CreateElementWithValueAttribute(xmlEntity, "lodDist", -1.0f);
            }
            else if (entity.IsInstancedObject)
            {
                Xml.CreateElementWithValueAttribute(xmlEntity, "lodDist", entity.LODDistance);
            }
            else
            {
                if (entity.Object.HasDrawableLODParent())
                {
                    // Find the first LOD parent that has a drawable
                    ObjectDef parentWithDrawable = entity.Object;
                    // The loop stops at the last object in the drawable LOD chain. For A -> B -> C
                    // where C has no drawable LOD parent, lodDist comes from C.GetLODDistance().
                    while (parentWithDrawable.HasDrawableLODParent())
                        parentWithDrawable = parentWithDrawable.DrawableLOD.Parent;

                    Xml.CreateElementWithValueAttribute(xmlEntity, "lodDist", parentWithDrawable.GetLODDistance());
                }
                else
                {
                    Xml.CreateElementWithValueAttribute(xmlEntity, "lodDist", entity.LODDistance);
                }
                // childLodDist appears only for objects that are neither refs nor instanced, and
                // only when the value is positive.
                if (entity.ChildLODDistance > 0.0f)
                    Xml.CreateElementWithValueAttribute(xmlEntity, "childLodDist", entity.ChildLODDistance);
            }

            fwEntityDef_eLodTypes lodLevel = LodLevel.Get(entity);
            xmlEntity.Add(LodLevel.AsXml(lodLevel));

            // numChildren counts LOD children not flagged DontExportIPL. An object with no LOD
            // children at SLOD2 depth takes its count from InterContainerLODManager, and any other
            // case writes 0.
            int numLODChildren = 0;
            if (entity.Object.HasLODChildren())
                numLODChildren = entity.Object.LOD.Children.Where(child => !child.DontExportIPL()).Count();
            else if (lodLevel == fwEntityDef_eLodTypes.LODTYPES_DEPTH_SLOD2)
                numLODChildren = InterContainerLODManager.Instance.GetSLOD2ObjectChildCount(entity.Object);

            Xml.CreateElementWithValueAttribute(xmlEntity, "numChildren", numLODChildren);

            return xmlEntity;
        }

        /// <summary>
        /// Writes the same name and parentIndex pair as the XElement overload below, but through an
        /// XmlDocument that must own the new element.
        /// </summary>
        protected virtual XmlElement AsFwContainerLodDef(XmlDocument doc, ContainerLod clod)
        {
            XmlElement xmlEntity = doc.CreateElement("Item");
            Xml.CreateElementWithText(doc, xmlEntity, "name", clod.Name);
            Xml.CreateElementWithValueAttribute(doc, xmlEntity, "parentIndex", clod.Index);

            return xmlEntity;
        }

        protected virtual XElement AsFwContainerLodDef(ContainerLod clod)
        {
            XElement xmlEntity = new XElement("Item");
            Xml.CreateElementWithText(xmlEntity, "name", clod.Name);
            Xml.CreateElementWithValueAttribute(xmlEntity, "parentIndex", clod.Index);

            return xmlEntity;
        }

        /// <summary>
        /// The item's name is the parent object's name, so extension is expected to have a Parent.
        /// </summary>
        protected XmlElement AsFwExtensionDef(XmlDocument doc, Extension extension)
        {
            XmlElement item = Xml.CreateElementWithAttribute(doc, null, "Item", "type", "::rage::fwExtensionDef");
            Xml.CreateElementWithText(doc, item, "name", extension.Parent.GetObjectName());
            return item;
        }

        protected XElement AsFwExtensionDef(Extension extension)
        {
            XElement item = Xml.CreateElementWithAttribute(null, "Item", "type", "::rage::fwExtensionDef");
            Xml.CreateElementWithText(item, "name", extension.Parent.GetObjectName());
            return item;
        }

        /// <summary>
        /// Returns null for anything other than a collision capsule or plane, so callers must check
        /// the result before adding it.
        /// </summary>
        protected XElement AsFwClothBoundsExtensionDef(Extension extension)
        {
            if (!extension.Object.IsMaxClass(ClassConsts.MAX_COLLISION_CAPSULE) && !extension.Object.IsMaxClass(ClassConsts.MAX_COLLISION_PLANE))
                return null;

            // The rotation comes from the transposed node transform, while the position is read
            // from the D row of the untransposed transform.
            Matrix34f mat = extension.Object.NodeTransform.Transpose();

            XElement item = new XElement("Item");
            Xml.CreateElementWithText(item, "OwnerName", extension.Parent.Name);

            Quaternionf q = new Quaternionf(mat);
            Xml.CreateElementWithVectorAttributes(item, "Rotation", q);

            Xml.CreateElementWithVectorAttributes(item, "Position", extension.Object.NodeTransform.D);

            if (extension.Object.IsMaxClass(ClassConsts.MAX_COLLISION_PLANE))
            {
                // Get user defined normal
                // 0 = Z, 1 = Y, 2 = X
                Vector3f normal = new Vector3f(0.0f, 0.0f, 1.0f);
                // A missing Orientation parameter defaults to 0, and any value other than 1 or 2
                // also leaves the Z normal.
                int orientation = extension.Object.GetParameter<int>("Orientation", 0);
                switch (orientation)
                {
                    case 1:
                        normal = new Vector3f(0.0f, 1.0f, 0.0f);
                        break;
                    case 2:
                        normal = new Vector3f(1.0f, 0.0f, 0.0f);
                        break;
                    case 0:
                    default:
                        break;
                }

                // The chosen axis is passed through a matrix built from the same quaternion
                // written as Rotation, then normalised before output.
                Matrix34f rotn = new Matrix34f(q);
                
                rotn.Transform(normal);
                normal.Normalise();

                Xml.CreateElementWithVectorAttributes(item, "Normal", normal);
            }
            else
            {
                // Capsules get an all-zero normal.
                Xml.CreateElementWithVectorAttributes(item, "Normal", new Vector3f(0.0f, 0.0f, 0.0f));
            }

            // Radius and length come from the object's parameters and default to 0. Half height,
            // half width and flags are always written as 0.
            Xml.CreateElementWithValueAttribute(item, "CapsuleRadius", extension.Object.GetParameter<float>("radius", 0.0f));
            Xml.CreateElementWithValueAttribute(item, "CapsuleLen", extension.Object.GetParameter<float>("length", 0.0f));
            Xml.CreateElementWithValueAttribute(item, "CapsuleHalfHeight", 0.0f);
            Xml.CreateElementWithValueAttribute(item, "CapsuleHalfWidth", 0.0f);
            Xml.CreateElementWithValueAttribute(item, "Flags", 0);

            return item;
        }
        #endregion // IMAP Serialisation functions

        #region Constructor(s)
        /// <summary>
        /// imapStreamDir must not be null, because Clone is called on it. Reset runs last, so every
        /// container exists before any method or property is used.
        /// </summary>
        public SceneSerialiserIMAP(IBranch branch, Scene[] scenes, String imapStreamDir, String builddir, InteriorContainerNameMap interiorNameMap, String[] nonSerialisedTimeCycleTypes)
            : base(branch)
        {
            this.Scenes = scenes;
            this.IMAPStreamDirectory = imapStreamDir.Clone() as String;
            this.InteriorNameMap = interiorNameMap;
            this.NonSerialisedTimeCycleTypes = nonSerialisedTimeCycleTypes;
            Reset();
        }
        #endregion // Constructor(s)

        #region Controller Methods

        /// <summary>
        /// Subclasses define these three steps; this class supplies only the shared state, the
        /// filters and the XML builders.
        /// </summary>
        public abstract bool Process(String pathname);

        public abstract bool Serialise(String pathname);

        public abstract bool WriteManifestData(XDocument xmlDoc, IEnumerable<ManifestDependency> manifestDependencies);
        #endregion // Controller Methods

        #region Serialisation Methods

        /// <summary>
        /// Replaces every container and list with new empty ones. Scenes, InteriorNameMap,
        /// NonSerialisedTimeCycleTypes and lodContainerName_ are left as they are.
        /// </summary>
        protected virtual void Reset()
        {
            this.StaticContainer = new ContainerClass();
            this.SceneStreamedContainer = new ContainerClass();
            this.SceneStreamedLongContainer = new ContainerClass();
            this.SceneStreamedCriticalContainer = new ContainerClass();
            this.StreamedContainers = new List<ContainerClass>();
            this.StreamedLongContainers = new List<ContainerClass>();
            this.StreamedCriticalContainers = new List<ContainerClass>();

            this.OcclusionContainer = new Container();
            this.InstanceMapDataContainer = new ContainerClass();
        }

        /// <summary>
        /// Every scene is processed before any linking, so every entity exists in its container
        /// when the parent and child lookups run.
        /// </summary>
        protected virtual void ProcessScenes(IEnumerable<Scene> scenes)
        {
            foreach (Scene scene in scenes)
            {
                ProcessScene(scene);
            }

            foreach (Entity e in this.SceneStreamedContainer.Entities)
            {
                // SetParentEntity looks in StaticContainer, or in its Parent if it has one, so a
                // streamed entity's LOD parent is found only when that parent is static.
                SetParentEntity(e, this.StaticContainer);
            }

            foreach (Entity e in this.SceneStreamedLongContainer.Entities)
            {
                SetParentEntity(e, this.StaticContainer);
            }

            foreach (Entity e in this.SceneStreamedCriticalContainer.Entities)
            {
                SetParentEntity(e, this.StaticContainer);
            }

            // Static entities also gather LOD children. The containers are searched in the order
            // static, streamed, long, critical, and the first match wins.
            foreach (Entity e in this.StaticContainer.Entities)
            {
                SetParentEntity(e, this.StaticContainer);
                SetChildEntities(
                    e, 
                    this.StaticContainer, 
                    this.SceneStreamedContainer, 
                    this.SceneStreamedLongContainer, 
                    this.SceneStreamedCriticalContainer);
            }
        }

        protected virtual void ProcessScene(Scene scene)
        {
            foreach (TargetObjectDef o in scene.Objects)
            {
                this.ProcessObject(o);
            }
        }

        protected virtual void ProcessObject(TargetObjectDef o)
        {
            // Objects that are not exported, not exported to IPL, or marked for deletion by scene
            // overrides are dropped before any other check.
            if (o.DontExport() || o.DontExportIPL() || SceneOverrideIntegrator.Instance.IsObjectMarkedForDeletion(o))
            {
                return;
            }

            // Objects with drawable LOD children, a render-sim parent or a shadow-mesh link are
            // never added as entities through this path.
            if (o.HasDrawableLODChildren())
            {
                return;
            }

            if (o.HasRenderSimParent())
            {
                return;
            }

            if (o.HasShadowMeshLink())
            {
                return;
            }

            ProcessSceneObject(o);
        }

        protected virtual void ProcessSceneObject(TargetObjectDef o)
        {
            // The same export and deletion checks are repeated here because container children
            // reach this method directly through recursion, without passing ProcessObject.
            if (o.DontExport() || o.DontExportIPL() || SceneOverrideIntegrator.Instance.IsObjectMarkedForDeletion(o))
            {
                return;
            }

            // Exclusion is checked by attribute GUID against every scene, not only the scene being
            // processed.
            if (this.IsExcluded(o))
            {
                return;
            }

            if (o.IsContainer())
            {
                // Children of a container pass only the checks in this method, not the
                // drawable-LOD, render-sim or shadow-mesh checks in ProcessObject.
                foreach (TargetObjectDef tobj in o.Children)
                {
                    ProcessSceneObject(tobj);
                }                
            }
            else if (o.IsOcclusion())
            {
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
            }
            else if (o.IsStreamingExtentsOverrideBox())
            {
                // Each override box replaces the previous one, so the last one processed wins.
                this.OcclusionContainer.StreamingExtentsOverride = o.WorldBoundingBox;
            }
            else if (o.IsObject())
            {
                Entity entity = new Entity(o);
                // The entity's stream mode picks its container. An unknown mode logs an error and
                // the entity is not added anywhere.
                switch (entity.StreamMode)
                {
                    case Entity.StreamModeType.Streamed:
                        this.SceneStreamedContainer.AddEntity(entity);
                        break;
                    case Entity.StreamModeType.StreamedLong:
                        this.SceneStreamedLongContainer.AddEntity(entity);
                        break;
                    case Entity.StreamModeType.StreamedCritical:
                        this.SceneStreamedCriticalContainer.AddEntity(entity);
                        break;
                    case Entity.StreamModeType.NotStreamed:
                        this.StaticContainer.AddEntity(entity);
                        break;
                    default:
                        String reason = string.Format("Internal error: invalid streaming mode for {0}.", entity.Object.Name);
                        Log.Log__ErrorCtx(o.Name, reason);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds one instanced prop item whose InstMat holds a 3x4 matrix as 12 tab-separated
        /// numbers: the X components of rows A, B, C, D, then their Y components, then their Z
        /// components.
        /// </summary>
        protected virtual XElement AsFwInstancedPropEntityDef(InstancedPropEntity entity)
        {
            XElement xmlItem = new XElement("Item");

            XElement xmlInstMat = new XElement("InstMat");
            XAttribute contentAttr = new XAttribute("content", "vector4_array");
            xmlInstMat.Add(contentAttr);
            xmlItem.Add(xmlInstMat);

            Matrix34f ltw = new Matrix34f();
            ltw.Translation = entity.Position;
            Matrix34f rot = new Matrix34f(entity.Rotation);
            // The translation is set first and then combined with the rotation matrix, and scale
            // is applied last.
            ltw *= rot;

            ltw.Scale(entity.ScaleXY, entity.ScaleXY, entity.ScaleZ);

            string matString = string.Format("{0}\t{1}\t{2}\t{3}\t", ltw.A.X, ltw.B.X, ltw.C.X, ltw.D.X);
            matString += string.Format("{0}\t{1}\t{2}\t{3}\t", ltw.A.Y, ltw.B.Y, ltw.C.Y, ltw.D.Y);
            matString += string.Format("{0}\t{1}\t{2}\t{3}", ltw.A.Z, ltw.B.Z, ltw.C.Z, ltw.D.Z);

            XText text = new XText(matString);
            xmlInstMat.Add(text);

            // Tint is always written from a default-constructed Vector3f, not from any field of
            // the entity.
            Vector3f aoColour = new Vector3f();

            // Index is written only when it is not -1; both scale values are always written.
            if (entity.Index != -1)
            {
                Xml.CreateElementWithValueAttribute(xmlItem, "Index", entity.Index);
            }
            Xml.CreateElementWithValueAttribute(xmlItem, "ScaleXY", entity.ScaleXY);
            Xml.CreateElementWithValueAttribute(xmlItem, "ScaleZ", entity.ScaleZ);
            Xml.CreateColor32Element(xmlItem, "Tint", aoColour, true);

            return xmlItem;
        }

        /// <summary>
        /// Builds one instanced grass item: compressed position, ground normal X and Y as bytes,
        /// tint colour, scale and AO.
        /// </summary>
        protected virtual XElement AsFwInstancedGrassEntityDef(InstancedGrassEntity entity, BoundingBox3f boundingBox)
        {
            XElement xmlItem = new XElement("Item");

            Matrix34f ltw = new Matrix34f();
            ltw.Translation = entity.Position;
            Matrix34f rot = new Matrix34f(entity.Rotation);
            ltw *= rot;

            ltw.Scale(entity.ScaleXY, entity.ScaleXY, entity.ScaleZ);

            XElement xmlPos = new XElement("Position");
            XAttribute contentAttr = new XAttribute("content", "short_array");
            xmlPos.Add(contentAttr);

            // Position uses the entity's precompressed coordinates, written as three tab-separated
            // integers.
            UInt32 x = entity.CompressedX;
            UInt32 y = entity.CompressedY;
            UInt32 z = entity.CompressedZ;
            // Maps each normal component from [-1,1] to [0,255]: 1 gives 255, -1 gives 0, and 0
            // gives 127.5, which the int cast below truncates to 127.
            Vector3f normalv = ((entity.GroundNormal + new Vector3f(1f, 1f, 1f)) / 2f) * 255.0f;

            string matString = string.Format("{0}\t{1}\t{2}", x, y, z);
            XText text = new XText(matString);
            xmlPos.Add(text);
            xmlItem.Add(xmlPos);

            // Convert.ToByte throws OverflowException for values outside 0..255, so normal
            // components outside [-1,1] stop serialisation.
            int normalx = Convert.ToByte((int)normalv.X);
            Xml.CreateElementWithValueAttribute(xmlItem, "NormalX", normalx);

            // Each tint channel is truncated to an integer and must fit in a byte, or
            // Convert.ToByte throws.
            UInt32 r = Convert.ToByte((uint)entity.TintColor.X);
            UInt32 g = Convert.ToByte((uint)entity.TintColor.Y);
            UInt32 b = Convert.ToByte((uint)entity.TintColor.Z);
            string tintColString = string.Format("{0}\t{1}\t{2}", r, g, b);

            XElement tintCol = new XElement("Color");
            XAttribute colContentAttr = new XAttribute("content", "char_array");
            tintCol.Add(colContentAttr);
            text = new XText(tintColString);
            tintCol.Add(text);

            xmlItem.Add(tintCol);

            int normaly = Convert.ToByte((int)normalv.Y);
            Xml.CreateElementWithValueAttribute(xmlItem, "NormalY", normaly);
            // Scale and Ao are truncated to integers; for example a ScaleXY of 1.7 is written as
            // 1.
            Xml.CreateElementWithValueAttribute(xmlItem, "Scale", (int)entity.ScaleXY);
            Xml.CreateElementWithValueAttribute(xmlItem, "Ao", (int)entity.AO);

            return xmlItem;
        }

        /// <summary>
        /// Does nothing when the object has no LOD parent. Otherwise it searches the container's
        /// Parent if one is set, else the container itself, and assigns the result even when it is
        /// null.
        /// </summary>
        protected void SetParentEntity(Entity e, IMAPContainer container)
        {
            if (!e.Object.HasLODParent())
            {
                return;
            }

            Entity parent = null;
            if (container.Parent == null)
            {
                parent = container.FindEntity(e.Object.LOD.Parent);
            }
            else
            {
                parent = container.Parent.FindEntity(e.Object.LOD.Parent);
            }

            e.Parent = parent;
        }

        /// <summary>
        /// Unlike SetParentEntity, this always searches the given container and ignores any Parent.
        /// </summary>
        protected void SetParentEntityFromContainer(Entity e, IMAPContainer container)
        {
            if (!e.Object.HasLODParent())
            {
                return;
            }

            Entity parent = container.FindEntity(e.Object.LOD.Parent);
            e.Parent = parent;
        }

        protected void SetChildEntities(Entity e, params IMAPContainer[] containers)
        {
            // Only HD, LOD, SLOD2 and SLOD4 entities collect children; SLOD1, SLOD3 and any other
            // level return with Children unchanged.
            switch (e.Object.LODLevel)
            {
                case ObjectDef.LodLevel.HD:
                    break;
                case ObjectDef.LodLevel.LOD:
                    break;
                case ObjectDef.LodLevel.SLOD1:
                    return;
                case ObjectDef.LodLevel.SLOD2:
                    break;
                case ObjectDef.LodLevel.SLOD3:
                    return;
                case ObjectDef.LodLevel.SLOD4:
                    break;
                default:
                    return;
            }

            foreach (TargetObjectDef child in e.Object.LOD.Children)
            {
                if (child.DontExport() || child.DontExportIPL())
                    continue;

                Entity childE = null;
                // Containers are searched in argument order, and the search stops at the first one
                // that holds the child.
                foreach (IMAPContainer container in containers)
                {
                    childE = container.FindEntity(child);
                    if (childE != null)
                    {
                        break;
                    }
                }

                bool isMilo = child.IsMilo();
                bool isRefMiloTri = (child.IsRefObject() && child.RefObject != null && child.RefObject.IsMiloTri());
                if (isMilo || isRefMiloTri)
                {
                    // skip, as milo tri's are appended to the end of the imaps array
                    // and in the mesh library so not needed here as they are 
                    // automatically handled by the imap/iytd files.
                }
                else
                {
                    // The warning does not stop the add, so a child that cannot be found is still
                    // appended as null to Children.
                    if (childE == null)
                    {
                        Log.Log__WarningCtx(child.Name, "Unable to lookup entity for '{0}' when building child entity container for '{1}'.  Other errors may follow.",
                            child.Name, e.Object.Name);
                    }
                    e.Children.Add(childE);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any scene's exclusion list holds the object's AttributeGuid, and
        /// false when no scene lists it or Scenes is empty.
        /// </summary>
        protected bool IsExcluded(TargetObjectDef o)
        {
            foreach (Scene scene in this.Scenes)
            {
                if (scene.ExcludedObjects.Contains(o.AttributeGuid))
                {
                    return (true);
                }
            }
            return (false);
        }
        #endregion // Serialisation Methods
    } // SceneSerialiserIMAP
}
