using System;
using System.Collections.Generic;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.SceneXml.MapExport.Framework;
using LORVIVIO.SceneXml.MapExport.Util;

namespace LORVIVIO.SceneXml.MapExport
{

    /// <summary>
    /// Represents a 'normal' SceneXml object (not a Lod, just a placement).
    /// </summary>
    public class Entity : ExtensionContainer, System.IComparable, System.IComparable<Entity>
    {
        #region Static Fields
        /// <summary>
        /// Streamed objects with LOD distance above this number will go into the streamed
        /// long object container, allowing us to have a streaming system that requests
        /// long LOD distance objects several smaller archive reads is faster than one
        /// larger archive read.
        /// </summary>
        private static readonly float LOD_DISTANCE_STREAMED_LONG = 150.0f;
        #endregion // Static Fields

        #region Supporting Enumerations
        /// <summary>
        /// Object instance streaming modes.
        /// </summary>
        public enum StreamModeType
        {
            /// <summary>
            /// DetermineStreamMode sets the mode: LOD levels get NotStreamed, HD or None objects
            /// get one of the three streamed modes, and any other level gets Unknown.
            /// </summary>
            Streamed,
            StreamedLong,
            StreamedCritical,
            NotStreamed,
            Unknown
        }
        #endregion // Supporting Enumerations

