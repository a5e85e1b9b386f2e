using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Asset;

namespace LORVIVIO.Model.GlobalTXD
{
    /// <summary>
    /// A single texture within the global texture dictionary's flat list
    /// </summary>
    public class GlobalTexture : ModelBase, ITextureChild
    {
        #region Private Variables

        /// <summary>
        /// The name of the filename attribute in the global texture xml
        /// </summary>
        private const string FilenameAttribute = "filename";

        /// <summary>
        /// The name of the alpha attribute in the global texture xml
        /// </summary>
        private const string AlphaAttribute = "alpha";

        /// <summary>
        /// Name of the stream
        /// </summary>
        private string m_sStreamName;

        /// <summary>
        /// Texture Dictionary this is contained in
        /// </summary>
        private ITextureContainer m_parent;

        /// <summary>
        /// The root object for this game
        /// </summary>
        private GlobalRoot m_root;

        /// <summary>
        /// The local location of the alpha texture
        /// </summary>
        private string m_sAlphaFilepath;

        /// <summary>
        /// The filename of the stream (or where it should be built to)
        /// </summary>
        private string m_streamFilename;

        /// <summary>
        /// The size of the stream
        /// </summary>
        private int m_streamSize = -1;

        /// <summary>
        /// The amount of instances of this texture
        /// </summary>
        private int m_instanceCount = 1;

        /// <summary>
        /// The amount of instances of this texture when promoted
        /// </summary>
        private int m_instanceCountIfPromoted = 1;

        /// <summary>
        /// The instance count as a percentage of all children containers
        /// </summary>
        private float m_instanceCountAsPercentage;

        /// <summary>
        /// The instance count as a percentage of all children containers
        /// </summary>
        private float m_instanceCountIfPromotedAsPercentage;
        #endregion

        #region Public Properties
        /// <summary>
        /// Name (without extension) of the texture, also used as the reference in code etc.
        /// </summary>
        public string StreamName
        {
            get { return m_sStreamName; }
            set { m_sStreamName = value; }
        }
        /// <summary>
        /// Getter, setter for Filename
        /// </summary>
        public string Filename
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the parent texture dictionary that contains this item
        /// </summary>
        public ITextureContainer Parent
        {
            get
            {
                return m_parent;
            }
            set
            {
                SetPropertyValue(ref m_parent, value, "Parent");
            }
        }

        /// <summary>
        /// Gets or sets the root gameview object for this texture
        /// </summary>
        public GlobalRoot Root
        {
            get
            {
                return m_root;
            }
            set
            {
                SetPropertyValue(ref m_root, value, "Root");
            }
        }

