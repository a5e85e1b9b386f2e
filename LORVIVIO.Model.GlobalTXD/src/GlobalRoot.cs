/*
 * Keeps the top of a tree of global texture dictionaries, loads and saves that tree as XML, and
 * keeps promotion flags and counts consistent across it. Global dictionaries nest under this root
 * and under each other, and source texture dictionaries hang beneath them. A source texture counts
 * as promoted when the dictionary holding it, or any ancestor, has a global texture with the same
 * stream name. Loading builds each top-level dictionary from a shared XmlReader and, when asked to
 * validate, prunes, re-flags, sizes and counts it; the static post-process helpers repair the same
 * state after an edit by walking up through Parent or down through the child collections. Export
 * writes a parent/child relationship file, generates and runs a Ruby script that packs every
 * exportable dictionary into an archive, then deletes intermediates and runs a converter over the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Collections;
using LORVIVIO.Model.Asset;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.GlobalTXD
{

    /// <summary>
    /// Root of the global texture dictionary hierarchy.
    /// </summary>
    public class GlobalRoot : ModelBase, IEnumerable<GlobalTextureDictionary>, IDictionaryContainer
    {
        #region Constants

        /// <summary>
        /// Expanded with environment variables when the script is written, so every export writes
        /// its generated script to this one path and overwrites the previous script;
        /// RunRubyExportScript then runs that same file.
        /// </summary>
        private const string EXPORT_GTXD_SCRIPT = "%RS_TOOLSROOT%\\tmp\\data_mk_global_txd_rpf.rb";
        
        // Ruby
        private const string EXPORT_COMMAND = "%RS_TOOLSROOT%\\bin\\ruby\\bin\\ruby.exe";

        #endregion // Constants

        #region Private Static Data

        /// <summary>
        /// XPath Expression for obtaining root child sections (legacy).
        /// </summary>
        private static readonly XPathExpression sC_s_xpath_XPathRootDictionariesOld
            = XPathExpression.Compile("/Global_Dictionaries/UserDictionary");

        /// <summary>
        /// XPath Expression for obtaining root child sections.
        /// </summary>
        private static readonly XPathExpression sC_s_xpath_XPathRootDictionaries
            = XPathExpression.Compile("/globalDictionaries/globalDictionary");

        /// <summary>
        /// The process running the export script.
        /// </summary>
        private static Process ExportProcess;

        #endregion // Public Data

        #region Private Data

        /// <summary>
        /// Keyed by dictionary name. The add methods refuse a name that is already a key, and
        /// LoadFrom adds each loaded top-level dictionary under its Name.
        /// </summary>
        private ObservableDictionary<String, GlobalTextureDictionary> m_globalTextureDictionaries;
        /// <summary>
        /// The constructors leave this null, so a root holds no source dictionaries directly;
        /// GetAllSourceDictionaries and CollectAllParents null-check it before use.
        /// </summary>
        private ObservableDictionary<String, SourceTextureDictionary> m_sourceTextureDictionaries;

        #endregion // Private Data

        #region Public Properties

        /// <summary>
        /// Flag indicating if the source dictionaries can be added to this dictionary
        /// </summary>
        public bool CanAcceptSourceDictionaries
        {
            // The base constructor sets this false for a root. Helpers such as
            // GetAllTexturesByName, ContainsSourceTexture and TextureFullyUnpromotedPostProcess
            // test the flag before reading SourceTextureDictionaries, so they skip the root's null
            // source collection.
            get;
            private set;
        }

        /// <summary>
        /// Flag indicating if the global dictionaries can be added to this dictionary
        /// </summary>
        public bool CanAcceptGlobalDictionaries
        {
            // The base constructor sets this true for a root; ContainsSourceTexture,
            // GetSourceDictionaryParent and GetAllTexturesByName descend into a container's
            // GlobalTextureDictionaries only when its flag is true.
            get;
            private set;
        }

        /// <summary>
        /// Flag indicating whether the textures should be loaded into the source textures as well
        /// </summary>
        public bool LoadSourceTextures
        {
            // The base constructor sets this to true, and only the (filename, textureLocation)
            // constructor overrides it, before it deserialises.
            get;
            private set;
        }

        /// <summary>
        /// All global texture dictionaries directly within this root.
        /// </summary>
        public ObservableDictionary<String, GlobalTextureDictionary> GlobalTextureDictionaries
        {
            get { return m_globalTextureDictionaries; }
            private set 
            {
                SetPropertyValue(ref m_globalTextureDictionaries, value, "GlobalTextureDictionaries");
            }
        }

        /// <summary>
        /// The source texture dictionaries that have been loaded from the project metadata
        /// directory.
        /// </summary>
        public ObservableDictionary<String, SourceTextureDictionary> SourceTextureDictionaries
        {
            get { return m_sourceTextureDictionaries; }
            private set 
            {
                SetPropertyValue(ref m_sourceTextureDictionaries, value, "SourceTextureDictionaries");
            }
        }

        /// <summary>
        /// Interface for access to composite dictionaries.
        /// </summary>
        /// 
        public GlobalTextureDictionary this[string name]
        {
            get
            {
                // Returns null for a name that isn't a key instead of throwing. Only direct
                // children are searched; nested dictionaries need ContainsTextureDictionary or
                // GetAllGlobalDictionaries.
                GlobalTextureDictionary dictionary = null;
                GlobalTextureDictionaries.TryGetValue(name, out dictionary);
                return (dictionary);
            }
        }

        /// <summary>
        /// Starts as an empty string from the base constructor; a successful Deserialise or
        /// Serialise(filename) overwrites it, and ExportGlobalRoot shows it in its empty-root error
        /// message.
        /// </summary>
        public String Filename 
        {
            get;
            set;
        }

        /// <summary>
        /// GlobaLRoot textures parentisation model name.
        /// </summary>
        public String Name
        {
            // Fixed value. CollectAllParents stops its upward walk before reaching the root
            // because the root isn't a GlobalTextureDictionary, so this name is never written out
            // as a parent.
            get { return ("Root"); }
        }

        /// <summary>
        /// GlobaLRoot textures parentisation model parent model; null as this is the root.
        /// </summary>
        public IDictionaryContainer Parent
        {
            // Returning null ends each upward walk at this root, including those in
            // CheckPromotedTexturesAreValid, CheckSingleGlobalTexture and
            // GetAllPromotedTexturesFromBase.
            get { return (null); }
        }
        
        /// <summary>
        /// The path to the directory that contains the texture dictionaries
        /// </summary>
        public string TextureLocation
        {
            get;
            set;
        }

        /// <summary>
        /// The source texture dictionaries and their textures.
        /// </summary>
        public Dictionary<String, List<ITexture>> SourceTXDs { get; set; }

        #endregion // Public Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor; with no parameters, with no root datastructure filename.
        /// </summary>
        public GlobalRoot()
            : this(null, null)
        {
        }

        /// <summary>
        /// Constructs an instance of this class with the given filename and all source textures
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="txds"></param>
        public GlobalRoot(String filename, Dictionary<String, List<ITexture>> txds, String textureLocation, ValidationOptions validationOptions = ValidationOptions.Validate)
            : this(txds, textureLocation)
        {
            // Deserialise rethrows any read or parse error wrapped with the file name, so a bad
            // file makes this constructor throw rather than yield an empty root. The parameterless
            // constructor's this(null, null) resolves to the two-parameter (txds, textureLocation)
            // overload, because C# prefers the candidate that needs no default arguments; that
            // overload loads nothing.
            this.Filename = filename;
            this.Deserialise(filename, validationOptions);
        }

        /// <summary>
        /// Constructs an instance of this class with the given filename
        /// This doesn't have the txd parameter because it is the text bounds parentiser which handles all source texture dicitonaries
        /// </summary>
        /// <param name="filename"></param>
        public GlobalRoot(String filename, String textureLocation, ValidationOptions validationOptions = ValidationOptions.Validate, Boolean loadSourceTextures = true)
            : this((Dictionary<String, List<ITexture>>)null, textureLocation)
        {
            // The cast on null in the chained call selects the (txds, textureLocation) overload.
            // LoadSourceTextures is assigned after that setup, which set it to true, and before
            // Deserialise, so it already holds the caller's value while dictionaries are built
            // from the reader.
            this.Filename = filename;
            this.LoadSourceTextures = loadSourceTextures;
            this.Deserialise(filename, validationOptions);
        }

        /// <summary>
        /// Constructs an instance of this class with all source textures
        /// </summary>
        /// <param name="txds"></param>
        public GlobalRoot(Dictionary<String, List<ITexture>> txds, string textureLocation)
        {
            // Only the global collection is created here. The flags describe a root that takes
            // global dictionaries but no source dictionaries, and that matches the source
            // collection being left null.
            this.GlobalTextureDictionaries = new ObservableDictionary<string, GlobalTextureDictionary>();
            this.CanAcceptSourceDictionaries = false;
            this.CanAcceptGlobalDictionaries = true;
            this.SourceTXDs = txds;
            this.TextureLocation = textureLocation;
            this.Filename = String.Empty;
            this.LoadSourceTextures = true;
        }

        /// <summary>
        /// Returns true if a global texture dictionary with the given name is contained in this root instance
        /// </summary>
        /// <param name="name"></param>
        /// <param name="recursive">Governs if the children of this dictionary are inspected as well</param>
        /// <returns></returns>
        public bool ContainsTextureDictionary(string name, bool recursive)
        {
            // Names compare case-insensitively here, so 'Rock' matches 'rock'. The add and remove
            // methods use key lookups, which follow the collection's own comparer. The search
            // stops at the first match, and any search below the first level is delegated to each
            // dictionary's own ContainsTextureDictionary.
            foreach (GlobalTextureDictionary dictionary in this.GlobalTextureDictionaries.Values)
            {
                if (0 == string.Compare(name, dictionary.Name, true))
                {
                    return true;
                }
                else if (recursive && dictionary.ContainsTextureDictionary(name, true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if a source texture dictionary with the given name is contained in this root instance
        /// </summary>
        /// <param name="name"></param>
        /// <param name="recursive">Governs if the children of this dictionary are inspected as well</param>
        /// <returns></returns>
        public bool ContainsSourceTextureDictionary(string name, bool recursive)
        {
            // The root has no source dictionaries of its own, so the answer comes entirely from
            // the top-level dictionaries. The recursive flag is passed through unchanged and
            // decides whether they look below their own level.
            foreach (GlobalTextureDictionary dictionary in this.GlobalTextureDictionaries.Values)
            {
                if (dictionary.ContainsSourceTextureDictionary(name, recursive))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns an enumerable collection of the source texture dictionaries which are attached to this root instance
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SourceTextureDictionary> GetAllSourceDictionaries()
        {
            // Recursion is always requested here, so the sequence covers every source dictionary
            // in the tree. The sequence is lazy, and the tree is only walked as it is enumerated.
            foreach (SourceTextureDictionary dictionary in GetAllSourceDictionaries(this, true))
            {
                yield return dictionary;
            }
        }

        /// <summary>
        /// Returns an enumerable collection of source texture dictionaries that are within the given
        /// root texture dictionary
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        public static IEnumerable<SourceTextureDictionary> GetAllSourceDictionaries(IDictionaryContainer root, bool recursive)
        {
            // Yields this container's own source dictionaries first, then the subtree of each
            // child global dictionary in turn. For root → A (sources a1) → B (sources b1) the
            // order is a1 then b1. Null collections are skipped, which lets a GlobalRoot with its
            // null source collection be passed in.
            if (root.SourceTextureDictionaries != null)
            {
                foreach (SourceTextureDictionary dictionary in root.SourceTextureDictionaries.Values)
                {
                    yield return dictionary;
                }
            }

            // The recursive flag only matters for the outermost call, because nested calls always
            // pass true. So recursive=false returns just the given container's own source
            // dictionaries.
            if (recursive && root.GlobalTextureDictionaries != null)
            {
                foreach (GlobalTextureDictionary child in root.GlobalTextureDictionaries.Values)
                {
                    foreach (SourceTextureDictionary dictionary in GetAllSourceDictionaries(child, true))
                    {
                        yield return dictionary;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if any children at any level of the given dictionary (including
        /// the dictionary itself) is an empty dictionary
        /// </summary>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public bool ContainsEmptyTextureDictionary(bool recursive)
        {
            // The root has no textures of its own, so only its dictionaries are tested. A
            // top-level dictionary with zero textures returns true at once; deeper levels are
            // checked only when recursive is set, and that check is delegated to the dictionary.
            foreach (GlobalTextureDictionary dictionary in this.GlobalTextureDictionaries.Values)
            {
                if (dictionary.Textures.Count == 0)
                {
                    return true;
                }
                else if (recursive && dictionary.ContainsEmptyTextureDictionary(true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Add a new GlobalTextureDictionary instance with validation; we return success
        /// value as to whether the name was unique and the instance was added if true.
        /// </summary>
        public bool AddExistingGlobalDictionary(GlobalTextureDictionary dictionary)
        {
            // A duplicate key is refused rather than replaced, so the dictionary already stored
            // under that name stays. The given dictionary is stored as it is and its Parent isn't
            // touched, whereas AddNewGlobalDictionary passes this root to the new dictionary's
            // constructor.
            if (GlobalTextureDictionaries.ContainsKey(dictionary.Name))
            {
                return (false);
            }
            else
            {
                GlobalTextureDictionaries.Add(dictionary.Name, dictionary);
                return (true);
            }       
        }

        /// <summary>
        /// Creates a new global texture dictionary with the given name and adds it to this
        /// dictionary
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool AddNewGlobalDictionary(String name)
        {
            if (GlobalTextureDictionaries.ContainsKey(name))
                return (false);

            GlobalTextureDictionaries.Add(name, new GlobalTextureDictionary(name, this));
            return (true);
        }

        /// <summary>
        /// Does nothing; returns false. (source texture dictionaries can't be added to this dictionary)
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        public bool AddNewSourceDictionary(TextureDictionary dictionary)
        {
            return (false);
        }

        /// <summary>
        /// Removes a texture dictionary with the given name from this global dictionary instance
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool RemoveGlobalTextureDictionary(String name)
        {
            // Removal by name doesn't revalidate, unlike the dictionary-object overload. Callers
            // that need the Promoted flags to follow the removal have to run the promotion checks
            // themselves.
            if (!GlobalTextureDictionaries.ContainsKey(name))
                return (false);

            GlobalTextureDictionaries.Remove(name);
            return (true);
        }

        /// <summary>
        /// Removes a texture dictionary with the given name from this global dictionary instance
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool RemoveGlobalTextureDictionary(GlobalTextureDictionary dictionary)
        {
            if (!GlobalTextureDictionaries.ContainsKey(dictionary.Name))
            {
                return (false);
            }
            
            GlobalTextureDictionaries.Remove(dictionary.Name);
            // After the removal, the promotion checks start from this root.
            // CheckTexturesPromotionState recurses through the remaining dictionaries and resets
            // each source texture's Promoted flag from the global textures above it.
            CheckPromotedTexturesAreValid(this, ValidationDirection.Up);
            CheckTexturesPromotionState(this);
            return (true);
        }

        /// <summary>
        /// Doesn't do anything; returns false; source texture dictionaries can't be removed from this dictionary instance
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool RemoveSourceTextureDictionary(SourceTextureDictionary dictionary)
        {        
            return (false);
        }
        #endregion // Public Methods

        #region IEnumerable<GlobalTextureDictionary> Interface Methods
        IEnumerator<GlobalTextureDictionary> IEnumerable<GlobalTextureDictionary>.GetEnumerator()
        {
            // Lazy enumeration over the top-level dictionaries only. Nested dictionaries are
            // reached through each dictionary or through GetAllGlobalDictionaries.
            foreach (GlobalTextureDictionary dictionary in this.GlobalTextureDictionaries.Values)
            {
                yield return dictionary;
            }
        }
        #endregion

        #region IEnumerable Interface Methods
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic form forwards to the generic iterator, so both yield the same
            // sequence.
            return ((IEnumerable<GlobalTextureDictionary>)this).GetEnumerator();
        }
        #endregion

        #region Serialisation
        /// <summary>
        /// Serialise the TXDParentiser to a file.
        /// </summary>
        /// <param name="filename"></param>
        public void Serialise(String filename)
        {
            try
            {
                // Create XML document from this instance and save it
                XmlDocument doc = null;
                // The whole document is built in memory first. A SaveTo failure arrives wrapped by
                // the private Serialise and lands in the catch below, so nothing is written and
                // Filename keeps its old value.
                Serialise(out doc);

                string rootPath = System.IO.Path.GetDirectoryName(filename);
                // CreateDirectory does nothing when the folder already exists, so saving into a
                // new folder works without a separate existence check.
                System.IO.Directory.CreateDirectory(rootPath);
                doc.Save(filename);
                this.Filename = filename;
            }
            catch (System.Exception e)
            {                
                // Unlike Deserialise, failures here are logged and swallowed. The caller gets
                // neither an exception nor a return value that signals failure.
                String msg = String.Format("Exception serialising TXDParentiser to file {0}.  See InnerException.", filename);
                LORVIVIO.Base.Logging.Log.Log__Exception(e, msg);
            }
        }

        /// <summary>
        /// Deserialise from file.
        /// </summary>
        /// <param name="filename"></param>
        private void Deserialise(String filename, ValidationOptions validationOptions)
        {
            try
            {
                // The using block disposes the reader even when LoadFrom throws. Any failure, a
                // missing file included, is rethrown below wrapped with the file name, so Filename
                // changes only after a complete load.
                using (XmlReader xmlReader = XmlReader.Create(filename))
                {
                    this.LoadFrom(xmlReader, validationOptions);
                }

                this.Filename = filename;
            }
            catch (System.Exception ex)
            {
                String msg = String.Format("Exception deserialising TXDParentiser from file {0}.  See InnerException.", filename);
                throw new System.Exception(msg, ex);
            }
        }

        /// <summary>
        /// Serialise TXD Parentiser to XmlDocument instance.
        /// </summary>
        /// <param name="document"></param>
        private void Serialise(out XmlDocument document)
        {
            try
            {
                // Wraps any failure in an exception with context, which the public Serialise then
                // logs.
                this.SaveTo(out document);
            }
            catch (System.Exception ex)
            {
                String msg = String.Format("Exception serialising TXDParentiser to XML.  See InnerException.");
                throw new System.Exception(msg, ex);
            }
        }

        /// <summary>
        /// Save object to XmlDocument instance.
        /// </summary>
        /// <param name="document"></param>
        private void SaveTo(out XmlDocument document)
        {
            // Each top-level dictionary writes into rootNode, in the order the collection
            // enumerates its values. rootNode is appended to the document only after all children
            // are written, so it follows the declaration as the document element.
            document = new XmlDocument();
            XmlDeclaration xmlDeclaration =
                document.CreateXmlDeclaration("1.0", "utf-8", String.Empty);
            document.AppendChild(xmlDeclaration);
            XmlElement rootNode = document.CreateElement("globalDictionaries");
            document.InsertBefore(xmlDeclaration, document.DocumentElement);
            foreach (GlobalTextureDictionary sourceDictionary in this.GlobalTextureDictionaries.Values)
            {
                sourceDictionary.Serialise(document, rootNode);
            }
            document.AppendChild(rootNode);
        }

        /// <summary>
        /// Load object from XmlReader instance.
        /// </summary>
        /// <param name="reader"></param>
        private void LoadFrom(XmlReader reader, ValidationOptions validationOptions)
        {
            // Clearing first makes a reload replace the tree instead of merging into it.
            // MoveToContent skips whitespace, comments and processing instructions, and returns
            // None only when the input is exhausted, which ends the loop.
            this.GlobalTextureDictionaries.Clear();
            Stopwatch sw = Stopwatch.StartNew();
            while (reader.MoveToContent() != XmlNodeType.None)
            {
                // <globalDictionary (recurified).
                if (reader.IsStartElement() &&
                    0 == String.Compare(reader.Name, "globalDictionary"))
                {
                    // Only elements named exactly 'globalDictionary' (case-sensitive) become
                    // dictionaries. Anything else is stepped over with Read, including the
                    // enclosing 'globalDictionaries' element; Read moves into that element, so its
                    // children are seen. Each dictionary is built from the same shared reader,
                    // positioned on its start element.
                    GlobalTextureDictionary globalDictionary = new GlobalTextureDictionary(reader, this);
                    this.GlobalTextureDictionaries.Add(globalDictionary.Name, globalDictionary);

                    // Validation runs for each top-level dictionary right after it is added, and
                    // the order matters. Promoted textures with no matching source below are
                    // removed first, so the Promoted flags recomputed next, and the sizes and
                    // instance counts after that, reflect only the textures that survived. Any
                    // option other than Validate skips all four steps.
                    if (validationOptions == ValidationOptions.Validate)
                    {
                        // Check if all the textures promoted to this global dictionary are valid - ie - they are in a source dictionary
                        CheckPromotedTexturesAreValid(globalDictionary, ValidationDirection.Down);

                        // See if the textures are actually promoted or not
                        CheckTexturesPromotionState(globalDictionary);

                        // With direction Down, SetCurrentSize is called on this dictionary and on
                        // every dictionary below it.
                        CheckTextureDictionarySizes(globalDictionary, ValidationDirection.Down);

                        CheckTextureInstanceCounts(globalDictionary, ValidationDirection.Down);
                    }
                }
                else
                {
                    reader.Read();
                }
            }

            // The elapsed time is logged whether or not validation ran.
            sw.Stop();
            Log.StaticLog.Message("Loading the parent txd model took {0} milliseconds.", sw.ElapsedMilliseconds);
        }
        #endregion // Serialisation

        #region Static Utility Functions

        /// <summary>
        /// The valid set is rebuilt from the lower-cased names of the source textures in root's own
        /// subtree. A global 'Rock.dds' is therefore kept when a source below holds 'rock.dds'. A
        /// texture on root with no such source anywhere under it is removed and reported through
        /// OnPromotionChanged(texture, false).
        /// </summary>
        public static void CheckPromotedTexturesAreValid(IDictionaryContainer root, ValidationDirection direction)
        {
            IList<String> sourceTextures = new List<String>();
            GetAllSourceTextures(root, ref sourceTextures, true);

            if (root is ITextureContainer)
            {
                IList<ITextureChild> textures = new List<ITextureChild>();
                foreach (ITextureChild texture in (root as ITextureContainer).Textures.Values)
                {
                    if (!sourceTextures.Contains(texture.StreamName.ToLower()))
                    {
                        textures.Add(texture);
                    }
                }

                // Removal happens in this second loop so that the Textures collection isn't
                // modified while the loop above enumerates it.
                foreach (ITextureChild texture in textures)
                {
                    (root as ITextureContainer).Textures.Remove(texture.StreamName);
                    (root as ITextureContainer).OnPromotionChanged(texture, false);
                }
            }

            // Up recurses with Up only and Down with Down only, so Both goes each way once and
            // never bounces back. Each ancestor recomputes its valid set from its own, larger
            // subtree, which also includes its other branches.
            if (direction == ValidationDirection.Up || direction == ValidationDirection.Both)
            {
                if (root.Parent != null)
                {
                    CheckPromotedTexturesAreValid(root.Parent, ValidationDirection.Up);
                }
            }

            if (direction == ValidationDirection.Down || direction == ValidationDirection.Both)
            {
                foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
                {
                    CheckPromotedTexturesAreValid(dictionary, ValidationDirection.Down);
                }
            }
        }

        /// <summary>
        /// A source texture counts as promoted when its lower-cased name matches a global texture
        /// in the container holding its source dictionary or in any ancestor. For example, source
        /// 'rock' under A, with A's parent P holding global 'Rock', becomes Promoted true. Flags
        /// are both set and cleared, so one call resynchronises every level below root.
        /// </summary>
        public static void CheckTexturesPromotionState(IDictionaryContainer root)
        {
            if (root.SourceTextureDictionaries != null)
            {
                foreach (SourceTextureDictionary dictionary in root.SourceTextureDictionaries.Values)
                {
                    IList<string> promotedTextures = new List<string>();
                    GetAllPromotedTexturesFromBase(root, ref promotedTextures, true);
                    foreach (SourceTexture texture in dictionary.Textures.Values)
                    {
                        if (!promotedTextures.Contains(texture.StreamName.ToLower()))
                        {
                            texture.Promoted = false;
                        }
                        else
                            texture.Promoted = true;
                    }
                }
            }

            // The recursion covers every global dictionary below root, and each one is judged
            // against its own chain of ancestors.
            foreach (GlobalTextureDictionary child in root.GlobalTextureDictionaries.Values)
            {
                CheckTexturesPromotionState(child);
            }
        }

        /// <summary>
        /// The public entry passes remove=false, so the starting container keeps its textures. Only
        /// the containers reached by walking up or down lose their copies of streamName, matched
        /// case-insensitively. For a texture just placed in dictionary D, direction Both strips
        /// copies of it from D's ancestors and from its descendants.
        /// </summary>
        public static void CheckSingleGlobalTexture(IDictionaryContainer root, string streamName, ValidationDirection direction)
        {
            CheckSingleGlobalTexture(root, streamName, direction, false);
        }

        private static void CheckSingleGlobalTexture(IDictionaryContainer root, string streamName, ValidationDirection direction, bool remove)
        {
            if (root is ITextureContainer)
            {
                if (remove)
                {
                    // Matches are gathered first and removed in the following loop, so Textures
                    // isn't changed while it is being enumerated.
                    IList<ITextureChild> textures = new List<ITextureChild>();
                    foreach (ITextureChild texture in (root as ITextureContainer).Textures.Values)
                    {
                        if (texture.StreamName.ToLower() == streamName.ToLower())
                        {
                            textures.Add(texture);
                        }
                    }

                    foreach (ITextureChild texture in textures)
                    {
                        (root as ITextureContainer).Textures.Remove(texture.StreamName);
                    }
                }
            }

            // Nested calls pass remove=true and keep a single direction, so each level past the
            // start is pruned exactly once.
            if (direction == ValidationDirection.Up || direction == ValidationDirection.Both)
            {
                if (root.Parent != null)
                {
                    CheckSingleGlobalTexture(root.Parent, streamName, ValidationDirection.Up, true);
                }
            }

            if (direction == ValidationDirection.Down || direction == ValidationDirection.Both)
            {
                foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
                {
                    CheckSingleGlobalTexture(dictionary, streamName, ValidationDirection.Down, true);
                }
            }
        }
        
        /// <summary>
        /// Calls SetCurrentSize on root and then walks in the chosen direction. Going Up stops at
        /// the first parent that isn't a GlobalTextureDictionary, which is the GlobalRoot, so the
        /// root itself is never visited.
        /// </summary>
        public static void CheckTextureDictionarySizes(GlobalTextureDictionary root, ValidationDirection direction)
        {
            root.SetCurrentSize();

            if (direction == ValidationDirection.Up || direction == ValidationDirection.Both)
            {
                if (root.Parent != null && root.Parent is GlobalTextureDictionary)
                {
                    CheckTextureDictionarySizes(root.Parent as GlobalTextureDictionary, ValidationDirection.Up);
                }
            }

            if (direction == ValidationDirection.Down || direction == ValidationDirection.Both)
            {
                foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
                {
                    CheckTextureDictionarySizes(dictionary, ValidationDirection.Down);
                }
            }
        }

        /// <summary>
        /// The walk has the same shape as CheckTextureDictionarySizes. Each visited dictionary
        /// recomputes instance counts for the textures one level below it, through
        /// CheckAllPromotedTexturesInstanceCount.
        /// </summary>
        public static void CheckTextureInstanceCounts(GlobalTextureDictionary root, ValidationDirection direction)
        {
            CheckAllPromotedTexturesInstanceCount(root);

            if (direction == ValidationDirection.Up || direction == ValidationDirection.Both)
            {
                if (root.Parent != null && root.Parent is GlobalTextureDictionary)
                {
                    CheckTextureInstanceCounts(root.Parent as GlobalTextureDictionary, ValidationDirection.Up);
                }
            }

            if (direction == ValidationDirection.Down || direction == ValidationDirection.Both)
            {
                foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
                {
                    CheckTextureInstanceCounts(dictionary, ValidationDirection.Down);
                }
            }
        }

        /// <summary>
        /// Returns whichever of the two is an ancestor of the other, or the dictionary itself when
        /// both are the same. Unrelated dictionaries, such as siblings, give null. For A → B → C,
        /// both GetParent(C, A) and GetParent(A, C) return A: the first walk up from A finds
        /// nothing, and the second walk up from C reaches A.
        /// </summary>
        public static GlobalTextureDictionary GetParent(GlobalTextureDictionary dictionary1, GlobalTextureDictionary dictionary2)
        {
            if (dictionary1 == dictionary2)
            {
                return dictionary1;
            }

            if (!(dictionary1.Parent as GlobalTextureDictionary == null))
            {
                GlobalTextureDictionary current = dictionary1.Parent as GlobalTextureDictionary;
                while (current != null)
                {
                    if (current == dictionary2)
                    {
                        return dictionary2;
                    }
                    current = current.Parent as GlobalTextureDictionary;
                }
            }

            if (!(dictionary2.Parent as GlobalTextureDictionary == null))
            {
                GlobalTextureDictionary current = dictionary2.Parent as GlobalTextureDictionary;
                while (current != null)
                {
                    if (current == dictionary1)
                    {
                        return dictionary1;
                    }
                    current = current.Parent as GlobalTextureDictionary;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Looks only one level below root. Each direct source dictionary and each direct child
        /// global dictionary that holds streamName adds one to the count, and every texture found
        /// gets that count. With two source dictionaries and one child global dictionary all
        /// holding 'rock', each of the three gets InstanceCount 3. A null root does nothing.
        /// </summary>
        public static void SetTextureInstanceCount(String streamName, IDictionaryContainer root)
        {
            if (root == null)
            {
                return;
            }

            int count = 0;
            List<ITextureChild> children = new List<ITextureChild>();
            if (root.SourceTextureDictionaries != null)
            {
                foreach (SourceTextureDictionary dictionary in root.SourceTextureDictionaries.Values)
                {
                    SourceTexture texture = dictionary[streamName];
                    if (texture != null)
                    {
                        children.Add(texture);
                        count++;
                    }
                }
            }

            if (root.GlobalTextureDictionaries != null)
            {
                foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
                {
                    GlobalTexture texture = dictionary.GetTextureByName(streamName);
                    if (texture != null)
                    {
                        children.Add(texture);
                        count++;
                    }
                }
            }

            foreach (ITextureChild child in children)
            {
                child.InstanceCount = count;
                if (child.Parent is GlobalTextureDictionary)
                {
                    // In the case of the promoted textures we have to get the dictionary they 
                    // currently are in and all its sibling textures to work out how many more
                    // instances hey will have of the textures when promoted
                    if ((child.Parent as GlobalTextureDictionary).Parent is GlobalTextureDictionary &&
                        ((child.Parent as GlobalTextureDictionary).Parent as GlobalTextureDictionary).Parent is GlobalTextureDictionary)
                    {
                        // This applies to a global texture in dictionary D, where D's parent P and
                        // P's parent G are both global dictionaries. Global textures with exactly
                        // the same stream name are counted across G's direct children, which are P
                        // and its siblings. If P and its sibling Q each hold 'rock', the count is
                        // 2 and InstanceCountIfPromoted becomes 3. Without such a G, the value
                        // isn't touched.
                        GlobalTextureDictionary currentDictionary = (child.Parent as GlobalTextureDictionary).Parent as GlobalTextureDictionary;
                        GlobalTextureDictionary highestDictionaryToHold = currentDictionary.Parent as GlobalTextureDictionary;

                        int possibleInstances = 0;
                        foreach (GlobalTextureDictionary dictionary in highestDictionaryToHold.GlobalTextureDictionaries.Values)
                        {
                            foreach (GlobalTexture texture in dictionary.Textures.Values)
                            {
                                if (texture.StreamName == child.StreamName)
                                {
                                    possibleInstances++;
                                }
                            }
                        }

                        child.InstanceCountIfPromoted = 1 /*+ found source texture*/ + possibleInstances;
                    }
                }
                else if (child.Parent is SourceTextureDictionary &&
                    (child.Parent as SourceTextureDictionary).Parent is GlobalTextureDictionary &&
                    ((child.Parent as SourceTextureDictionary).Parent as GlobalTextureDictionary).Parent is GlobalTextureDictionary)
                {
                    // With the source texture we have to do the same as above but without the
                    // initial 1 as the source texture is already in the dictionary it would be dragged too

                    GlobalTextureDictionary currentDictionary = (child.Parent as SourceTextureDictionary).Parent as GlobalTextureDictionary;
                    // Source textures use the same count at G's level, with P here being the
                    // dictionary that holds the source dictionary. With P and Q each holding
                    // global 'rock', an unpromoted source gets 3 and a promoted one gets 2. These
                    // comparisons are case-sensitive, unlike the lower-cased promotion checks.
                    GlobalTextureDictionary highestDictionaryToHold = currentDictionary.Parent as GlobalTextureDictionary;

                    int possibleInstances = 0;
                    foreach (GlobalTextureDictionary dictionary in highestDictionaryToHold.GlobalTextureDictionaries.Values)
                    {
                        foreach (GlobalTexture texture in dictionary.Textures.Values)
                        {
                            if (texture.StreamName == child.StreamName)
                            {
                                possibleInstances++;
                            }
                        }
                    }
                    
                    if ((child as SourceTexture).Promoted)
                    {                        
                        child.InstanceCountIfPromoted = possibleInstances;
                    }
                    else
                    {
                        child.InstanceCountIfPromoted = 1 + possibleInstances;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes counts for every texture name found one level below root, first in the child
        /// global dictionaries and then in root's own source dictionaries. A name found in several
        /// places is recomputed once per appearance. The result doesn't change between repeats,
        /// because SetTextureInstanceCount always reads the same level.
        /// </summary>
        public static void CheckAllPromotedTexturesInstanceCount(IDictionaryContainer root)
        {
            if (root != null)
            {
                if (root.GlobalTextureDictionaries != null)
                {
                    foreach(GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
                    {
                        foreach(GlobalTexture texture in dictionary.Textures.Values)
                        {
                            SetTextureInstanceCount(texture.StreamName, root);
                        }
                    }
                }

                if (root.SourceTextureDictionaries != null)
                {
                    foreach(SourceTextureDictionary dictionary in root.SourceTextureDictionaries.Values)
                    {
                        foreach (SourceTexture texture in dictionary.Textures.Values)
                        {
                            SetTextureInstanceCount(texture.StreamName, root);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects every texture named streamName below root, leaving out root's own textures, and
        /// marks the source textures among them as promoted. Global copies are collected but left
        /// alone, and names must match exactly.
        /// </summary>
        public static void TexturePromotionPostProcess(String streamName, IDictionaryContainer root)
        {
            // find the source texture
            IList <ITextureChild> textures = new List<ITextureChild>();
            // iteration starts at 0 so that GetAllTexturesByName skips root's own Textures. The
            // counter becomes nonzero before the first nested call, so every deeper level is read.
            int iteration = 0;
            GetAllTexturesByName(streamName, root, ref textures, ref iteration, true);

            // try to fix all its instances to be promoted
            foreach (ITextureChild texture in textures)
            {
                if (texture is SourceTexture)
                {
                    (texture as SourceTexture).Promoted = true;
                }
            }
        }

        /// <summary>
        /// Clears Promoted on every source texture named streamName at this level and below. The
        /// recursion runs before the recount further down. The CanAccept flags, not null checks,
        /// decide which collections are read, so a GlobalRoot skips its absent source collection.
        /// </summary>
        public static void TextureFullyUnpromotedPostProcess(String streamName, IDictionaryContainer root)
        {
            List<ITextureChild> textures = new List<ITextureChild>();
            if (root.CanAcceptSourceDictionaries)
            {
                foreach (SourceTextureDictionary dictionary in root.SourceTextureDictionaries.Values)
                {
                    SourceTexture texture = dictionary[streamName];
                    if (texture != null)
                    {
                        texture.Promoted = false;
                        textures.Add(texture);
                    }
                }
            }

            if (root.CanAcceptGlobalDictionaries)
            {
                foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
                {
                    GlobalRoot.TextureFullyUnpromotedPostProcess(streamName, dictionary);
                }
            }

            // recheck the global instance count as we have promoted this texture so the numbers will be different
            if (root is GlobalTextureDictionary)
            {
                // The recount runs at the parent's level, which refreshes counts for this
                // dictionary's global textures. Because it comes after the recursion, the deeper
                // levels have already finished their own recounts.
                GlobalRoot.CheckAllPromotedTexturesInstanceCount((root as GlobalTextureDictionary).Parent);
            }

            // update the promotion info
            foreach (ITextureChild texture in textures)
            {
                // Each source texture at this level then loses one from InstanceCountIfPromoted
                // without dropping below 1: 3 becomes 2, while 1 stays 1.
                if (texture.InstanceCountIfPromoted > 1)
                {
                    texture.InstanceCountIfPromoted = texture.InstanceCountIfPromoted - 1;
                }
            }
        }

        /// <summary>
        /// Repairs copies after a texture moves between two related dictionaries; when neither
        /// dictionary is an ancestor of the other, nothing happens. IsParent(oldParent, newParent)
        /// is true when newParent is an ancestor of oldParent, meaning the texture now sits higher.
        /// In that case every copy named streamName below newParent is gathered (newParent's own
        /// copies excluded), source copies are marked promoted, and global copies go to their
        /// dictionary's MoveTextureFromHere.
        /// </summary>
        public static void MoveTexturePostProcess(String streamName, GlobalTextureDictionary oldParent, GlobalTextureDictionary newParent)
        {
            // if the new parent is a parent of the old then we have moved the dictionary down so we need
            // to recursivly promote all the texure in the new dictionary
            if (IsParent(oldParent, newParent))
            {
                IList<ITextureChild> textures = new List<ITextureChild>();
                int iteration = 0;
                GetAllTexturesByName(streamName, newParent, ref textures, ref iteration, true);

                // The query filters by runtime type, so the cast in each foreach always succeeds
                // and each loop sees only one kind of texture.
                foreach (SourceTexture texture in from t in textures where t is SourceTexture select t)
                {
                    // set this to promoted
                    texture.Promoted = true;
                }

                foreach (GlobalTexture texture in from t in textures where t is GlobalTexture select t)
                {
                    // demote the texture to this text in the new dictionary
                    (texture.Parent as GlobalTextureDictionary).MoveTextureFromHere(texture);
                }
            }
            // otherwise if the new parent is a child of the old we have promoted this dictionary so we need
            // to make sure that all the textures from the above dictionary are promoted in the child
            else if (IsParent(newParent, oldParent))
            {
                // In this branch oldParent is an ancestor of newParent, so the texture now sits
                // lower. With down=false, GetAllTexturesByName collects only the copies in
                // newParent's ancestors, and each of those global copies goes through
                // MoveTextureFromHere.
                IList<ITextureChild> textures = new List<ITextureChild>();
                int iteration = 0;
                GetAllTexturesByName(streamName, newParent, ref textures, ref iteration, false);

                foreach (GlobalTexture texture in from t in textures where t is GlobalTexture select t)
                {
                    // demote the texture to this text in the new dictionary
                    (texture.Parent as GlobalTextureDictionary).MoveTextureFromHere(texture);
                }
            }
        }

        /// <summary>
        /// Takes the dictionary that held a removed source dictionary. It records the global
        /// texture names of sourceParent and of each ancestor texture container. For each such
        /// container it then finds the names that no longer have a source texture anywhere in that
        /// container's subtree and passes them to its MoveTexturesFromHere. An example is 'rock',
        /// promoted to A, whose only source under A was just removed. Finally, instance counts are
        /// redone for the source textures still under sourceParent.
        /// </summary>
        public static void RemoveSourceDictionaryPostProcess(GlobalTextureDictionary sourceParent)
        {
            IDictionary<ITextureContainer, IList<String>> promotedTextures = new Dictionary<ITextureContainer, IList<String>>();
            GetAllPromotedTexturesWithParents(sourceParent, ref promotedTextures);

            foreach (KeyValuePair<ITextureContainer, IList<String>> item in promotedTextures)
            {
                ITextureContainer parent = item.Key;
                IList<String> sourceTextures = new List<String>();
                // Names compare case-sensitively here, because GetAllSourceTextures is called
                // without lowerCase.
                GetAllSourceTextures(parent as IDictionaryContainer, ref sourceTextures);
                IList<String> removedSourceTextures = new List<String>();
                foreach (String sourceTexture in item.Value)
                {
                    if (!sourceTextures.Contains(sourceTexture))
                    {
                        removedSourceTextures.Add(sourceTexture);
                    }
                }

                (parent as GlobalTextureDictionary).MoveTexturesFromHere(removedSourceTextures);
            }

            foreach (SourceTextureDictionary dictionary in sourceParent.SourceTextureDictionaries.Values)
            {
                foreach (SourceTexture texture in dictionary)
                {
                    SetTextureInstanceCount(texture.StreamName, sourceParent);
                }
            }
        }

        /// <summary>
        /// Depth-first search that stops at the first source dictionary holding streamName. Each
        /// container's CanAccept flags decide which of its collections are searched, so the
        /// GlobalRoot only forwards the search to its children.
        /// </summary>
        public static bool ContainsSourceTexture(String streamName, IDictionaryContainer root)
        {
            if (root.CanAcceptSourceDictionaries)
            {
                foreach (SourceTextureDictionary dictionary in root.SourceTextureDictionaries.Values)
                {
                    SourceTexture texture = dictionary[streamName];
                    if (texture != null)
                    {
                        return true;
                    }
                }
            }

            if (root.CanAcceptGlobalDictionaries)
            {
                foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
                {
                    if (ContainsSourceTexture(streamName, dictionary))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same ancestor walks as GetParent but returns only yes or no. The result is true
        /// when either dictionary is a strict ancestor of the other, and false for the same
        /// dictionary or for unrelated ones such as siblings.
        /// </summary>
        public static bool AreDictionariesParentChild(GlobalTextureDictionary dictionary1, GlobalTextureDictionary dictionary2)
        {
            if (dictionary1 == dictionary2)
            {
                return false;
            }

            if ((dictionary1.Parent as GlobalTextureDictionary) != null)
            {
                GlobalTextureDictionary current = dictionary1.Parent as GlobalTextureDictionary;
                while (current != null)
                {
                    if (current == dictionary2)
                    {
                        return true;
                    }
                    current = current.Parent as GlobalTextureDictionary;
                }
            }

            if ((dictionary2.Parent as GlobalTextureDictionary) != null)
            {
                GlobalTextureDictionary current = dictionary2.Parent as GlobalTextureDictionary;
                while (current != null)
                {
                    if (current == dictionary1)
                    {
                        return true;
                    }
                    current = current.Parent as GlobalTextureDictionary;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the global dictionary that directly holds a source dictionary whose name and
        /// section both match, ignoring case. The search is depth-first and returns the first hit,
        /// or null when nothing matches. The GlobalRoot fails the GlobalTextureDictionary test, so
        /// it is never the result.
        /// </summary>
        public static GlobalTextureDictionary GetSourceDictionaryParent(String sourceName, String section, IDictionaryContainer root)
        {
            if (root.CanAcceptSourceDictionaries && root is GlobalTextureDictionary)
            {
                foreach (SourceTextureDictionary dictionary in root.SourceTextureDictionaries.Values)
                {
                    if (String.Compare(sourceName, dictionary.Name, true) == 0
                        && String.Compare(section, dictionary.SourceSectionName, true) == 0)
                    {
                        // we found the source, therefore the root is the parent of it
                        return (root as GlobalTextureDictionary);
                    }
                }
            }

            if (root.CanAcceptGlobalDictionaries)
            {
                foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
                {
                    GlobalTextureDictionary foundDictionary = GetSourceDictionaryParent(sourceName, section, dictionary);
                    if (foundDictionary != null)
                    {
                        return foundDictionary;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Exports the global texture dictionaries of the given root.
        /// </summary>
        /// <param name="root">The root dictionary to process</param>
        /// <param name="exportIdeFilename">
        /// The absolute path where the ide file will be written, the associated itypes
        /// file will be put as a file with 'exportIdeFilename' with the extension changed
        /// to 'itypes'
        /// </param>
        /// <param name="exportRpfFilename"></param>
        /// <param name="projectName"></param>
        /// <param name="branch"></param>
        /// <param name="metadataRoot">the directory for the project metadata</param>
        /// <returns></returns>
        public static bool ExportGlobalRoot(GlobalRoot root, String exportIdeFilename, String exportRpfFilename, String projectName, String branch, String metadataRoot, String mapTextureDirName, String toolsRoot, String sourceTxdPrefix)
        {
            // check if there is anything to export
            if (root.GlobalTextureDictionaries.Count == 0)
            {
                // Only the top-level count is checked here, so a root whose dictionaries are all
                // empty or work in progress gets past this point. This empty case is the only
                // false result; failures later on are reported by dialog while the method still
                // returns true.
                System.Windows.MessageBox.Show("Unable to export the file " + root.Filename + " due to the fact that it doesn't contain any valid dictionaries to export", 
                    "Export Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return false;
            }

            Dictionary<String, String> parents = new Dictionary<String, String>();
            // Parent/child names are gathered before anything is written. A duplicate child name
            // makes Dictionary.Add throw an ArgumentException out of this method.
            CollectAllParents(root, ref parents, sourceTxdPrefix);

            // The relationship file is written at exportIdeFilename. The script packs the file at
            // the same path with its extension changed to 'meta', and both paths are deleted once
            // the script has run.
            ExportMetadataFile(parents, exportIdeFilename);

            // export here was async too easy to track what exactly was going on when it failed.
            String message = null;
            Boolean success = true;
            // The script is generated and then run synchronously. A nonzero exit code or a failure
            // to start marks the export as failed, but the cleanup and the conversion below still
            // run.
            String tempOutputFile = CreateRubyExportScript(root, exportIdeFilename, exportRpfFilename, projectName, branch, metadataRoot, mapTextureDirName);
            if (!RunRubyExportScript(root, tempOutputFile))
            {
                message = "An error has occurred exporting the child texture dictionaries.";
                success = false;
            }

            // blitz . child .itd.zip files so that we don't accidentally pack them into the top level RPF

            foreach (GlobalTextureDictionary child in GetAllGlobalDictionaries(root, true))
            {
                // Child archives are deleted only after the script has packed them into
                // exportRpfFilename. Each one is found in the export folder by the same naming
                // rule the script used, the dictionary name plus '.itd.zip'.
                String itdZipFile = Path.Combine(Path.GetDirectoryName(exportRpfFilename), child.Name + ".itd.zip");
                if (File.Exists(itdZipFile))
                {
                    File.Delete(itdZipFile);
                }
            }

            // ensure master files are removed as we don't need them.
            if (File.Exists(exportIdeFilename))
                File.Delete(exportIdeFilename);

            String exportMetaFilename = Path.ChangeExtension(exportIdeFilename, "meta");
            if (File.Exists(exportMetaFilename))
            {
                File.Delete(exportMetaFilename);
            }

            // run convert over our newly created file - actually first we should write out the convert script
            String convertExe = Path.Combine(toolsRoot, @"ironlib\lib\LORVIVIO.Pipeline.Convert.exe");
            // The converter gets the branch and the packed archive. For branch dev the arguments
            // are --branch "dev" followed by the quoted exportRpfFilename. Process.Start runs the
            // executable directly, without the shell, and WaitForExit blocks until the conversion
            // ends.
            String branchString = "--branch \"" + branch + "\"";
            ProcessStartInfo converter = new ProcessStartInfo();
            converter.FileName = convertExe;
            converter.Arguments = String.Format("{0} \"{1}\"", branchString, exportRpfFilename);
            converter.UseShellExecute = false;
            Process convert = Process.Start(converter);
            convert.WaitForExit();

            if (success)
            {
                System.Windows.MessageBox.Show("The export process has finished successfully.", 
                    "Successful", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            else
            {
                System.Windows.MessageBox.Show(message, 
                    "Export Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
            return true;
        }

        /// <summary>
        /// Writes the same parent/child pairs as ExportMetadataFile, but inside a CMapTypes
        /// document. Empty name, dependencies, archetypes and extensions elements come before
        /// txdRelationships, and an empty compositeEntityTypes follows it; the append order fixes
        /// that sequence.
        /// </summary>
        private static void ExportItypFile(Dictionary<String, String> parents, String exportIdeFilename)
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(declaration);

            XmlElement parent = doc.CreateElement("CMapTypes");
            doc.AppendChild(parent);
            parent.AppendChild(doc.CreateElement("name"));
            parent.AppendChild(doc.CreateElement("dependencies"));
            parent.AppendChild(doc.CreateElement("archetypes"));
            parent.AppendChild(doc.CreateElement("extensions"));

            XmlElement txdRelationships = doc.CreateElement("txdRelationships");
            parent.AppendChild(txdRelationships);

            foreach (KeyValuePair<String, String> parentInfo in parents)
            {
                XmlElement item = doc.CreateElement("item");
                XmlElement parentNode = doc.CreateElement("parent");
                parentNode.AppendChild(doc.CreateTextNode(parentInfo.Value));
                XmlElement child = doc.CreateElement("child");
                child.AppendChild(doc.CreateTextNode(parentInfo.Key));
                item.AppendChild(parentNode);
                item.AppendChild(child);
                txdRelationships.AppendChild(item);
            }

            parent.AppendChild(doc.CreateElement("compositeEntityTypes"));
            doc.Save(exportIdeFilename);
        }

        /// <summary>
        /// Each pair becomes one item, with the parent written first and then the child. A pair
        /// with key tree_a and value forest gives an item whose parent is forest and whose child is
        /// tree_a. Items appear in the order the dictionary enumerates its pairs.
        /// </summary>
        private static void ExportMetadataFile(Dictionary<String, String> parents, String filename)
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(declaration);

            XmlElement root = doc.CreateElement("CMapParentTxds");
            doc.AppendChild(root);

            XmlElement txdRelationships = doc.CreateElement("txdRelationships");
            root.AppendChild(txdRelationships);

            foreach (KeyValuePair<String, String> parentInfo in parents)
            {
                XmlElement item = doc.CreateElement("item");
                XmlElement parentNode = doc.CreateElement("parent");
                parentNode.AppendChild(doc.CreateTextNode(parentInfo.Value));
                XmlElement child = doc.CreateElement("child");
                child.AppendChild(doc.CreateTextNode(parentInfo.Key));
                item.AppendChild(parentNode);
                item.AppendChild(child);
                txdRelationships.AppendChild(item);
            }

            doc.Save(filename);
        }

        /// <summary>
        /// Returns an enumerator to the list of GlobalDictionaries within the given root instance
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        public static IEnumerable<GlobalTextureDictionary> GetAllGlobalDictionaries(IDictionaryContainer root, bool recursive)
        {
            // A work-in-progress dictionary is skipped together with its whole subtree. Other
            // dictionaries are yielded only when they hold textures, but empty ones are still
            // descended into when they accept global dictionaries. So for A (empty) → B (two
            // textures) the result is B alone. The order is pre-order: a dictionary, then its
            // descendants, then its next sibling.
            foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
            {
                if (!dictionary.WorkInProgress)
                {
                    if (dictionary.Textures.Count > 0)
                    {
                        yield return dictionary;
                    }
                    if (dictionary.CanAcceptGlobalDictionaries && recursive)
                    {
                        foreach (GlobalTextureDictionary child in GetAllGlobalDictionaries(dictionary, true))
                        {
                            yield return child;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates the script with which the child dictionaries can be exported
        /// to their own RPF files.
        /// </summary>
        public static String CreateRubyExportScript(GlobalRoot root, String exportIdeFilename, String exportRpfFilename, String projectName, String branch, String metadataRoot, String mapTextureDirName)
        {
            // Child archives are written next to exportRpfFilename. The gtxd folder under the
            // metadata textures directory becomes g_metadata_path, where the script places the
            // .tcs files. The Diffuse templates folder becomes g_template_path.
            String exportRoot = Path.GetDirectoryName(exportRpfFilename);
            String metadataTemplateRoot = Path.Combine(metadataRoot, "textures", mapTextureDirName, "gtxd");
            String metadataIdRoot = Path.Combine(new string[] { metadataRoot, "textures", "templates", mapTextureDirName, "Diffuse" });
            String filename = System.Environment.ExpandEnvironmentVariables(EXPORT_GTXD_SCRIPT);
            // The script path is fixed, so each export overwrites the previous script. The writer
            // is closed at the end, which flushes the text to disk before RunRubyExportScript
            // starts the interpreter on the file.
            TextWriter tw = new StreamWriter(filename);
            tw.WriteLine("require 'pipeline/config/projects'");
            tw.WriteLine("require 'pipeline/config/project'");
            tw.WriteLine("require 'pipeline/os/file'");
            tw.WriteLine("require 'pipeline/os/getopt'");
            tw.WriteLine("require 'pipeline/os/path'");
            tw.WriteLine("require 'pipeline/util/environment'");
            tw.WriteLine("require 'pipeline/util/rage'");
            tw.WriteLine("require 'pipeline/projectutil/data_convert'");
            tw.WriteLine("require 'pipeline/gui/exception_dialog'");
            tw.WriteLine("require 'pipeline/projectutil/data_extract'");
            tw.WriteLine("require 'pipeline/projectutil/data_texture'");
            tw.WriteLine("require 'pipeline/scm/perforce'");
            tw.WriteLine("include Pipeline");
            tw.WriteLine("include Pipeline::ProjectUtil");
            tw.WriteLine("CL_DESCRIPTION = 'Automatic tcs creation for itd'");
            // The generated code runs only when the script is executed directly, and everything is
            // wrapped in begin/rescue. Any Ruby exception prints its message, shows a dialog and
            // exits with code 1, which RunRubyExportScript turns into a false result.
            tw.WriteLine("if ( __FILE__ == $0 ) then");
                tw.WriteLine("\tbegin");
                tw.WriteLine("\t\t#-----------------------------------------------------------------------------");
                tw.WriteLine("\t\t# Global varaibles to create the pack files with.");
                tw.WriteLine("\t\t#-----------------------------------------------------------------------------");
                tw.WriteLine("\t\tg_Config = Pipeline::Config.instance( )");
                // Every value placed inside a Ruby single-quoted literal goes through
                // EscapeRubyString, so backslashes in Windows paths and quotes in names reach the
                // script intact.
                tw.WriteLine("\t\tg_Project = g_Config.projects[ '" + EscapeRubyString(projectName) + "' ]");
                tw.WriteLine("\t\tr = RageUtils.new( g_Project, '" + EscapeRubyString(branch) + "' )");
                tw.WriteLine("\t\tg_perforce = Pipeline::SCM::Perforce.new( )");
                tw.WriteLine("\t\tg_perforce.connect( )");
                // g_changelist_number starts as the description string. Each texture's first
                // make_sure_tcs_exists_with_asset_base call receives it and stores the call's
                // return value back into it, so the value threads through every texture in turn.
                tw.WriteLine("\t\tg_changelist_number = CL_DESCRIPTION");
                tw.WriteLine("\t\tg_metadata_path = '" + EscapeRubyString(metadataTemplateRoot) + "'");
                tw.WriteLine("\t\tg_template_path = '" + EscapeRubyString(metadataIdRoot) + "'");

                tw.WriteLine("\n\n\t\t#-----------------------------------------------------------------------------");
                tw.WriteLine("\t\t# Create the child texture dictionaries.");
                tw.WriteLine("\t\t#-----------------------------------------------------------------------------");
                foreach (GlobalTextureDictionary dictionary in GetAllGlobalDictionaries(root, true))
                {
                    if (!dictionary.WorkInProgress)
                    {
                        tw.WriteLine("\n\n\t\t#-----------------------------------------------------------------------------");
                        tw.WriteLine("\t\t# Create the " + dictionary.Name + " texture dictionary.");
                        tw.WriteLine("\t\t#-----------------------------------------------------------------------------");
                        tw.WriteLine("\t\ttemp_dir = OS::Path::combine(Globals::instance().toolstemp,'metadata', '" + EscapeRubyString(dictionary.Name) + "' )");
                        tw.WriteLine("\t\ttextureFileList = []");

                        // Two file names are derived from each texture's stream file base name: a
                        // .tcs in g_metadata_path and a .tcl in a per-dictionary temp folder. The
                        // .tcl call takes the .tcs path without its extension, and only the .tcl
                        // paths are collected for the child archive.
                        foreach (GlobalTexture texture in dictionary.Textures.Values)
                        {
                            // first create the tcs 
                            tw.WriteLine("\t\ttcsname = OS::Path::get_basename( '" + EscapeRubyString(texture.StreamFilename) + "' ) + '.tcs'");
                            tw.WriteLine("\t\ttcsname = OS::Path::combine( g_metadata_path, tcsname )");

                            tw.WriteLine("\t\ttclname = OS::Path::get_basename( '" + EscapeRubyString(texture.StreamFilename) + "' ) + '.tcl'");
                            tw.WriteLine("\t\ttclname = OS::Path::combine( temp_dir, tclname )");
                            tw.WriteLine("\t\tg_changelist_number = make_sure_tcs_exists_with_asset_base(g_perforce,g_changelist_number,tcsname,g_template_path,false,false)");
                            tw.WriteLine("\t\tmake_sure_tcs_exists_with_asset_base(nil,nil,tclname,OS::Path.remove_extension(tcsname))");
                            tw.WriteLine("\t\ttextureFileList << tclname");
                        }

                        // Each child archive is the dictionary name plus '.itd.zip' in the export
                        // folder. It is deleted first if it exists and then rebuilt from that
                        // dictionary's .tcl list. Dictionaries with no textures never reach this
                        // point, because GetAllGlobalDictionaries leaves them out.
                        tw.WriteLine("\t\ttxdOutput = '" + EscapeRubyString(Path.Combine(exportRoot, dictionary.Name + ".itd.zip")) + "'");
                        tw.WriteLine("\t\tFileUtils::rm( txdOutput ) if ( File::exists?( txdOutput ) )");
                        tw.WriteLine("\t\tProjectUtil::data_zip_create( txdOutput, textureFileList )");
                    }
                }

                tw.WriteLine("\n\n\t\t#-----------------------------------------------------------------------------");
                tw.WriteLine("\t\t# Create the main rpf file %RS_BUILDBRANCH%/independent/data/cdimages/gtxd.zip.");
                tw.WriteLine("\t\t#-----------------------------------------------------------------------------");
                tw.WriteLine("\t\tfileList = []");

                // The top-level archive holds the .meta sibling of exportIdeFilename followed by
                // every child archive. The children come in the same pre-order as the loop above,
                // so the archive packs exactly the archives the script has just built.
                String exportMetaFilename = Path.ChangeExtension(exportIdeFilename, "meta");

                tw.WriteLine("\t\tfileList.push '" + EscapeRubyString(exportMetaFilename) + "'");

                // Added support for full manifests & dependancies on child dictionaries
                foreach (GlobalTextureDictionary dictionary in GetAllGlobalDictionaries(root, true))
                {
                    if (!dictionary.WorkInProgress)
                    {
                        String childRpfFilename = Path.Combine(Path.GetDirectoryName(exportRpfFilename), dictionary.Name + ".itd.zip");
                        tw.WriteLine("\t\tfileList << '" + EscapeRubyString(childRpfFilename) + "'");
                    }
                }
                tw.WriteLine("\t\tProjectUtil::data_zip_create( '" + EscapeRubyString(exportRpfFilename) + "', fileList )");

                tw.WriteLine("\trescue Exception => ex");
                tw.WriteLine("\t\tputs 'Unhandled exception: #{ex.message}'");
                tw.WriteLine("\t\tPipeline::GUI::ExceptionDialog.show_dialog( ex )");
                tw.WriteLine("\t\texit( 1 )");
                tw.WriteLine("\n\tend");
            tw.WriteLine("end");

            tw.Close();

            return (filename);
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted Ruby string literal.
        /// </summary>
        private static String EscapeRubyString(String value)
        {
            // Null is returned unchanged. Backslashes are doubled before quotes are escaped, so
            // the backslash added in front of a quote isn't doubled again: the text a\b'c becomes
            // a\\b\'c.
            if (value == null)
            {
                return value;
            }

            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        public static bool RunRubyExportScript(GlobalRoot root, String exportScriptPath)
        {
            // A null or empty path is treated as nothing to run and reports success. The path is
            // expanded for environment variables again and wrapped in quotes, so a path containing
            // spaces stays one argument.
            if (!String.IsNullOrEmpty(exportScriptPath))
            {
                try
                {
                    // The process is kept in the static ExportProcess so that OnCancel can reach
                    // it; only the latest run is tracked. WaitForExit blocks the calling thread
                    // until the script ends. A nonzero exit code, such as the one from the
                    // script's rescue block, makes the method return false.
                    ExportProcess = new Process();
                    ExportProcess.StartInfo.FileName = System.Environment.ExpandEnvironmentVariables(EXPORT_COMMAND);
                    ExportProcess.StartInfo.Arguments = "\"" + System.Environment.ExpandEnvironmentVariables(exportScriptPath) + "\"";
                    ExportProcess.StartInfo.UseShellExecute = false;
                    ExportProcess.StartInfo.CreateNoWindow = false;
                    ExportProcess.EnableRaisingEvents = true;
                    ExportProcess.Start();
                    ExportProcess.WaitForExit();

                    if (ExportProcess.ExitCode != 0)
                    {
                        return false;
                    }
                }
                catch (System.Exception e)
                {
                    // A failure to start, such as a missing interpreter, is shown to the user and
                    // logged, and the method then returns false.
                    System.Windows.MessageBox.Show("Unhandled exception caught in the export process.", "Export Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    Log.Log__Exception(e, "Unhandled exception exporting data");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called when the user wants to cancel the export
        /// </summary>
        public static void OnCancel()
        {
            // RunRubyExportScript blocks its caller in WaitForExit, so a cancel has to come from
            // another thread. A killed script ends with a nonzero exit code, so the waiting export
            // treats the run as failed.
            if (ExportProcess != null)
            {
                if (!ExportProcess.HasExited)
                {
                    ExportProcess.Kill();
                }
            }
        }

        /// <summary>
        /// Maps each exportable global dictionary's name to the name of its nearest non-empty
        /// ancestor dictionary. The walk up continues past that ancestor so the whole chain is
        /// checked, and if any ancestor is work in progress the dictionary gets no entry. For root
        /// → A (textures, work in progress) → B (empty) → C (textures), C gets no entry because of
        /// A; without A's flag, C would map to A. A top-level dictionary has no ancestor dictionary
        /// and never gets an entry.
        /// </summary>
        private static void CollectAllParents(IDictionaryContainer root, ref Dictionary<String, String> parents, String sourceTxdPrefix)
        {
            if (root is GlobalTextureDictionary && (root as GlobalTextureDictionary).Textures.Count > 0)
            {
                IDictionaryContainer parent = null;
                IDictionaryContainer current = (root as GlobalTextureDictionary).Parent;
                while (current != null && current is GlobalTextureDictionary)
                {
                    if ((current as GlobalTextureDictionary).WorkInProgress == true)
                    {
                        // if one parent is a work in progress then this global whole dictionary is a work in
                        // progress and should not be exported
                        parent = null;
                        break;
                    }
                    else
                    {
                        if (parent == null && current is ITextureContainer && (current as ITextureContainer).Textures.Count != 0)
                        {
                            parent = current;
                        }
                    }
                    
                    current = (current as GlobalTextureDictionary).Parent;
                }

                if (parent != null)
                {
                    parents.Add(root.Name, parent.Name);
                }
            }
            
            // The recursion visits every child, empty or not, so each dictionary's entry is
            // decided by its own upward walk.
            if (root.GlobalTextureDictionaries != null)
            {
                foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
                {
                    CollectAllParents(dictionary, ref parents, sourceTxdPrefix);
                }
            }

            // Hard code all source textures to be in the parent global dictionary above them
            if (root.SourceTextureDictionaries != null)
            {
                // All source dictionaries of this container map to one parent, found once from the
                // first source dictionary and reused for the rest. This walk starts at the source
                // dictionary's Parent, so the holding dictionary itself qualifies when it has
                // textures. When no parent is found, the loop breaks and none of this container's
                // source dictionaries get entries.
                IDictionaryContainer parent = null;

                foreach (SourceTextureDictionary dictionary in root.SourceTextureDictionaries.Values)
                {
                    if (parent == null)
                    {
                        IDictionaryContainer current = dictionary.Parent;
                        while (current != null && current is GlobalTextureDictionary)
                        {
                            if ((current as GlobalTextureDictionary).WorkInProgress == true)
                            {
                                // if one parent is a work in progress then this global whole dictionary is a work in
                                // progress and should not be exported
                                parent = null;
                                break;
                            }
                            else
                            {
                                if (parent == null && current is ITextureContainer && (current as ITextureContainer).Textures.Count != 0)
                                {
                                    parent = current;
                                }
                            }
                            
                            current = (current as GlobalTextureDictionary).Parent;
                        }
                    }

                    if (parent == null)
                    {
                        break;
                    }

                    // A non-blank prefix is prepended to the source dictionary's name: prefix src_
                    // and dictionary rocks give the key src_rocks. A key that is already present
                    // makes Add throw.
                    if (string.IsNullOrWhiteSpace(sourceTxdPrefix))
                    {
                        parents.Add(dictionary.Name, parent.Name);
                    }
                    else
                    {
                        parents.Add(String.Format("{0}{1}", sourceTxdPrefix, dictionary.Name), parent.Name);
                    }
                }
            }
        }
        #endregion // Static Utility Functions

        /// <summary>
        /// Finds the nearest GlobalTextureDictionary ancestor of the specified dictionary that is not empty.
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        private static GlobalTextureDictionary NonEmptyParent(GlobalTextureDictionary child)
        {
            // Skips empty ancestors and returns the first one that has textures. It returns null
            // when every ancestor is empty, because the GlobalRoot isn't a GlobalTextureDictionary
            // and so ends the walk.
            GlobalTextureDictionary current = (child.Parent as GlobalTextureDictionary);
            while (current != null && current.Textures.Count == 0)
            {
                current = (current.Parent as GlobalTextureDictionary);
            }

            return current;
        }

        /// <summary>
        /// Returns true if the parent is a parent of the root dictionary instance
        /// </summary>
        /// <param name="root"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        private static bool IsParent(GlobalTextureDictionary root, GlobalTextureDictionary parent)
        {
            // True when parent is a strict ancestor of root; a dictionary is never its own parent.
            // For A → B → C, IsParent(C, A) is true and IsParent(A, C) is false.
            if (root == parent)
            {
                return false;
            }

            GlobalTextureDictionary current = (root.Parent as GlobalTextureDictionary);
            while (current != null)
            {
                if (current == parent)
                {
                    return true;
                }
                current = (current.Parent as GlobalTextureDictionary);
            }

            return false;
        }

        #region Public Utility Functions

        /// <summary>
        /// Collects global texture names from baseDictionary and then from each ancestor that is
        /// itself a texture container. Each name is kept once and compared case-sensitively. The
        /// walk stops at the first parent that isn't an ITextureContainer.
        /// </summary>
        public static void GetAllPromotedTexturesFromBase(ITextureContainer baseDictionary, ref IList<String> promotedTextures)
        {
            foreach(GlobalTexture texture in baseDictionary.Textures.Values)
            {
                if (!promotedTextures.Contains(texture.StreamName))
                {
                    promotedTextures.Add(texture.StreamName);
                }
            }

            if (baseDictionary is IDictionaryChild && (((baseDictionary as IDictionaryChild).Parent) is ITextureContainer))
            {
                GetAllPromotedTexturesFromBase((((baseDictionary as IDictionaryChild).Parent)) as ITextureContainer, ref promotedTextures);
            }
        }

        /// <summary>
        /// Container overload of the same upward collection, with an optional lower-case mode used
        /// by case-insensitive callers such as CheckTexturesPromotionState. Only
        /// GlobalTextureDictionary levels contribute names, and the walk follows Parent until it
        /// reaches null at the root.
        /// </summary>
        public static void GetAllPromotedTexturesFromBase(IDictionaryContainer root, 
                                                          ref IList<String> textures, 
                                                          bool lowerCase = false)
        {
            if (root is GlobalTextureDictionary)
            {
                foreach (GlobalTexture texture in (root as GlobalTextureDictionary).Textures.Values)
                {
                    if (lowerCase)
                    {
                        if (!textures.Contains(texture.StreamName.ToLower()))
                        {
                            textures.Add(texture.StreamName.ToLower());
                        }
                    }
                    else if (!textures.Contains(texture.StreamName))
                    {
                        textures.Add(texture.StreamName);
                    }
                }
            }

            if (root.Parent != null)
            {
                GetAllPromotedTexturesFromBase(root.Parent, ref textures, lowerCase);
            }
        }
        
        /// <summary>
        /// Collects global texture names downward rather than upward: root's own names when it is a
        /// GlobalTextureDictionary, then those of every descendant, each name kept once.
        /// </summary>
        public static void GetAllPromotedTextures(IDictionaryContainer root, 
                                                  ref IList<String> textures, 
                                                  bool lowerCase = false)
        {
            if (root is GlobalTextureDictionary)
            {
                foreach (GlobalTexture texture in (root as GlobalTextureDictionary).Textures.Values)
                {
                    if (lowerCase)
                    {
                        if (!textures.Contains(texture.StreamName.ToLower()))
                        {
                            textures.Add(texture.StreamName.ToLower());
                        }
                    }
                    else if (!textures.Contains(texture.StreamName))
                    {
                        textures.Add(texture.StreamName);
                    }
                }
            }

            foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
            {
                GetAllPromotedTextures(dictionary, ref textures, lowerCase);
            }
        }

        /// <summary>
        /// Each key is a container, and its value lists that container's global texture names. A
        /// container that is already a key isn't read again, but the walk still continues upward.
        /// RemoveSourceDictionaryPostProcess uses the keys to revisit each level from sourceParent
        /// up to the top.
        /// </summary>
        private static void GetAllPromotedTexturesWithParents(ITextureContainer baseDictionary, ref IDictionary<ITextureContainer, IList<String>> promotedTextures)
        {
            if (!promotedTextures.ContainsKey(baseDictionary))
            {
                promotedTextures.Add(baseDictionary, new List<String>());
                foreach (GlobalTexture texture in baseDictionary.Textures.Values)
                {
                    if (!promotedTextures[baseDictionary].Contains(texture.StreamName))
                    {
                        promotedTextures[baseDictionary].Add(texture.StreamName);
                    }
                }
            }

            if (baseDictionary is IDictionaryChild && (((baseDictionary as IDictionaryChild).Parent) is ITextureContainer))
            {
                GetAllPromotedTexturesWithParents((((baseDictionary as IDictionaryChild).Parent)) as ITextureContainer, ref promotedTextures);
            }
        }
        /// <summary>
        /// Going down, the method gathers every texture named streamName (exact match) in
        /// descendant global dictionaries and in the source dictionaries of root and its
        /// descendants, as the CanAccept flags allow. Going up, it gathers matches from each
        /// ancestor global dictionary. In both modes root's own Textures are skipped while
        /// iteration is 0, the value callers pass in; the counter is raised before each nested
        /// call, so every deeper level is read.
        /// </summary>
        private static void GetAllTexturesByName(String streamName, 
                                                 IDictionaryContainer root, 
                                                 ref IList<ITextureChild> textures, 
                                                 ref int iteration,
                                                 bool down)
        {
            if (down)
            {
                if (root is ITextureContainer && iteration != 0)
                {
                    foreach (ITextureChild texture in (root as ITextureContainer).Textures.Values)
                    {
                        if (texture.StreamName == streamName)
                        {
                            textures.Add(texture);
                        }
                    }
                }

                if (root.CanAcceptSourceDictionaries)
                {
                    foreach (SourceTextureDictionary dictionary in root.SourceTextureDictionaries.Values)
                    {
                        SourceTexture texture = dictionary[streamName];
                        if (texture != null)
                        {
                            textures.Add(texture);
                        }
                    }
                }

                if (root.CanAcceptGlobalDictionaries)
                {
                    foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
                    {
                         ++iteration;
                         GetAllTexturesByName(streamName, dictionary, ref textures, ref iteration, true);
                    }
                }
            }
            else
            {
                if (root is ITextureContainer && iteration != 0)
                {
                    foreach (ITextureChild texture in (root as ITextureContainer).Textures.Values)
                    {
                        if (texture.StreamName == streamName)
                        {
                            textures.Add(texture);
                        }
                    }
                }

                GlobalTextureDictionary parent = root is GlobalTextureDictionary ? (root as GlobalTextureDictionary).Parent as GlobalTextureDictionary : null;
                while (parent != null)
                {
                    foreach (ITextureChild texture in (parent as ITextureContainer).Textures.Values)
                    {
                        if (texture.StreamName == streamName)
                        {
                            textures.Add(texture);
                        }
                    }
                    parent = parent.Parent as GlobalTextureDictionary;
                }
            }
        }

        /// <summary>
        /// Same walk as GetAllTexturesByName, but it also records, once each, the container every
        /// match came from. For a global copy that is its global dictionary, and for a source copy
        /// it is the source dictionary itself.
        /// </summary>
        private static void GetAllTexturesByNameWithParents(String streamName,
                                                            IDictionaryContainer root,
                                                            ref IList<ITextureChild> textures,
                                                            ref IList<ITextureContainer> parents,
                                                            ref int iteration,
                                                            bool down)
        {
            if (down)
            {
                if (root is ITextureContainer && iteration != 0)
                {
                    foreach (ITextureChild texture in (root as ITextureContainer).Textures.Values)
                    {
                        if (texture.StreamName == streamName)
                        {
                            textures.Add(texture);
                            if (!parents.Contains(root as ITextureContainer))
                            {
                                parents.Add(root as ITextureContainer);
                            }
                        }
                    }
                }

                foreach (SourceTextureDictionary dictionary in root.SourceTextureDictionaries.Values)
                {
                    SourceTexture texture = dictionary[streamName];
                    if (texture != null)
                    {
                        textures.Add(texture);
                        if (!parents.Contains(dictionary))
                        {
                            parents.Add(dictionary);
                        }
                    }
                }

                foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
                {
                    ++iteration;
                    GetAllTexturesByNameWithParents(streamName, dictionary, ref textures, ref parents, ref iteration, true);
                }
            }
            else
            {
                if (root is ITextureContainer && iteration != 0)
                {
                    foreach (ITextureChild texture in (root as ITextureContainer).Textures.Values)
                    {
                        if (texture.StreamName == streamName)
                        {
                            textures.Add(texture);
                            if (!parents.Contains(root as ITextureContainer))
                            {
                                parents.Add(root as ITextureContainer);
                            }
                        }
                    }
                }

                GlobalTextureDictionary parent = root is GlobalTextureDictionary ? (root as GlobalTextureDictionary).Parent as GlobalTextureDictionary : null;
                while (parent != null)
                {
                    foreach (ITextureChild texture in (parent as ITextureContainer).Textures.Values)
                    {
                        if (texture.StreamName == streamName)
                        {
                            textures.Add(texture);
                            if (!parents.Contains(parent))
                            {
                                parents.Add(parent);
                            }
                        }
                    }
                    parent = parent.Parent as GlobalTextureDictionary;
                }
            }
        }

        /// <summary>
        /// Collects every source texture named streamName in root's subtree, including matches from
        /// different source dictionaries; each dictionary's indexer decides whether a name matches.
        /// </summary>
        private static void GetAllSourceTexturesByName(String streamName, IDictionaryContainer root, ref IList<SourceTexture> textures)
        {
            foreach (SourceTextureDictionary dictionary in root.SourceTextureDictionaries.Values)
            {
                SourceTexture texture = dictionary[streamName];
                if (texture != null)
                {
                    textures.Add(texture);
                }
            }

            foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
            {
                GetAllSourceTexturesByName(streamName, dictionary, ref textures);
            }
        }

        /// <summary>
        /// Gets all the source textures within the hierarchy of the given dictionary container
        /// </summary>
        private static void GetAllSourceTextures(IDictionaryContainer root,
                                                 ref IList<String> textures,
                                                 Boolean lowerCase = false)
        {
            // Each name is kept once, checked with Contains on the list. With lowerCase set, names
            // are folded to lower case before both the check and the add, so 'Rock' and 'rock'
            // count as one name. Null collections of source dictionaries are skipped, which lets a
            // GlobalRoot be passed in.
            if (root.SourceTextureDictionaries != null)
            {
                foreach (SourceTextureDictionary dictionary in root.SourceTextureDictionaries.Values)
                {
                    foreach (SourceTexture texture in dictionary.Textures.Values)
                    {
                        if (lowerCase)
                        {
                            if (!textures.Contains(texture.StreamName.ToLower()))
                            {
                                textures.Add(texture.StreamName.ToLower());
                            }
                        }
                        else if (!textures.Contains(texture.StreamName))
                        {
                            textures.Add(texture.StreamName);
                        }
                    }
                }
            }

            foreach (GlobalTextureDictionary dictionary in root.GlobalTextureDictionaries.Values)
            {
                GetAllSourceTextures(dictionary, ref textures, lowerCase);
            }
        }

        #endregion // Public Utility Functions
    }

} // LORVIVIO.Model.GlobalTXD namespace
