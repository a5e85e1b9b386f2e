using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

using System.IO;
using LORVIVIO.Base.Editor;

namespace LORVIVIO.Model.GlobalTXD
{
    /// <summary>
    /// A texture read from a source dictionary, which can be promoted to the parent global
    /// dictionary. Stream size and stream filename are worked out lazily from the root texture
    /// folder.
    /// </summary>
    public class SourceTexture : ModelBase, ITextureChild
    {
        #region Serialisation attribute tags
        private static readonly String FilenameAttribute = "filename";
        private static readonly String AlphaAttribute = "alpha";
        #endregion

        #region XPath expressions
        // Blindly get all the attribute nodes
        private static readonly XPathExpression sC_s_xpath_XPathAttributes =
            XPathExpression.Compile("@*");
        #endregion
        private String m_sStreamName;
        /// <summary>
        /// Name of the texture without any path
        /// </summary>
        public String StreamName
        {
            get { return m_sStreamName; }
            set { m_sStreamName = value; }
        }

        /// <summary>
        /// Full path to the texture 
        /// </summary>
        public String Filename
        {
            get;
            set;
        }

        /// <summary>
        /// The parent collection that this child is contained within
        /// </summary>
        private ITextureContainer m_parent;
        public ITextureContainer Parent
        {
            get { return m_parent; }
            set
            {
                SetPropertyValue(ref m_parent, value, "Parent");
            }
        }


        /// <summary>
        /// The root object of the global txd tree.
        /// </summary>
        private GlobalRoot m_root;
        public GlobalRoot Root
        {
            get { return m_root; }
            set
            {
                SetPropertyValue(ref m_root, value, "Root");
            }
        }

        /// <summary>
        /// For checking the texture out with this object
        /// </summary>
        private bool m_promoted;
        public bool Promoted 
        {
            get { return m_promoted; }
            set
            {
                // Only a real change notifies the parent, so setting the same value twice does not
                // raise a second promotion event.
                if (!SetPropertyValue(ref m_promoted, value, "Promoted"))
                    return;

                // Parent must already be set before Promoted is assigned, which is why every
                // constructor sets Parent first.
                this.Parent.OnPromotionChanged(this, value);
            }
        }

        /// <summary>
        /// For checking whether this texture has a valid alpha texture
        /// </summary>
        public bool HasAlphaTexture
        {
            get
            {
                // Null and empty both mean there is no alpha texture.
                return m_sAlphaFilepath != null && m_sAlphaFilepath != String.Empty;
            }
        }

        /// <summary>
        /// Alpha filepath, so we can tell whether we need to pak it
        /// </summary>
        private String m_sAlphaFilepath;
        public String AlphaFilepath
        {
            get { return m_sAlphaFilepath; }
            set
            {
                m_sAlphaFilepath = value;
            }
        }

        /// <summary>
        /// The name of the alpha texture e.g. if HasAlphaTexture is true this will
        /// be the name of the texture that contains its alpha else it will be and
        /// empty string.
        /// </summary>
        public String AlphaTextureName
        {
            get
            {
                if (HasAlphaTexture == false)
                    return String.Empty;

                return Path.GetFileNameWithoutExtension(m_sAlphaFilepath);
            }
        }
        /// <summary>
        /// -1 marks the size as not yet worked out; a missing file leaves it at 0, so the disk is
        /// checked only once.
        /// </summary>
        private int m_streamSize = -1;

        /// <summary>
        /// Texture size
        /// </summary>
        public int StreamSize
        {
            get
            {
                // The first read touches the file system and may raise size notifications on the
                // parent.
                if (m_streamSize == -1)
                {
                    DetermineStreamProperties();
                }
                return m_streamSize;
            }
            private set { m_streamSize = value; }
        }

        private String m_streamFilename;
        /// <summary>
        /// Filename of the texture stream
        /// </summary>
        public String StreamFilename
        {
            get
            {
                // Null means the name is not yet worked out; after the lookup it is never null
                // again.
                if (m_streamFilename == null)
                {
                    DetermineStreamProperties();
                }
                return m_streamFilename;
            } 
            private set { m_streamFilename = value; }
        }

        private int m_instanceCount = 1;

        /// <summary>
        /// Header data to check which textures have already been added to a global
        /// </summary>
        public int InstanceCount
        {
            get { return m_instanceCount; }
            set
            {
                // The percentage is recalculated whenever the value is assigned, even if the count
                // itself did not change.
                SetPropertyValue(ref m_instanceCount, value, "InstanceCount");

                // also need to calculate the percentage field
                if (Parent is SourceTextureDictionary)
                {
                    SourceTextureDictionary parentSource = this.Parent as SourceTextureDictionary;
                    if (parentSource.Parent is GlobalTextureDictionary)
                    {
                        // This is a fraction, not a percentage: 3 uses among 12 source
                        // dictionaries gives 0.25. An empty sibling list divides by zero, and
                        // float division then gives infinity or NaN rather than throwing.
                        this.InstanceCountAsPercentage = ((float)value / (float)(parentSource.Parent as GlobalTextureDictionary).SourceTextureDictionaries.Count);
                    }
                }
            }
        }

        private float m_instanceCountAsPercentage;

        /// <summary>
        /// This represents the number of times this texture is used a percentage of all the data from the source generation
        /// </summary>
        public float InstanceCountAsPercentage
        {
            get { return m_instanceCountAsPercentage; }
            set
            {
                SetPropertyValue(ref m_instanceCountAsPercentage, value, "InstanceCountAsPercentage");
            }
        }

        private int m_instanceCountIfPromoted = 1;

