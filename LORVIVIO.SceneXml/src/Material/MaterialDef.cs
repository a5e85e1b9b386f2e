using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.SceneXml.Material
{
    /// <summary>
    /// Material definition wrapper class.
    /// </summary>
    public class MaterialDef
    {
        #region Private Variables
        /// <summary>
        /// Material name.
        /// </summary>
        private String m_sName;
        
        /// <summary>
        /// Material guid.
        /// </summary>
        private Guid m_Guid;

        /// <summary>
        /// Scene instance that owns this Material definition.
        /// </summary>
        private Scene m_oScene;

        /// <summary>
        /// Material preset string.
        /// </summary>
        private String m_sPreset;

        /// <summary>
        /// Material type.
        /// </summary>
        private MaterialTypes m_Type;

        /// <summary>
        /// Parent material definition (or null if top of hierarchy).
        /// </summary>
        private MaterialDef m_Parent;

        /// <summary>
        /// SubMaterial definitions (or null if none).
        /// </summary>
        private MaterialDef[] m_aSubMaterials;
        
        /// <summary>
        /// Texture definitions (or null if none).
        /// </summary>
        private TextureDef[] m_aTextures;
        #endregion // Private Variables

        #region Properties
        /// <summary>
        /// Material name.
        /// </summary>
        public String Name
        {
            get { return (m_sName); }
        }

        /// <summary>
        /// Material guid.
        /// </summary>
        public Guid Guid
        {
            get { return (this.m_Guid); }
            set { this.m_Guid = value; }
        }

        /// <summary>
        /// Scene that this instance belongs too.
        /// </summary>
        public Scene MyScene
        {
            get { return (this.m_oScene); }
        }

        /// <summary>
        /// Material preset string.
        /// </summary>
        public String Preset
        {
            get { return (this.m_sPreset); }
        }

        /// <summary>
        /// Does this material have a non-empty preset string?
        /// </summary>
        public bool HasPresetString
        {
            // An empty string and null both count as having no preset.
            get { return (null != this.m_sPreset && string.Empty != this.m_sPreset); }
        }

        /// <summary>
        /// Material type.
        /// </summary>
        public MaterialTypes MaterialType
        {
            get { return (this.m_Type); }
        }

        /// <summary>
        /// Parent material definition.
        /// </summary>
        public MaterialDef Parent
        {
            get { return (this.m_Parent); }
        }

        /// <summary>
        /// Does this material definition have a parent (i.e. is it top of hierarchy?).
        /// </summary>
        public bool HasParent
        {
            get { return (null != this.m_Parent); }
        }

        /// <summary>
        /// Array of SubMaterial definitions (or null).
        /// </summary>
        public MaterialDef[] SubMaterials
        {
            get { return (this.m_aSubMaterials); }
        }

        /// <summary>
        /// Number of SubMaterial definitions.
        /// </summary>
        public int SubMaterialsCount
        {
            // Returns 0 when there are no sub-materials, so callers can loop without a null check.
            get { return (null != this.m_aSubMaterials ? this.m_aSubMaterials.Length : 0); }
        }

        /// <summary>
        /// Does this material have sub-materials defined?
        /// </summary>
        public bool HasSubMaterials
        {
            // True only when at least one sub-material element was parsed; both parse paths leave
            // the array null when there are none.
            get { return (null != m_aSubMaterials); }
        }

        /// <summary>
        /// Array of Texture definitions (or null).
        /// </summary>
        public TextureDef[] Textures
        {
            get { return (this.m_aTextures); }
        }

        /// <summary>
        /// Number of Texture definitions.
        /// </summary>
        public int TextureCount
        {
            get { return (null != this.m_aTextures  ? this.m_aTextures.Length : 0); }
        }

        /// <summary>
        /// Does this material have textures defined?
        /// </summary>
        public bool HasTextures
        {
            // True only when at least one texture was parsed; the array is never left empty and
            // non-null.
            get { return (null != this.m_aTextures); }
        }
        #endregion // Properties

        #region Public Methods
        /// <summary>
        /// Return list of texture file basenames from this material and it's sub-materials.
        /// </summary>
        /// <returns>Texture file basenames.</returns>
        public IEnumerable<string> GetTextureBasenamesRecursive()
        {
            // A fresh list is filled on each call; duplicate names across sub-materials are kept.
            List<string> textureBasenames = new List<string>();
            this.GetTextureBasenamesRecursive(textureBasenames);
            return (textureBasenames);
        }

        /// <summary>
        /// Return list of texture file filenames from this material and it's sub-materials.
        /// </summary>
        /// <returns>Texture filenames.</returns>
        public IEnumerable<string> GetTextureFilenamesRecursive()
        {
            List<string> textureFilenames = new List<string>();
            this.GetTextureFilenamesRecursive(textureFilenames);
            return (textureFilenames);
        }
        #endregion // Public Methods

        #region Constructors
        /// <summary>
        /// Constructor; from XPathNavigator object (especially after an XPath query).
        /// </summary>
        /// <param name="navigator">XPathNavigator instance.</param>
        /// <param name="scene">Scene instance that this material definition belongs.</param>
        public MaterialDef(XPathNavigator navigator, Scene scene)
        {
            // Any parse failure is logged and rethrown as SceneParseException, with this
            // material's name as far as it was parsed.
            try
            {
                this.m_oScene = scene;
                this.m_Parent = null;
                Parse(navigator);
            }
            catch (System.Exception ex)
            {
                String msg = String.Format(
                    "Invalid Material Definition: {0} {1}.", this.Name,
                    navigator.InnerXml);
                SceneParseException e = new SceneParseException(msg, ex);
                Log.Log__Exception(e, "Error parsing SceneXml.");
                throw (e);
            }
        }

        /// <summary>
        /// Constructor; from XPathNavigator object and parent Materail definition.
        /// </summary>
        /// <param name="navigator">XPathNavigator instance.</param>
        /// <param name="parent">Parent material definition.</param>
        public MaterialDef(XPathNavigator navigator, MaterialDef parent)
        {
            try
            {
                // A sub-material shares its parent's scene; the parent must not be null.
                this.m_oScene = parent.MyScene;
                this.m_Parent = parent;
                Parse(navigator);
            }
            catch (System.Exception ex)
            {
                String msg = String.Format(
                    "Invalid Material Definition: {0} {1}.", this.Name,
                    navigator.InnerXml);
                SceneParseException e = new SceneParseException(msg, ex);
                Log.Log__Exception(e, "Error parsing SceneXml.");
                throw (e);
            }
        }

        /// <summary>
        /// Constructor; from XmlTextReader object.
        /// </summary>
        /// <param name="reader">XmlTextReader instance.</param>
        /// <param name="scene">Scene instance that this material definition belongs.</param>
        public MaterialDef(XmlTextReader reader, Scene scene)
        {
            // The reader constructors do not catch errors, so a bad guid or attribute surfaces as
            // the raw exception.
            this.m_oScene = scene;
            this.m_Parent = null;
            Parse(reader);
        }

        /// <summary>
        /// Constructor; from XmlTextReader object and parent Material definition.
        /// </summary>
        /// <param name="reader">XmlTextReader instance.</param>
        /// <param name="parent">Parent material definition.</param>
        public MaterialDef(XmlTextReader reader, MaterialDef parent)
        {
            this.m_oScene = parent.MyScene;
            this.m_Parent = parent;
            Parse(reader);
        }
        #endregion // Constructors

        #region SceneXml File Parsing
        /// <summary>
        /// Parse all of a SceneXml element skipping all child elements too.
        /// </summary>
        /// <param name="reader">XmlTextReader instance for parsing the SceneXml</param>
        private void ParseSkip(XmlTextReader reader)
        {
            // Consumes the current element and its whole subtree, leaving the reader after its end
            // tag.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            // Advance past our initial element (e.g. "material" or "node")
            reader.ReadStartElement();
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                ParseSkip(reader);
            }
            if (XmlNodeType.Text == reader.NodeType)
                reader.ReadString();
            if (XmlNodeType.EndElement == reader.NodeType)
                reader.ReadEndElement();
        }

        /// <summary>
        /// Parse SceneXml MaterialDef XML fragment.
        /// </summary>
        /// <param name="reader">XmlTextReader instance for parsing the SceneXml</param>
        private void Parse(XmlTextReader reader)
        {
            // An empty element has no members or end tag; ParseAttributes already reads the start
            // tag and so moves past it.
            if (reader.IsEmptyElement)
            {
                this.ParseAttributes(reader);
                return;
            }

            int depth = reader.Depth;
            ParseAttributes(reader);
            // Members are read only after ParseAttributes has moved the reader past the start tag.
            ParseMembers(reader);

            // Advance past the end element if necessary (text only elements => end
            // element is lazy read).
            if (XmlNodeType.Text == reader.NodeType && reader.Depth > depth)
                reader.ReadString();
            if (XmlNodeType.EndElement == reader.NodeType && reader.Depth == depth)
                reader.ReadEndElement();
        }

        /// <summary>
        /// Helper method to Get an attribute value or a default value if it is null or blank.
        /// </summary>
        /// <param name="name">Attribute name.</param>
        /// <param name="reader">XmlTextReader instance to read attributes from.</param>
        /// <param name="defaultValue">Default value to return if attribute is null or blank.</param>
        /// <returns>Attribute value or default value.</returns>
        private String GetAttribute(String name, XmlTextReader reader, String defaultValue)
        {
            String value = reader.GetAttribute(name);
            // Missing, empty and whitespace-only values all fall back to the default.
            if (String.IsNullOrWhiteSpace(value) || String.IsNullOrEmpty(value))
            {
                value = defaultValue;
            }
            return (value);
        }

        /// <summary>
        /// Helper method to Get Guid value or a default value if string is null.
        /// </summary>
        /// <param name="name">Guid string from XmlTextReader instance.</param>
        /// <param name="reader">XmlTextReader instance to read attributes from.</param>
        /// <param name="defaultValue">Default value to return if string argument is null.</param>
        /// <returns>Guid instance for the specified Guid string.</returns>
        private Guid GetAttributeAsGuid(String name, XmlTextReader reader, Guid defaultValue)
        {
            Guid guid = defaultValue;
            String value = reader.GetAttribute(name);
            // Blank values give the default; a malformed guid makes new Guid throw
            // FormatException.
            if (!String.IsNullOrWhiteSpace(value) && !String.IsNullOrEmpty(value))
            {
                guid = new Guid(value);
            }
            return (guid);
        }

        /// <summary>
        /// Parse SceneXml MaterialDef element attributes.
        /// </summary>
        /// <param name="reader">XmlTextReader instance to read attributes from.</param>
        private void ParseAttributes(XmlTextReader reader)
        {
            // Name and preset are stored raw, so a missing attribute leaves null rather than an
            // empty string.
            this.m_sName = reader.GetAttribute(sC_s_s_MaterialName);
            this.m_Guid = GetAttributeAsGuid(sC_s_s_MaterialGuid, reader, new Guid());
            this.m_sPreset = reader.GetAttribute(sC_s_s_MaterialPreset);

            // Parse MaterialTypes enumeration value.
            String strType = GetAttribute(sC_s_s_MaterialType, reader, null);
            // With no type attribute, m_Type keeps its default value; an unknown string maps to
            // None.
            if (!String.IsNullOrEmpty(strType) && !String.IsNullOrWhiteSpace(strType))
            {   
                // Matching is exact and case-sensitive, so "standard" maps to None.
                switch (strType)
                {
                    case "Rage Shader":
                        this.m_Type = MaterialTypes.Rage;
                        break;
                    case "Standard":
                        this.m_Type = MaterialTypes.Standard;
                        break;
                    case "Multi/Sub-Object":
                        this.m_Type = MaterialTypes.MultiMaterial;
                        break;
                    default:
                        this.m_Type = MaterialTypes.None;
                        break;
                }
            }

            // Advance past our initial element (e.g. "material" or "node")
            reader.ReadStartElement();
        }

        /// <summary>
        /// Parse SceneXml MaterialDef element members.
        /// </summary>
        /// <param name="reader">XmlTextReader instance to read attributes from.</param>
        private void ParseMembers(XmlTextReader reader)
        {
            // Unknown elements are skipped whole, so the loop always makes progress.
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                if (String.Equals("submaterials", reader.Name))
                {
                   ParseSubMaterials(reader);
                }
                else if (String.Equals("textures", reader.Name))
                {
                    ParseTextures(reader);
                }
                else
                {
                    // Ensure we never get stuck if people are adding
                    // new custom nodes.
                    ParseSkip(reader);
                }
            }

            // Advance past the end element if necessary (text only elements => end
            // element is lazy read).
            if (XmlNodeType.Text == reader.NodeType)
                reader.ReadString();
            // This consumes the material's own end tag; Parse's later checks then see the next
            // node, which lies outside the material, and leave it.
            if (XmlNodeType.EndElement == reader.NodeType)
                reader.ReadEndElement();
        }

        /// <summary>
        /// Parse SceneXml MaterialDef element sub-materials.
        /// </summary>
        /// <param name="reader">XmlTextReader instance to read attributes from.</param>
        private void ParseSubMaterials(XmlTextReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            // Advance past our initial element (e.g. "submaterials")
            reader.ReadStartElement();

            List<MaterialDef> materials = new List<MaterialDef>();
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                // Each nested material gets this material as its parent and shares its scene.
                if (String.Equals("material", reader.Name))
                {
                    MaterialDef material = new MaterialDef(reader, this);
                    materials.Add(material);
                }
                else
                {
                    // Ensure we never get stuck if people are adding
                    // new custom nodes.
                    ParseSkip(reader);
                }
            }
            // An element with no materials leaves the array null, so HasSubMaterials stays false.
            if (materials.Count > 0)
            {
                this.m_aSubMaterials = materials.ToArray();
            }

            // Advance past the end element if necessary (text only elements => end
            // element is lazy read).
            if (XmlNodeType.Text == reader.NodeType)
                reader.ReadString();
            if (XmlNodeType.EndElement == reader.NodeType)
                reader.ReadEndElement();
        }

        /// <summary>
        /// Parse SceneXml MaterialDef element textures.
        /// </summary>
        /// <param name="reader">XmlTextReader instance to read attributes from.</param>
        private void ParseTextures(XmlTextReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            // Advance past our initial element (e.g. "textures")
            reader.ReadStartElement();

            List<TextureDef> texturesDef = new List<TextureDef>();
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                if (String.Equals("texture", reader.Name))
                {
                    TextureDef textureDef = new TextureDef(reader, this);
                    texturesDef.Add(textureDef);
                }
                else
                {
                    // Ensure we never get stuck if people are adding
                    // new custom nodes.
                    ParseSkip(reader);
                }
            }
            // An element with no textures leaves the array null, so HasTextures stays false.
            if (texturesDef.Count > 0)
            {
                this.m_aTextures = texturesDef.ToArray();
            }

            // Advance past the end element if necessary (text only elements => end
            // element is lazy read).
            if (XmlNodeType.Text == reader.NodeType)
                reader.ReadString();
            if (XmlNodeType.EndElement == reader.NodeType)
                reader.ReadEndElement();
        }
        #endregion // SceneXml File Parsing

        #region XPathNavigator Data Block Parsing
        /// <summary>
        /// These attribute names are shared by the reader path and the navigator path.
        /// </summary>
        private static readonly String sC_s_s_MaterialName = "name";
        private static readonly String sC_s_s_MaterialType = "type";
        private static readonly String sC_s_s_MaterialGuid = "guid";
        private static readonly String sC_s_s_MaterialPreset = "preset";
        private static readonly XPathExpression sC_s_xpath_XPathMaterialDefAttrs =
            XPathExpression.Compile("@*");
        private static readonly XPathExpression sC_s_xpath_XPathSubMaterialDefs =
            XPathExpression.Compile("submaterials/material");
        private static readonly XPathExpression sC_s_xpath_XPathTexturesDef =
            XPathExpression.Compile("textures/texture");

        /// <summary>
        /// SceneXml MaterialDef element parsing; using XPathNavigator object.
        /// </summary>
        /// <param name="navigator">XPathNavigator instance to navigate.</param>
        /// <remarks>
        /// This parsing method can be used once when initially loading a SceneXml
        /// as it selects all of the data for this and children MaterialDef instances
        /// at once.
        /// </remarks>
        private void Parse(XPathNavigator navigator)
        {
            // "@*" selects every attribute of the material element; unrecognised names are
            // ignored.
            XPathNodeIterator iter = navigator.Select(sC_s_xpath_XPathMaterialDefAttrs);
            while (iter.MoveNext())
            {
                if (typeof(String) == iter.Current.ValueType)
                {
                    String value = iter.Current.TypedValue as String;

                    if (sC_s_s_MaterialName == iter.Current.Name)
                    {
                        this.m_sName = value;
                    }
                    if (sC_s_s_MaterialGuid == iter.Current.Name)
                    {
                        // A malformed guid throws; the constructor wraps this in
                        // SceneParseException.
                        this.m_Guid = new Guid(value);
                    }
                    if (sC_s_s_MaterialType == iter.Current.Name)
                    {
                        // This must stay in step with the mapping in ParseAttributes so that both
                        // load paths give the same type.
                        switch (value)
                        {
                            case "Rage Shader":
                                this.m_Type = MaterialTypes.Rage;
                                break;
                            case "Standard":
                                this.m_Type = MaterialTypes.Standard;
                                break;
                            case "Multi/Sub-Object":
                                this.m_Type = MaterialTypes.MultiMaterial;
                                break;
                            default:
                                this.m_Type = MaterialTypes.None;
                                break;
                        }
                    }
                    if (sC_s_s_MaterialPreset == iter.Current.Name)
                    {
                        this.m_sPreset = value;
                    }
                    // Ignore all other element attributes.
                }
            }

            // Textures are parsed before sub-materials; neither depends on the other.
            ParseTextures(navigator);
            ParseSubMaterials(navigator);
        }

        /// <summary>
        /// Parse SceneXml MaterialDef "submaterials" element; using XPathNavigator instance.
        /// </summary>
        /// <param name="navigator">XPathNavigator instance to navigate.</param>
        /// <remarks>
        /// This method does most of the grunt work of the XML file parsing; creating
        /// the children MaterialDef instances using the passed-in XPathNavigator
        /// instance (the expression "submaterials/material" is designed for this specific
        /// method).
        /// </remarks>
        private void ParseSubMaterials(XPathNavigator navigator)
        {
            XPathNodeIterator iter = navigator.Select(sC_s_xpath_XPathSubMaterialDefs);
            // Count is taken before iterating, and the array is sized to it; no matches leave the
            // array null.
            if (iter.Count > 0)
            {
                this.m_aSubMaterials = new MaterialDef[iter.Count];
                while (iter.MoveNext())
                {
                    XPathNavigator navclone = iter.Current;
                    // Nested materials are parsed recursively through the parent constructor, so a
                    // whole tree is built in one call.
                    MaterialDef submtldef = new MaterialDef(navclone, this);
                    // CurrentPosition is 1-based, hence the -1 for the array index.
                    this.m_aSubMaterials[iter.CurrentPosition - 1] = submtldef;
                }
            }
        }

        /// <summary>
        /// Parse SceneXml MaterialDef "textures" element; using XPathNavigator instance.
        /// </summary>
        /// <param name="navigator">XPathNavigator instance to navigate.</param>
        /// <remarks>
        /// Creates the TextureDef instances using the passed-in XPathNavigator
        /// instance (the expression "textures/texture" is designed for this specific
        /// method).
        /// </remarks>
        private void ParseTextures(XPathNavigator navigator)
        {
            XPathNodeIterator iter = navigator.Select(sC_s_xpath_XPathTexturesDef);
            if (iter.Count > 0)
            {
                this.m_aTextures = new TextureDef[iter.Count];
                while (iter.MoveNext())
                {
                    XPathNavigator navclone = iter.Current;
                    // Each texture records this material as its parent.
                    TextureDef submtldef = new TextureDef(navclone, this);
                    this.m_aTextures[iter.CurrentPosition - 1] = submtldef;
                }
            }
        }
        #endregion // XPathNavigator Data Block Parsing
     
        /// <summary>
        /// Implementation for getting texture basenames recursively.
        /// </summary>
        /// <param name="textureBasenames">Collection to add texture basenames to.</param>
        private void GetTextureBasenamesRecursive(ICollection<string> textureBasenames)
        {
            // A multi-material takes textures only from its sub-materials and ignores its own
            // texture list.
            if (MaterialTypes.MultiMaterial == this.MaterialType)
            {
                // Multi-material; recurse into sub-materials.
                if (null != this.SubMaterials)
                {
                    foreach (MaterialDef mtldef in this.SubMaterials)
                    {
                        mtldef.GetTextureBasenamesRecursive(textureBasenames);
                    }
                    // With no sub-materials, a multi-material returns without adding anything,
                    // since the else branch is not reached.
                    return;
                }
            }
            else if (this.HasTextures)
            {
                // Standard material.
                foreach (TextureDef texdef in this.Textures)
                {
                    // GetFileNameWithoutExtension strips the directory and the last extension,
                    // e.g. "maps/wall.dds" becomes "wall". A null path gives null.
                    textureBasenames.Add(Path.GetFileNameWithoutExtension(texdef.FilePath));
                }
            }
        }

        /// <summary>
        /// Implementation for getting texture filenames recursively.
        /// </summary>
        /// <param name="textureFilenames">Collection to add texture filenames to.</param>
        private void GetTextureFilenamesRecursive(ICollection<string> textureFilenames)
        {
            // Same walk as the basename version, but adds full paths as stored.
            if (MaterialTypes.MultiMaterial == this.MaterialType)
            {
                // Multi-material; recurse into sub-materials.
                if (null != this.SubMaterials)
                {
                    foreach (MaterialDef mtldef in this.SubMaterials)
                    {
                        mtldef.GetTextureFilenamesRecursive(textureFilenames);
                    }
                    return;
                }
            }
            else if (this.HasTextures)
            {
                // Standard material.
                foreach (TextureDef texdef in this.Textures)
                {
                    // The path is added as stored; it can be empty or null depending on the load
                    // path.
                    textureFilenames.Add(texdef.FilePath);
                }
            }
        }
    }

} // LORVIVIO.SceneXml.Material namespace
