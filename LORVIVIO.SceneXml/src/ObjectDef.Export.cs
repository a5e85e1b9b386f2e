/*
 * Reads each scene object's map export data and answers which kind of map object it is. Sets of
 * lower-case name constants hold the attribute classes, object classes, link channels and helper
 * classes that the predicates compare against. ParseExportData reads the node and object
 * transforms, parameter blocks and raw link entries from the object's XPath element. Link targets
 * are kept only as guids in m_pendingLinks until ResolveSceneLinks runs with the finished scene.
 * That second pass fills SceneLinks on both ends of each link and resolves internal references by
 * name, so link-based queries are only meaningful after it. SubObjectCollection wraps the child
 * array for lookup by class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// Attribute classes that map export tells apart (lower case, as stored by ObjectDef).
    /// </summary>
    public static class AttrClass
    {
        /// <summary>
        /// Compared ignoring case by IsAttributeClass, but Is2dfx's prefix test is case-sensitive,
        /// so stored attribute classes must be lower case for it to match.
        /// </summary>
        public static readonly String OBJECT = "gta object";
        public static readonly String MILO = "gta milo";
        public static readonly String MILOTRI = "gta milotri";
        public static readonly String MLOROOM = "gta mloroom";
        public static readonly String MLOPORTAL = "gta mloportal";
        public static readonly String COLLISION = "gta collision";
        public static readonly String BLOCK = "gta block";
        public static readonly String CARGEN = "gta cargen";
        public static readonly String OCCLUSION = "gta occlusion";
        public static readonly String ZONE = "gta zone";
        public static readonly String SLOWZONE = "gta slowzone";
        public static readonly String GARAGEAREA = "gta garagearea";
        public static readonly String PICKUP = "gta pickup";
        public static readonly String PATROLNODE = "gta patrolnode";
        public static readonly String PATROLLINK = "gta patrollink";
        public static readonly String VEHICLENODE = "gta vehiclenode";
        public static readonly String VEHICLELINK = "gta vehiclelink";
        public static readonly String TIMECYCLE = "gta timecycle";
        /// <summary>2dfx attribute classes start with this prefix (e.g. "gta 2dfx light").</summary>
        public static readonly String TWODFX_PREFIX = "gta 2dfx";
        public static readonly String TWODFX_LIGHT = "gta 2dfx light";
        public static readonly String TWODFX_PARTICLE = "gta 2dfx particle";
        public static readonly String TWODFX_SCRIPT = "gta 2dfx script";
        public static readonly String TWODFX_SPAWNPOINT = "gta 2dfx spawnpoint";
        public static readonly String TWODFX_LADDER = "gta 2dfx ladder";
        public static readonly String TWODFX_LADDER_FX = "gta 2dfx ladderfx";
        public static readonly String TWODFX_DOOR = "gta 2dfx door";
        public static readonly String TWODFX_WALK_DONT_WALK = "gta 2dfx walkdontwalk";
        public static readonly String TWODFX_SWAYABLE = "gta 2dfx swayable";
        public static readonly String TWODFX_SCROLLBAR = "gta 2dfx scrollbar";
        public static readonly String TWODFX_WIND_DISTURBANCE = "gta 2dfx winddisturbance";
        public static readonly String TWODFX_PROC_OBJECT = "gta 2dfx procobject";
        public static readonly String TWODFX_LIGHT_SHAFT = "gta 2dfx lightshaft";
        public static readonly String TWODFX_EXPRESSION = "gta 2dfx expression";
        public static readonly String TWODFX_EXPLOSION = "gta 2dfx explosion";
        public static readonly String TWODFX_DECAL = "gta 2dfx decal";
        public static readonly String TWODFX_BUOYANCY = "gta 2dfx buoyancy";
        public static readonly String TWODFX_AUDIO_EMITTER = "gta 2dfx audioemitter";
    }

    /// <summary>
    /// 3ds Max classes that map export tells apart (lower case, as stored by ObjectDef).
    /// </summary>
    public static class ClassConsts
    {
        /// <summary>
        /// Most predicates compare these with ==, which is ordinal and case-sensitive, so Class
        /// must be stored lower case. Only IsMaxClass ignores case.
        /// </summary>
        public static readonly String MAX_DUMMY = "dummy";
        public static readonly String MAX_GROUP = "group";
        public static readonly String MAX_TEXT = "text";
        public static readonly String MAX_LINE = "line";
        public static readonly String MAX_EDITABLE_SPLINE = "splineshape";
        public static readonly String MAX_POINT = "point";
        public static readonly String MAX_BOX = "box";
        public static readonly String MAX_EDITABLE_MESH = "editable_mesh";
        public static readonly String MAX_EDITABLE_POLY = "editable_poly";
        public static readonly String MAX_COLLISION_CAPSULE = "col_capsule";
        public static readonly String MAX_COLLISION_PLANE = "col_plane";
        public static readonly String PROPGROUP = "rspropgroup";
        public static readonly String ANIMPROXY = "rsanimproxy";
        public static readonly String CABLEPROXY = "rscableproxy";
        public static readonly String MILOASSOC = "rsmiloassoc";
        public static readonly String IMAPGROUP_DEFINITION = "rsimapgroupdefinition";
        public static readonly String IMAPGROUP_DUMMY = "rsimapgroupdummy";
        public static readonly String STREAMING_EXTENTS_OVERRIDE = "rsstreamingextentsoverridebox";
        public static readonly String TIMECYCLE_BOX = "gtatimecyclebox";
        public static readonly String TIMECYCLE_SPHERE = "gtatimecyclesphere";
    }

    /// <summary>
    /// Scene link channel names (the "channel" of a link element).
    /// </summary>
    public static class LinkChannel
    {
        /// <summary>
        /// Used as SceneLinks keys with the default case-sensitive comparer, so the "channel"
        /// attribute in the scene file must match these exactly.
        /// </summary>
        public static readonly String LinkChannelDrawableLod = "DrawableLod";
        public static readonly String LinkChannelSceneLod = "SceneLod";
        public static readonly String LinkChannelRenderSim = "RenderSim";
        public static readonly String LinkChannelShadowMesh = "ShadowMesh";
        public static readonly String Cloth_Collision = "ClothCollision";
        public static readonly String Cloth_Collision_Properties = "ClothCollisionProperties";
    }

    /// <summary>
    /// Sub-object keys (the 3ds Max class of a helper child) of compound 2dfx objects.
    /// </summary>
    public static class Subobjects
    {
        /// <summary>
        /// Looked up through the SubObjectCollection indexer, which compares classes ignoring case.
        /// </summary>
        public static readonly String TWODFX_LADDER_BOTTOM = "rsladderbottom";
        public static readonly String TWODFX_LADDER_TOP = "rsladdertop";
        public static readonly String TWODFX_LADDER_NORMAL = "rsladdernormal";
    }

    /// <summary>
    /// Map export data of an object: transforms, scene links, parameter blocks and the
    /// object kinds the map serialisers sort objects by.
    /// </summary>
    public partial class ObjectDef
    {
        #region Constants
        /// <summary>
        /// Attribute names as keys into the object's attributes; each read supplies its own default
        /// when the key is absent.
        /// </summary>
        private static readonly String ATTR_DONT_EXPORT_IDE = "dont export ide";
        private static readonly String ATTR_DONT_EXPORT_IPL = "dont export ipl";
        private static readonly String ATTR_DONT_EXPORT_LIGHT = "dont export light";
        private static readonly String ATTR_NEW_DLC = "new dlc";
        private static readonly String ATTR_ENTITY_SET = "entity set";
        private static readonly String ATTR_AUDIO_MATERIAL = "audio material";
        private static readonly String ATTR_IS_DYNAMIC = "is dynamic";
        private static readonly String ATTR_HAS_ANIM = "has anim";
        private static readonly String ATTR_IS_TIME_OBJECT = "is time object";
        private static readonly String ATTR_ACTIVE = "active";
        /// <summary>
        /// Read as an int with a default of 0 when the object has no such attribute.
        /// </summary>
        private static readonly String ATTR_ANIM_LENGTH = "anim length";
        #endregion // Constants

        #region Properties
        /// <summary>Node (pivot) transform in world space.</summary>
        public Matrix34f NodeTransform { get; set; }

        /// <summary>Object (geometry) transform in world space.</summary>
        public Matrix34f ObjectTransform { get; protected set; }

        /// <summary>Node scale.</summary>
        public Vector3f NodeScale { get; protected set; }

        /// <summary>
        /// Local bounding box moved into world space by the node transform, unless a world box
        /// has been set.
        /// </summary>
        public BoundingBox3f WorldBoundingBox
        {
            // Once set to a non-null box, the getter returns it unchanged and no longer derives
            // bounds from the local box.
            set { m_worldBoundingBox = value; }
            get
            {
                if (null != m_worldBoundingBox)
                    return (m_worldBoundingBox);
                BoundingBox3f box = new BoundingBox3f();
                // With no usable local box, the result is a zero-size box at the pivot rather than
                // an empty one.
                if (this.LocalBoundingBox == null || this.LocalBoundingBox.IsEmpty)
                {
                    box.Expand(this.NodeTransform.Translation);
                    return (box);
                }
                Vector3f min = this.LocalBoundingBox.Min;
                Vector3f max = this.LocalBoundingBox.Max;
                // All eight local corners are transformed and re-boxed, so rotation enlarges the
                // result. A local box of (−1,−1,−1)–(1,1,1) turned 45° about Z spans about ±1.414
                // in X and Y.
                for (int i = 0; i < 8; ++i)
                {
                    Vector3f corner = new Vector3f((i & 1) == 0 ? min.X : max.X,
                        (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);
                    box.Expand(this.NodeTransform * corner);
                }
                return (box);
            }
        }

        /// <summary>Parameter blocks, one dictionary per block (names lower case).</summary>
        public Dictionary<String, Object>[] ParamBlocks { get; private set; }

        /// <summary>Scene links by channel name.</summary>
        public Dictionary<String, sSceneLinkChannel> SceneLinks { get; private set; }

        /// <summary>Helper children, in order, also looked up by their 3ds Max class.</summary>
        public SubObjectCollection SubObjects { get; private set; }

        /// <summary>Guid of the skeleton root of a skinned object.</summary>
        public Guid SkeletonRootGuid { get { return (this.m_skeletonRootGuid); } }

        /// <summary>Skinned object bound to this skeleton root.</summary>
        public TargetObjectDef SkinObj { get; set; }

        /// <summary>Object an internal reference points at (resolved by name in the scene).</summary>
        public TargetObjectDef InternalRef { get; private set; }

        /// <summary>Drawable LOD link of the object.</summary>
        public sSceneLinkChannel DrawableLOD
        {
            // Never throws for a missing channel: GetLink returns an empty channel with a null
            // Parent.
            get { return (GetLink(LinkChannel.LinkChannelDrawableLod)); }
        }

        /// <summary>Animation length in frames.</summary>
        public int AnimLength
        {
            get { return (GetAttribute(ATTR_ANIM_LENGTH, 0)); }
        }

        /// <summary>
        /// Null until the setter is used; while null, WorldBoundingBox is computed on each read.
        /// </summary>
        private BoundingBox3f m_worldBoundingBox;
        /// <summary>
        /// Channel name and parent guid pairs read by ParseExportData. They wait here until
        /// ResolveSceneLinks can look the guids up, then are cleared.
        /// </summary>
        private List<KeyValuePair<String, Guid>> m_pendingLinks = new List<KeyValuePair<String, Guid>>();
        #endregion // Properties

        #region Object Type Methods
        public bool IsAttributeClass(String attrClass) { return (String.Equals(this.AttributeClass, attrClass, StringComparison.OrdinalIgnoreCase)); }
        /// <summary>
        /// The prefix test is case-sensitive, unlike IsAttributeClass. Light and spawn-point
        /// instances count as 2dfx whatever their attribute class.
        /// </summary>
        public bool Is2dfx() { return (this.AttributeClass.StartsWith(AttrClass.TWODFX_PREFIX) || IsLightInstance() || IsRageLight() || IsSpawnPointInstance()); }
        public bool Is2dfxLightEffect() { return (IsAttributeClass(AttrClass.TWODFX_LIGHT) || IsRageLight() || IsLightInstance()); }
        public bool Is2dfxParticleEffect() { return (IsAttributeClass(AttrClass.TWODFX_PARTICLE)); }
        public bool Is2dfxScript() { return (IsAttributeClass(AttrClass.TWODFX_SCRIPT)); }
        public bool Is2dfxSpawnPoint() { return (IsAttributeClass(AttrClass.TWODFX_SPAWNPOINT) || IsSpawnPointInstance()); }
        public bool Is2dfxRSLadder() { return (IsAttributeClass(AttrClass.TWODFX_LADDER)); }
        public bool Is2dfxLadderFx() { return (IsAttributeClass(AttrClass.TWODFX_LADDER_FX)); }
        public bool Is2dfxDoor() { return (IsAttributeClass(AttrClass.TWODFX_DOOR)); }
        public bool Is2dfxWalkDontWalk() { return (IsAttributeClass(AttrClass.TWODFX_WALK_DONT_WALK)); }
        public bool Is2dfxSwayableEffect() { return (IsAttributeClass(AttrClass.TWODFX_SWAYABLE)); }
        public bool Is2dfxScrollbar() { return (IsAttributeClass(AttrClass.TWODFX_SCROLLBAR)); }
        public bool Is2dfxRsWindDisturbance() { return (IsAttributeClass(AttrClass.TWODFX_WIND_DISTURBANCE)); }
        public bool Is2dfxProcObject() { return (IsAttributeClass(AttrClass.TWODFX_PROC_OBJECT)); }
        public bool Is2dfxLightShaft() { return (IsAttributeClass(AttrClass.TWODFX_LIGHT_SHAFT)); }
        public bool Is2dfxExpression() { return (IsAttributeClass(AttrClass.TWODFX_EXPRESSION)); }
        public bool Is2dfxExplosionEffect() { return (IsAttributeClass(AttrClass.TWODFX_EXPLOSION)); }
        public bool Is2dfxDecal() { return (IsAttributeClass(AttrClass.TWODFX_DECAL)); }
        public bool Is2dfxBuoyancy() { return (IsAttributeClass(AttrClass.TWODFX_BUOYANCY)); }
        public bool Is2dfxAudioEmitter() { return (IsAttributeClass(AttrClass.TWODFX_AUDIO_EMITTER)); }
        public bool IsMaxClass(String maxClass) { return (String.Equals(this.Class, maxClass, StringComparison.OrdinalIgnoreCase)); }
        public bool IsBlock() { return (IsAttributeClass(AttrClass.BLOCK)); }
        public bool IsCarGen() { return (IsAttributeClass(AttrClass.CARGEN)); }
        public bool IsMloRoom() { return (IsAttributeClass(AttrClass.MLOROOM)); }
        public bool IsMloPortal() { return (IsAttributeClass(AttrClass.MLOPORTAL)); }
        public bool IsOcclusion() { return (IsAttributeClass(AttrClass.OCCLUSION)); }
        /// <summary>
        /// The attribute class is compared ignoring case, but the object class must equal the
        /// constant exactly.
        /// </summary>
        public bool IsOcclusionBox() { return (IsOcclusion() && ClassConsts.MAX_BOX == this.Class); }
        public bool IsOcclusionMesh() { return (IsOcclusion() && (ClassConsts.MAX_EDITABLE_MESH == this.Class || ClassConsts.MAX_EDITABLE_POLY == this.Class)); }
        public bool IsZone() { return (IsAttributeClass(AttrClass.ZONE)); }
        public bool IsSlowZone() { return (IsAttributeClass(AttrClass.SLOWZONE)); }
        public bool IsGarageArea() { return (IsAttributeClass(AttrClass.GARAGEAREA)); }
        public bool IsPickup() { return (IsAttributeClass(AttrClass.PICKUP)); }
        public bool IsPatrolNode() { return (IsAttributeClass(AttrClass.PATROLNODE)); }
        public bool IsPatrolLink() { return (IsAttributeClass(AttrClass.PATROLLINK)); }
        public bool IsVehicleNode() { return (IsAttributeClass(AttrClass.VEHICLENODE)); }
        public bool IsVehicleLink() { return (IsAttributeClass(AttrClass.VEHICLELINK)); }
        public bool IsTimeCycleBox() { return (ClassConsts.TIMECYCLE_BOX == this.Class); }
        public bool IsTimeCycleSphere() { return (ClassConsts.TIMECYCLE_SPHERE == this.Class); }
        public bool IsDummy() { return (ClassConsts.MAX_DUMMY == this.Class); }
        public bool IsMAXGroup() { return (ClassConsts.MAX_GROUP == this.Class); }
        public bool IsText() { return (ClassConsts.MAX_TEXT == this.Class); }
        public bool IsLine() { return (ClassConsts.MAX_LINE == this.Class); }
        public bool IsEditableSpline() { return (ClassConsts.MAX_EDITABLE_SPLINE == this.Class); }
        public bool IsPointHelper() { return (ClassConsts.MAX_POINT == this.Class); }
        public bool IsPropGroup() { return (ClassConsts.PROPGROUP == this.Class); }
        public bool IsAnimProxy() { return (ClassConsts.ANIMPROXY == this.Class); }
        public bool IsCableProxy() { return (ClassConsts.CABLEPROXY == this.Class); }
        public bool IsMiloAssoc() { return (ClassConsts.MILOASSOC == this.Class); }
        public bool IsIMAPGroupDefinition() { return (ClassConsts.IMAPGROUP_DEFINITION == this.Class); }
        public bool IsIMAPGroupDummy() { return (ClassConsts.IMAPGROUP_DUMMY == this.Class); }
        public bool IsStreamingExtentsOverrideBox() { return (ClassConsts.STREAMING_EXTENTS_OVERRIDE == this.Class); }
        public bool IsCloth() { return (GetAttribute(AttrNames.OBJ_IS_CLOTH, AttrDefaults.OBJ_IS_CLOTH)); }
        public bool IsDynObject() { return (GetAttribute(ATTR_IS_DYNAMIC, false)); }
        /// <summary>
        /// An object with keyed properties counts as animated even when its "has anim" attribute is
        /// false.
        /// </summary>
        public bool IsAnimObject() { return (GetAttribute(ATTR_HAS_ANIM, false) || this.KeyedProperties.Count > 0); }
        public bool IsTimeObject() { return (GetAttribute(ATTR_IS_TIME_OBJECT, false)); }
        /// <summary>
        /// Stated animation needs both animation and a non-empty group name attribute.
        /// </summary>
        public bool IsStatedAnim() { return (IsAnimObject() && !String.IsNullOrEmpty(GetAttribute(AttrNames.OBJ_GROUP_NAME, AttrDefaults.OBJ_GROUP_NAME))); }
        /// <summary>
        /// Defaults to true, so objects without the attribute are active.
        /// </summary>
        public bool IsActive() { return (GetAttribute(ATTR_ACTIVE, true)); }
        public bool IsNewDLCObject() { return (GetAttribute(ATTR_NEW_DLC, false)); }
        public bool IsPartOfAnEntitySet() { return (!String.IsNullOrEmpty(GetAttribute(ATTR_ENTITY_SET, String.Empty))); }
        public bool IsAnyRef() { return (IsXRef() || IsRefObject() || IsInternalRef() || IsRefInternalObject()); }
        public bool IsResolvedRefObject() { return (IsAnyRef() && null != this.RefObject); }
        public bool IsEntity() { return (IsObject() || IsAnyRef() || IsMilo()); }

        public bool DontExportIDE() { return (GetAttribute(ATTR_DONT_EXPORT_IDE, false)); }
        public bool DontExportIPL() { return (GetAttribute(ATTR_DONT_EXPORT_IPL, false)); }
        public bool DontExportLightEffect() { return (GetAttribute(ATTR_DONT_EXPORT_LIGHT, false)); }
        public bool HasAudioMaterial() { return (!String.IsNullOrEmpty(GetAttribute(ATTR_AUDIO_MATERIAL, String.Empty))); }
        /// <summary>
        /// Checks direct children only; collision deeper in the hierarchy is not counted.
        /// </summary>
        public bool HasCollision() { return (this.Children.Any(c => c.IsCollision())); }
        /// <summary>
        /// Dynamic objects and fragments never count as having baked collision, even with collision
        /// children.
        /// </summary>
        public bool WillHaveCollisionBaked() { return (HasCollision() && !IsDynObject() && !IsFragment()); }
        /// <summary>
        /// Tests only for the key, so an explicit priority of 0 still counts as having a priority.
        /// </summary>
        public bool HasPriority() { return (this.Attributes.ContainsKey(AttrNames.OBJ_PRIORITY)); }
        public int GetPriority() { return (GetAttribute(AttrNames.OBJ_PRIORITY, 0)); }
        public float GetLODDistance() { return (GetAttribute(AttrNames.OBJ_LOD_DISTANCE, AttrDefaults.OBJ_LOD_DISTANCE)); }

        /// <summary>Whether any attribute name carries the platform's name (e.g. "lod distance ps3").</summary>
        public bool HasPlatformSpecificAttributes(LORVIVIO.Platform.Platform platform)
        {
            String suffix = platform.ToString().ToLower();
            // Attribute keys are matched case-sensitively against a space plus the lower-cased
            // platform name, so keys must be stored lower case to match.
            return (this.Attributes.Keys.Any(k => k.EndsWith(" " + suffix)));
        }

        /// <summary>Whether the object is active on the platform ("active ps3" etc., else "active").</summary>
        public bool IsActiveForPlatform(LORVIVIO.Platform.Platform platform)
        {
            // The platform-specific "active" attribute wins when present. Otherwise the value
            // comes from the plain "active" attribute, which itself defaults to true.
            return (GetAttribute(ATTR_ACTIVE + " " + platform.ToString().ToLower(), IsActive()));
        }

        /// <summary>
        /// GetLink's fallback channel has a null Parent, so an unlinked object reports false here
        /// without a dictionary miss.
        /// </summary>
        public bool HasDrawableLODParent() { return (null != GetLink(LinkChannel.LinkChannelDrawableLod).Parent); }
        public bool HasDrawableLODChildren() { return (HasLinkChildren(LinkChannel.LinkChannelDrawableLod)); }
        public bool HasRenderSimParent() { return (null != GetLink(LinkChannel.LinkChannelRenderSim).Parent); }
        /// <summary>
        /// Any stored ShadowMesh channel counts, including one whose parent guid was empty or not
        /// found.
        /// </summary>
        public bool HasShadowMeshLink() { return (this.SceneLinks.ContainsKey(LinkChannel.LinkChannelShadowMesh)); }

        /// <summary>Placement kind of the object.</summary>
        public InstanceType GetInstanceType()
        {
            // References are tested first, so a reference with an LOD parent is still a reference
            // and never a streamed instance.
            if (IsAnyRef())
                return (InstanceType.TYPE_REF);
            if (HasLODParent() && LodLevel.HD == this.LODLevel)
                return (InstanceType.TYPE_STREAMED);
            return (InstanceType.TYPE_INSTANCE);
        }

        /// <summary>Archetype name: the referenced object's name for references.</summary>
        public String GetObjectName()
        {
            // A reference with no RefName falls back to its own name.
            if (IsAnyRef() && !String.IsNullOrEmpty(this.RefName))
                return (this.RefName);
            return (this.Name);
        }

        /// <summary>Bounding box in object space (the referenced object's for references).</summary>
        public BoundingBox3f GetLocalBoundingBox()
        {
            // Any object with a resolved RefObject uses that object's box, whether or not it
            // passes IsAnyRef.
            if (null != this.RefObject)
                return (this.RefObject.LocalBoundingBox);
            return (this.LocalBoundingBox);
        }

        /// <summary>Every descendant, depth first.</summary>
        public TargetObjectDef[] GetChildrenRecursive()
        {
            // Pre-order: if A has children B (with child C) and D, the result is B, C, D. Each
            // level builds its own array that the caller copies in.
            List<TargetObjectDef> all = new List<TargetObjectDef>();
            foreach (TargetObjectDef child in this.Children)
            {
                all.Add(child);
                all.AddRange(child.GetChildrenRecursive());
            }
            return (all.ToArray());
        }

        public static bool IsLODParentOf(ObjectDef parent, ObjectDef child)
        {
            // A null child or a child without LOD data gives false. Parents are compared by
            // reference.
            return (null != child && null != child.LOD && child.LOD.Parent == parent);
        }

        public static bool IsLODChildOf(ObjectDef child, ObjectDef parent)
        {
            // The same test as IsLODParentOf with the arguments in the opposite order.
            return (IsLODParentOf(parent, child));
        }
        #endregion // Object Type Methods

        #region Private Methods
        private sSceneLinkChannel GetLink(String channel)
        {
            sSceneLinkChannel link;
            if (this.SceneLinks.TryGetValue(channel, out link))
                return (link);
            // The fallback channel is not stored in SceneLinks, so changes to it are lost.
            return (new sSceneLinkChannel() { Name = channel, Children = new List<TargetObjectDef>() });
        }

        private bool HasLinkChildren(String channel)
        {
            sSceneLinkChannel link;
            // Missing channels, null child lists and empty child lists all report false.
            return (this.SceneLinks.TryGetValue(channel, out link) && null != link.Children && link.Children.Count > 0);
        }

        /// <summary>
        /// Transform element: "position" (x, y, z), "rotation" (quaternion x, y, z, w) and
        /// "scale" (x, y, z).
        /// </summary>
        private static Matrix34f ParseTransform(XPathNavigator nav, out Vector3f scale)
        {
            // A missing transform element gives scale (1,1,1) and a default-constructed matrix.
            scale = new Vector3f(1.0f, 1.0f, 1.0f);
            if (null == nav)
                return (new Matrix34f());
            Matrix34f m = new Matrix34f();
            XPathNavigator rot = nav.SelectSingleNode("rotation");
            if (null != rot)
            {
                float w;
                Vector3f v = ParseVector(rot);
                // A missing or unparsable "w" becomes 1, so x, y, z alone are taken as an
                // unnormalised quaternion.
                if (!float.TryParse(rot.GetAttribute("w", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out w))
                    w = 1.0f;
                m = new Matrix34f(new Quaternionf(v.X, v.Y, v.Z, w));
            }
            XPathNavigator scl = nav.SelectSingleNode("scale");
            if (null != scl)
            {
                scale = ParseVector(scl);
                // Scale is applied after the rotation matrix is built, and translation is set
                // afterwards, so the scale never changes the position.
                m.Scale(scale.X, scale.Y, scale.Z);
            }
            XPathNavigator pos = nav.SelectSingleNode("position");
            if (null != pos)
                m.Translation = ParseVector(pos);
            return (m);
        }

        /// <summary>
        /// Reads transforms ("transform/node", "transform/object"), parameter blocks and
        /// scene links ("links/link" with "channel" and parent "guid").
        /// </summary>
        private void ParseExportData(XPathNavigator navigator)
        {
            Vector3f scale, objScale;
            // The node scale is kept separately because the matrix alone holds it mixed with
            // rotation.
            this.NodeTransform = ParseTransform(navigator.SelectSingleNode("transform/node"), out scale);
            this.NodeScale = scale;
            XPathNavigator objNav = navigator.SelectSingleNode("transform/object");
            // Without an "object" transform, the object transform is built from the node
            // transform. The object element's scale is read but not kept.
            this.ObjectTransform = (null != objNav) ? ParseTransform(objNav, out objScale) : new Matrix34f(this.NodeTransform);

            List<Dictionary<String, Object>> blocks = new List<Dictionary<String, Object>>();
            // Parameter blocks keep document order, so ParamBlocks[i] is the i-th "paramblock"
            // element.
            XPathNodeIterator blockIt = navigator.Select("paramblocks/paramblock");
            while (blockIt.MoveNext())
            {
                Dictionary<String, Object> block = new Dictionary<String, Object>();
                ReadValues(blockIt.Current, "parameter", block);
                blocks.Add(block);
            }
            this.ParamBlocks = blocks.ToArray();

            this.SceneLinks = new Dictionary<String, sSceneLinkChannel>();
            XPathNodeIterator linkIt = navigator.Select("links/link");
            while (linkIt.MoveNext())
            {
                // Only the guid and channel are stored here; the target object may not have been
                // read yet.
                Guid parent = ParseGuid(linkIt.Current.GetAttribute("guid", ""));
                String channel = linkIt.Current.GetAttribute("channel", "");
                // Links without a channel are dropped. Two links on the same channel both stay
                // pending, and the later one's parent replaces the earlier one during resolution.
                if (!String.IsNullOrEmpty(channel))
                    m_pendingLinks.Add(new KeyValuePair<String, Guid>(channel, parent));
            }

            // Built from the children as they stand now, so children added later do not appear in
            // SubObjects.
            this.SubObjects = new SubObjectCollection(this.Children);
        }

        private sSceneLinkChannel EnsureLink(String channel)
        {
            sSceneLinkChannel link;
            if (!this.SceneLinks.TryGetValue(channel, out link))
                link = new sSceneLinkChannel() { Name = channel, Children = new List<TargetObjectDef>() };
            return (link);
        }

        /// <summary>
        /// Resolves scene links and internal references once the scene's objects are known.
        /// </summary>
        private void ResolveSceneLinks(Scene scene)
        {
            foreach (KeyValuePair<String, Guid> pending in m_pendingLinks)
            {
                // An empty guid means the channel is recorded with no parent instead of being
                // searched for.
                TargetObjectDef parent = (Guid.Empty == pending.Value) ? null : scene.FindObject(pending.Value, false);
                sSceneLinkChannel link = EnsureLink(pending.Key);
                link.Parent = parent;
                // Written back so the channel exists even when the parent is null or was not
                // found.
                this.SceneLinks[pending.Key] = link;
                // The reverse entry is added only when this object is a TargetObjectDef, because
                // the child lists hold that type. The parent's channel is written back for the
                // same reason as above.
                if (null != parent && this is TargetObjectDef)
                {
                    sSceneLinkChannel parentLink = parent.EnsureLink(pending.Key);
                    parentLink.Children.Add((TargetObjectDef)this);
                    parent.SceneLinks[pending.Key] = parentLink;
                }
            }
            // Clearing means a second call does not add this object to a parent's children again.
            m_pendingLinks.Clear();
            // Internal references are found by name with FindObjectSlow. An already set RefObject
            // is kept, and InternalRef only fills it when it is null.
            if ((IsInternalRef() || IsRefInternalObject()) && !String.IsNullOrEmpty(this.RefName))
            {
                this.InternalRef = scene.FindObjectSlow(this.RefName);
                if (null == this.RefObject)
                    this.RefObject = this.InternalRef;
            }
        }
        #endregion // Private Methods
    }

    /// <summary>
    /// Children of an object in their order, also looked up by their 3ds Max class (the first
    /// child of a class wins).
    /// </summary>
    public class SubObjectCollection : IEnumerable<TargetObjectDef>
    {
        /// <summary>
        /// Holds the array passed in, not a copy, so the order is the children's order.
        /// </summary>
        private readonly TargetObjectDef[] m_Objects;

        public SubObjectCollection(TargetObjectDef[] objects)
        {
            // Null input gives an empty collection, so Count is 0 and enumeration yields nothing.
            m_Objects = objects ?? new TargetObjectDef[0];
        }

        /// <summary>Number of sub-objects.</summary>
        public int Count { get { return (m_Objects.Length); } }

        /// <summary>First sub-object of the class; KeyNotFoundException when there is none.</summary>
        public TargetObjectDef this[String maxClass]
        {
            get
            {
                // Linear scan ignoring case; when several children share a class, the first one in
                // array order wins.
                TargetObjectDef obj = m_Objects.FirstOrDefault(o => String.Equals(o.Class, maxClass, StringComparison.OrdinalIgnoreCase));
                if (null == obj)
                    throw new KeyNotFoundException(maxClass);
                return (obj);
            }
        }

        /// <summary>
        /// Enumerates in array order, the same order the indexer scans.
        /// </summary>
        public IEnumerator<TargetObjectDef> GetEnumerator() { return (((IEnumerable<TargetObjectDef>)m_Objects).GetEnumerator()); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return (GetEnumerator()); }
    }

    public partial class TargetObjectDef
    {
        /// <summary>
        /// Constructor; an object made by the exporter itself (e.g. a default room), with no
        /// SceneXml element behind it.
        /// </summary>
        public TargetObjectDef(String name, String className, String attrClass, Scene scene)
            : base(new XPathDocument(new System.IO.StringReader(String.Format(
                "<object name=\"{0}\" class=\"{1}\" attr_class=\"{2}\"/>",
                System.Security.SecurityElement.Escape(name), System.Security.SecurityElement.Escape(className),
                System.Security.SecurityElement.Escape(attrClass)))).CreateNavigator().SelectSingleNode("object"), scene, null)
        {
        }
    }
}
