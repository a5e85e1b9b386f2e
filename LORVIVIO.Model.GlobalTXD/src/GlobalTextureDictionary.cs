/*
 * Models one node of an editable tree of global texture dictionaries. Each node owns three keyed
 * collections: child global dictionaries, source dictionaries, and promoted textures keyed by
 * stream name. It also holds a Parent link that is null for top-level nodes, which sit directly in
 * Root. Structural edits add to the target collection first and remove from the old owner second,
 * then call GlobalRoot's static checks to revalidate promotion state, instance counts and sizes.
 * CurrentSize is the sum of the node's texture stream sizes and is compared against each source
 * child's saving size. Serialise and Deserialise write and read the same nested globalDictionary
 * layout recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Editor;
using LORVIVIO.Model.Asset;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.GlobalTXD
{

    /// <summary>
    /// Dictionary object for the global texture dictionary viewer and editor
    /// </summary>
    public class GlobalTextureDictionary : ModelBase, IDictionaryContainer, IDictionaryChild, ITextureContainer
    {
        #region Constants
        /// <summary>
        /// Attribute names written by Serialise; Deserialise reads the name attribute through a
        /// literal of the same text and never reads the three counts back.
        /// </summary>
        private static readonly string NameAttribute = "name";
        private static readonly string GlobalCountAttribute = "globalCount";
        private static readonly string SourceCountAttribute = "sourceCount";
        private static readonly string TextureCountAttribute = "textureCount";

        private static readonly XPathExpression sC_s_xpath_XPathAttributes =
            XPathExpression.Compile("@*");
        private static readonly XPathExpression sC_s_xpath_XPathGlobalDictionaries =
            XPathExpression.Compile("globalDictionaries/globalDictionary");
        private static readonly XPathExpression sC_s_xpath_XPathGlobalDictionariesOld =
            XPathExpression.Compile("UserChildren/UserDictionary");
        private static readonly XPathExpression sC_s_xpath_XPathSourceDictionaries =
            XPathExpression.Compile("sourceDictionaries/sourceDictionary");
        private static readonly XPathExpression sC_s_xpath_XPathSourceDictionariesOld =
            XPathExpression.Compile("MapChildren/MapDictionary");
        private static readonly XPathExpression sC_s_xpath_XPathTextures =
            XPathExpression.Compile("globalTextures/globalTexture");
        private static readonly XPathExpression sC_s_xpath_XPathTexturesOld = 
            XPathExpression.Compile("Textures/Texture");
        #endregion


        #region Member Data
        private string m_name;
        private bool m_canAcceptTextures;
        private bool m_canAcceptSourceDictionaries;
        private bool m_canAcceptGlobalDictionaries;
        /// <summary>
        /// Null for a top-level dictionary; methods that need a container then fall back to Root.
        /// </summary>
        private IDictionaryContainer m_parent;
        /// <summary>
        /// Shared by the nodes of one tree; child, XML-child and clone constructors copy it rather
        /// than taking a new one.
        /// </summary>
        private GlobalRoot m_root;
        private ObservableDictionary<String, GlobalTextureDictionary> m_globalTextureDictionaries;
        private ObservableDictionary<String, SourceTextureDictionary> m_sourceTextureDictionaries;
        /// <summary>
        /// Keyed by texture stream name; SetCurrentSize and the clone constructor treat every value
        /// as a GlobalTexture.
        /// </summary>
        private ObservableDictionary<String, ITextureChild> m_textures;
        /// <summary>
        /// Cached sum of the textures' stream sizes, kept current by SetCurrentSize.
        /// </summary>
        private int m_currentSize;
        /// <summary>
        /// Round-tripped through XML only for top-level dictionaries, see Serialise.
        /// </summary>
        private bool m_wipFlag;
        #endregion

        #region Properties
        /// <summary>
        /// Flag indicating whether the drawable accepts textures directly or not
        /// </summary>
        public bool CanAcceptTextures
        {
            get
            {
                return m_canAcceptTextures;
            }
            private set
            {
                SetPropertyValue(ref m_canAcceptTextures, value, "CanAcceptTextures");
            }
        }

        /// <summary>
        /// Flag indicating whether the dictionary accepts source dictionaries or not
        /// </summary>
        public bool CanAcceptSourceDictionaries
        {
            get
            {
                // A node with child global dictionaries refuses source dictionaries, and the
                // mirror rule below refuses globals once sources exist, so a node is meant to hold
                // one kind of child; AddNewGlobalDictionary keeps this by pushing existing sources
                // down.
                return GlobalTextureDictionaries.Count == 0;
            }
        }

        /// <summary>
        /// Flag indicating whether the dictionary accepts global dictionaries or not
        /// </summary>
        public bool CanAcceptGlobalDictionaries
        {
            get
            {
                return SourceTextureDictionaries.Count == 0;
            }
        }

        public String Name
        {
            get
            {
                return m_name;
            }
            set
            {
                SetPropertyValue(ref m_name, value, "Name");
            }
        }

        public IDictionaryContainer Parent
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

        public ObservableDictionary<String, GlobalTextureDictionary> GlobalTextureDictionaries
        {
            get
            {
                return m_globalTextureDictionaries;
            }
            private set
            {
                SetPropertyValue(ref m_globalTextureDictionaries, value, "GlobalTextureDictionaries");
            }
        }

        public ObservableDictionary<String, SourceTextureDictionary> SourceTextureDictionaries
        {
            get
            {
                return m_sourceTextureDictionaries;
            }
            private set
            {
                SetPropertyValue(ref m_sourceTextureDictionaries, value, "SourceTextureDictionaries");
            }
        }

        public ObservableDictionary<String, ITextureChild> Textures
        {
            get
            {
                return m_textures;
            }
            private set
            {
                SetPropertyValue(ref m_textures, value, "Textures");
            }
        }

        public int CurrentSize
        {
            get
            {
                return m_currentSize;
            }
            private set
            {
                SetPropertyValue(ref m_currentSize, value, "CurrentSize");
                // Setting the size also refreshes each source child's IsSavingLessThanParent: with
                // CurrentSize 500, a child whose SavingSize is 300 gets true and one at 800 gets
                // false.
                if (SourceTextureDictionaries != null)
                {
                    foreach (SourceTextureDictionary child in SourceTextureDictionaries.Values)
                    {
                        child.IsSavingLessThanParent = child.SavingSize < CurrentSize;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no child global dictionary has that key; same lookup as
        /// GetGlobalDictionaryByName.
        /// </summary>
        public GlobalTextureDictionary this[String name]
        {
            get
            {
                GlobalTextureDictionary child = null;
                GlobalTextureDictionaries.TryGetValue(name, out child);
                return child;
            }
        }
        #endregion

        #region Accessors

        public GlobalTextureDictionary GetGlobalDictionaryByName(String name)
        {
            GlobalTextureDictionary child = null;
            GlobalTextureDictionaries.TryGetValue(name, out child);
            return child;
        }

        public SourceTextureDictionary GetSourceDictionaryByName(String name)
        {
            SourceTextureDictionary child = null;
            SourceTextureDictionaries.TryGetValue(name, out child);
            return child;
        }

        public GlobalTexture GetTextureByName(String name)
        {
            ITextureChild child = null;
            Textures.TryGetValue(name, out child);
            // The as cast yields null both when the key is missing and when the stored child is
            // not a GlobalTexture.
            return child as GlobalTexture;
        }

        public bool WorkInProgress
        {
            get
            {
                return m_wipFlag;
            }
            set
            {
                SetPropertyValue(ref m_wipFlag, value, "WorkInProgress");
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty top-level dictionary: Parent stays null so container lookups fall back
        /// to Root, and CurrentSize starts at 0.
        /// </summary>
        public GlobalTextureDictionary(String name, GlobalRoot root)
        {
            Name = name;
            Root = root;
            Parent = null;

            GlobalTextureDictionaries = new ObservableDictionary<String, GlobalTextureDictionary>();
            SourceTextureDictionaries = new ObservableDictionary<String, SourceTextureDictionary>();
            Textures = new ObservableDictionary<String, ITextureChild>();
            CanAcceptTextures = true;
            CurrentSize = 0;
        }

        /// <summary>
        /// Creates an empty child that inherits parent's Root; it is not inserted into parent's
        /// collection here, which AddNewGlobalDictionary does after calling this.
        /// </summary>
        public GlobalTextureDictionary(String name, GlobalTextureDictionary parent)
        {
            Name = name;
            Root = parent.Root;
            Parent = parent;

            GlobalTextureDictionaries = new ObservableDictionary<String, GlobalTextureDictionary>();
            SourceTextureDictionaries = new ObservableDictionary<String, SourceTextureDictionary>();
            Textures = new ObservableDictionary<String, ITextureChild>();
            CanAcceptTextures = true;
            CurrentSize = 0;
        }

        /// <summary>
        /// Builds a top-level dictionary from the element the reader is positioned on, leaving the
        /// reader just past that element.
        /// </summary>
        public GlobalTextureDictionary(XmlReader reader, GlobalRoot root)
        {
            Root = root;
            Parent = null;

            GlobalTextureDictionaries = new ObservableDictionary<String, GlobalTextureDictionary>();
            SourceTextureDictionaries = new ObservableDictionary<String, SourceTextureDictionary>();
            Textures = new ObservableDictionary<String, ITextureChild>();
            CanAcceptTextures = true;
            CurrentSize = 0;
            // The collections must exist before Deserialise runs because it fills them, and Root
            // is set first so nested children built while loading can copy it.
            Deserialise(reader);
        }

        public GlobalTextureDictionary(XmlReader reader, GlobalTextureDictionary parent)
            : this(reader, parent.Root)
        {
            // The chained constructor deserialises the whole subtree before Parent is assigned
            // here, so Parent is still null while this node's own attributes are read.
            Parent = parent;
        }

        /// <summary>
        /// Deep-copies clone's subtree under parent: source dictionaries through their copy
        /// constructor, child global dictionaries recursively with this node as their parent, and
        /// textures as new GlobalTexture instances owned by this node. CurrentSize is copied rather
        /// than recomputed.
        /// </summary>
        public GlobalTextureDictionary(GlobalTextureDictionary clone, GlobalTextureDictionary parent)
        {
            Name = clone.Name;
            Root = clone.Root;
            Parent = parent;

            GlobalTextureDictionaries = new ObservableDictionary<String, GlobalTextureDictionary>();
            SourceTextureDictionaries = new ObservableDictionary<String, SourceTextureDictionary>();
            Textures = new ObservableDictionary<String, ITextureChild>();
            CanAcceptTextures = clone.CanAcceptTextures;
            CurrentSize = clone.CurrentSize;

            // Clone SourceDictionaries
            foreach (SourceTextureDictionary sourceDictionary
                in clone.SourceTextureDictionaries.Values)
            {
                SourceTextureDictionaries.Add(sourceDictionary.Name, new SourceTextureDictionary(sourceDictionary));
            }

            // Clone GlobalDictionaries
            foreach (GlobalTextureDictionary globalDictionary 
                in clone.GlobalTextureDictionaries.Values)
            {
                GlobalTextureDictionaries.Add(globalDictionary.Name, new GlobalTextureDictionary(globalDictionary, this));
            }

            // Clone textures
            foreach (GlobalTexture texture in clone.Textures.Values)
            {
                // The foreach casts each texture entry to GlobalTexture, and the copy is keyed by
                // its StreamName.
                Textures.Add(texture.StreamName, new GlobalTexture(texture, this));
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Searches only descendants, never this node's own name, depth-first with a
        /// case-insensitive compare. Example: for X &gt; A &gt; B, X.ContainsTextureDictionary("b",
        /// false) is false because only A is checked, while passing true also finds B.
        /// </summary>
        public bool ContainsTextureDictionary(String name, bool recursive)
        {
            foreach (GlobalTextureDictionary dictionary in GlobalTextureDictionaries.Values)
            {
                if (String.Compare(name, dictionary.Name, true) == 0)
                {
                    return true;
                }

                if (recursive)
                {
                    if (dictionary.ContainsTextureDictionary(name, true))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks this node's own source dictionaries first, case-insensitively, and recurses into
        /// child global dictionaries only when recursive is set.
        /// </summary>
        public bool ContainsSourceTextureDictionary(String name, bool recursive)
        {
            foreach (SourceTextureDictionary dictionary in SourceTextureDictionaries.Values)
            {
                if (String.Compare(name, dictionary.Name, true) == 0)
                {
                    return true;
                }
            }
            if (recursive)
            {
                foreach (GlobalTextureDictionary dictionary in GlobalTextureDictionaries.Values)
                {
                    if (dictionary.ContainsSourceTextureDictionary(name, true))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when any source dictionary below this node holds a texture with that stream name;
        /// child global dictionaries are searched before this node's own sources, and a node with
        /// no children returns false.
        /// </summary>
        public bool CanPromoteSourceTexture(String streamName)
        {
            foreach (GlobalTextureDictionary globalDictionary
                in GlobalTextureDictionaries.Values)
            {
                if (globalDictionary.CanPromoteSourceTexture(streamName))
                {
                    return true;
                }
            }

            foreach (SourceTextureDictionary sourceDictionary
                in SourceTextureDictionaries.Values)
            {
                if (sourceDictionary.ContainsTexture(streamName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks for the stream name here and then, by direction, in ancestors, descendants or
        /// both. Each recursive call passes a single direction, so an upward search never turns
        /// back down into siblings and a downward one never climbs again. The upward walk stops at
        /// the first Parent that is not a GlobalTextureDictionary, which includes the null Parent
        /// of a top-level node.
        /// </summary>
        public bool CanPromoteGlobalTexture(String streamName,
            ValidationDirection direction)
        {
            if (ContainsTexture(streamName))
            {
                return true;
            }

            if (direction == ValidationDirection.Up ||
            direction == ValidationDirection.Both)
            {
                if (Parent != null &&
                    Parent is GlobalTextureDictionary &&
                    (Parent as GlobalTextureDictionary).CanPromoteGlobalTexture(
                    streamName, ValidationDirection.Up))
                {
                    return true;
                }
            }

            if (direction == ValidationDirection.Down ||
            direction == ValidationDirection.Both)
            {
                foreach (GlobalTextureDictionary child in GlobalTextureDictionaries.Values)
                {
                    if (child.CanPromoteGlobalTexture(streamName, ValidationDirection.Down))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reports whether a child, or with recursive set any descendant, has no textures; this
        /// node's own Textures is not checked.
        /// </summary>
        public bool ContainsEmptyTextureDictionary(bool recursive)
        {
            foreach (GlobalTextureDictionary dictionary in GlobalTextureDictionaries.Values)
            {
                if (dictionary.Textures.Count == 0)
                {
                    return true;
                }

                if (recursive)
                {
                    if (dictionary.ContainsEmptyTextureDictionary(true))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region Public Dictionary Zone Methods

        /// <summary>
        /// Inserts under the dictionary's Name only: unlike MoveGlobalDictionaryHere, it neither
        /// changes the dictionary's Parent nor runs any GlobalRoot checks. Returns false on a
        /// duplicate name.
        /// </summary>
        public bool AddExistingGlobalDictionary(GlobalTextureDictionary dictionary)
        {
            if (GlobalTextureDictionaries.ContainsKey(dictionary.Name))
            {
                return false;
            }

            GlobalTextureDictionaries.Add(dictionary.Name, dictionary);
            return true;
        }

        /// <summary>
        /// Returns false, changing nothing, when the name is already used by a child.
        /// </summary>
        public bool AddNewGlobalDictionary(String name)
        {
            if (GlobalTextureDictionaries.ContainsKey(name))
            {
                return false;
            }

            GlobalTextureDictionary dictionary = new GlobalTextureDictionary(name, this);
            GlobalTextureDictionaries.Add(name, dictionary);

            // Remove any source textures if there were any and swap my parent to the new 
            // global dictionary.
            if (SourceTextureDictionaries != null)
            {
                // Every source dictionary of this node is moved into the new child, so this node
                // ends with global children only. Taking the first entry each time and then
                // removing it avoids changing the collection inside a foreach; with sources A and
                // B, both end up under the new child.
                while (SourceTextureDictionaries.Count > 0)
                {
                    SourceTextureDictionary source = SourceTextureDictionaries.FirstOrDefault().Value;
                    source.Parent = dictionary;
                    dictionary.SourceTextureDictionaries.Add(source.Name, source);
                    SourceTextureDictionaries.Remove(source.Name);
                }
            }

            return true;
        }

        /// <summary>
        /// Reparents dictionary under this node; a null old parent means it was top-level, so it is
        /// taken out of Root instead.
        /// </summary>
        public bool MoveGlobalDictionaryHere(GlobalTextureDictionary dictionary)
        {
            IDictionaryContainer oldParent = dictionary.Parent;
            if (oldParent == null)
            {
                oldParent = Root;
            }

            if (GlobalTextureDictionaries.ContainsKey(dictionary.Name))
            {
                return false;
            }

            // Added here before removal from the old owner. Then promoted textures are revalidated
            // around the old parent in both directions and promotion state is rechecked from this
            // node, since the moved subtree now sits under a different chain of ancestors.
            dictionary.Parent = this;
            GlobalTextureDictionaries.Add(dictionary.Name, dictionary);
            oldParent.GlobalTextureDictionaries.Remove(dictionary.Name);

            // Post process
            GlobalRoot.CheckPromotedTexturesAreValid(oldParent, ValidationDirection.Both);
            GlobalRoot.CheckTexturesPromotionState( this );
            return true;
        }


        /// <summary>
        /// A duplicate name returns false before anything changes.
        /// </summary>
        public bool AddExistingSourceDictionary(SourceTextureDictionary dictionary)
        {
            if (SourceTextureDictionaries.ContainsKey(dictionary.Name))
            {
                return false;
            }

            SourceTextureDictionaries.Add(dictionary.Name, dictionary);

            // Walk over the source dictionary changing the promoted state if we my parent
            // has it as a promoted texture.
            IList<String> promotedTextures = new List<String>();
            // Collects the stream names GlobalRoot reports as promoted for this node. For each
            // texture of the newly stored dictionary it refreshes the instance count and sets
            // Promoted when the name is listed; unlike MoveSourceDictionaryHere, a texture already
            // marked Promoted is never cleared here.
            GlobalRoot.GetAllPromotedTexturesFromBase(this, ref promotedTextures);

            foreach (SourceTexture texture in GetSourceDictionaryByName(dictionary.Name))
            {
                GlobalRoot.SetTextureInstanceCount(texture.StreamName, this);
                if (promotedTextures.Contains(texture.StreamName))
                {
                    texture.Promoted = true;
                }
            }

            // Parent is assigned only after the walk above.
            dictionary.Parent = this;
            return true;
        }

        /// <summary>
        /// Wraps a plain TextureDictionary in a SourceTextureDictionary owned by this node, keyed
        /// by the lower-cased name. Both the duplicate check and the insert lower-case it, so "Foo"
        /// and "foo" collide and the second returns false.
        /// </summary>
        public bool AddNewSourceDictionary(TextureDictionary dictionary)
        {
            if (SourceTextureDictionaries.ContainsKey(dictionary.Name.ToLower()))
            {
                return false;
            }

            SourceTextureDictionary sourceDictionary = new SourceTextureDictionary(dictionary, this);
            SourceTextureDictionaries.Add(dictionary.Name.ToLower(), sourceDictionary);

            // Walk over the source dictionary changing the promoted state if we my parent
            // has it as a promoted texture.
            IList<String> promotedTextures = new List<String>();
            GlobalRoot.GetAllPromotedTexturesFromBase(this, ref promotedTextures);

            foreach (SourceTexture texture in sourceDictionary)
            {
                GlobalRoot.SetTextureInstanceCount(texture.StreamName, this);
                if (promotedTextures.Contains(texture.StreamName))
                {
                    texture.Promoted = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Looks the child up by key and hands it to the object overload; returns false when
        /// absent.
        /// </summary>
        public bool RemoveGlobalTextureDictionary(String name)
        {
            if (!GlobalTextureDictionaries.ContainsKey(name))
            {
                return false;
            }

            GlobalTextureDictionary dictionary = GlobalTextureDictionaries[name];
            return RemoveGlobalTextureDictionary(dictionary);
        }

        /// <summary>
        /// Removes the child together with its whole subtree, then revalidates promoted textures
        /// upward from this node and rechecks promotion state, because textures held in the removed
        /// branch no longer take part.
        /// </summary>
        public bool RemoveGlobalTextureDictionary(GlobalTextureDictionary dictionary)
        {
            if (!GlobalTextureDictionaries.ContainsKey(dictionary.Name))
            {
                return false;
            }

            GlobalTextureDictionaries.Remove(dictionary.Name);

            // Post process
            GlobalRoot.CheckPromotedTexturesAreValid(this, ValidationDirection.Up);
            GlobalRoot.CheckTexturesPromotionState(this);

            return true;
        }

        /// <summary>
        /// Deletes this node's parent and lifts all of that parent's global children, this node
        /// included, into the grandparent, or into Root when the parent was top-level. Example:
        /// Root &gt; P &gt; {A, B}; A.RemoveParentGlobalDictionary() leaves Root &gt; {A, B}. The
        /// parent's own source dictionaries and textures go with it, and a top-level node returns
        /// false.
        /// </summary>
        public bool RemoveParentGlobalDictionary()
        {
            if (Parent == null)
            {
                return false;
            }

            IDictionaryContainer newParent = Parent.Parent;
            if (newParent == null)
            {
                newParent = Root;
            }
            IDictionaryContainer oldParent = Parent;

            newParent.GlobalTextureDictionaries.Remove(Parent.Name);

            GlobalTextureDictionary myOldParent = Parent as GlobalTextureDictionary;
            foreach (GlobalTextureDictionary dictionary in myOldParent.GlobalTextureDictionaries.Values)
            {
                dictionary.Parent = newParent;
                newParent.GlobalTextureDictionaries.Add(dictionary.Name, dictionary);
            }

            // Validation starts from the container the children were lifted into, as that is now
            // their nearest owner.
            GlobalRoot.CheckPromotedTexturesAreValid(newParent, ValidationDirection.Up);
            GlobalRoot.CheckTexturesPromotionState(newParent);

            return true;
        }

        /// <summary>
        /// Deletes this node from its container, either Parent or Root, and moves all its global
        /// and source dictionaries up into that container. Its own textures are not carried over,
        /// and the method always returns true.
        /// </summary>
        public bool RemoveButKeepChildren()
        {
            IDictionaryContainer newParent = Parent;
            if (newParent == null)
            {
                newParent = Root;
            }

            newParent.GlobalTextureDictionaries.Remove(Name);

            GlobalTextureDictionary myOldParent = this;
            foreach (GlobalTextureDictionary dictionary in myOldParent.GlobalTextureDictionaries.Values)
            {                
                dictionary.Parent = newParent;
                newParent.GlobalTextureDictionaries.Add(dictionary.Name, dictionary);
            }
            foreach (SourceTextureDictionary dictionary in myOldParent.SourceTextureDictionaries.Values)
            {
                dictionary.Parent = newParent;
                newParent.SourceTextureDictionaries.Add(dictionary.Name, dictionary);
            }

            GlobalRoot.CheckPromotedTexturesAreValid(newParent, ValidationDirection.Up);
            GlobalRoot.CheckTexturesPromotionState(newParent);

            return true;
        }

        /// <summary>
        /// Returns false when no source dictionary with that name is held here.
        /// </summary>
        public bool RemoveSourceTextureDictionary(SourceTextureDictionary dictionary)
        {
            // Try and remove it from here.
            if (!SourceTextureDictionaries.ContainsKey(dictionary.Name))
            {
                return false;
            }
            SourceTextureDictionaries.Remove(dictionary.Name);

            // Reevaluate the promoted textures that remain in this global dictionary.
            GlobalRoot.CheckPromotedTexturesAreValid(this, ValidationDirection.Up);

            // Walk over the remaining source dictionary changing the promoted state 
            // if we my parent has it as a promoted texture.
            IList<String> promotedTextures = new List<String>();
            // Unlike the add paths, each remaining texture gets Promoted set true or false from
            // the freshly gathered list, so a flag is cleared as well as set.
            GlobalRoot.GetAllPromotedTexturesFromBase(this, ref promotedTextures);

            foreach (SourceTextureDictionary oldSource
                in SourceTextureDictionaries.Values)
            {
                foreach (SourceTexture texture in oldSource)
                {
                    GlobalRoot.SetTextureInstanceCount(texture.StreamName, this);
                    if (promotedTextures.Contains(texture.StreamName))
                    {
                        texture.Promoted = true;
                    }
                    else
                    {
                        texture.Promoted = false;
                    }
                }
            }

            return true;
        }

        public bool MoveSourceDictionaryHere(SourceTextureDictionary dictionary)
        {
            // oldParent is captured before Parent is overwritten; otherwise the removal below
            // would be sent to this node.
            IDictionaryContainer oldParent = dictionary.Parent;

            // The duplicate check comes before any change, so false leaves both owners untouched.
            // The dictionary is added here before the old parent removes it, and that removal
            // looks it up by its unchanged Name.
            if (SourceTextureDictionaries.ContainsKey(dictionary.Name))
            {
                return false;
            }
            dictionary.Parent = this;
            SourceTextureDictionaries.Add(dictionary.Name, dictionary);
            oldParent.RemoveSourceTextureDictionary(dictionary);

            // Walk over the remaining source dictionary changing the promoted state 
            // if we my parent has it as a promoted texture.
            IList<String> promotedTextures = new List<String>();
            // Promoted flags of the moved textures are recomputed for this node's position, both
            // set and cleared.
            GlobalRoot.GetAllPromotedTexturesFromBase(this, ref promotedTextures);
            foreach (SourceTexture texture in dictionary)
            {
                GlobalRoot.SetTextureInstanceCount(texture.StreamName, this);
                if (promotedTextures.Contains(texture.StreamName))
                {
                    texture.Promoted = true;
                }
                else
                {
                    texture.Promoted = false;
                }
            }

            return true;
        }
        #endregion

        #region Public Texture Methods

        public bool ContainsTexture(String streamName)
        {
            return Textures.ContainsKey(streamName);
        }

        /// <summary>
        /// Promotes a copy: a new GlobalTexture owned by this node wraps the source texture under
        /// its stream name. Returns false when that name is already here.
        /// </summary>
        public bool PromoteTextureHere(SourceTexture texture)
        {
            if (Textures.ContainsKey(texture.StreamName))
            {
                return false;
            }

            Textures.Add(texture.StreamName, new GlobalTexture(texture, this));

            // Post process
            GlobalRoot.CheckTexturesPromotionState(this);
            // After insertion, the same stream name is checked in descendants, the size sum is
            // recomputed, and the instance count is refreshed relative to Parent.
            GlobalRoot.CheckSingleGlobalTexture(this, texture.StreamName, ValidationDirection.Down);
            SetCurrentSize();
            GlobalRoot.SetTextureInstanceCount(texture.StreamName, Parent);

            return true;
        }

        /// <summary>
        /// Inserts the given instance itself without changing its Parent, and leaves the follow-up
        /// checks to GlobalRoot.TexturePromotionPostProcess before recomputing the size.
        /// </summary>
        public bool PromoteTextureHere(GlobalTexture texture)
        {
            if (Textures.ContainsKey(texture.StreamName))
            {
                return false;
            }

            Textures.Add(texture.StreamName, texture);
            GlobalRoot.TexturePromotionPostProcess(texture.StreamName, this);
            SetCurrentSize();
            GlobalRoot.SetTextureInstanceCount(texture.StreamName, Parent);

            return true;
        }

        /// <summary>
        /// Removes the texture from this node only; the size is recomputed after the promotion
        /// check.
        /// </summary>
        public bool FullyUnpromoteTexture(GlobalTexture texture)
        {
            if (!Textures.ContainsKey(texture.StreamName))
            {
                return false;
            }

            Textures.Remove(texture.StreamName);

            // Post process
            GlobalRoot.CheckTexturesPromotionState(this);
            SetCurrentSize();

            return true;
        }

        /// <summary>
        /// Attaches an existing texture here but does not remove it from formerParent's Textures;
        /// MoveTextureFromHere does that. toValidate is worked out before the texture's Parent is
        /// reassigned, because it depends on the former owner.
        /// </summary>
        public bool MoveTextureHere(GlobalTexture texture)
        {
            if (Textures.ContainsKey(texture.StreamName))
            {
                return false;
            }

            GlobalTextureDictionary formerParent = texture.Parent as GlobalTextureDictionary;
            GlobalTextureDictionary toValidate = GlobalRoot.GetParent(this, formerParent);
            
            texture.Parent = this;
            texture.Root = Root;            
            Textures.Add(texture.StreamName, texture);

            GlobalRoot.CheckSingleGlobalTexture(this, texture.StreamName, ValidationDirection.Both);

            // When GlobalRoot.GetParent yields null, promotion state is checked from this node
            // instead.
            if (toValidate == null)
            {
                GlobalRoot.CheckTexturesPromotionState(this);
            }
            else
            {
                GlobalRoot.CheckTexturesPromotionState(toValidate);
            }

            GlobalRoot.SetTextureInstanceCount(texture.StreamName, Parent);

            GlobalRoot.CheckTextureDictionarySizes(this, ValidationDirection.Both);
            // Both the former and the new owner get their sums recomputed; formerParent comes from
            // an as cast on the texture's old Parent.
            formerParent.SetCurrentSize();
            SetCurrentSize();

            return true;
        }

        /// <summary>
        /// Unlike the string overload, this one does not refresh the instance count.
        /// </summary>
        public bool MoveTextureFromHere(GlobalTexture texture)
        {
            if (!Textures.ContainsKey(texture.StreamName))
            {
                return false;
            }

            Textures.Remove(texture.StreamName);
            SetCurrentSize();

            return true;
        }

        public bool MoveTextureFromHere(String streamName)
        {
            if (!Textures.ContainsKey(streamName))
            {
                return false;
            }

            Textures.Remove(streamName);
            GlobalRoot.SetTextureInstanceCount(streamName, Parent);
            SetCurrentSize();
            return true;
        }

        /// <summary>
        /// Names not held here are skipped, and the size is recomputed once after the whole batch
        /// rather than after each removal.
        /// </summary>
        public void MoveTexturesFromHere(IList<String> streamNames)
        {
            foreach (String streamName in streamNames)
            {
                if (Textures.ContainsKey(streamName))
                {
                    Textures.Remove(streamName);
                    GlobalRoot.SetTextureInstanceCount(streamName, Parent);
                }
            }
            SetCurrentSize();
        }

        /// <summary>
        /// Both handlers ignore their arguments and recompute the total from every texture.
        /// </summary>
        public void OnPromotionChanged(ITextureChild sender, bool promoted)
        {
            SetCurrentSize();
        }

        public void OnSizeChanged(ITextureChild sender, int size)
        {
            SetCurrentSize();
        }

        #endregion
        
        #region Public Editor Methods

        /// <summary>
        /// Add a new dictionary as a parent to this one and take the existing parent as one of its
        /// children.
        /// </summary>
        public bool AddNewParent(String name)
        {
            // Top-level dictionaries have a null Parent and live directly under Root.
            IDictionaryContainer parent = Parent;
            if (parent == null)
            {
                parent = Root;
            }

            if (!parent.AddNewGlobalDictionary(name))
            {
                return false;
            }

            GlobalTextureDictionary newParent = parent.GlobalTextureDictionaries[name];
            newParent.MoveGlobalDictionaryHere(this);

            return true;
        }
        #endregion

        #region Internal Editor Methods

        /// <summary>
        /// Update the currentSize child attribute
        /// </summary>
        internal void SetCurrentSize()
        {
            // If I have no textures then forget about it.
            if (Textures.Count == 0)
            {
                CurrentSize = 0;
                return;
            }

            int sum = 0;
            foreach (GlobalTexture child in Textures.Values)
            {
                sum += child.StreamSize;
            }

            // Example: textures with stream sizes 1024 and 2048 give 3072, and assigning
            // CurrentSize then refreshes the source children's flags. Each value is cast to
            // GlobalTexture in the loop.
            CurrentSize = sum;
        }
        #endregion

        #region Public File Serialization

        /// <summary>
        /// Appends one globalDictionary element to parentNode, with name and count attributes and
        /// then three container elements, each written even when empty. Child dictionaries
        /// serialise themselves recursively into the first container.
        /// </summary>
        public void Serialise(XmlDocument xmlDoc, XmlElement parentNode)
        {
            XmlElement node = xmlDoc.CreateElement("globalDictionary");
            node.SetAttribute(NameAttribute, Name);
            node.SetAttribute(GlobalCountAttribute, GlobalTextureDictionaries.Count.ToString());
            node.SetAttribute(SourceCountAttribute, SourceTextureDictionaries.Count.ToString());
            node.SetAttribute(TextureCountAttribute, Textures.Count.ToString());

            // wip is written only for top-level dictionaries.
            if (Parent == null)
            {
                node.SetAttribute("wip", (WorkInProgress ? "true" : "false"));
            }            

            // Add global dictionaries
            XmlElement globalElem = xmlDoc.CreateElement("globalDictionaries");
            foreach (GlobalTextureDictionary dictionary in GlobalTextureDictionaries.Values)
            {
                dictionary.Serialise(xmlDoc, globalElem);
            }
            node.AppendChild(globalElem);

            // Add source dictionaries
            XmlElement sourceElem = xmlDoc.CreateElement("sourceDictionaries");
            foreach (SourceTextureDictionary dictionary in SourceTextureDictionaries.Values)
            {
                dictionary.Serialise(xmlDoc, sourceElem);
            }
            node.AppendChild(sourceElem);

            // Add textures
            XmlElement texturesElem = xmlDoc.CreateElement("globalTextures");
            foreach (GlobalTexture texture in Textures.Values)
            {
                texture.Serialise(xmlDoc, texturesElem);
            }
            node.AppendChild(texturesElem);

            parentNode.AppendChild(node);
        }

        /// <summary>
        /// Expects the reader on this dictionary's start element. A missing or unparsable wip
        /// attribute leaves wip false, and an empty element is skipped whole.
        /// </summary>
        public void Deserialise(XmlReader reader)
        {
            Name = reader.GetAttribute("name");
            bool wip = false;
            bool.TryParse(reader.GetAttribute("wip"), out wip);
            WorkInProgress = wip;

            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // Read over the first tag
            reader.Read();

            // Each recognised container, matched case-sensitively, goes to its loader, which
            // consumes it through its end tag, and the Read at the end of each pass advances one
            // node. The loop stops at this element's end tag, and the final Read steps past it so
            // the caller's loop sees the next sibling.
            while (reader.MoveToContent() != XmlNodeType.EndElement)
            {
                if (reader.IsStartElement())
                {
                    if (String.Compare(reader.Name,"globalDictionaries") == 0)
                    {
                        LoadGlobalDictionaries(reader);
                    }
                    else if (String.Compare(reader.Name, "sourceDictionaries") == 0)
                    {
                        LoadSourceDictionaries(reader);
                    }
                    else if (String.Compare(reader.Name, "globalTextures") == 0)
                    {
                        LoadGlobalTextures(reader);
                    }
                }

                reader.Read();
            }

            // Finished reading over this tag
            reader.Read();
        }
        #endregion

        #region Private File Serialization

        /// <summary>
        /// Each globalDictionary child is built by the XML constructor with this node as parent.
        /// That constructor consumes the whole child element, so this branch reads nothing extra,
        /// and any other node is stepped over with Read.
        /// </summary>
        private void LoadGlobalDictionaries(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // Read over the external tag
            reader.Read();

            while (reader.MoveToContent() != XmlNodeType.EndElement)
            {
                if (reader.IsStartElement() &&
                    String.Compare(reader.Name, "globalDictionary") == 0)
                {
                    GlobalTextureDictionary dictionary = new GlobalTextureDictionary(reader, this);
                    GlobalTextureDictionaries.Add(dictionary.Name, dictionary);
                }
                else
                {
                    reader.Read();
                }
            }

            // Read over the end tag
            reader.Read();
        }

        /// <summary>
        /// Same pattern as LoadGlobalDictionaries: each sourceDictionary element is consumed by its
        /// own constructor with this node as parent and stored under the name it read.
        /// </summary>
        private void LoadSourceDictionaries(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // Read over the external tag
            reader.Read();

            while (reader.MoveToContent() != XmlNodeType.EndElement)
            {
                if (reader.IsStartElement() &&
                    String.Compare(reader.Name, "sourceDictionary") == 0)
                {
                    SourceTextureDictionary dictionary = new SourceTextureDictionary(reader, this);
                    SourceTextureDictionaries.Add(dictionary.Name, dictionary);
                }
                else
                {
                    reader.Read();
                }
            }

            // Read over the end tag
            reader.Read();
        }

        /// <summary>
        /// Same pattern again for globalTexture elements; each texture is created with this node as
        /// parent.
        /// </summary>
        private void LoadGlobalTextures(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // Read over the external tag
            reader.Read();

            while (reader.MoveToContent() != XmlNodeType.EndElement)
            {
                if (reader.IsStartElement() &&
                    String.Compare(reader.Name, "globalTexture") == 0)
                {
                    GlobalTexture texture = new GlobalTexture(reader, this);
                    // Textures are keyed by the stream name read from XML, matching the keys used
                    // by the promote and move methods.
                    Textures.Add(texture.StreamName, texture);
                }
                else
                {
                    reader.Read();
                }
            }

            // Read over the end tag
            reader.Read();
        }
        #endregion
     
    } // GlobalTextureDictionary
} // LORVIVIO.Model.GlobalTXD
