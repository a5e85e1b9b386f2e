/*
 * Holds one source texture dictionary under a global texture dictionary, with its textures kept in
 * an observable dictionary keyed by stream name. Textures come from an asset dictionary, from a
 * clone of another instance, or from XML. When reading XML, the root's preloaded source TXD table
 * takes priority over the serialised sourceTexture elements. The container turns away promoted or
 * moved textures and instead reports sizes derived from its children's Promoted flags and stream
 * sizes. Child textures call back OnPromotionChanged and OnSizeChanged, which raise property
 * change notifications for those sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using LORVIVIO.Model.Common;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Model.GlobalTXD
{
    /// <summary>
    /// 
    /// </summary>
    public class SourceTextureDictionary : ModelBase, IEnumerable<SourceTexture>, IDictionaryChild, ITextureContainer
    {
        #region Serialisation attribute tags
        private static readonly String NameAttribute = "name";
        private static readonly String SectionNameAttribute = "section";
        private static readonly String TextureCountAttribute = "textureCount";
        #endregion

        #region XPath expressions
        // Blindly get all the attribute nodes
        private static readonly XPathExpression sC_s_xpath_XPathAttributes =
            XPathExpression.Compile("@*");

        // Blindly get all the texture nodes
        private static readonly XPathExpression sC_s_xpath_XPathTextures =
            XPathExpression.Compile("sourceTexture");

        // Blindly get all the texture nodes
        private static readonly XPathExpression sC_s_xpath_XPathTexturesOld =
            XPathExpression.Compile("Textures/Texture");
        #endregion
        /// <summary>
        /// Holds the section name the source here belongs to.
        /// This is used in the exporting process to split txds into sections
        /// so we can optionally pack textures with models instead of txds
        /// </summary>
        public String SourceSectionName
        {
            get;
            set;
        }

        /// <summary>
        /// We cant accept any textures in here
        /// </summary>
        public bool CanAcceptTextures
        {
            // The asset and XML constructors set this to false, and the clone constructor copies
            // it; the transfer methods below return false either way.
            get;
            private set;
        }

        /// <summary>
        /// The name of the dictionary
        /// </summary>
        private String m_name;
        /// <summary>
        /// The asset and clone constructors lowercase the name, but Deserialise stores the
        /// attribute as read, so SourceTXDs lookups lowercase it again.
        /// </summary>
        public String Name
        {
            get { return m_name; }
            set
            {
                SetPropertyValue(ref m_name, value, "Name");
            }
        }

        /// <summary>
        /// The parent collection that this child is contained within
        /// </summary>
        private IDictionaryContainer m_parent;
        public IDictionaryContainer Parent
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
        /// <summary>
        /// Each constructor sets this before it builds any texture, because SourceTexture
        /// constructors copy Root from this dictionary and Deserialise reads SourceTXDs and
        /// LoadSourceTextures from it.
        /// </summary>
        public GlobalRoot Root
        {
            get { return m_root; }
            set
            {
                SetPropertyValue(ref m_root, value, "Root");
            }
        }

        /// <summary>
        /// Observable collection of the textures this dictionary currently holds
        /// </summary>
        private ObservableDictionary<string, ITextureChild> m_textures;
        /// <summary>
        /// Every value must be a SourceTexture: the size properties, enumerator and serialiser cast
        /// each entry in their foreach loops, which throws InvalidCastException for any other
        /// ITextureChild.
        /// </summary>
        public ObservableDictionary<string, ITextureChild> Textures
        {
            get { return m_textures; }
            private set
            {
                SetPropertyValue(ref m_textures, value, "Textures");
            }
        }

        /// <summary>
        /// Indexer that looks up textures in the textures list based on the
        /// name of the texture passed in.
        /// </summary>
        public SourceTexture this[String name]
        {
            // Returns null both when no entry has the key and when the entry is not a
            // SourceTexture.
            get
            {
                ITextureChild texture = null;
                Textures.TryGetValue(name, out texture);
                return texture as SourceTexture;
            }
        }

        /// <summary>
        /// Sums all textures regardless of promotion. A texture's first StreamSize read looks up
        /// its file and calls OnSizeChanged on this dictionary, so this getter can raise
        /// notifications for itself.
        /// </summary>
        public int StreamSize
        {
            get
            {
                int size = 0;
                foreach (SourceTexture texture in Textures.Values)
                {
                    size += texture.StreamSize;
                }
                return size;
            }
        }

        /// <summary>
        /// Counts only textures not promoted; e.g. textures of 100, 200 and 50 bytes with the 200
        /// one promoted give 150.
        /// </summary>
        public int CurrentSize
        {
            get
            {
                int size = 0;
                foreach (SourceTexture texture in Textures.Values)
                {
                    if(false == texture.Promoted)
                        size += texture.StreamSize;
                }
                return size;
            }
        }

        /// <summary>
        /// Sums the promoted textures and updates IsSavingLessThanParent as a side effect. With the
        /// example above it returns 200, and the flag becomes true if the parent's CurrentSize is
        /// 500. Parent must be a GlobalTextureDictionary, or the cast yields null and the
        /// comparison throws.
        /// </summary>
        public int SavingSize
        {
            get
            {
                int size = 0;
                foreach (SourceTexture texture in Textures.Values)
                {
                    if (texture.Promoted)
                        size += texture.StreamSize;
                }
                this.IsSavingLessThanParent = (size < (Parent as GlobalTextureDictionary).CurrentSize);
                return size;
            }
        }

        private bool m_isSavingLessThanParent;
        public bool IsSavingLessThanParent
        {
            get { return m_isSavingLessThanParent; }
            set { SetPropertyValue(ref m_isSavingLessThanParent, value, "IsSavingLessThanParent"); }
        }

        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="parent"></param>
        public SourceTextureDictionary(LORVIVIO.Model.Asset.TextureDictionary dictionary, GlobalTextureDictionary parent)
        {
            // Only ITexture children of the asset become entries. Each is keyed by its Name, which
            // is also the StreamName the new texture takes.
            this.Name = dictionary.Name.ToLower();
            this.Root = parent.Root;
            this.SourceSectionName = dictionary.SourceSectionName;
            this.Parent = parent;
            
            Textures = new ObservableDictionary<string, ITextureChild>();
            this.CanAcceptTextures = false;

            foreach (IAsset asset in dictionary.AssetChildren)
            {
                if (asset is ITexture)
                {
                    Textures.Add((asset as ITexture).Name, new SourceTexture(asset as ITexture, this));
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="clone"></param>
        public SourceTextureDictionary(SourceTextureDictionary clone)
        {
            // Shares the clone's Parent and Root. The texture copies carry their instance counts
            // and Promoted flags, and setting Promoted can call OnPromotionChanged on this new
            // dictionary.
            this.Name = clone.Name.ToLower();
            this.Root = clone.Root;
            this.SourceSectionName = clone.SourceSectionName;
            this.Parent = clone.Parent;

            Textures = new ObservableDictionary<string, ITextureChild>();
            this.CanAcceptTextures = clone.CanAcceptTextures;
            
            foreach (SourceTexture texture in clone.Textures.Values)
            {
                Textures.Add(texture.StreamName, new SourceTexture(texture, this));
            }
        }

        /// <summary>
        /// Constructor for texture dictionary from an xml reader
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="parent"></param>
        public SourceTextureDictionary(XmlReader reader, GlobalTextureDictionary parent)
        {
            // Textures must exist before Deserialise runs, because Deserialise adds entries to it.
            this.Root = parent.Root;
            this.Parent = parent;
            Textures = new ObservableDictionary<string, ITextureChild>();
            this.CanAcceptTextures = false;
            this.Deserialise(reader);
        }
        #endregion

        #region IEnumerable Interface Implementation
        IEnumerator<SourceTexture> IEnumerable<SourceTexture>.GetEnumerator()
        {
            foreach (SourceTexture child in m_textures.Values)
            {
                yield return child;
            }
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<SourceTexture>)this).GetEnumerator();
        }
        #endregion // IEnumerable Interface Implementation

        public bool ContainsTexture(String streamName)
        {
            return Textures.ContainsKey(streamName);
        }

    	/// <summary>
    	/// A source dictionary never takes textures, so all three transfer methods return false and
    	/// change nothing.
    	/// </summary>
    	public bool PromoteTextureHere(SourceTexture texture)
        {
            return false;
        }

        public bool MoveTextureHere(GlobalTexture texture)
        {
            return false;
        }

        public bool MoveTextureFromHere(GlobalTexture texture)
        {
            return false;
        }

        public void OnPromotionChanged(ITextureChild sender, bool promoted)
        {
            OnPropertyChanged("CurrentSize");
            OnPropertyChanged("SavingSize");
        }

        public void OnSizeChanged(ITextureChild sender, int size)
        {
            OnPropertyChanged("StreamSize");
            OnPropertyChanged("CurrentSize");
            OnPropertyChanged("SavingSize");
        }
        #region Serialisation/Deserialisation Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="parentNode"></param>
        public void Serialise(XmlDocument xmlDoc, XmlElement parentNode)
        {
            // Deserialise does not read textureCount back.
            XmlElement dictionaryNode = xmlDoc.CreateElement("sourceDictionary");
            dictionaryNode.SetAttribute(NameAttribute, this.Name);
            dictionaryNode.SetAttribute(TextureCountAttribute, this.Textures.Count.ToString());
            dictionaryNode.SetAttribute(SectionNameAttribute, this.SourceSectionName);
            foreach (SourceTexture texture in Textures.Values)
            {
                texture.Serialise(xmlDoc, dictionaryNode);
            }

            parentNode.AppendChild(dictionaryNode);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="reader"></param>
        public void Deserialise(XmlReader reader)
        {
            this.Name = reader.GetAttribute(NameAttribute);
            this.SourceSectionName = reader.GetAttribute(SectionNameAttribute);

            // An empty element is skipped before the SourceTXDs lookup, so that dictionary gets no
            // textures even if Root.SourceTXDs lists some for its name.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            bool loadedFromZip = false;
            // When the root holds a texture list for the lowercased name, the textures are built
            // from that list. The whole element, including any sourceTexture children, is then
            // skipped.
            if (this.Root.SourceTXDs != null && this.Root.SourceTXDs.Count != 0 && this.Root.SourceTXDs.ContainsKey(this.Name.ToLower()))
            {
                foreach (LORVIVIO.Model.Common.ITexture texture in this.Root.SourceTXDs[this.Name.ToLower()])
                {
                    SourceTexture child = new SourceTexture(texture, this);
                    Textures.Add(child.StreamName, child);
                }
                loadedFromZip = true;
                reader.Skip();
            }

            if (!loadedFromZip)
            {
                // read past the Header node
                reader.Read();
                // The SourceTexture constructor consumes a sourceTexture element by calling
                // reader.Skip. When Root.LoadSourceTextures is false, those elements are instead
                // walked node by node with Read and not loaded.
                while (reader.MoveToContent() != XmlNodeType.EndElement)
                {
                    if (reader.IsStartElement() && String.Compare(reader.Name, "sourceTexture") == 0 && this.Root.LoadSourceTextures)
                    {
                        SourceTexture child = new SourceTexture(reader, this);
                        Textures.Add(child.StreamName, child);
                    }
                    else
                    {
                        reader.Read();
                    }
                }
                // Consumes the end tag, which leaves the reader on whatever follows the element.
                reader.Read();
            }
        }

        /// <summary>
        /// Uses the same child loop as Deserialise, but always loads sourceTexture elements and
        /// ignores Root.SourceTXDs and Root.LoadSourceTextures.
        /// </summary>
        private void LoadSourceTextures(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                // Don't need to deserialise anything
                reader.Skip();
                return;
            }

            // read past the Header node
            reader.Read();
            while (reader.MoveToContent() != XmlNodeType.EndElement)
            {
                if (reader.IsStartElement() && String.Compare(reader.Name, "sourceTexture") == 0)
                {
                    SourceTexture child = new SourceTexture(reader, this);
                    Textures.Add(child.StreamName, child);
                }
                else
                {
                    reader.Read();
                }
            }
            reader.Read();
        }
        #endregion
    }
} // namespace LORVIVIO.GlobalTXD