        /// <summary>
        /// Gets whether or not there is an alpha texture associated with this 
        /// texture
        /// </summary>
        public bool HasAlphaTexture
        {
            get
            {
                // An alpha path that is either null or empty means there is no alpha texture.
                return m_sAlphaFilepath != null && m_sAlphaFilepath != String.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the local location of the alpha texture
        /// </summary>
        public string AlphaFilepath
        {
            get
            {
                return m_sAlphaFilepath;
            }
            set
            {
                m_sAlphaFilepath = value;
            }
        }

        /// <summary>
        /// Returns the alpha texture name, if any
        /// </summary>
        public string AlphaTextureName
        {
            get
            {
                if (!this.HasAlphaTexture)
                {
                    return String.Empty;
                }
                return Path.GetFileNameWithoutExtension(m_sAlphaFilepath);
            }
        }

        /// <summary>
        /// Contains the size in bytes of the stream
        /// Is -1 until first queried
        /// Then first time queried it determines it from file
        /// </summary>
        public int StreamSize
        {
            get
            {
                // -1 marks the size as not yet found; once DetermineStreamProperties runs it sets
                // 0 or the file length, so the file is checked at most once unless the size is set
                // back to -1.
                if (m_streamSize == -1)
                {
                    DetermineStreamProperties();
                }

                return m_streamSize;
            }
            private set
            {
                m_streamSize = value;
            }
        }

        /// <summary>
        /// Records where the texture should be built to
        /// </summary>
        public string StreamFilename
        {
            get
            {
                // Null means not yet found. DetermineStreamProperties always leaves a non-null
                // value, an empty string only for the moment before the ".tif" path is built, so
                // this lookup runs once.
                if (m_streamFilename == null)
                {
                    DetermineStreamProperties();
                }

                return m_streamFilename;
            }
            private set
            {
                m_streamFilename = value;
            }
        }

        /// <summary>
        /// The amount of instances of this texture
        /// </summary>
        public int InstanceCount
        {
            get { return m_instanceCount; }
            set
            {
                // The share is worked out only when the parent and the grandparent are both
                // GlobalTextureDictionary. For any other parent the old percentage is left as it
                // was.
                SetPropertyValue(ref m_instanceCount, value, "InstanceCount");

                // Set the instance count as a percentage of all texture dictionaries
                if (this.Parent is GlobalTextureDictionary)
                {
                    GlobalTextureDictionary parent = (this.Parent as GlobalTextureDictionary);
                    if (parent.Parent is GlobalTextureDictionary)
                    {
                        uint containerDivisor = (uint)(parent.Parent as GlobalTextureDictionary).GlobalTextureDictionaries.Count;
                        // This is a fraction, not a percentage. For example, 3 uses out of 12
                        // dictionaries gives 0.25. If the count of dictionaries is 0, float
                        // division gives Infinity or NaN rather than throwing.
                        this.InstanceCountAsPercentage = (float)value / (float)containerDivisor;
                    }
                }
            }
        }

        /// <summary>
        /// The instance count as a percentage of all texture dictionaries
        /// </summary>
        public float InstanceCountAsPercentage
        {
            get { return m_instanceCountAsPercentage; }
            set
            {
                SetPropertyValue(ref m_instanceCountAsPercentage, value, "InstanceCountAsPercentage");
            }
        }

        /// <summary>
        /// The amount of instances of this texture when promoted
        /// </summary>
        public int InstanceCountIfPromoted
        {
            get { return m_instanceCountIfPromoted; }
            set
            {
                SetPropertyValue(ref m_instanceCountIfPromoted, value, "InstanceCountIfPromoted");

                // Set the instance count if promoted a percentage of all texture dictionaries
                if (this.Parent is GlobalTextureDictionary)
                {
                    GlobalTextureDictionary parent = (this.Parent as GlobalTextureDictionary);
                    // The promoted share needs three GlobalTextureDictionary levels above the
                    // texture, and divides by the number of dictionaries under the
                    // great-grandparent.
                    if (parent.Parent is GlobalTextureDictionary && (parent.Parent as GlobalTextureDictionary).Parent is GlobalTextureDictionary)
                    {
                        uint containerDivisor = (uint)(parent.Parent as GlobalTextureDictionary).Parent.GlobalTextureDictionaries.Count;
                        // As with InstanceCount, a divisor of 0 yields Infinity or NaN. For
                        // example, 4 out of 8 gives 0.5.
                        this.InstanceCountIfPromotedAsPercentage = (float)value / (float)containerDivisor;
                    }
                }
            }
        }
        
        /// <summary>
        /// The instance count if promoted as a percentage
        /// </summary>
        public float InstanceCountIfPromotedAsPercentage
        {
            get { return m_instanceCountIfPromotedAsPercentage; }
            set
            {
                SetPropertyValue(ref m_instanceCountIfPromotedAsPercentage, value, "InstanceCountIfPromotedAsPercentage");
            }
        }
        #endregion

        #region Contructor(s)

        /// <summary>
        /// The main constructor that creates a texture from an existing source texture
        /// </summary>
        /// <param name="texture">Texture to copy from</param>
        /// <param name="parent">Parent to use</param>
        public GlobalTexture(SourceTexture texture, GlobalTextureDictionary parent)
        {
            this.StreamName = texture.StreamName;
            this.Filename = texture.Filename;
            this.AlphaFilepath = texture.AlphaFilepath;
            this.Root = parent.Root;
            this.Parent = parent;
            // The stream file path and size are copied straight from the source, so this texture
            // never looks at the disk on its own unless the source size was -1.
            this.StreamFilename = texture.StreamFilename;
            // A source size of -1 is copied as -1, so the file lookup is then left to this
            // texture's first read.
            this.StreamSize = texture.StreamSize;
        }

        /// <summary>
        /// Creates a texture from another existing global texture
        /// </summary>
        /// <param name="texture">Texture to copy from</param>
        /// <param name="parent">Parent to use</param>
        public GlobalTexture(GlobalTexture texture, GlobalTextureDictionary parent)
        {
            this.StreamName = texture.StreamName;
            this.Filename = texture.Filename;
            this.AlphaFilepath = texture.AlphaFilepath;
            this.Root = parent.Root;
            this.Parent = parent;
            this.StreamFilename = texture.StreamFilename;
            this.StreamSize = texture.StreamSize;
        }

        /// <summary>
        /// Constructor to create the texture from the xml.
        /// </summary>
        public GlobalTexture(System.Xml.XmlReader reader, GlobalTextureDictionary parent)
        {
            // Root and Parent must be set before Deserialise runs, because the InstanceCount
            // setters and the stream lookup walk through them.
            this.Root = parent.Root;
            this.Parent = parent;

            Deserialise(reader);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determines the size of the stream (or where it should be built to)
        /// </summary>
        private void DetermineStreamProperties()
        {
            // Both values are reset first, so a missing file leaves a size of 0 and not -1. The
            // getters then stop asking again, and a texture with no built file reports 0 bytes.
            this.StreamSize = 0;
            this.StreamFilename = String.Empty;

            bool bSuccess = false;
            // Root and its TextureLocation must be set before either stream getter is first read,
            // or this line throws. The constructors set Root from the parent before anything else.
            string rootStreamFilename = Path.Combine(Root.TextureLocation, StreamName);

            // The path is kept even when the file is absent, because it also records where the
            // texture should be built to. For example, a StreamName of "wall" gives
            // "<TextureLocation>/wall.tif".
            this.StreamFilename = rootStreamFilename + ".tif";
            if (File.Exists(this.StreamFilename))
            {
                bSuccess = true;
            }

            if (bSuccess)
            {
                FileInfo file = new FileInfo(this.StreamFilename);
                // The file length is cast to int, so a file over int.MaxValue bytes does not give
                // its true size here.
                this.StreamSize = (int)file.Length;
            }
        }


        #region Serialisation Methods
        static private readonly System.Xml.XPath.XPathExpression sC_s_xpath_XPathAttributes =
            System.Xml.XPath.XPathExpression.Compile("@*");
        /// <summary>
        /// Writes this texture as a child element of the given node
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="parentNode"></param>
        public void Serialise(System.Xml.XmlDocument xmlDoc, System.Xml.XmlElement parentNode)
        {
            System.Xml.XmlElement textureNode = xmlDoc.CreateElement("globalTexture");
            textureNode.SetAttribute(FilenameAttribute, Filename);
            // The alpha attribute is written even when there is no alpha, so a round trip can turn
            // a missing attribute into an empty one.
            textureNode.SetAttribute(AlphaAttribute, AlphaFilepath);
            parentNode.AppendChild(textureNode);
        }

        /// <summary>
        /// Reads this texture from the current element of the reader
        /// </summary>
        /// <param name="reader"></param>
        public void Deserialise(System.Xml.XmlReader reader)
        {
            // GetAttribute returns null when the attribute is absent, so Filename and
            // AlphaFilepath can be null here. HasAlphaTexture treats null and empty the same way.
            this.Filename = reader.GetAttribute(FilenameAttribute);
            this.AlphaFilepath = reader.GetAttribute(AlphaAttribute);
            // The stream name joins the two base names with no separator. For example, "brick.tga"
            // with alpha "brick_a.tga" gives "brickbrick_a". With no alpha attribute only the
            // texture's own base name is used. Two textures with the same pair of names end up
            // with the same StreamName.
            this.StreamName = Path.GetFileNameWithoutExtension(Filename) + Path.GetFileNameWithoutExtension(AlphaFilepath);

            // Skip moves the reader past this element and its children, so the caller's read loop
            // carries on at the next sibling.
            reader.Skip();
        }
        #endregion // Serialisation Methods
        #endregion // Methods
    }

} // LORVIVIO.Model.GlobalTXD namespace