        #region Properties
        /// <summary>
        /// Flattened name for runtime.
        /// </summary>
        public string Name
        {
            get
            {
                // This reads Branch.Project before the null check on Branch below, so the getter
                // throws if Branch is null. That makes the check below always true whenever this
                // line succeeds.
                bool newDlcObject = (Branch.Project.ForceFlags.AllNewContent || this.Object.IsNewDLCObject());

                if (Branch != null)
                {
                    // A reference into the DLC project's own root gets the DLC prefix. A reference
                    // into the core root (matched with a trailing backslash) keeps its bare object
                    // name.
                    if (Branch.Project.IsDLC && Object.IsResolvedRefObject() &&
                        Object.RefFile.StartsWith(Branch.Project.RootDirectory, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // This object is from the current DLC project.
                        string prefix = MapAsset.GetMapProjectPrefix(Branch.Project);
                        return (String.Format("{0}{1}", prefix, Object.GetObjectName()));
                    }
                    else if (Branch.Project.IsDLC && Object.IsResolvedRefObject() &&
                        Object.RefFile.StartsWith((Branch.Project.Config.CoreProject.RootDirectory + "\\"), System.StringComparison.OrdinalIgnoreCase))
                    {
                        // This object is from the core project.
                        return (Object.GetObjectName());
                    }
                    else if (Branch.Project.IsDLC && (!Object.IsRefObject()) && newDlcObject)
                    {
                        // This is a new local object that has 'new content' set so is set
                        // to build from the DLC world.
                        string prefix = MapAsset.GetMapProjectPrefix(Branch.Project);
                        return (String.Format("{0}{1}", prefix, Object.GetObjectName()));
                    }
                }

                // Anything else is prefixed with the DLC project's prefix only when the object
                // counts as new DLC content, and otherwise with the core project's prefix.
                IProject project = ((Branch.Project.IsDLC) && (newDlcObject == true) ? Branch.Project : Branch.Project.Config.CoreProject);
                string projectPrefix = MapAsset.GetMapProjectPrefix(project);
                return (String.Format("{0}{1}", projectPrefix, Object.GetObjectName()));
            }
        }

        /// <summary>
        /// Associated streaming mode.
        /// </summary>
        public StreamModeType StreamMode { get; private set; }

        /// <summary>
        /// Scene object we are exporting for.
        /// </summary>
        public TargetObjectDef Object { get; private set; }

        /// <summary>
        /// Reference to our parent Entity (null if we're a top-level Entity).
        /// </summary>
        public Entity Parent { get; internal set; }

        /// <summary>
        /// Immediate children.
        /// </summary>
        public List<Entity> Children { get; set; }

        /// <summary>
        /// LOD distance for this Entity.
        /// </summary>
        public float LODDistance { get; set; }

        /// <summary>
        /// LOD distance for this Entity's children.
        /// </summary>
        public float ChildLODDistance { get; protected set; }

        /// <summary>
        /// If TRUE the LOD distance of the instance stored on the object overrides what is
        /// used in the IPL file.  The object def could have an LOD distance set but the object
        /// is a different type (e.g. graveyardset_b05 is an empty dummy that has an LOD distance
        /// of 500 and not using the importers LOD Distance Distribution Overrides).
        /// </summary>
        public bool InstanceLODDistance { get; protected set; }

        /// <summary>
        /// LOD parent index; -1 is none.
        /// </summary>
        public int LODParentIndex { get; set; }

        /// <summary>
        /// IPL file index.
        /// </summary>
        public uint FileIndex { get; internal set; }

        /// <summary>
        /// World-space bounding box.  Should we override this in LodEntity for the true
        /// children-encapsulating bounding box?
        /// </summary>
        public virtual LORVIVIO.Base.Math.BoundingBox3f WorldBoundingBox
        {
            get
            {
                return Object.WorldBoundingBox;
            }
        }

        /// <summary>
        /// If this is non-null then this used for the streaming extents instead of
        /// the one calculated during instance time (used by Common Land instances that
        /// have their streaming extents set to Useless after we specify an explicit
        /// value in --post-process-data).
        /// </summary>
        public LORVIVIO.Base.Math.BoundingBox3f StreamingExtentsOverride { get; set; }

        /// <summary>
        /// Per-IPL unique instance identifier (used for streaming manifests).  This
        /// is a CRC32-hash of the string GUID of the instance.
        /// </summary>
        public uint Hash { get; protected set; }

        /// <summary>
        /// World-transform override.  Used to split a milo instanced object into its
        /// polygon soup fragments, each of which are LOD siblings.
        /// </summary>
        public Matrix34f WorldTransformOverride { get; set; }

        /// <summary>
        /// Scale override (used for yet another unique milo export case where the objects
        /// inside of a milo have any scaling pulled up into the entity level but the milo
        /// definition still has the scale matrices (e.g. missiontrain_container)).
        /// </summary>
        public Vector3f ScaleOverride { get; set; }

        /// <summary>
        /// Value indicating whether this entity is marked as critical.
        /// </summary>
        public bool IsCritical { get; private set; }

        /// <summary>
        /// Value indicating whether this entity is marked as an instanced object.
        /// </summary>
        public bool IsInstancedObject { get; set; }

        /// <summary>
        /// Local map branch.
        /// </summary>
        public static LORVIVIO.Configuration.IBranch Branch { get; set; }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor, (from Position-based scene object (non-milo)).
        /// </summary>
        /// <param name="obj"> Position-based scene object to create instance for. </param>
        public Entity(TargetObjectDef obj)
            : base()
        {
            this.Object = obj;
            this.Init();
        }

        /// <summary>
        /// Constructor with parent pointer, (from Position-based scene object (non-milo)).
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="parent"></param>
        public Entity(TargetObjectDef obj, Entity parent)
            : base()
        {            
            this.Object = obj;
            this.Parent = parent;
            this.Init();
        }
        #endregion // Constructor(s)

        #region Static Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static int CompareEntities(Entity a, Entity b)
        {
            return a.CompareTo(b);
        }

        #endregion // Static Methods

        #region Controller Methods

        /// <summary>
        /// Get the streaming extents for this entity.
        /// </summary>
        /// <returns></returns>
        public LORVIVIO.Base.Math.BoundingBox3f GetStreamingExtents()
        {
            // An explicit override replaces the computed extents completely.
            if (null != this.StreamingExtentsOverride)
                return (this.StreamingExtentsOverride);
            
            LORVIVIO.Base.Math.BoundingBox3f extents = new LORVIVIO.Base.Math.BoundingBox3f();            

            float lodDistance = this.LODDistance;
            // Internal references take their LOD distance from the referenced object. If that
            // reference is missing, a radius of -1 produces an inverted box.
            if (this.Object.IsRefInternalObject() || this.Object.IsInternalRef())
            {
                if (null != this.Object.InternalRef)
                {
                    SceneOverrideIntegrator scnIntegrator = SceneOverrideIntegrator.Instance;
                    lodDistance = scnIntegrator.GetObjectLODDistance(this.Object.InternalRef);
                }
                else
                    lodDistance = -1.0f;
            }
            Vector3f lodDistVec = new Vector3f(lodDistance, lodDistance, lodDistance);

            // With a LOD parent, the box is centred on the parent and not on this object. For
            // example, a parent at (10,0,0) with a radius of 100 gives a box from (-90,-100,-100)
            // to (110,100,100).
            if (this.Object.HasLODParent())
            {
                // a dirty fix to get around a high priority bug without having to modify the LOD Parent call 
                // The issue is that it is returning referenced slod2's instead of the actually def so insted of having a wirte heacy function
                // i have just added in a bit of code to check if it's a inter container slod2 ref and if so then just gets the actual def instead
                TargetObjectDef parentLod = this.Object.LOD.Parent;
                // An inter-container SLOD2 reference is swapped for its source definition and uses
                // that definition's child LOD distance. If the source is not found, the box
                // centres on this object with its own distance.
                if (parentLod.IsContainerLODRefObject())
                {
                    parentLod = LORVIVIO.SceneXml.MapExport.Framework.InterContainerLODManager.Instance.GetSourceSLOD2ObjectDef(parentLod);
                    if (parentLod != null)
                    {
                        float lodDist = parentLod.GetAttribute(AttrNames.OBJ_CHILD_LOD_DISTANCE, AttrDefaults.OBJ_CHILD_LOD_DISTANCE);
                        lodDistVec = new Vector3f(lodDist, lodDist, lodDist);
                    }
                    else
                    {
                        parentLod = this.Object;
                    }
                }

                extents.Expand(parentLod.NodeTransform.Translation + lodDistVec);
                extents.Expand(parentLod.NodeTransform.Translation - lodDistVec);
            }
            else if (null == this.WorldTransformOverride)
            {
                extents.Expand(this.Object.NodeTransform.Translation + lodDistVec);
                extents.Expand(this.Object.NodeTransform.Translation - lodDistVec);
            }
            else
            {
                extents.Expand(this.WorldTransformOverride.Translation + lodDistVec);
                extents.Expand(this.WorldTransformOverride.Translation - lodDistVec);
            }
            return (extents);            
        }

        #endregion // Controller Methods

        #region Protected Methods

        /// <summary>
        /// Class initialisation.
        /// </summary>
        private void Init()
        {
            // Defaults are set before the LOD work below. The three Determine/Set calls at the end
            // depend on LODDistance and IsCritical being known first.
            this.Children = new List<Entity>();
            this.LODParentIndex = -1;
            this.InstanceLODDistance = false;
            this.ChildLODDistance = 0.0f;
            this.WorldTransformOverride = null;
            this.ScaleOverride = null;
            this.IsInstancedObject = false;

           if (this.Object.IsRefObject() || this.Object.IsXRef() ||
                this.Object.IsRefInternalObject() || this.Object.IsInternalRef())
            {
                // For references, the instance LOD distance attribute takes priority over the
                // referenced object's own distance. ChildLODDistance stays 0 on every reference
                // path.
                bool instanceLodDistance = Object.GetAttribute(AttrNames.OBJ_INSTANCE_LOD_DISTANCE, AttrDefaults.OBJ_INSTANCE_LOD_DISTANCE);
                if (instanceLodDistance)
                {
                    this.InstanceLODDistance = true;
                    SceneOverrideIntegrator scnIntegrator = SceneOverrideIntegrator.Instance;
                    this.LODDistance = scnIntegrator.GetObjectLODDistance(this.Object);
                }
                else if (this.Object.IsRefObject() || this.Object.IsXRef())
                {
                    if (null == Object.RefObject)
                    {
                        // An unresolved external reference only logs a warning and leaves
                        // LODDistance at its default.
                        Log.Log__WarningCtx(
                            this.Object.Name,
                            "[art] Entity {0} is unresolved external reference.  " +
                                "Has the prop {1} been deleted?  Could not find for LOD distance.",
                            this.Object.Name, this.Object.RefName);
                    }
                    else
                    {
                        SceneOverrideIntegrator scnIntegrator = SceneOverrideIntegrator.Instance;
                        LODDistance = scnIntegrator.GetObjectLODDistance(Object.RefObject);
                    }
                }
                else if (this.Object.IsRefInternalObject() || this.Object.IsInternalRef())
                {
                    LODDistance = -1.0f;
                }
            }
            else
            {
                SceneOverrideIntegrator scnIntegrator = SceneOverrideIntegrator.Instance;
                LODDistance = scnIntegrator.GetObjectLODDistance(this.Object);
                ChildLODDistance = scnIntegrator.GetObjectChildLODDistance(this.Object);
            }

            // DetermineIsCritical must run before DetermineStreamMode, which reads IsCritical.
            this.DetermineIsCritical();
            this.DetermineStreamMode();
            this.SetUniqueIdentifier();
        }

        /// <summary>
        /// 
        /// </summary>
        private void DetermineStreamMode()
        {
            switch (Object.LODLevel)
            {
                case ObjectDef.LodLevel.LOD:
                case ObjectDef.LodLevel.SLOD1:
                case ObjectDef.LodLevel.SLOD2:
                case ObjectDef.LodLevel.SLOD3:
                case ObjectDef.LodLevel.ORPHANHD:
                    StreamMode = StreamModeType.NotStreamed;
                    break;
                case ObjectDef.LodLevel.UNKNOWN:
                case ObjectDef.LodLevel.HD:
                    // Milo triangle objects are never streamed, whatever their LOD level.
                    if (!Object.IsMiloTri())
                    {
                        float maxDistance = LODDistance;
                        if (Object.HasLODParent())
                        {
                            float parentLodDistance = Object.LOD.Parent.GetAttribute(AttrNames.OBJ_CHILD_LOD_DISTANCE, AttrDefaults.OBJ_CHILD_LOD_DISTANCE);
                            // A parent child-LOD distance that is not the default overrides this
                            // entity's own distance for the long-stream test. For example, own 100
                            // and parent 200 gives StreamedLong, because 200 is greater than 150.
                            if (parentLodDistance != AttrDefaults.OBJ_CHILD_LOD_DISTANCE && parentLodDistance != maxDistance)
                                maxDistance = parentLodDistance;
                        }

                        // Critical takes priority over the long-distance rule. A distance of
                        // exactly 150 stays Streamed because the test is strictly greater than.
                        if (IsCritical)
                            StreamMode = StreamModeType.StreamedCritical;
                        else if (maxDistance > LOD_DISTANCE_STREAMED_LONG)
                            StreamMode = StreamModeType.StreamedLong;
                        else
                            StreamMode = StreamModeType.Streamed;
                    }
                    else
                    {
                        StreamMode = StreamModeType.NotStreamed;
                    }
                    break;
                default:
                    StreamMode = StreamModeType.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Calculate a unique identifier for runtime usage (streaming, manifest files).
        /// </summary>
        private void SetUniqueIdentifier()
        {
            UInt32 sid = this.Object.MyScene.Hash32;
            // The instance GUID string is hashed with the scene's hash as seed. The same GUID in
            // two scenes gives different hashes, which keeps the identifier unique per file.
            UInt32 hash = LORVIVIO.ManagedRage.StringHashUtil.atStringHash(this.Object.AttributeGuid.ToString(), sid);
            this.Hash = hash;
        }

        /// <summary>
        /// Object is critical if any of the LOD objects (parent too) are flagged critical
        /// (not the Refs for the objects).
        /// </summary>
        private void DetermineIsCritical()
        {
            this.IsCritical = false;

            // Consider the parent object and any siblings that have higher LOD values.
            List<TargetObjectDef> objects = new List<TargetObjectDef>();
            objects.Add(this.Object);
            if (this.Object.LOD != null && (this.Object.LOD.Siblings != null))
                objects.AddRange(this.Object.LOD.Siblings);

            foreach (TargetObjectDef obj in objects)
            {
                // A resolved reference is judged by the referenced object's critical flag. A plain
                // object is judged by its own flag. The first critical match stops the search.
                if (obj.IsRefObject() && (null != obj.RefObject))
                {
                    // Check the referenced objects { [XRef, InternalRef], MapUnique }.
                    if (obj.RefObject.GetAttribute(AttrNames.OBJ_CRITICAL, AttrDefaults.OBJ_CRITICAL))
                    {
                        this.IsCritical = true;
                        break;
                    }
                }
                if (obj.IsObject())
                {
                    // Check a map or interior object.
                    if (obj.GetAttribute(AttrNames.OBJ_CRITICAL, AttrDefaults.OBJ_CRITICAL))
                    {
                        this.IsCritical = true;
                        break;
                    }
                }
            }
        }
        #endregion // Protected Methods

        #region System.IComparable Interface Methods

        /// <summary>
        /// Comparison method; for use in lambda expressions.  See ExportData.CompareEntites(a, b).
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        int System.IComparable.CompareTo(object entity)
        {
            if (entity is Entity)
                return (this.CompareTo(entity as Entity));
            else
                throw new ArgumentException();
        }

        /// <summary>
        /// Comparison method; for use in lambda expressions.  See ExportData.CompareEntites(a, b).
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public int CompareTo(Entity entity)
        {
            // LOD parents sort after their children, and otherwise a higher LOD type sorts first.
            // Unrelated entities at the same level compare equal.
            if (TargetObjectDef.IsLODParentOf(this.Object, entity.Object))
                return (1);
            if (TargetObjectDef.IsLODChildOf(this.Object, entity.Object))
                return (-1);

            fwEntityDef_eLodTypes thisLevel = LORVIVIO.SceneXml.MapExport.Framework.LodLevel.Get(this);
            fwEntityDef_eLodTypes entityLevel = LORVIVIO.SceneXml.MapExport.Framework.LodLevel.Get(entity);
            if (thisLevel > entityLevel)
                return (-1);
            if (thisLevel < entityLevel)
                return (1);
            return (0);
        }
        #endregion // System.IComparable Interface Methods
    }

} // LORVIVIO.SceneXml.MapExport namespace
