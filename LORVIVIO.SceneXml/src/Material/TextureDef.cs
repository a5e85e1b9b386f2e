using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.SceneXml.Material
{
    /// <summary>
    /// Texture definition wrapper class.
    /// </summary>
    public class TextureDef
    {
        #region Private Variables
        /// <summary>
        /// Width and height names are declared but not read by either parse path.
        /// </summary>
        private static readonly String sC_s_s_TextureFilePath = "filename";
        private static readonly String sC_s_s_TextureWidth = "width";
        private static readonly String sC_s_s_TextureHeight = "height";
        private static readonly String sC_s_s_TextureType = "type";
        private static readonly XPathExpression sC_s_xpath_XPathTextureDefAttrs =
            XPathExpression.Compile("@*");

        /// <summary>
        /// Texture file path.
        /// </summary>
        private String m_sFilePath;

        /// <summary>
        /// Parent material definition.
        /// </summary>
        private MaterialDef m_Parent;

        /// <summary>
        /// Texture type.
        /// </summary>
        private TextureTypes m_Type;
        #endregion // Private Variables

        #region Properties
        /// <summary>
        /// Texture file path.
        /// </summary>
        public String FilePath
        {
            get { return (m_sFilePath); }
        }

        /// <summary>
        /// Parent material definition.
        /// </summary>
        public MaterialDef Parent
        {
            get { return (this.m_Parent); }
            internal set { this.m_Parent = value; }
        }

        /// <summary>
        /// Texture type.
        /// </summary>
        public TextureTypes Type
        {
            get { return (this.m_Type); }
        }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor; from XPathNavigator object and parent Material definition.
        /// </summary>
        /// <param name="navigator">XPathNavigator instance.</param>
        /// <param name="parent">Parent material definition.</param>
        public TextureDef(XPathNavigator navigator, MaterialDef parent)
        {
            try
            {
                // A failure is logged and rethrown as SceneParseException with the file path as
                // far as it was parsed.
                this.m_Parent = parent;
                Parse(navigator);
            }
            catch (System.Exception ex)
            {
                String msg = String.Format(
                    "Invalid Material Definition: {0} {1}.", this.m_sFilePath,
                    navigator.InnerXml);
                SceneParseException e = new SceneParseException(msg, ex);
                Log.Log__Exception(e, "Error parsing SceneXml.");
                throw (e);
            }
        }

        /// <summary>
        /// Constructor; from XmlTextReader object and parent Material definition.
        /// </summary>
        /// <param name="reader">XmlTextReader instance.</param>
        /// <param name="parent">Parent material definition.</param>
        public TextureDef(XmlTextReader reader, MaterialDef parent)
        {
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
        /// Parse SceneXml TextureDef XML fragment.
        /// </summary>
        /// <param name="reader">XmlTextReader instance for parsing the SceneXml</param>
        private void Parse(XmlTextReader reader)
        {
            // An empty texture element has no end tag; ParseAttributes reads past its start tag.
            if (reader.IsEmptyElement)
            {
                this.ParseAttributes(reader);
                return;
            }

            int depth = reader.Depth;
            ParseAttributes(reader);
            ParseMembers(reader);

            // Advance past the end element if necessary (text only elements => end
            // element is lazy read).
            if (XmlNodeType.Text == reader.NodeType && reader.Depth > depth)
                reader.ReadString();
            if (XmlNodeType.EndElement == reader.NodeType && reader.Depth >= depth)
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
        /// Helper method to Get Int value or a default value if string is null.
        /// </summary>
        /// <param name="name">Attribute name.</param>
        /// <param name="reader">XmlTextReader instance to read attributes from.</param>
        /// <param name="defaultValue">Default value to return if attribute is null or blank.</param>
        /// <returns>Attribute value as an integer or default value.</returns>
        private int GetAttributeAsInt(String name, XmlTextReader reader, int defaultValue)
        {
            int i = defaultValue;
            String value = reader.GetAttribute(name);
            // Blank values give the default; non-numeric or out-of-range values make Int32.Parse
            // throw.
            if (!String.IsNullOrWhiteSpace(value) && !String.IsNullOrEmpty(value))
            {   
                i = Int32.Parse(value);
            }
            return (i);
        }

        /// <summary>
        /// Parse SceneXml TextureDef element attributes.
        /// </summary>
        /// <param name="reader">XmlTextReader instance to read attributes from.</param>
        private void ParseAttributes(XmlTextReader reader)
        {
            // The reader path defaults a missing filename to "", while the navigator path leaves
            // it null.
            this.m_sFilePath = GetAttribute(sC_s_s_TextureFilePath, reader, String.Empty);

            // Parse TextureTypes enumeration value.
            String strType = GetAttribute(sC_s_s_TextureType, reader, String.Empty);
            if (!String.IsNullOrEmpty(strType) && !String.IsNullOrWhiteSpace(strType))
            {
                // Exact names are tried first; the default branch then matches by substring, so
                // for example "Diffuse Map" still becomes DiffuseMap.
                switch (strType)
                {
                    case "Diffuse Texture":
                        m_Type = TextureTypes.DiffuseMap;
                        break;
                    case "Bump Texture":
                        m_Type = TextureTypes.BumpMap;
                        break;
                    case "Specular Texture":
                        m_Type = TextureTypes.SpecularMap;
                        break;
                    case "Diffuse Texture Alpha":
                        m_Type = TextureTypes.DiffuseAlpha;
                        break;
                    case "Bump Texture Alpha":
                        m_Type = TextureTypes.BumpAlpha;
                        break;
                    case "Specular Texture Alpha":
                        m_Type = TextureTypes.SpecularAlpha;
                        break;
                    case "Ambient Texture":
                        m_Type = TextureTypes.AmbientMap;
                        break;
                    case "Specular Level":
                        m_Type = TextureTypes.SpecularLevelMap;
                        break;
                    case "Glossiness":
                        m_Type = TextureTypes.GlossMap;
                        break;
                    case "Self-illumination":
                        m_Type = TextureTypes.SelfIlluminationMap;
                        break;
                    case "Opacity Texture":
                        m_Type = TextureTypes.OpacityMap;
                        break;
                    case "Filter color Texture":
                        m_Type = TextureTypes.FilterColourMap;
                        break;
                    case "Reflection Texture":
                        m_Type = TextureTypes.ReflectionMap;
                        break;
                    case "Refraction Texture":
                        m_Type = TextureTypes.RefractionMap;
                        break;
                    case "Displacement Texture":
                        m_Type = TextureTypes.DisplacementMap;
                        break;
                    default:
                        // Substring checks run in a fixed order: a value containing both "Diffuse"
                        // and "Bump" maps to DiffuseMap. The navigator path has no such fallback.
                        if (strType.Contains("Diffuse"))
                        {
                            m_Type = TextureTypes.DiffuseMap;
                        }
                        else if (strType.Contains("Bump"))
                        {
                            m_Type = TextureTypes.BumpMap;
                        }
                        else if (strType.Contains("Specular"))
                        {
                            m_Type = TextureTypes.SpecularMap;
                        }
                        else
                            m_Type = TextureTypes.None;
                        break;
                }
            }

            // Advance past our initial element (e.g. "material" or "node")
            reader.ReadStartElement();
        }

        /// <summary>
        /// Parse SceneXml TextureDef element members.
        /// </summary>
        /// <param name="reader">XmlTextReader instance to read attributes from.</param>
        private void ParseMembers(XmlTextReader reader)
        {
            // Texture elements have no child content that is used; every child element is skipped
            // whole.
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                ParseSkip(reader);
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
        /// SceneXml TextureDef element parsing; using XPathNavigator object.
        /// </summary>
        /// <param name="navigator">XPathNavigator instance to navigate.</param>
        private void Parse(XPathNavigator navigator)
        {
            // Parse attributes using XPath query.
            XPathNodeIterator iter = navigator.Select(sC_s_xpath_XPathTextureDefAttrs);
            // Every attribute is visited; only the filename and type are used.
            while (iter.MoveNext())
            {
                if (typeof(String) == iter.Current.ValueType)
                {
                    String value = iter.Current.TypedValue as String;

                    if (sC_s_s_TextureFilePath == iter.Current.Name)
                    {
                        this.m_sFilePath = value;
                    }
                    if (sC_s_s_TextureType == iter.Current.Name)
                    {   
                        // Unlike the reader path, unlisted names map straight to None without
                        // substring matching.
                        switch (value)
                        {
                            case "Diffuse Texture":
                                m_Type = TextureTypes.DiffuseMap;
                                break;
                            case "Bump Texture":
                                m_Type = TextureTypes.BumpMap;
                                break;
                            case "Specular Texture":
                                m_Type = TextureTypes.SpecularMap;
                                break;
                            case "Diffuse Texture Alpha":
                                m_Type = TextureTypes.DiffuseAlpha;
                                break;
                            case "Bump Texture Alpha":
                                m_Type = TextureTypes.BumpAlpha;
                                break;
                            case "Specular Texture Alpha":
                                m_Type = TextureTypes.SpecularAlpha;
                                break;
                            case "Ambient Texture":
                                m_Type = TextureTypes.AmbientMap;
                                break;
                            case "Specular Level":
                                m_Type = TextureTypes.SpecularLevelMap;
                                break;
                            case "Glossiness":
                                m_Type = TextureTypes.GlossMap;
                                break;
                            case "Self-illumination":
                                m_Type = TextureTypes.SelfIlluminationMap;
                                break;
                            case "Opacity Texture":
                                m_Type = TextureTypes.OpacityMap;
                                break;
                            case "Filter color Texture":
                                m_Type = TextureTypes.FilterColourMap;
                                break;
                            case "Reflection Texture":
                                m_Type = TextureTypes.ReflectionMap;
                                break;
                            case "Refraction Texture":
                                m_Type = TextureTypes.RefractionMap;
                                break;
                            case "Displacement Texture":
                                m_Type = TextureTypes.DisplacementMap;
                                break;
                            default:
                                m_Type = TextureTypes.None;
                                break;
                        }
                    }
                }
            }
        }
        #endregion // XPathNavigator Data Block Parsing
    }
} // LORVIVIO.SceneXml.Material namespace
