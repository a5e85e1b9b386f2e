using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.ManagedRage;

namespace LORVIVIO.SceneXml
{

    /// <summary>
    /// Represents a container for multiple scenes that displays a variety
    /// of different operations within its scope
    /// </summary>
    public sealed class SceneCollection : 
        ISceneCollection,
        IEnumerable<Scene>
    {
        #region Constants
        private static readonly String LOG_CTX = "Scene Collection";
        #endregion

        #region Events

        /// <summary>
        /// Raised only for scenes loaded through the public LoadScene path, never for props and
        /// interiors bulk-loaded by LoadGenericFiles.
        /// </summary>
        public event EventHandler<SceneEventArgs> PostSceneLoad;

        #endregion

        #region Fields

        /// <summary>
        /// Log for this collection
        /// </summary>
        private static IUniversalLog Log = LogFactory.CreateUniversalLog("LORVIVIO.SceneXml.SceneCollection");
        
        private IBranch m_Branch;

        private LORVIVIO.Pipeline.Core.IContentTree m_ContentTree;

        /// <summary>
        /// A list of scenes that make up this collection
        /// </summary>
        private Dictionary<String, Scene> m_Scenes;

        /// <summary>
        /// None-value for m_Scenes dictionary
        /// </summary>
        private readonly HashSet<String> m_nullScenes;

        /// <summary>
        /// Determines which scenes are loaded
        ///
        /// This is used to save time when we don't want to load
        /// all of the scenes.
        /// </summary>
        private SceneCollectionLoadOption m_SceneLoadOption;

        /// <summary>
        /// The content tree helper that is used instead of the object links to find childrent of
        /// objects.
        /// </summary>
        private ContentTreeHelper m_treeHelper;
        #endregion Fields

        #region Failed References
        /// <summary>
        /// References that did not resolve on the first pass, retried after the generic props and
        /// interior scenes are loaded.
        /// </summary>
        private readonly Queue<TargetObjectDef> m_failedRefs = new Queue<TargetObjectDef>();
        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Initialise a new instance of the SceneCollection class
        /// </summary>
        public SceneCollection(IBranch branch, LORVIVIO.Pipeline.Core.IContentTree tree, SceneCollectionLoadOption sceneLoadOption = SceneCollectionLoadOption.All)
        {
            this.m_Branch = branch;
            this.m_ContentTree = tree;
            this.m_Scenes = new Dictionary<String, Scene>();
            this.m_nullScenes = new HashSet<String>();
            this.m_SceneLoadOption = sceneLoadOption;
            this.m_treeHelper = new ContentTreeHelper(tree);
        }

        #endregion Constructor

        #region Controller Methods

        /// <summary>
        /// Loads a new scene using the supplied pipeline data.
        /// </summary>
        /// <param name="filename">The filename of the scene xml to load.</param>
        /// <returns>The scene that has been loaded.</returns>
        public Scene LoadScene(string filename)
        {
            LoadGenericFiles();
            return LoadScene(filename, false);
        }

        /// <summary>
        /// Loads a new scene using the supplied filename.
        /// </summary>
        /// <param name="filename">The filename of the scene xml to load.</param>
        /// <param name="useTextReader">
        /// State whether the TextReader or Xmldocument loading strategy should be used.
        /// </param>
        /// <returns>The scene that has been loaded.</returns>
        public Scene LoadScene(String filename, bool useTextReader)
        {
            // Cache keys are the lower-cased file name without extension, so "Maps/Foo.XML" and
            // "foo.xml" resolve to the same cached scene.
            String sceneName = Path.GetFileNameWithoutExtension(filename).ToLower();
            Scene scene;
            if (this.m_Scenes.TryGetValue(sceneName, out scene))
                return scene;

            // Loading with firstPass set to true means unresolved references are queued in
            // m_failedRefs rather than logged, so they can be retried once more scenes are loaded.
            scene = LoadScene(m_ContentTree, filename, true, useTextReader, true);

            // Props and interiors are only loaded when some reference failed on the first pass,
            // and the retry below runs with firstPass false, so anything still unresolved is
            // logged instead of queued again.
            if (m_failedRefs.Count > 0)
            {
                LoadGenericFiles();
                TargetObjectDef obj;
                // Draining the queue until it is empty; ResolveReference with firstPass false
                // never enqueues, so this loop always terminates.
                for (obj = (m_failedRefs.Count > 0) ? m_failedRefs.Dequeue() : null; obj != null; obj = (m_failedRefs.Count > 0) ? m_failedRefs.Dequeue() : null)
                {
                    ResolveReference(false, obj);
                }
            }

            return scene;
        }

        /// <summary>
        /// Unloads a scene from the collection.
        /// </summary>
        public void UnloadScene(String filename)
        {
            String sceneName = Path.GetFileNameWithoutExtension(filename).ToLower();
            if (this.m_Scenes.ContainsKey(sceneName))
                m_Scenes.Remove(sceneName);
        }

        /// <summary>
        /// Assigns the specified target object to all scenes in this collection.
        /// </summary>
        /// <param name="target">The target to assign to all scenes in this collection.</param>
        public void SetTarget(ITarget target)
        {
            foreach (KeyValuePair<String, Scene> kvp in this.m_Scenes)
            {
                kvp.Value.SetSceneTarget(target);
            }
        }

        /// <summary>
        /// Gets a scene inside the collection by matching name.
        /// </summary>
        public Scene GetScene(string name)
        {
            Scene scene = null;
            string sceneName = name.ToLower();

            // A scene is looked up in the content tree only on a cache miss; a hit returns the
            // stored scene directly.
            if (m_Scenes.ContainsKey(sceneName) == false)
            {
                // First get the contentnode of this scene.  
                IEnumerable<IContentNode> allMapZips = this.m_treeHelper.GetAllMapExportNodes();
                IContentNode mapZip = allMapZips.FirstOrDefault(node => node.Name.Equals(sceneName, StringComparison.OrdinalIgnoreCase));
                if (mapZip != null)
                {
                    // Now get its first valid process.
                    IEnumerable<IProcess> nodeProcesses = Search.FindProcessesWithInput(this.m_ContentTree, mapZip);
                    // Only the export process with this exact processor class name is used; any
                    // other process taking the map node as input is ignored.
                    IProcess exporter = nodeProcesses.FirstOrDefault(p => p.ProcessorClassName.Equals("LORVIVIO.Pipeline.Processor.Common.Dcc3dsmaxExportProcessor"));

                    if (exporter != null)
                    {
                        // Get the scene xml which is the output of the zip
                        // we have just found.
                        IEnumerable<IContentNode> processOutputs = exporter.Outputs;
                        LORVIVIO.Pipeline.Content.File zip = processOutputs.OfType<LORVIVIO.Pipeline.Content.File>().FirstOrDefault(file => file.Extension == ".zip");
                        if (zip != null)
                        {
                            // Work out the filepath of the xml xml file.
                            String exportFilepath = Path.ChangeExtension(zip.AbsolutePath, ".xml");

                            Scene newScene = null;
                            if (System.IO.File.Exists(exportFilepath))
                            {
                                newScene = LoadScene(exportFilepath, true);
                            }
                            else
                            {
                                // Perhaps we are in a dlc mode just look to see if it is in core.
                                if (m_Branch.Project.IsDLC)
                                {
                                    IBranch coreProject = m_Branch.Project.Config.CoreProject.Branches[m_Branch.Name];
                                    // Both paths are lower-cased before the replace, so the branch
                                    // asset root is swapped for the core one regardless of case;
                                    // the resulting path is lower case.
                                    exportFilepath = exportFilepath.ToLower().Replace(m_Branch.Assets.ToLower(), coreProject.Assets.ToLower());
                                    newScene = LoadScene(exportFilepath, true);
                                }
                            }

                            if (newScene != null)
                            {
                                m_Scenes[sceneName] = newScene;
                                scene = newScene;
                            }
                            // Dont keep reloading the scene xml if we can't load it
                            else if (!m_nullScenes.Contains(sceneName))
                            {
                                Log.WarningCtx(LOG_CTX, "Failed to load SceneXml for map '{0}'; error loading file.", name);
                            }
                        }
                        else
                        {
                            Log.WarningCtx(LOG_CTX, "Failed to load SceneXml file for map '{0}'; the map build process was misconfigured.", name);
                        }
                    }
                    else
                    {
                        Log.WarningCtx(LOG_CTX, "Failed to load SceneXml file for '{0}'; no map export process defined.", name);
                    }
                }
                else
                {
                    Log.WarningCtx(LOG_CTX, "Failed to load SceneXml file for map '{0}'; the content-node was not found.", name);
                }
            }
            else
            {
                scene = m_Scenes[sceneName];
            }
            return scene;
        }

        /// <summary>
        /// Finds objects within a scene collection by matching their name
        /// </summary>
        public Pair<String, TargetObjectDef> Find(String name, String sceneName = null)
        {
            // With a scene name, only that scene is searched, loading it if needed; without one,
            // only scenes already in the cache are searched.
            if (!String.IsNullOrEmpty(sceneName))
            {
                Scene scene = GetScene(sceneName);
                if (null == scene)
                    return new Pair<string,TargetObjectDef>(String.Empty, null);

                TargetObjectDef obj = scene.FindObject(name);
                if (null != obj)
                {
                    return new Pair<string, TargetObjectDef>(sceneName, obj);
                }
            }
            else
            {
                foreach (KeyValuePair<String, Scene> kvp in this.m_Scenes)
                {
                    String currentSceneName = kvp.Key;
                    Scene scene = kvp.Value;

                    if (null != scene)
                    {
                        TargetObjectDef obj = scene.FindObject(name);
                        if (null != obj)
                        {
                            return new Pair<string, TargetObjectDef>(currentSceneName, obj);
                        }
                    }
                }
            }

            // An empty first element together with a null second element signals that nothing was
            // found.
            return new Pair<string, TargetObjectDef>(String.Empty, null);
        }

        /// <summary>
        /// Clears the current collection of scenes.
        /// </summary>
        public void Clear()
        {
            this.m_Scenes.Clear();
        }

        /// <summary>
        /// Gets the scenes that are of a certain map type.
        /// </summary>
        public IEnumerable<Scene> GetScenesOfMapType(SceneType sceneType)
        {
            // Null is filtered out because callers could store a null scene through GetScene
            // paths.
            return this.m_Scenes.Values.Where(
                (scene) => (scene != null && scene.SceneType == sceneType));
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A System.Collections.IEnumerable that can be used to iterate
        /// through the collection.</returns>
        public System.Collections.Generic.IEnumerator<Scene> GetEnumerator()
        {
            foreach (Scene scene in this.m_Scenes.Values)
            {
                yield return scene;
            }
        }
        #endregion Controller Methods
        
        #region IEnumerable Methods

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A System.Collections.IEnumerable that can be used to iterate
        /// through the collection.</returns>
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }
        #endregion // IEnumerable Methods

        #region Private Helper Methods
        /// <summary>
        /// For the time being we will load all props and interior scenes when a scenexml is first loaded to try and resolve obj references.
        /// </summary>
        private bool m_loaded = false;
        /// <summary>
        /// Runs at most once per collection; with the None option it returns before setting
        /// m_loaded, so it is re-checked each call but never loads anything.
        /// </summary>
        private void LoadGenericFiles()
        {
            if (m_loaded)
                return;

            if (m_SceneLoadOption == SceneCollectionLoadOption.None)
                return;

            m_loaded = true;

            if (m_SceneLoadOption.HasFlag(SceneCollectionLoadOption.Props))
                LoadMapSceneFiles(SceneType.EnvironmentProps);

            if (m_SceneLoadOption.HasFlag(SceneCollectionLoadOption.Interiors))
                LoadMapSceneFiles(SceneType.EnvironmentInterior);
        }

        private void LoadMapSceneFiles(SceneType type)
        {
            Log.Warning("Potential Unresolved Reference: loading Props and Interiors.");

            // Get a list of maps exports.
            IEnumerable<IProcess> exportProcesses = this.m_treeHelper.GetAllMapExportProcesses();
            IEnumerable<IContentNode> allMapNodes = exportProcesses.SelectMany(p => p.Inputs);

            foreach (IContentNode mapNode in allMapNodes)
            {
                if (type == Scene.GetSceneType(mapNode))
                {
                    IContentNode exportZipNode = this.m_treeHelper.GetExportZipNodeFromMaxFileNode(mapNode);
                    var sceneXmlNode = this.m_treeHelper.GetSceneXmlNodeFromExportZipNode(exportZipNode) as IFilesystemNode;
                    // Failed and loaded scenes are keyed by the scene xml node name here, while
                    // LoadScene keys by the lower-cased file name, so the two keys must agree for
                    // the cache to hit.
                    if (!m_nullScenes.Contains(sceneXmlNode.Name))
                    {
                        string sceneXmlFilename = System.IO.Path.ChangeExtension(sceneXmlNode.AbsolutePath, ".xml");
                        // firstPass is false, so references in these bulk-loaded scenes that do
                        // not resolve are logged immediately rather than queued.
                        Scene scene = LoadScene(m_ContentTree, sceneXmlFilename, false, true, false);

                        // For add-on content, a missing scene falls back to the same node in the
                        // core branch.
                        if (scene == null && m_Branch.Project.IsDLC)
                        {
                            // Get DLC equivalent.
                            sceneXmlNode = this.m_treeHelper.GetCoreBranchEquivalent(m_Branch, sceneXmlNode) as IFilesystemNode;
                            sceneXmlFilename = System.IO.Path.ChangeExtension(sceneXmlNode.AbsolutePath, ".xml");
                            scene = LoadScene(m_ContentTree, sceneXmlFilename, false, true, false);
                        }

                        if (scene == null)
                        {
                            if (m_Branch.Project.IsDLC)
                            {
                                Log.Warning("DLC: SceneXml not found in DLC nor Core. Potential broken data ahead.");
                            }

                            m_nullScenes.Add(sceneXmlNode.Name);
                        }
                        else
                        {
                            m_Scenes[sceneXmlNode.Name] = scene;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike LoadMapSceneFiles this has no core fallback, and it only considers map nodes
        /// whose path lies under the given branch art root.
        /// </summary>
        public void LoadMapSceneFilesForBranch(SceneType type, IBranch branch)
        {

            // Get a list of maps exports.
            IEnumerable<IProcess> exportProcesses = this.m_treeHelper.GetAllMapExportProcesses();
            IEnumerable<IContentNode> allMapNodes = exportProcesses.SelectMany(p => p.Inputs).Where(
                node =>
                {
                    var typedNode = node as IFilesystemNode;
                    if (typedNode == null)
                        return false;

                    return typedNode.AbsolutePath.StartsWith(branch.Art, StringComparison.OrdinalIgnoreCase) &&
                        type == Scene.GetSceneType(typedNode);
                }
                );

            foreach (IContentNode mapNode in allMapNodes)
            {
                IContentNode exportZipNode = this.m_treeHelper.GetExportZipNodeFromMaxFileNode(mapNode);
                var sceneXmlNode = this.m_treeHelper.GetSceneXmlNodeFromExportZipNode(exportZipNode) as IFilesystemNode;
                if (!m_nullScenes.Contains(sceneXmlNode.Name))
                {
                    string sceneXmlFilename = System.IO.Path.ChangeExtension(sceneXmlNode.AbsolutePath, ".xml");
                    Scene scene = LoadScene(m_ContentTree, sceneXmlFilename, false, true, false);

                    if (scene == null)
                    {
                        m_nullScenes.Add(sceneXmlNode.Name);
                    }
                    else
                    {
                        m_Scenes[sceneXmlNode.Name] = scene;
                    }
                }
            }
        }

        /// <summary>
        /// Helper method for loading in an actual scene xml 
        /// </summary>
        private Scene LoadScene(IContentTree tree, String filename, bool raiseSceneLoadEvent, bool useTextReaderMethod, bool firstPass = true)
        {
            String sceneName = Path.GetFileNameWithoutExtension(filename).ToLower();
            // Returning the cached scene here also stops a scene from being parsed again while its
            // own references are being resolved.
            if (this.m_Scenes.ContainsKey(sceneName))
                return this.m_Scenes[sceneName];

            Scene scene = null;
            if (System.IO.File.Exists(filename))
            {
                Log.MessageCtx(LOG_CTX, "Loading SceneXml file: '{0}'.", Path.GetFileNameWithoutExtension(filename));
                // This is a new scene so we must load it.
                scene = new Scene(tree, m_treeHelper, filename, LoadOptions.All, useTextReaderMethod);
                // The scene is cached before its references are resolved, so a reference back to
                // this scene finds it instead of loading it again.
                this.m_Scenes[sceneName] = scene;
                ResolveRefObjects(scene, firstPass);
                if (raiseSceneLoadEvent && (null != this.PostSceneLoad))
                    this.PostSceneLoad(this, new SceneEventArgs(scene));
            }
            else
            {
                // Dont keep reloading the scene xml if we can't load it
                if (m_nullScenes.Contains(sceneName))
                    return null;

                Log.WarningCtx(LOG_CTX, "Failed to load SceneXml file for map '{0}'; the file '{1}' does not exist.", sceneName, filename);
            }

            return scene;
        }
        #endregion // Private Helper Methods

        #region Private Resolution Methods
        
        /// <summary>
        /// Resolves external references within a scene.
        /// </summary>
        private void ResolveRefObjects(Scene scene, bool firstPass)
        {
            foreach (TargetObjectDef node in scene.Walk(Scene.WalkMode.DepthFirst))
            {
                if (node.IsXRef() || node.IsRefObject())
                {
                    // Attempt to resolve all tcXref objects within the scene.
                    if (String.IsNullOrWhiteSpace(node.RefName))
                    {
                        Log.WarningCtx(node.Name,
                            "[art] External reference object '{0}' ('{1}') does not have a source object name.  This cannot be resolved.", 
                            node.Name, Path.GetFileNameWithoutExtension(scene.Filename));
                        continue;
                    }

                    ResolveReference(firstPass, node);
                }
            }
        }

        private void ResolveReference(bool firstPass, TargetObjectDef obj)
        {
            String filename = (obj.RefFile != null ? Path.GetFullPath(obj.RefFile) : String.Empty);
            String sceneName = Path.GetFileNameWithoutExtension(filename).ToLower();
            String objName = obj.RefName.ToLower();
            // A reference with no file is found by name across all loaded scenes, and its RefFile
            // is then filled in from where it was found.
            bool manualLoad = String.IsNullOrEmpty(filename);

            // Search first in the named scene, then fall back to every loaded scene.
            Pair<String, TargetObjectDef> targetRef = this.Find(objName, sceneName);
            if (String.IsNullOrEmpty(targetRef.First) || (null == targetRef.Second))
            {
                targetRef = this.Find(objName, null);
                manualLoad = true;
            }
            else if (!String.IsNullOrEmpty(targetRef.First) && (targetRef.First == sceneName))
            {
                manualLoad = true;
            }

            if ((String.Empty == targetRef.First) || (null == targetRef.Second))
            {
                if (firstPass == true)
                {
                    m_failedRefs.Enqueue(obj);
                    return;
                }

                // Failed to find ref file of material.
                Log.WarningCtx(obj.Name,
                    "[art] External reference object '{0}' ('{1}') does not resolve (referenced from '{2}').",
                    obj.Name, obj.RefName, Path.GetFileNameWithoutExtension(obj.RefFile));
                return;
            }

            if (manualLoad == true)
            {
                // Rewrites RefFile to the export file name of the scene the target was actually
                // found in.
                obj.RefFile = targetRef.Second.MyScene.ExportFilename;
            }
            obj.RefObject = targetRef.Second;

            // Resolve all child tcRefObjects; e.g. lights, spawn points.
            foreach (TargetObjectDef child in obj.Children)
            {
                // Light and spawn point instances under the reference point to the matching child
                // of the target by GUID.
                if (child.IsLightInstance() || child.IsSpawnPointInstance())
                {
                    String refHandle = child.GetParameter("refHandle", String.Empty);
                    if (String.Empty == refHandle)
                    {
                        Log.ErrorCtx(child.Name, "Instance Object {0} has an invalid reference handle string.", child.Name);
                        continue;
                    }

                    // A non-empty handle that is not in GUID format throws FormatException here,
                    // stopping the rest of the resolution.
                    Guid id = new Guid(refHandle);
                    child.RefObject = this.GetChildWithMatchingGuid(obj.RefObject, id);
                }
            }
        }

        private TargetObjectDef GetChildWithMatchingGuid(TargetObjectDef root, Guid id)
        {
            // The search is depth first and returns the first match; when a node has a skeleton
            // root, its children are searched in place of the node's own.
            if (id.Equals(root.AttributeGuid))
                return root;

            if (null != root.SkeletonRoot)
                root = root.SkeletonRoot;

            foreach (TargetObjectDef child in root.Children)
            {
                TargetObjectDef match = this.GetChildWithMatchingGuid(child, id);
                if (null != match)
                    return match;
            }
            return null;
        }
        #endregion // Private Resolution Methods
    } // LORVIVIO.SceneXml.SceneCollection
} // LORVIVIO.SceneXml namespace