        /// <summary>
        /// Header data to check the number of times the texture would be used if its promoted to the above parent
        /// </summary>
        public int InstanceCountIfPromoted
        {
            get { return m_instanceCountIfPromoted; }
            set
            {
                SetPropertyValue(ref m_instanceCountIfPromoted, value, "InstanceCountIfPromoted");

                // also need to calculate the percentage field
                if (Parent is SourceTextureDictionary)
                {
                    SourceTextureDictionary parentSource = this.Parent as SourceTextureDictionary;
                    // This needs two global levels above the source, because the divisor is the
                    // number of global dictionaries under the grandparent.
                    if (parentSource.Parent is GlobalTextureDictionary && (parentSource.Parent as GlobalTextureDictionary).Parent is GlobalTextureDictionary)
                    {
                        // For example, 2 uses among 8 sibling globals gives 0.25.
                        this.InstanceCountIfPromotedAsPercentage = ((float)value / (float)(parentSource.Parent as GlobalTextureDictionary).Parent.GlobalTextureDictionaries.Count);
                    }
                }
            }
        }

        private float m_instanceCountIfPromotedAsPercentage;

        /// <summary>
        /// This represents the number of times this texture is used if it is promoted as a percentage of all the data from the source generation
        /// </summary>
        public float InstanceCountIfPromotedAsPercentage
        {
            get { return m_instanceCountIfPromotedAsPercentage; }
            set
            {
                SetPropertyValue(ref m_instanceCountIfPromotedAsPercentage, value, "InstanceCountIfPromotedAsPercentage");
            }
        }

        #region Constructor
        /// <summary>
        /// Constructor for creating instances from the dictionary list
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="parent"></param>
        public SourceTexture(LORVIVIO.Model.Common.ITexture texture, SourceTextureDictionary parent)
        {
            this.StreamName = texture.Name;
            this.Filename = texture.Filename;
            this.AlphaFilepath = texture.AlphaFilename;
            // Root is set before Parent so that the lazy stream lookup can use
            // Root.TextureLocation.
            this.Root = parent.Root;
            this.Parent = parent;
        }

        /// <summary>
        /// Constructor for creating instances from another instance (clone)
        /// </summary>
        /// <param name="clone"></param>
        /// <param name="parent"></param>
        public SourceTexture(SourceTexture clone, SourceTextureDictionary parent)
        {
            this.StreamName = clone.StreamName;
            this.Filename = clone.Filename;
            this.AlphaFilepath = clone.AlphaFilepath;
            this.Root = parent.Root;
            this.Parent = parent;
            // The counts are copied after Parent is set so that the percentage setters can see the
            // new parent chain.
            this.InstanceCount = clone.InstanceCount;
            this.InstanceCountIfPromoted = clone.InstanceCountIfPromoted;
            // Promoted is assigned last because a change notifies the new parent, which should by
            // then see a fully built texture.
            this.Promoted = clone.Promoted;
        }

        /// <summary>
        /// Constructor for creating texture from an XmlReader
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="parent"></param>
        public SourceTexture(XmlReader reader, SourceTextureDictionary parent)
        {
            this.Root = parent.Root;
            this.Parent = parent;
            // These defaults hold only until Deserialise overwrites them with the attribute
            // values, which may be null.
            this.Filename = String.Empty;
            this.AlphaFilepath = String.Empty;
            this.Deserialise(reader);
        }
        #endregion
        /// <summary>
        /// Looks only for "&lt;TextureLocation&gt;/&lt;StreamName&gt;.tif". The size is cast to
        /// int, so files of 2 GB or more would overflow.
        /// </summary>
        private void DetermineStreamProperties()
        {
            // Initialise to an empty value
            this.StreamSize = 0;
            this.StreamFilename = String.Empty;

            bool found = false;
            String filename = System.IO.Path.Combine(Root.TextureLocation, StreamName);
            this.StreamFilename = filename + ".tif";
            if (File.Exists(StreamFilename))
            {
                found = true;
            }

            // Validate that our file exists and assign the stream size to it
            if (found)
            {
                FileInfo info = new FileInfo(StreamFilename);
                this.StreamSize = (int)info.Length;
                // The parent is told about the size only when the file exists, because a missing
                // file leaves the size at 0.
                Parent.OnSizeChanged(this, this.StreamSize);
                OnPropertyChanged("StreamSize");
            }
        }

        #region Serialisation/Deserialisation Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="parentNode"></param>
        public void Serialise(XmlDocument xmlDoc, XmlElement parentNode)
        {
            // Only the filename and alpha path are written; the instance counts and the promoted
            // state are not saved.
            XmlElement textureNode = xmlDoc.CreateElement("sourceTexture");
            textureNode.SetAttribute(FilenameAttribute, this.Filename);
            textureNode.SetAttribute(AlphaAttribute, this.AlphaFilepath);
            parentNode.AppendChild(textureNode);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="reader"></param>
        public void Deserialise(XmlReader reader)
        {
            this.Filename = reader.GetAttribute(FilenameAttribute);
            this.AlphaFilepath = reader.GetAttribute(AlphaAttribute);
            // The stream name joins the texture name and the alpha name, for example "a.tif" with
            // "a_alpha.tif" gives "aa_alpha". This has to match the keys built when loading from
            // the zip, or lookups will miss.
            this.StreamName = Path.GetFileNameWithoutExtension(Filename) + Path.GetFileNameWithoutExtension(AlphaFilepath);
            // Skip moves the reader past this element so the caller's loop can carry on.
            reader.Skip();
        }
        #endregion
    } 

} // namespace LORVIVIO.GlobalTXD
