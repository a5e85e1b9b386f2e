using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// SceneXml object definition: one exported scene node with its attributes,
    /// parameters, properties, LOD hierarchy and children.
    /// </summary>
    public partial class ObjectDef
    {
        #region Enumerations
        /// <summary>
        /// LOD level of an object in its LOD hierarchy.
        /// </summary>
        public enum LodLevel
        {
            UNKNOWN,
            HD,
            ORPHANHD,
            LOD,
            SLOD1,
            SLOD2,
            SLOD3,
            SLOD4,
            MILO,
            DEFAULT = UNKNOWN,
        }

        /// <summary>
        /// How an object is placed in the map: a plain instance, a reference to an object
        /// defined elsewhere, or a streamed instance.
        /// </summary>
        public enum InstanceType
        {
            TYPE_INSTANCE,
            TYPE_REF,
            TYPE_STREAMED,
        }
        #endregion // Enumerations

        #region Constants
        private static readonly String sC_s_s_ObjectName = "name";
        private static readonly String sC_s_s_ObjectClass = "class";
        private static readonly String sC_s_s_ObjectSuperClass = "superclass";
        private static readonly String sC_s_s_ObjectGuid = "guid";
        private static readonly String sC_s_s_ObjectAttrClass = "attr_class";
        private static readonly String sC_s_s_ObjectAttrGuid = "attr_guid";
        private static readonly String sC_s_s_ObjectMaterial = "material";

        /// <summary>
        /// Attribute classes (3ds Max object attribute classes, lower case).
        /// </summary>
        protected static readonly String ATTR_CLASS_OBJECT = "gta object";
        protected static readonly String ATTR_CLASS_COLLISION = "gta collision";
        protected static readonly String ATTR_CLASS_MILO = "gta milo";
        protected static readonly String ATTR_CLASS_MILOTRI = "gta milotri";

        /// <summary>
        /// Max classes (lower case).
        /// </summary>
        protected static readonly String CLASS_CONTAINER = "container";
        protected static readonly String CLASS_XREF = "xrefobject";
        protected static readonly String CLASS_REFOBJECT = "rsrefobject";
        protected static readonly String CLASS_INTERNALREF = "rsinternalref";
        protected static readonly String CLASS_REFINTERNALOBJECT = "rsinternalrefobject";
        protected static readonly String CLASS_CONTAINERLODREF = "rscontainerlodref";
        protected static readonly String CLASS_LIGHTINSTANCE = "rslightinstance";
        protected static readonly String CLASS_SPAWNPOINTINSTANCE = "rsspawnpointinstance";
        protected static readonly String CLASS_RAGELIGHT = "rage_light";
        protected static readonly String CLASS_INTERIORGROUP = "rsinteriorgroup";
        #endregion // Constants

        #region Member Data
        private Guid m_skeletonRootGuid = Guid.Empty;
        #endregion // Member Data

        #region Properties
        /// <summary>Object name.</summary>
        public String Name { get; set; }

        /// <summary>Max class name (lower case).</summary>
        public String Class { get; protected set; }

        /// <summary>Max superclass name (lower case).</summary>
        public String SuperClass { get; protected set; }

        /// <summary>Attribute class name (lower case).</summary>
        public String AttributeClass { get; protected set; }

        /// <summary>Object guid.</summary>
        public Guid Guid { get; protected set; }

        /// <summary>Attribute guid (GUIDObjectClass).</summary>
        public Guid AttributeGuid { get; protected set; }

        /// <summary>Material guid (Guid.Empty for none).</summary>
        public Guid Material { get; protected set; }

        /// <summary>Scene this object belongs to.</summary>
        public Scene MyScene { get; protected set; }

        /// <summary>Object attributes, keyed by lower-case attribute name.</summary>
        public Dictionary<String, Object> Attributes { get; private set; }

        /// <summary>Paramblock parameters, keyed by lower-case parameter name.</summary>
        public Dictionary<String, Object> Parameters { get; private set; }

        /// <summary>User properties, keyed by lower-case property name.</summary>
        public Dictionary<String, Object> Properties { get; private set; }

        /// <summary>Keyframes per animated property name.</summary>
        public Dictionary<String, List<sKeyFrame>> KeyedProperties { get; private set; }

        /// <summary>Texture references of the object (e.g. light shadow maps).</summary>
        public List<sRefdTexture> RefdTextures { get; private set; }

        /// <summary>Local-space bounding box.</summary>
        public BoundingBox3f LocalBoundingBox { get; set; }

        /// <summary>LOD hierarchy definition (null if the object has none).</summary>
        public LODHierarchyDef LOD { get; protected set; }

        /// <summary>LOD level, worked out by DetermineLodLevel after the links are resolved.</summary>
        public LodLevel LODLevel { get; protected set; }

        /// <summary>Parent object (null for a root object).</summary>
        public TargetObjectDef Parent { get; protected set; }

        /// <summary>Child objects.</summary>
        public TargetObjectDef[] Children { get; protected set; }

        /// <summary>Skeleton root object (resolved after load; null if none).</summary>
        public TargetObjectDef SkeletonRoot { get; protected set; }

        /// <summary>Referenced object name (XRef and RsRef objects).</summary>
        public String RefName { get; set; }

        /// <summary>Referenced source file (XRef and RsRef objects).</summary>
        public String RefFile { get; set; }

        /// <summary>Referenced object, once resolved by the scene collection.</summary>
        public TargetObjectDef RefObject { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from an XPathNavigator positioned on an "object" element.
        /// </summary>
        protected ObjectDef(XPathNavigator navigator, Scene scene, TargetObjectDef parent)
        {
            this.MyScene = scene;
            this.Parent = parent;
            this.Attributes = new Dictionary<String, Object>();
            this.Parameters = new Dictionary<String, Object>();
            this.Properties = new Dictionary<String, Object>();
            this.KeyedProperties = new Dictionary<String, List<sKeyFrame>>();
            this.RefdTextures = new List<sRefdTexture>();
            this.LocalBoundingBox = new BoundingBox3f();
            this.Children = new TargetObjectDef[0];
            this.LODLevel = LodLevel.UNKNOWN;
            try
            {
                Parse(navigator);
            }
            catch (Exception ex)
            {
                String msg = String.Format("Error parsing SceneXml object '{0}'.", this.Name);
                throw new SceneParseException(msg, ex);
            }
        }
        #endregion // Constructor(s)

        #region Object Type Methods
        public bool IsObject() { return (ATTR_CLASS_OBJECT == this.AttributeClass); }
        public bool IsCollision() { return (ATTR_CLASS_COLLISION == this.AttributeClass); }
        public bool IsMilo() { return (ATTR_CLASS_MILO == this.AttributeClass); }
        public bool IsMiloTri() { return (ATTR_CLASS_MILOTRI == this.AttributeClass); }
        public bool IsContainer() { return (CLASS_CONTAINER == this.Class); }
        public bool IsXRef() { return (CLASS_XREF == this.Class); }
        public bool IsRefObject() { return (CLASS_REFOBJECT == this.Class); }
        public bool IsInternalRef() { return (CLASS_INTERNALREF == this.Class); }
        public bool IsRefInternalObject() { return (CLASS_REFINTERNALOBJECT == this.Class); }
        public bool IsContainerLODRefObject() { return (CLASS_CONTAINERLODREF == this.Class); }
        public bool IsLightInstance() { return (CLASS_LIGHTINSTANCE == this.Class); }
        public bool IsSpawnPointInstance() { return (CLASS_SPAWNPOINTINSTANCE == this.Class); }
        public bool IsRageLight() { return (CLASS_RAGELIGHT == this.Class); }
        public bool IsInteriorGroup() { return (CLASS_INTERIORGROUP == this.Class); }

        /// <summary>Whether the object is exported as a fragment.</summary>
        public bool IsFragment()
        {
            return (GetAttribute(AttrNames.OBJ_IS_FRAGMENT, AttrDefaults.OBJ_IS_FRAGMENT));
        }

        /// <summary>Whether the object is flagged not to export.</summary>
        public bool DontExport()
        {
            return (GetAttribute(AttrNames.OBJ_DONT_EXPORT, AttrDefaults.OBJ_DONT_EXPORT));
        }

        public bool HasParent() { return (null != this.Parent); }

        public bool HasLODParent()
        {
            return (null != this.LOD && null != this.LOD.Parent);
        }

        public bool HasLODChildren()
        {
            if (null == this.LOD || null == this.LOD.Children)
                return (false);
            foreach (TargetObjectDef child in this.LOD.Children)
            {
                if (null != child)
                    return (true);
            }
            return (false);
        }

        public bool HasAttribute(String name)
        {
            return (this.Attributes.ContainsKey(name.ToLower()));
        }
        #endregion // Object Type Methods

        #region Value Accessors
        /// <summary>Object attribute value, or the default when it is not set.</summary>
        public T GetAttribute<T>(String name, T defaultValue)
        {
            return (GetValue(this.Attributes, name, defaultValue));
        }

        /// <summary>Paramblock parameter value, or the default when it is not set.</summary>
        public T GetParameter<T>(String name, T defaultValue)
        {
            return (GetValue(this.Parameters, name, defaultValue));
        }

        /// <summary>User property value, or the default when it is not set.</summary>
        public T GetProperty<T>(String name, T defaultValue)
        {
            return (GetValue(this.Properties, name, defaultValue));
        }
        #endregion // Value Accessors

        #region Link Resolution
        /// <summary>
        /// Resolve guid links (LOD hierarchy, skeleton root) once every object of the
        /// scene is in the scene's lookup tables.
        /// </summary>
        public void ResolveLinks(Scene scene)
        {
            if (null != this.LOD)
                this.LOD.ResolveLinks(scene);
            if (Guid.Empty != this.m_skeletonRootGuid)
                this.SkeletonRoot = scene.FindObject(this.m_skeletonRootGuid, false);
            ResolveSceneLinks(scene);
        }

        /// <summary>
        /// Work out the LOD level from the resolved LOD hierarchy: an object without LOD
        /// children is HD (ORPHANHD without a LOD parent); each level up the hierarchy
        /// is one step further (LOD, SLOD1 ... SLOD4).
        /// </summary>
        public void DetermineLodLevel()
        {
            if (IsMilo())
            {
                this.LODLevel = LodLevel.MILO;
                return;
            }
            int depth = LodDepth(this, 0);
            if (0 == depth)
                this.LODLevel = HasLODParent() ? LodLevel.HD : LodLevel.ORPHANHD;
            else
                this.LODLevel = (LodLevel)System.Math.Min((int)LodLevel.LOD + depth - 1, (int)LodLevel.SLOD4);
        }
        #endregion // Link Resolution

        #region Private Methods
        private static int LodDepth(ObjectDef obj, int guard)
        {
            if (!obj.HasLODChildren() || guard > 16)
                return (0);
            int depth = 0;
            foreach (TargetObjectDef child in obj.LOD.Children)
            {
                if (null != child && child != obj)
                    depth = System.Math.Max(depth, LodDepth(child, guard + 1));
            }
            return (depth + 1);
        }

        private static T GetValue<T>(Dictionary<String, Object> values, String name, T defaultValue)
        {
            Object value;
            if (null == name || !values.TryGetValue(name.ToLower(), out value) || null == value)
                return (defaultValue);
            if (value is T)
                return ((T)value);
            try
            {
                return ((T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                return (defaultValue);
            }
        }

        /// <summary>
        /// Parse a typed value ("type" attribute: bool, int, float, string).
        /// </summary>
        private static Object ParseValue(String type, String value)
        {
            switch ((type ?? String.Empty).ToLower())
            {
                case "bool":
                case "boolean":
                    return (value == "1" || String.Equals(value, "true", StringComparison.OrdinalIgnoreCase));
                case "int":
                case "integer":
                    int i;
                    return (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? (Object)i : value);
                case "float":
                    float f;
                    return (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? (Object)f : value);
                default:
                    return (value);
            }
        }

        private static Guid ParseGuid(String value)
        {
            return (String.IsNullOrWhiteSpace(value) ? Guid.Empty : new Guid(value));
        }

        private static Vector3f ParseVector(XPathNavigator navigator)
        {
            float x, y, z;
            float.TryParse(navigator.GetAttribute("x", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out x);
            float.TryParse(navigator.GetAttribute("y", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out y);
            float.TryParse(navigator.GetAttribute("z", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out z);
            return (new Vector3f(x, y, z));
        }

        private static void ReadValues(XPathNavigator navigator, String xpath, Dictionary<String, Object> values)
        {
            XPathNodeIterator it = navigator.Select(xpath);
            while (it.MoveNext())
            {
                String name = it.Current.GetAttribute("name", "");
                if (String.IsNullOrEmpty(name))
                    continue;
                values[name.ToLower()] = ParseValue(it.Current.GetAttribute("type", ""),
                    it.Current.GetAttribute("value", ""));
            }
        }

        /// <summary>
        /// Parse an "object" element and its children.
        /// </summary>
        private void Parse(XPathNavigator navigator)
        {
            this.Name = navigator.GetAttribute(sC_s_s_ObjectName, "");
            this.Class = navigator.GetAttribute(sC_s_s_ObjectClass, "").ToLower();
            this.SuperClass = navigator.GetAttribute(sC_s_s_ObjectSuperClass, "").ToLower();
            this.AttributeClass = navigator.GetAttribute(sC_s_s_ObjectAttrClass, "").ToLower();
            this.Guid = ParseGuid(navigator.GetAttribute(sC_s_s_ObjectGuid, ""));
            this.AttributeGuid = ParseGuid(navigator.GetAttribute(sC_s_s_ObjectAttrGuid, ""));
            this.Material = ParseGuid(navigator.GetAttribute(sC_s_s_ObjectMaterial, ""));

            ReadValues(navigator, "attributes/attribute", this.Attributes);
            ReadValues(navigator, "paramblocks/paramblock/parameter", this.Parameters);
            ReadValues(navigator, "properties/property", this.Properties);

            XPathNavigator bbox = navigator.SelectSingleNode("boundingbox");
            if (null != bbox)
            {
                XPathNavigator min = bbox.SelectSingleNode("min");
                XPathNavigator max = bbox.SelectSingleNode("max");
                if (null != min && null != max)
                    this.LocalBoundingBox = new BoundingBox3f(ParseVector(min), ParseVector(max));
            }

            XPathNodeIterator texIt = navigator.Select("textures/texture");
            while (texIt.MoveNext())
            {
                sRefdTexture tex = new sRefdTexture();
                tex.m_name = texIt.Current.GetAttribute("name", "");
                int.TryParse(texIt.Current.GetAttribute("refnum", ""), out tex.m_refNum);
                tex.m_filename = texIt.Current.GetAttribute("filename", "");
                this.RefdTextures.Add(tex);
            }

            XPathNodeIterator keyIt = navigator.Select("keys/property");
            while (keyIt.MoveNext())
            {
                String prop = keyIt.Current.GetAttribute("name", "");
                List<sKeyFrame> frames = new List<sKeyFrame>();
                XPathNodeIterator frameIt = keyIt.Current.Select("key");
                while (frameIt.MoveNext())
                {
                    sKeyFrame frame = new sKeyFrame();
                    int.TryParse(frameIt.Current.GetAttribute("time", ""), out frame.m_nTime);
                    int.TryParse(frameIt.Current.GetAttribute("state", ""), out frame.m_nState);
                    frames.Add(frame);
                }
                this.KeyedProperties[prop] = frames;
            }

            XPathNavigator lod = navigator.SelectSingleNode("lod");
            if (null != lod)
                this.LOD = new LODHierarchyDef(lod);

            XPathNavigator skeleton = navigator.SelectSingleNode("skeleton");
            if (null != skeleton)
                this.m_skeletonRootGuid = ParseGuid(skeleton.GetAttribute("root", ""));

            // Reference objects name their source through paramblock parameters.
            this.RefFile = GetParameter<String>(ParamNames.RSREFOBJECT_FILENAME, null);
            this.RefName = GetParameter<String>(ParamNames.RSREFOBJECT_OBJECTNAME, null);

            List<TargetObjectDef> children = new List<TargetObjectDef>();
            XPathNodeIterator childIt = navigator.Select("children/object");
            while (childIt.MoveNext())
            {
                children.Add(new TargetObjectDef(childIt.Current, this.MyScene, this as TargetObjectDef));
            }
            this.Children = children.ToArray();
            ParseExportData(navigator);
        }
        #endregion // Private Methods

        #region Object Overrides
        public override String ToString()
        {
            return (this.Name);
        }
        #endregion // Object Overrides
    }

    /// <summary>
    /// Object definition within a scene that is exported for a target.
    /// </summary>
    public partial class TargetObjectDef : ObjectDef
    {
        #region Properties
        /// <summary>
        /// Target this object is exported for (set by Scene.SetSceneTarget).
        /// </summary>
        public LORVIVIO.Configuration.ITarget Target { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from an XmlTextReader positioned on an "object" element. The
        /// reader is left after the element's end tag.
        /// </summary>
        public TargetObjectDef(XmlTextReader reader, Scene scene)
            : base(ReadElement(reader), scene, null)
        {
        }

        /// <summary>
        /// Constructor; from an XPathNavigator positioned on an "object" element.
        /// </summary>
        public TargetObjectDef(XPathNavigator navigator, Scene scene)
            : base(navigator, scene, null)
        {
        }

        /// <summary>
        /// Constructor; child object.
        /// </summary>
        public TargetObjectDef(XPathNavigator navigator, Scene scene, TargetObjectDef parent)
            : base(navigator, scene, parent)
        {
        }
        #endregion // Constructor(s)

        #region Private Methods
        private static XPathNavigator ReadElement(XmlTextReader reader)
        {
            XPathDocument document;
            using (XmlReader subtree = reader.ReadSubtree())
            {
                document = new XPathDocument(subtree);
            }
            // The subtree reader leaves the outer reader on the element's end tag (or on
            // the empty element itself); move past it.
            reader.Read();
            XPathNavigator navigator = document.CreateNavigator();
            navigator.MoveToFirstChild();
            return (navigator);
        }
        #endregion // Private Methods
    }
} // LORVIVIO.SceneXml namespace
