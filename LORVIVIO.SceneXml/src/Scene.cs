/*
 * Loads an exported scene XML file into a tree of object definitions, a material list and export
 * statistics, then answers lookups and walks over them. Every constructor rejects a missing
 * filename, settles the scene type, and calls InitAndLoadFrom. InitAndLoadFrom resets all tables
 * and parses either with a forward-only XmlTextReader, whose sections are chosen by LoadOptions,
 * or with an XmlDocument queried through XPath. Parsing registers each object at any depth in guid
 * and attribute-guid tables through RecurseProcessObject, and each material in a guid table;
 * Objects and the name map hold root objects only. The constructors that take a content node then
 * derive Hash32 and Hash16, and the query methods are built on Walk and WalkInternal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Base.Attributes;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.ManagedRage;
using LORVIVIO.SceneXml.Material;
using LORVIVIO.SceneXml.Statistics;
using LORVIVIO.Platform;

namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// Scene object.
    /// </summary>
    public class Scene
    {
        #region Constants
        public static readonly String LOG_CTX = "Scene";
        #endregion

        #region XPath Expression Constants
        /// <summary>
        /// Compiled once and shared by every instance; selects all attributes of the root scene
        /// element, which the document-path ParseObjects reads for version, filename, timestamp and
        /// user.
        /// </summary>
        private static readonly XPathExpression sC_s_xpath_XPathSceneAttrs =
            XPathExpression.Compile("/scene/@*");
        private static readonly XPathExpression sC_s_xpath_XPathObjectAttrs =
            XPathExpression.Compile("//object/@*");
        /// <summary>
        /// Matches only direct children of the objects section, so nested objects reach the scene
        /// through each root's Children rather than through this query.
        /// </summary>
        private static readonly XPathExpression sC_s_xpath_XPathRootObjectDefs =
            XPathExpression.Compile("/scene/objects/object");
        private static readonly XPathExpression sC_s_xpath_XPathRootMaterialsDefs =
            XPathExpression.Compile("/scene/materials/material");
        /// <summary>
        /// Selects the guid attribute values of excluded entries; ParseExcludedObjects turns each
        /// into a Guid, so each value must be a valid Guid string.
        /// </summary>
        private static readonly XPathExpression sC_s_xpath_XPathExcludedObjects =
            XPathExpression.Compile("/scene/excluded_objects/excluded_object/@guid");

        /// <summary>
        /// Attribute names of the root scene element, shared by the reader path (ParseAttributes)
        /// and the document path (ParseObjects) so both read the same keys.
        /// </summary>
        private static readonly String sC_s_s_SceneVersion = "version";
        private static readonly String sC_s_s_SceneFilename = "filename";
        private static readonly String sC_s_s_SceneTimestamp = "timestamp";
        private static readonly String sC_s_s_SceneUser = "user";
        #endregion // XPath Constants

        #region Private Member Data
        /// <summary>
        /// The version that this library expects the scene xml to be in
        /// </summary>
        public readonly float sC_s_f_Version = 1.3f;

        /// <summary>
        /// Root object definitions (note: NOT ALL object definitions; just Root).
        /// </summary>
        private TargetObjectDef[] objects_;
        
        /// <summary>
        /// A quick lookup table for objects by Guid.
        /// </summary>
        private Dictionary<Guid, TargetObjectDef> m_TableLookup;

        /// <summary>
        /// A quick lookup table for objects by attribute Guid.
        /// </summary>
        private Dictionary<Guid, TargetObjectDef> m_AttrTableLookup;

        /// <summary>
        /// A quick lookup table for objects by name
        /// </summary>
        private Dictionary<string, TargetObjectDef> nameObjectMap_ = new Dictionary<string,TargetObjectDef>();

        /// <summary>
        /// Quick-lookup dictionary for materials.
        /// </summary>
        private Dictionary<Guid, MaterialDef> m_MaterialTableLookup;

        /// <summary>
        /// Array of interior group scene nodes
        /// </summary>
        private TargetObjectDef[] m_interiorGroups;
        #endregion // Private Member Data

        #region Properties
        /// <summary>
        /// Filename.
        /// </summary>
        public String Filename
        {
            get;
            private set;
        }

        /// <summary>
        /// Export version.
        /// </summary>
        public float Version
        {
            get;
            private set;
        }

        /// <summary>
        /// Max source filename.
        /// </summary>
        public String ExportFilename
        {
            get;
            private set;
        }

        /// <summary>
        /// Scene export timestamp.
        /// </summary>
        public DateTime ExportTimestamp
        {
            get;
            private set;
        }

        /// <summary>
        /// Scene export user.
        /// </summary>
        public String ExportUser
        {
            get;
            private set;
        }

        /// <summary>
        /// Scene object definitions (root).
        /// </summary>
        public TargetObjectDef[] Objects
        {
            get { return this.objects_; }
            private set
            {
                this.objects_ = value;
                // The name map is rebuilt from scratch on every assignment, so it mirrors the
                // current root array and nothing below it; FindObject(String) therefore only finds
                // root objects.
                this.nameObjectMap_.Clear();
                foreach (TargetObjectDef obj in this.objects_)
                {
                    // Keys are lower-cased and the first root with a given key wins; with roots
                    // named "Door" and then "DOOR", only the first is reachable by name.
                    String key = obj.Name.ToLower();
                    if (!nameObjectMap_.ContainsKey(key))
                        this.nameObjectMap_.Add(key, obj);
                }
            }
        }

        /// <summary>
        /// Per-scene load options.
        /// </summary>
        public LoadOptions LoadOptions
        {
            get;
            private set;
        }

        /// <summary>
        /// Scene materials.
        /// </summary>
        public MaterialDef[] Materials
        {
            get;
            private set;
        }

        /// <summary>
        /// Statistics gathered from scene ("stats").
        /// </summary>
        public Stats Statistics
        {
            get;
            private set;
        }

        /// <summary>
        /// Array of scene object guids that are excluded from root definitions.
        /// </summary>
        public Guid[] ExcludedObjects
        {
            get;
            private set;
        }

        /// <summary>
        /// Map maxtype
        /// </summary>
        [Obsolete("Use SceneType instead.")]
        public LORVIVIO.Base.ConfigParser.ContentNodeMap.MapSubType MapType
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Maximum scene type.
        /// </summary>
        public SceneType SceneType
        {
            get;
            private set;
        }

        /// <summary>
        /// Scene 16-bit hash value.
        /// </summary>
        public UInt16 Hash16
        {
            get;
            private set;
        }

        /// <summary>
        /// Scene 32-bit hash value.
        /// </summary>
        public UInt32 Hash32
        {
            get;
            private set;
        }

        /// <summary>
        /// Private scene logging object.
        /// </summary>
        internal static IUniversalLog Log { get; private set; }

        /// <summary>
        /// Quick-lookup dictionary for objects by guid.
        /// </summary>
        public Dictionary<Guid, TargetObjectDef> TableLookup
        {
            get { return m_TableLookup; }
        }

        /// <summary>
        /// Quick-lookup dictionary for attributes on objects by guid.
        /// </summary>
        public Dictionary<Guid, TargetObjectDef> AttrTableLookup
        {
            get { return m_AttrTableLookup; }
        }

        /// <summary>
        /// Quick-lookup dictionary for materials.
        /// </summary>
        public Dictionary<Guid, MaterialDef> MaterialLookup
        {
            get { return m_MaterialTableLookup; }
        }

        /// <summary>
        /// Quick-lookup dictionary for geometry stats.
        /// </summary>
        public Dictionary<Guid, DrawableStats> GeometryStatsLookup
        {
            get;
            private set;
        }

        /// <summary>
        /// Quick-lookup dictionary for txd stats.
        /// </summary>
        public Dictionary<String, TxdStats> TxdStatsLookup
        {
            get;
            private set;
        }

        /// <summary>
        /// Quick-lookup array for interior group scene nodes.
        /// </summary>
        public TargetObjectDef[] InteriorGroups
        {
            get
            {
                // Computed on first access by walking every object at every depth, then cached;
                // later reads return the same array without walking again.
                if (this.m_interiorGroups == null)
                {
                    this.m_interiorGroups = this.Walk(WalkMode.BreadthFirst).
                        Where(obj => obj.IsInteriorGroup()).ToArray<TargetObjectDef>();
                }

                return this.m_interiorGroups;
            }
        }
        #endregion // Properties

        #region Enumerations
        /// <summary>
        /// Object-walking modes.
        /// </summary>
        public enum WalkMode
        {
            /// <summary>
            /// Each root is yielded first, then for each root its children, then each child's
            /// descendants in turn (see WalkInternal for the exact order).
            /// </summary>
            BreadthFirst = 0,
            /// <summary>
            /// Pre-order: each object is yielded before any of its descendants, and siblings in
            /// array order.
            /// </summary>
            DepthFirst = 1,
            /// <summary>Children before their parent (post-order), so a walk climbs up each hierarchy.</summary>
            UpHierarchy = 2,
        }
        #endregion // Enumerations

        #region Delegates
        /// <summary>
        /// Delegate for handling dead-end on object walk.
        /// </summary>
        /// <param name="obj">Current object to test.</param>
        /// <returns>True iff object walk is to end at this node.</returns>
        [Obsolete]
        public delegate bool DeadEndFunc(TargetObjectDef obj);
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Static constructor; creates the scene log.
        /// </summary>
        static Scene()
        {
            // Runs once before Scene is first used, so the static GetSceneType helpers can log
            // even when no instance exists.
            Log = LogFactory.CreateUniversalLog("LORVIVIO.SceneXml.Scene");
        }

        /// <summary>
        /// Constructor, without content tree information.
        /// </summary>
        /// <param name="filename"></param>
        [Obsolete("Use AP3 IContentTree version instead. ** This doesn't have SceneType set!! **")]
        public Scene(String filename, LoadOptions loadOptions, bool useTextReaderMethod)
            : this(null, null, filename, loadOptions, useTextReaderMethod)
        {
        }

        /// <summary>
        /// Constructor, takes a content tree to provide the scene type.
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="helper"></param>
        /// <param name="filename"></param>
        public Scene(IContentTree tree, ContentTreeHelper helper, String filename, LoadOptions loadOptions = LoadOptions.All,
            bool useTextReaderMethod = false)
        {
            // Null and empty filenames are both rejected before any content-tree lookup or file
            // access.
            if (String.IsNullOrEmpty(filename))
                throw new ArgumentException("filename");
            
            IContentNode contentNode = null;
            // Stays Unknown, with contentNode left null, unless every lookup step below finds a
            // match.
            this.SceneType = SceneType.Unknown;
            if (null != tree && null != helper)
            {
                // Matches the scene to a map export node by file name without extension, ignoring
                // case; e.g. a path ending in "dock_01.xml" matches a node named "DOCK_01".
                String sceneName = System.IO.Path.GetFileNameWithoutExtension(filename);
                IEnumerable<IContentNode> sceneNodes = helper.GetAllMapExportNodes();
                IContentNode sceneNode  = sceneNodes.FirstOrDefault(n =>
                    String.Equals(n.Name, sceneName, StringComparison.OrdinalIgnoreCase));
                if (null != sceneNode)
                {
                    // Among the processes that take the scene node as input, only one whose
                    // processor class name equals the given name, ignoring case, is used; the
                    // first such process wins.
                    IEnumerable<IProcess> sceneProcesses = Search.FindProcessesWithInput(tree, sceneNode);
                    IProcess maxExportProcess = sceneProcesses.FirstOrDefault(p =>
                        String.Equals(p.ProcessorClassName, "LORVIVIO.Pipeline.Processor.Common.Dcc3dsmaxExportProcessor", 
                                                                StringComparison.OrdinalIgnoreCase));
                    if (null != maxExportProcess)
                    {
                        // The process's first input, not sceneNode itself, supplies both the scene
                        // type and, through contentNode, the hash seed used later.
                        contentNode = maxExportProcess.Inputs.First();
                        this.SceneType = GetSceneType(maxExportProcess.Inputs.First());
                    }
                }
            }
            
            // Loading must precede SetUniqueIdentifiers, because the hash may come from the first
            // root object's attribute guid; with contentNode still null the hash is taken from the
            // full filename instead.
            this.InitAndLoadFrom(filename, loadOptions, useTextReaderMethod);
            this.SetUniqueIdentifiers(contentNode);
        }

        /// <summary>
        /// Constructor; prefer this one for SpeedTree scenes (instead of mapNode).
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="sceneType"></param>
        public Scene(SceneType sceneType, String filename, LoadOptions loadOptions = LoadOptions.All,
            bool useTextReaderMethod = false)
        {
            if (String.IsNullOrEmpty(filename))
                throw new ArgumentException("filename");
            
            // This constructor never calls SetUniqueIdentifiers, so Hash32 and Hash16 keep their
            // default of zero.
            this.SceneType = sceneType;
            this.InitAndLoadFrom(filename, loadOptions, useTextReaderMethod);
        }

        /// <summary>
        /// Constructor, takes a map node to provide map-type and map-subtype.
        /// </summary>
        /// <param name="filename"></param>
        [Obsolete("Use AP3 IContentTree version instead.")]
        public Scene(String filename, ContentNodeMap mapNode = null, LoadOptions loadOptions = LoadOptions.All,
            bool useTextReaderMethod = false)
        {
            // Only null is rejected here; an empty string goes on to the loader.
            if (filename == null)
                throw new ArgumentNullException("filename");
            
            // The scene type comes from the map node when given; without one it stays Unknown and
            // the hash later falls back to the filename.
            if (mapNode != null)
                this.SceneType = SceneTypeUtils.GetSceneType(mapNode);
            else
                this.SceneType = SceneType.Unknown;

            this.InitAndLoadFrom(filename, loadOptions, useTextReaderMethod);
            // Resolves to the ContentNodeMap overload, which seeds the hash from mapNode.Seed
            // rather than from a node parameter.
            this.SetUniqueIdentifiers(mapNode);
        }
        #endregion // Constructor(s)

        #region Public Static Methods
        /// <summary>
        /// Helper method to get SceneType from content node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static SceneType GetSceneType(IContentNode node)
        {
            // A null node also fails this type test, so null raises ArgumentException here rather
            // than a null dereference later.
            if (!(node is IFilesystemNode))
                throw new ArgumentException("Expecting IFilesystemNode", "node");

            // A node without the type parameter is not an error for the caller: it is logged and
            // Unknown is returned.
            if (!node.Parameters.ContainsKey(Constants.ParamMap_3dsmaxType))
            {
                Log.ErrorCtx(LOG_CTX, "Content-node for '{0}' does not define '{1}' parameter key.  SceneType will be Unknown.",
                    (node as IFilesystemNode).AbsolutePath, Constants.ParamMap_3dsmaxType);
                return (SceneType.Unknown);
            }

            SceneType sceneType = SceneType.Unknown;
            if (node is IFilesystemNode)
            {
                String maxType = String.Empty;
                // The parameter value is cast directly, so it must be stored as a string; it is
                // then matched against the XmlConstant attributes on SceneType members.
                maxType = (String)node.Parameters[Constants.ParamMap_3dsmaxType];
                sceneType = GetSceneTypeForString(maxType);
            }
            return (sceneType);
        }

        /// <summary>
        /// Helper method to get SceneType from SceneXml scene filename.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static SceneType GetSceneType(IContentTree tree, String filename)
        {
            // Builds a node for the filename from the tree and defers to the node overload, which
            // throws if that node is not a filesystem node.
            IContentNode findNode = tree.CreateFile(filename);
            return (GetSceneType(findNode));
        }

        /// <summary>
        /// Helper method to load Scene object with proper map-node information.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        [Obsolete("Use AP3 methods and SceneCollection instead.  This is very expensive.")]
        public static Scene Load(String filename, LoadOptions loadOptions, bool useTextReaderMethod)
        {
            // The game view is disposed when the block exits, after the Scene has been fully
            // constructed and loaded inside it.
            using (ConfigGameView gv = new ConfigGameView())
            {
                String sceneName = System.IO.Path.GetFileNameWithoutExtension(filename);
                // Searches the content root by scene name and the "map" type; a null result yields
                // a Scene with Unknown type and a filename-based hash.
                ContentNodeMap mapNode = (ContentNodeMap)gv.Content.Root.FindFirst(sceneName, "map");
                return new Scene(filename, mapNode, loadOptions, useTextReaderMethod);
            }
        }
        #endregion // Public Static Methods

        #region Public Methods
        /// <summary>
        /// Find object by database RsGuid
        /// </summary>
        /// <param name="guid">Guid</param>
        /// <param name="useAttrGuid">Use the attribute guid (GUIDObjectClass)</param>
        /// <returns>Target Object Definition on success, null otherwise</returns>
        public TargetObjectDef FindObject(Guid guid, bool useAttrGuid = false)
        {
            // With useAttrGuid set, the attribute table is tried first and a miss falls through to
            // the object-guid table with the same value; e.g. FindObject(g, true), where g is only
            // some object's plain guid, still returns that object. Without the flag only the
            // object-guid table is searched, which covers objects at every depth.
            if (useAttrGuid && this.AttrTableLookup.ContainsKey(guid))
                return (this.AttrTableLookup[guid]);
            else if (this.m_TableLookup.ContainsKey(guid))
                return (this.m_TableLookup[guid]);

            // Null when neither table holds the guid, including for excluded roots and their
            // subtrees, which are never registered.
            return (null);
        }

        /// <summary>
        /// Find an object by it's name (case insensitive).
        /// </summary>
        /// <param name="objectName">The name to search for.</param>
        /// <returns>Object definition, null if not found.</returns>
        public TargetObjectDef FindObject(String objectName)
        {
            TargetObjectDef objectDef = null;
            // Lower-cases the argument to match the map's keys; only root objects are indexed, and
            // a null name throws NullReferenceException from ToLower.
            this.nameObjectMap_.TryGetValue(objectName.ToLower(), out objectDef);
            return (objectDef);
        }

        /// <summary>
        /// Find an object by it's name (case insensitive) not using the quick lookup.
        /// Use this if you want to search for an object thats name has changed.
        /// </summary>
        /// <param name="objectName">The name to search for.</param>
        /// <returns>Object definition, null if not found.</returns>
        public TargetObjectDef FindObjectSlow(String objectName)
        {
            TargetObjectDef object_def = null;
            // Scans every object in pre-order instead of the name map, so it sees current Name
            // values and reaches children; the first match in walk order is returned, at a cost
            // linear in the object count.
            foreach (TargetObjectDef obj in this.Walk(WalkMode.DepthFirst))
            {
                if (String.Equals(obj.Name, objectName, System.StringComparison.OrdinalIgnoreCase))
                {
                    object_def = obj;
                    break;
                }
            }
            return (object_def);
        }

        /// <summary>
        /// Find all objects that are using a particular material.
        /// </summary>
        /// <param name="materialGuid">Guid Of The Material to search for.</param>
        /// <returns>Array Of Objects that are using that material.</returns>
        public TargetObjectDef[] FindObjectsWithMaterial(Guid materialGuid)
        {
            // Only root objects are tested; each one's Material guid is compared for equality with
            // the given guid.
            IEnumerable<TargetObjectDef> objects =
                Objects.Where(objectDef => (objectDef.Material == materialGuid));
            return (objects.ToArray<TargetObjectDef>());
        }

        /// <summary>
        /// Object-walking functionality.
        /// </summary>
        public IEnumerable<TargetObjectDef> Walk(WalkMode mode, DeadEndFunc IsDeadEnd = null)
        {
            // Walk is an iterator, so nothing is visited until the caller enumerates, and Objects
            // is read at that moment rather than when Walk is called.
            switch (mode)
            {
                case WalkMode.DepthFirst:
                case WalkMode.UpHierarchy:
                    {
                        foreach (TargetObjectDef obj in this.Objects)
                        {
                            // IsDeadEnd is consulted only for root objects, and only in these two
                            // modes; a root for which it returns true is skipped with its whole
                            // subtree, and BreadthFirst never calls it.
                            if (IsDeadEnd != null && IsDeadEnd(obj))
                                continue;

                            foreach (TargetObjectDef innerObj in this.WalkInternal(mode, obj))
                            {
                                yield return (innerObj);
                            }
                        }
                        break;
                    }
                case WalkMode.BreadthFirst:
                    {
                        // All roots are yielded before any descendant; WalkInternal yields only
                        // descendants for this mode, so no root appears twice. Example: roots A
                        // and B, A with children A1 and A2, A1 with child X, gives A, B, A1, A2,
                        // X.
                        foreach (TargetObjectDef obj in this.Objects)
                        {
                            yield return (obj);
                        }

                        foreach (TargetObjectDef obj in this.Objects)
                        {
                            foreach (TargetObjectDef innerObj in this.WalkInternal(mode, obj))
                            {
                                yield return (innerObj);
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Assign target to all objects (expensive).
        /// </summary>
        /// <token>RFS_211251</token>
        public void SetSceneTarget(ITarget target)
        {
            // Visits every object at every depth, so each one gets the same target and the cost
            // grows with the whole hierarchy.
            foreach (TargetObjectDef obj in this.Walk(WalkMode.DepthFirst))
            {
                obj.Target = target;
            }
        }
        
        /// <summary>
        /// Generate statistics
        /// </summary>
        /// <param name="mapStream"></param>
        public void GenerateStats(String mapStream)
        {
            // Statistics are created, saved under the scene's full filename, and then reported, in
            // that order; mapStream is passed unchanged to the create and report steps.
            this.Statistics.CreateStatistics(this.Filename, mapStream);
            this.Statistics.Save(this.Filename);

            this.Statistics.ExportReport(mapStream);
        }
        #endregion

        /// <summary>
        /// Returns all of the textures associated with the given scene
        /// </summary>
        /// <param name="sourceTextures"></param>
        /// <param name="filterOutDontExportObjects"></param>
        public void GetSceneTextureFilenames(ref List<String> sourceTextures, bool filterOutDontExportObjects)
        {
            // The walk covers every object at every depth, not just roots.
            foreach (TargetObjectDef obj in this.Walk(WalkMode.BreadthFirst))
            {
                // Only plain objects contribute: anything that is not an object, or is a reference
                // object, an XRef or an internal reference, is skipped.
                if (!obj.IsObject() || obj.IsRefObject() || obj.IsXRef() || obj.IsInternalRef())
                    continue;
                    
                if (filterOutDontExportObjects && obj.DontExport())
                    continue;

                Guid guid = obj.Material;
                // An object whose material guid has no entry contributes nothing; e.g. after a
                // reader-path load without the Materials flag, the table is empty and the result
                // gains no textures.
                if (!this.MaterialLookup.ContainsKey(guid))
                    continue;

                MaterialDef materialDefinition = this.MaterialLookup[guid];
                if (materialDefinition.Textures != null)
                {
                    IEnumerable<String> materialTextures = materialDefinition.Textures.Select(m => m.FilePath);
                    sourceTextures.AddRange(materialTextures);
                }

                // Only one level of sub-materials is read; the sub-materials of a sub-material are
                // not visited.
                if (materialDefinition.SubMaterials != null)
                {
                    foreach (MaterialDef subMaterial in materialDefinition.SubMaterials)
                    {
                        if (subMaterial.Textures != null)
                        {
                            IEnumerable<String> materialTextures = subMaterial.Textures.Select(m => m.FilePath);
                            sourceTextures.AddRange(materialTextures);
                        }
                    }
                }
            }

            // Duplicates are removed across the whole list, including entries the caller passed
            // in, and the caller's variable is replaced with a new list, which is why the
            // parameter is by ref; e.g. [a, b] plus texture a gives [a, b].
            sourceTextures = sourceTextures.Distinct().ToList<String>();
        }
        #region Object Overload Functions
        /// <summary>
        /// Default hash-code function; uses the hash code of the filename string.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashes the same value Equals compares, so Scene objects behave consistently as
            // dictionary keys; a Scene without a Filename hashes to 0.
            return (null != this.Filename ? this.Filename.GetHashCode() : 0);
        }

        /// <summary>
        /// Default equals method; uses the filename equals.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            Scene s = obj as Scene;
            // Filename holds the full path from Path.GetFullPath and is compared ordinally with
            // case, so two Scenes for one file reached through differently cased paths are
            // unequal.
            return (null != s && this.Filename == s.Filename);
        }
        #endregion // Object Overload Functions

        #region Private Functions
        private void InitAndLoadFrom(String filename, LoadOptions loadOptions, bool useTextReaderMethod)
        {
            // Both branches start by resetting the lookup tables, Filename and Statistics, because
            // the parse methods fill them and FindObject reads them. Both branches also give
            // Objects, Materials, ExcludedObjects and the stats lookups empty defaults
            // before parsing, so that a missing or unreadable file still leaves non-null arrays.
            if (useTextReaderMethod)
            {
                this.LoadOptions = loadOptions;
                this.m_TableLookup = new Dictionary<System.Guid, TargetObjectDef>();
                this.m_AttrTableLookup = new Dictionary<System.Guid, TargetObjectDef>();
                this.m_MaterialTableLookup = new Dictionary<Guid, MaterialDef>();
                this.Filename = Path.GetFullPath(filename);
                this.Statistics = new Stats(this);
                this.Objects = new TargetObjectDef[0];
                this.Materials = new MaterialDef[0];
                this.ExcludedObjects = new Guid[0];
                this.GeometryStatsLookup = new Dictionary<Guid, DrawableStats>();
                this.TxdStatsLookup = new Dictionary<String, TxdStats>();

                // A missing file is not an error in this branch: the scene stays empty, nothing is
                // logged, and the hash is later taken from the filename.
                if (!System.IO.File.Exists(filename))
                    return;

                XmlTextReader reader = null;
                try
                {
                    using (reader = new XmlTextReader(filename))
                    {
                        // With no resolver, the reader does not fetch external resources that the
                        // document refers to.
                        reader.XmlResolver = null;
                        // Skips the declaration, comments and whitespace, so Parse starts
                        // positioned on the root element.
                        reader.MoveToContent();
                        Parse(reader);
                    }
                }
                catch (Exception ex)
                {
                    // Any parse failure is logged and swallowed; sections and table entries filled
                    // before the failure remain, so a partially loaded scene is possible.
                    Log.ToolExceptionCtx(LOG_CTX, ex, "SceneXML parse Exception.");
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            else
            {
                this.LoadOptions = loadOptions;
                this.m_TableLookup = new Dictionary<System.Guid, TargetObjectDef>();
                this.m_AttrTableLookup = new Dictionary<System.Guid, TargetObjectDef>();
                this.m_MaterialTableLookup = new Dictionary<Guid, MaterialDef>();
                this.Filename = Path.GetFullPath(filename);
                this.Statistics = new Stats(this);
                this.Objects = new TargetObjectDef[0];
                this.Materials = new MaterialDef[0];
                this.ExcludedObjects = new Guid[0];
                this.GeometryStatsLookup = new Dictionary<Guid, DrawableStats>();
                this.TxdStatsLookup = new Dictionary<String, TxdStats>();

                try
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    // A missing file or malformed XML throws here and is caught below; in that
                    // case Objects, Materials and the stats lookups keep their empty defaults,
                    // as in the text-reader branch.
                    document.Load(filename);

                    // Excluded guids are read first because ParseObjects drops excluded roots, and
                    // objects come before statistics because ParseStatistics keeps only geometry
                    // stats whose guid FindObject resolves. This branch reads every section
                    // whatever LoadOptions holds.
                    ParseExcludedObjects(document);
                    ParseObjects(document);
                    ParseMaterials(document);
                    ParseStatistics(document);
                }
                catch (Exception ex)
                {
                    // As in the reader branch, the failure is logged and swallowed, and anything
                    // assigned before it, such as Objects, stays in place.
                    Log.ToolExceptionCtx(LOG_CTX, ex, "SceneXML parse Exception.");
                }
            }
        }

        /// <summary>
        /// Helper function to skip the given XML element.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseSkip(XmlTextReader reader)
        {
            // Consumes the current element and its whole subtree, leaving the reader on the next
            // sibling or on the parent's end tag; an empty element such as <a/> is consumed by
            // ReadStartElement alone.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
            }
            else
            {
                reader.ReadStartElement();
                // Nested child elements are skipped recursively, so any depth of unknown markup
                // keeps the reader aligned.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    this.ParseSkip(reader);
                }
                // A single text node before the end tag is consumed, then the end tag itself if
                // present.
                if (reader.NodeType == XmlNodeType.Text)
                    reader.ReadString();
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Top-level SceneXml document parsing method.
        /// </summary>
        /// <param name="reader"></param>
        private void Parse(XmlTextReader reader)
        {
            // ParseAttributes also reads past the root start tag, so for an empty root element
            // nothing more remains to read.
            if (reader.IsEmptyElement)
            {
                this.ParseAttributes(reader);
            }
            else
            {
                this.ParseAttributes(reader);
                
                // Children are dispatched by name in document order; a section whose LoadOptions
                // flag is clear, and any unknown element, is skipped whole, so the next iteration
                // always starts on a sibling.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    if (reader.Name == "objects")
                    {
                        if (this.LoadOptions.HasFlag(LoadOptions.Objects))
                            this.ParseObjects(reader);
                        else
                            this.ParseSkip(reader);
                    }
                    else if (reader.Name == "materials")
                    {
                        if (this.LoadOptions.HasFlag(LoadOptions.Materials))
                            this.ParseMaterials(reader);
                        else
                            this.ParseSkip(reader);
                    }
                    else if (reader.Name == "stats")
                    {
                        if (this.LoadOptions.HasFlag(LoadOptions.Statistics))
                            this.ParseStatistics(reader);
                        else
                            this.ParseSkip(reader);
                    }
                    else
                    {
                        this.ParseSkip(reader);
                    }
                }
                if (reader.NodeType == XmlNodeType.Text)
                    reader.ReadString();
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Parse SceneXml document attributes.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseAttributes(XmlTextReader reader)
        {
            // Get user export attribute.
            String user = reader.GetAttribute(sC_s_s_SceneUser);
            // A missing user attribute gives an empty string rather than null.
            this.ExportUser = (null != user) ? user : String.Empty;

            // Get time export attribute.
            String timestamp = reader.GetAttribute(sC_s_s_SceneTimestamp);
            // A missing timestamp keeps the current value, DateTime.MinValue on a fresh scene; a
            // malformed one throws FormatException from DateTime.Parse, which InitAndLoadFrom
            // catches.
            this.ExportTimestamp = (null != timestamp) ? 
                DateTime.Parse(timestamp) : this.ExportTimestamp;

            // Get source path export attribute.
            String filename = reader.GetAttribute(sC_s_s_SceneFilename);
            // A non-empty attribute is expanded to a full path, with relative paths resolved
            // against the process's current directory; otherwise ExportFilename becomes empty.
            if (!String.IsNullOrEmpty(filename) || !String.IsNullOrWhiteSpace(filename))
            {
                this.ExportFilename = Path.GetFullPath(filename);
            }
            else
            {
                this.ExportFilename = String.Empty;
            }

            // Get version attribute.
            String version = reader.GetAttribute(sC_s_s_SceneVersion);
            // A missing version keeps the current value, 0 on a fresh scene, so the check below
            // then logs a mismatch warning.
            this.Version = (null != version) ? float.Parse(version) : 
                this.Version;

            // An exact float comparison; an attribute of "1.3" parses to the same float as 1.3f
            // and passes, and any mismatch only logs a warning while loading continues.
            if (Version != sC_s_f_Version)
            {
                String error = String.Format("SceneXml XML file version mismatch.  Found {0} expecting {1} on file {2}.", 
                    this.Version, sC_s_f_Version, this.Filename);
                Log.WarningCtx(LOG_CTX, error);
            }
            // Moves past the root start tag; this must follow the GetAttribute calls, which read
            // attributes of the element the reader is currently on.
            reader.ReadStartElement();
        }

        /// <summary>
        /// Parse SceneXml "objects" hierarchy.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseObjects(XmlTextReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
            }
            else
            {
                reader.ReadStartElement();
                List<TargetObjectDef> objects = new List<TargetObjectDef>();
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    if (reader.Name == "object")
                    {
                        // Each root is registered, with all its descendants, in the guid tables as
                        // soon as it is built, before the next root is read.
                        TargetObjectDef root = new TargetObjectDef(reader, this);
                        objects.Add(root);
                        this.RecurseProcessObject(root);
                    }
                    else
                    {
                        this.ParseSkip(reader);
                    }
                }
                // Objects is assigned only after all roots are read, which also rebuilds the name
                // map; an empty objects element leaves the empty array set by InitAndLoadFrom.
                this.Objects = objects.ToArray();
                if (reader.NodeType == XmlNodeType.Text)
                    reader.ReadString();
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.ReadEndElement();
            }

            // Links are resolved only after every object is registered and Objects is set, so
            // ResolveLinks runs against the complete scene; in this path no root is filtered by
            // ExcludedObjects.
            foreach (TargetObjectDef obj in this.Walk(WalkMode.DepthFirst))
            {
                obj.ResolveLinks(this);
            }

            // A separate pass, so every object's links are resolved before any object's LOD level
            // is determined.
            foreach (TargetObjectDef obj in this.Walk(WalkMode.DepthFirst))
            {
                obj.DetermineLodLevel();
            }
        }

        /// <summary>
        /// Parse SceneXml "materials" hierarchy.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseMaterials(XmlTextReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();

            }
            else
            {
                reader.ReadStartElement();
                List<MaterialDef> materials = new List<MaterialDef>();
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    if (reader.Name == "material")
                    {
                        // Each material is added to the guid table as it is read; a repeated
                        // material guid makes Dictionary.Add throw ArgumentException, which ends
                        // the load in InitAndLoadFrom's handler.
                        MaterialDef root = new MaterialDef(reader, this);
                        materials.Add(root);
                        this.ProcessMaterial(root);
                    }
                    else
                    {
                        this.ParseSkip(reader);
                    }
                }
                this.Materials = materials.ToArray();
                if (reader.NodeType == XmlNodeType.Text)
                    reader.ReadString();
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Parse SceneXml "stats" hierarchy.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseStatistics(XmlTextReader reader)
        {
            // The reader-path lookups are copied from what Statistics loaded, whereas the document
            // path reads the XML again itself and keeps only guids of known objects.
            this.Statistics.LoadStatistics(reader);

            // Create drawable dictionaries
            GeometryStatsLookup = new Dictionary<Guid, DrawableStats>();
            TxdStatsLookup = new Dictionary<String, TxdStats>();

            foreach (KeyValuePair<Guid, DrawableStats> statPair in this.Statistics.GeometryStats)
            {
                GeometryStatsLookup.Add(statPair.Key, statPair.Value);
            }
            // Collision entries go into the same dictionary as geometry entries, keyed by guid.
            foreach (KeyValuePair<Guid, DrawableStats> statPair in this.Statistics.CollisionStats)
            {
                GeometryStatsLookup.Add(statPair.Key, statPair.Value);
            }
            foreach (KeyValuePair<string, TxdStats> statPair in this.Statistics.TxdStats)
            {
                TxdStatsLookup.Add(statPair.Key, statPair.Value);
            }
        }

        /// <summary>
        /// Parse Excluded Object definitions.
        /// </summary>
        /// <param name="document"></param>
        private void ParseExcludedObjects(XmlDocument document)
        {
            XPathNavigator navigator = document.CreateNavigator();
            XPathNodeIterator iterator = navigator.Select(sC_s_xpath_XPathExcludedObjects);

            List<Guid> excludedObjects = new List<Guid>();
            while (iterator.MoveNext())
            {
                XPathNavigator current = iterator.Current;
                // Each value must be a valid Guid string; otherwise the Guid constructor throws
                // FormatException and the remaining document load stops in InitAndLoadFrom.
                Guid guid = new Guid(current.Value);
                excludedObjects.Add(guid);
            }
            // Always assigned, and an empty array when the document lists no exclusions.
            ExcludedObjects = excludedObjects.ToArray();
        }

        /// <summary>
        /// Parse Object definitions.
        /// </summary>
        /// <param name="document"></param>
        private void ParseObjects(XmlDocument document)
        {
            XPathNavigator navigator = document.CreateNavigator();
            XPathNodeIterator iterator;

            // Setup scene attributes.
            iterator = navigator.Select(sC_s_xpath_XPathSceneAttrs);
            while (iterator.MoveNext())
            {
                // Attributes not typed as strings are skipped. An absent attribute leaves its
                // property unchanged, so on a fresh scene ExportUser or ExportFilename stays null
                // here where the reader path gives an empty string.
                if (typeof(string) != iterator.Current.ValueType)
                    continue;

                String value = (String)iterator.Current.TypedValue;
                if (sC_s_s_SceneVersion == iterator.Current.Name)
                {
                    this.Version = float.Parse(value);
                }
                else if (sC_s_s_SceneFilename == iterator.Current.Name)
                {
                    // An empty filename attribute leaves ExportFilename as it was instead of
                    // expanding it.
                    if (String.Empty != value)
                    {
                        this.ExportFilename = Path.GetFullPath(value);
                    }
                }
                else if (sC_s_s_SceneTimestamp == iterator.Current.Name)
                {
                    this.ExportTimestamp = DateTime.Parse(value);
                }
                else if (sC_s_s_SceneUser == iterator.Current.Name)
                {
                    this.ExportUser = value;
                }
            }

            // Same check as in the reader path: a mismatch only logs a warning and loading
            // continues.
            if (Version != sC_s_f_Version)
            {
                String error = String.Format("SceneXml XML file version mismatch.  Found {0} expecting {1} on file {2}.", 
                    this.Version, sC_s_f_Version, this.Filename);
                Log.WarningCtx(LOG_CTX, error);
            }

            // Process Root Object definitions
            XPathNodeIterator rootObjectDefsIterator = navigator.Select(sC_s_xpath_XPathRootObjectDefs);
            List<TargetObjectDef> objects = new List<TargetObjectDef>();
            while (rootObjectDefsIterator.MoveNext())
            {
                XPathNavigator current = rootObjectDefsIterator.Current;
                TargetObjectDef root = new TargetObjectDef(current, this);
                // A root whose attribute guid is in ExcludedObjects is dropped with its whole
                // subtree and never reaches the lookup tables; exclusion is matched on
                // AttributeGuid, not Guid.
                if (!ExcludedObjects.Contains(root.AttributeGuid))
                {
                    objects.Add(root);
                    RecurseProcessObject(root);
                }
            }
            // Assigning through the property rebuilds the name map from the kept roots.
            Objects = objects.ToArray();

            // Links are resolved after every kept object is registered, then LOD levels in a
            // second pass, in the same order as the reader path.
            foreach (TargetObjectDef obj in this.Walk(WalkMode.DepthFirst))
            {
                obj.ResolveLinks(this);
            }

            foreach (TargetObjectDef obj in this.Walk(WalkMode.DepthFirst))
            {
                obj.DetermineLodLevel();
            }
        }

        /// <summary>
        /// Parse Material definitions.
        /// </summary>
        /// <param name="document"></param>
        private void ParseMaterials(XmlDocument document)
        {
            XPathNavigator navigator = document.CreateNavigator();
            XPathNodeIterator iterator = navigator.Select(sC_s_xpath_XPathRootMaterialsDefs);

            // The array is sized from Count before iterating; CurrentPosition is 1-based, so the
            // first material goes to index 0 and the last to Count - 1.
            this.Materials = new MaterialDef[iterator.Count];
            while (iterator.MoveNext())
            {
                XPathNavigator current = iterator.Current;
                MaterialDef root = new MaterialDef(current, this);
                this.Materials[iterator.CurrentPosition - 1] = root;
                // A repeated material guid throws from Dictionary.Add, ending the load in
                // InitAndLoadFrom's handler.
                this.ProcessMaterial(root);
            }
        }

        /// <summary>
        /// Parse Statistics definitions.
        /// </summary>
        /// <param name="document"></param>
        private void ParseStatistics(XmlDocument document)
        {
            if (this.Statistics != null)
            {
                this.Statistics.LoadStatistics(document);
            }

            // Create drawable dictionaries
            GeometryStatsLookup = new Dictionary<Guid, DrawableStats>();
            TxdStatsLookup = new Dictionary<String, TxdStats>();

            // There are two variants of geometry statistics in SceneXml.
            XPathNavigator navigator = document.CreateNavigator();
            XPathNodeIterator geoIt = null;
            geoIt = navigator.Select(XPathExpression.Compile("/scene/stats/geos/geo"));
            // The first variant is used whenever it has any entries; the second is read only when
            // the first yields none, so the two are never combined.
            if (0 == geoIt.Count)
            {
                geoIt = navigator.Select(XPathExpression.Compile("/scene/stats/geometries/geometry"));
            }

            while (geoIt.MoveNext())
            {
                XPathNavigator current = geoIt.Current;

                XPathNodeIterator it = current.Select(XPathExpression.Compile("@*"));
                // A fresh stat per element; fields whose attributes are absent keep whatever the
                // constructor set.
                DrawableStats drawableStat = new DrawableStats("", this);
                while (it.MoveNext())
                {
                    XPathNavigator item = it.Current;
                    if (typeof(string) != item.ValueType)
                        continue;

                    String value = (String)item.TypedValue;
                    // Only OverflowException is caught, per attribute: e.g. a size of 4294967296
                    // is logged and skipped while the element's other attributes still apply.
                    // Other exceptions, such as a non-numeric size, propagate to InitAndLoadFrom.
                    try
                    {
                        if ("name" == item.Name)
                        {
                            drawableStat.Name = value;
                        }
                        else if ("guid" == item.Name)
                        {
                            drawableStat.Guid = new Guid(value);
                        }
                        else if ("size" == item.Name)
                        {
                            drawableStat.Size = Convert.ToUInt32(value);
                        }
                        else if ("polycount" == item.Name)
                        {
                            drawableStat.PolyCount = Convert.ToUInt32(value);
                        }
                        else if ("polydensity" == item.Name)
                        {
                            float x = 0.0f;
                            // An unparsable density leaves 0, because TryParse sets x to 0 on
                            // failure.
                            float.TryParse(value, out x);
                            drawableStat.PolyDensity = x;
                        }
                    }
                    catch (OverflowException ex)
                    {
                        Log.ToolExceptionCtx(LOG_CTX, ex, "Overflow error in scenexml stats {0} parsing: {1}", 
                            navigator.BaseURI, ex.Message);
                    }
                }

                // Only add stats for objects known in this scene.
                TargetObjectDef obj = FindObject(drawableStat.Guid, false);
                // Stats are kept only for guids in the object-guid table, which excluded roots
                // never enter; the first entry for a guid wins and later ones are dropped without
                // a message.
                if ((obj != null) && (!GeometryStatsLookup.ContainsKey(drawableStat.Guid)))
                {
                    GeometryStatsLookup.Add(drawableStat.Guid, drawableStat);
                }
            }

            // Collision geometry shares the geometry dictionary, so a collision entry whose guid
            // already has a geometry entry is dropped; only name, guid, polycount and polydensity
            // are read here.
            XPathNodeIterator collisionIt = navigator.Select(XPathExpression.Compile(@"/scene/stats/collision_geometry/geometry"));
            while (collisionIt.MoveNext())
            {
                XPathNavigator collisionCurrent = collisionIt.Current;

                XPathNodeIterator it = collisionCurrent.Select(XPathExpression.Compile("@*"));
                DrawableStats drawableStat = new DrawableStats("", this);
                while (it.MoveNext())
                {
                    XPathNavigator item = it.Current;
                    if (typeof(string) != item.ValueType)
                        continue;

                    String value = (String)item.TypedValue;
                    try
                    {
                        if ("name" == item.Name)
                        {
                            drawableStat.Name = value;
                        }
                        else if ("guid" == item.Name)
                        {
                            drawableStat.Guid = new Guid(value);
                        }
                        else if ("polycount" == item.Name)
                        {
                            drawableStat.PolyCount = Convert.ToUInt32(value);
                        }
                        else if ("polydensity" == item.Name)
                        {
                            float x = 0.0f;
                            float.TryParse(value, out x);
                            drawableStat.PolyDensity = x;
                        }
                    }
                    catch (OverflowException ex)
                    {
                        Log.ToolExceptionCtx(LOG_CTX, ex, "Overflow error in scenexml {0} stats parsing: {1}",
                            navigator.BaseURI, ex.Message);
                    }
                }

                // Only add stats for objects known in this scene.
                TargetObjectDef obj = FindObject(drawableStat.Guid, false);
                if ((obj != null) && (!GeometryStatsLookup.ContainsKey(drawableStat.Guid)))
                {
                    GeometryStatsLookup.Add(drawableStat.Guid, drawableStat);
                }
            }

            // Txds.
            XPathNodeIterator txdIt = navigator.Select(XPathExpression.Compile("/scene/stats/txds/txd"));
            while (txdIt.MoveNext())
            {
                XPathNavigator current = txdIt.Current;

                XPathNodeIterator it = current.Select(XPathExpression.Compile("@*"));
                TxdStats textureStat = new TxdStats("", this);
                while (it.MoveNext())
                {
                    XPathNavigator item = it.Current;
                    if (typeof(string) != item.ValueType)
                        continue;

                    String value = (String)item.TypedValue;
                    try
                    {
                        if ("name" == item.Name)
                        {
                            textureStat.Name = value;
                        }
                        else if ("size" == item.Name)
                        {
                            textureStat.Size = Convert.ToUInt32(value);
                        }
                        else if ("guid" == item.Name)
                        {
                            textureStat.Guid = new Guid(value);
                        }
                    }
                    catch (OverflowException ex)
                    {
                        Log.ToolExceptionCtx(LOG_CTX, ex, "Overflow error in scenexml {0} stats parsing: {1}",
                            navigator.BaseURI, ex.Message);
                    }
                }
                // Txd stats are keyed by name and are not checked against scene objects; the first
                // entry with a given name wins.
                if (!TxdStatsLookup.ContainsKey(textureStat.Name))
                {
                    TxdStatsLookup.Add(textureStat.Name, textureStat);
                }
            }
        }
        #endregion // Private Functions

        #region Private Object-Walking Functions
        /// <summary>
        /// Yields the descendants of obj; obj itself is yielded only in DepthFirst, before its
        /// children, and in UpHierarchy, after them, because Walk already yields roots for
        /// BreadthFirst. For A with children B and C, where B has child D: DepthFirst gives A, B,
        /// D, C; UpHierarchy gives D, B, C, A; BreadthFirst gives B, C, D.
        /// </summary>
        private IEnumerable<TargetObjectDef> WalkInternal(WalkMode mode, TargetObjectDef obj)
        {
            if (WalkMode.DepthFirst == mode)
                yield return (obj);

            // Children is dereferenced, so it must not be null; an empty array goes straight to
            // the post-order step.
            if (obj.Children.Length > 0)
            {
                switch (mode)
                {
                    case WalkMode.BreadthFirst:
                        {
                            foreach (TargetObjectDef child in obj.Children)
                            {
                                yield return (child);
                            }

                            // Each child's subtree is expanded only after all siblings have been
                            // yielded, and the subtrees are then finished one at a time.
                            foreach (TargetObjectDef child in obj.Children)
                            {
                                foreach (TargetObjectDef innerObj in this.WalkInternal(mode, child))
                                {
                                    yield return (innerObj);
                                }
                            }
                            break;
                        }
                    case WalkMode.DepthFirst:
                    case WalkMode.UpHierarchy:
                        {
                            foreach (TargetObjectDef child in obj.Children)
                            {
                                foreach (TargetObjectDef innerObj in this.WalkInternal(mode, child))
                                {
                                    yield return (innerObj);
                                }
                            }
                            break;
                        }
                }
            }
            if (WalkMode.UpHierarchy == mode)
                yield return (obj);
        }
        #endregion // Private Object-Walking Functions

        #region Private Helper Functions
        /// <summary>
        /// Recurse through objects, doing object processing.
        /// </summary>
        /// <param name="root">Object root.</param>
        private void RecurseProcessObject(TargetObjectDef root)
        {
            // A repeated object guid is logged as an error and the first object keeps the entry;
            // the duplicate is still recursed into below, so its children are registered.
            if (m_TableLookup.ContainsKey(root.Guid))
            {
                Log.ToolErrorCtx(root.Name, "SceneXML contains duplicate GUID {0} for {1} and {2}. " +
                    "https://wiki.example/index.php/Map_Export_Errors#Duplicate_RsGuid_in_SceneXML_loading",
                    root.Guid, root.Name, m_TableLookup[root.Guid].Name);
            }
            else
            {
                m_TableLookup.Add(root.Guid, root);
            }
            // Only real, non-reference objects with a non-empty attribute guid enter the attribute
            // table, so FindObject with useAttrGuid never returns a reference object through that
            // table.
            if (root.AttributeGuid != System.Guid.Empty && root.IsObject() && !root.IsRefObject())
            {
                if (m_AttrTableLookup.ContainsKey(root.AttributeGuid))
                {
                    // The warning names the export filename of the scene that owns the earlier
                    // object, which keeps the table entry.
                    String sceneFilename = System.IO.Path.GetFileNameWithoutExtension(m_AttrTableLookup[root.AttributeGuid].MyScene.ExportFilename);
                    Log.WarningCtx(root.Name, "Object's attribute guid {0} already existent in scene {1} on object {2}. Don't use in slave object tech, or reset guid.",
                        root.AttributeGuid.ToString(), sceneFilename, m_AttrTableLookup[root.AttributeGuid].Name);
                }
                else
                {
                    m_AttrTableLookup.Add(root.AttributeGuid, root);
                }
            }

            // Recursion goes as deep as the hierarchy, registering every descendant under the same
            // duplicate rules.
            foreach (TargetObjectDef child in root.Children)
            {
                this.RecurseProcessObject(child);
            }
        }

        /// <summary>
        /// Process a material.
        /// </summary>
        /// <param name="root">Object root.</param>
        private void ProcessMaterial(MaterialDef root)
        {
            // Dictionary.Add throws ArgumentException on a repeated material guid instead of
            // overwriting the entry.
            this.m_MaterialTableLookup.Add(root.Guid, root);
        }

        /// <summary>
        /// Set unique identifiers for the scene.
        /// </summary>
        private void SetUniqueIdentifiers(IContentNode mapNode)
        {
            // The attribute-guid hash is used only when a node is given, at least one root exists,
            // the first root is a container and its attribute guid is non-empty. Otherwise the
            // full filename is hashed with seed 0, so the same file under another path hashes
            // differently.
            if (null != mapNode && this.Objects.Length > 0 &&
                this.Objects[0].IsContainer() && Guid.Empty != this.Objects[0].AttributeGuid)
            {
                uint seed = 0;
                // The parameter is unboxed as an int and then converted to uint, so -1 becomes
                // 4294967295; a value boxed as any other type throws InvalidCastException, and
                // without the parameter the seed is 0.
                if (mapNode.Parameters.ContainsKey(Constants.ParamMap_Seed))
                    seed = (uint)(int)mapNode.Parameters[Constants.ParamMap_Seed];

                // Attribute Guid is CA5 "corrected".
                String identifier = this.Objects[0].AttributeGuid.ToString();
                this.Hash32 = StringHashUtil.atStringHash(identifier, seed);
                // Hash16 is the low 16 bits of Hash32; e.g. 0x12345678 gives 0x5678.
                this.Hash16 = (UInt16)(this.Hash32 & 0xFFFF);
            }
            else
            {
                String identifier = this.Filename;
                this.Hash32 = StringHashUtil.atStringHash(identifier, 0);
                this.Hash16 = (UInt16)(this.Hash32 & 0xFFFF);
            }
        }

        /// <summary>
        /// Set unique identifiers for the scene.
        /// </summary>
        [Obsolete("Use AP3 IContentTree instead; private method.")]
        private void SetUniqueIdentifiers(ContentNodeMap mapNode)
        {
            // Same choice as the content-node overload, but the seed comes straight from
            // mapNode.Seed.
            if (null != mapNode && this.Objects.Length > 0 &&
                this.Objects[0].IsContainer() && Guid.Empty != this.Objects[0].AttributeGuid)
            {
                // Attribute Guid is CA5 "corrected".
                String identifier = this.Objects[0].AttributeGuid.ToString();
                this.Hash32 = StringHashUtil.atStringHash(identifier, mapNode.Seed);
                this.Hash16 = (UInt16)(this.Hash32 & 0xFFFF);
            }
            else
            {
                String identifier = this.Filename;
                this.Hash32 = StringHashUtil.atStringHash(identifier, 0);
                this.Hash16 = (UInt16)(this.Hash32 & 0xFFFF);
            }
        }


        /// <summary>
        /// Return enumeration for SceneType string from Max scene.
        /// </summary>
        /// <param name="maxType"></param>
        /// <returns></returns>
        private static SceneType GetSceneTypeForString(String maxType)
        {
            // Each SceneType member is looked up by name through reflection, and its first
            // XmlConstant attribute is compared with maxType using ordinal, case-sensitive
            // equality. The first matching member in value order wins, members without the
            // attribute never match, and no match returns Unknown.
            SceneType[] sceneTypeValues = (SceneType[])(Enum.GetValues(typeof(SceneType)));
            Type enumType = typeof(SceneType);

            foreach (SceneType st in sceneTypeValues)
            {
                FieldInfo fi = enumType.GetField(st.ToString());
                XmlConstantAttribute[] constValues =
                     (fi.GetCustomAttributes(typeof(XmlConstantAttribute), false)) as XmlConstantAttribute[];
                if (null != constValues && constValues.Length > 0)
                {
                    if (constValues[0].Constant == maxType)
                        return (st);
                }
            }
            return (SceneType.Unknown);
        }
        #endregion // Private Helper Functions
    }
}
