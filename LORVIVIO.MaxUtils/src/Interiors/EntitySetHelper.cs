/*
 * Turns an interior .max file path and a milo object name into the interior group names found
 * under that milo in the exported scene XML. The public method chains three lookups: it matches
 * the export map node by file name in the content tree, takes the scene XML path from that node's
 * zip output, and walks the loaded scene for the milo. Startup must run before any lookup, because
 * it creates the config view and the scene cache. Shutdown disposes the config view. Loaded scenes
 * stay cached by pathname until Shutdown, so each XML file is parsed at most once per Startup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.SceneXml;

namespace LORVIVIO.MaxUtils.Interiors
{
    public class EntitySetHelper
    {
        #region Member Data
        private ConfigGameView configGameView_;
        private Dictionary<String, Scene> cachedScenes_;
        #endregion // Member Data

        #region Constructor(s)
        public EntitySetHelper()
        {
        }
        #endregion // Constructor(s)

        #region Initialisation
        public void Startup()
        {
            this.configGameView_ = new ConfigGameView();
            this.cachedScenes_ = new Dictionary<String, Scene>();
        }

        public void Shutdown()
        {
            this.cachedScenes_ = null;
            this.configGameView_.Dispose();
            this.configGameView_ = null;
        }
        #endregion // Initialisation

        #region Public Methods
        /// <summary>
        /// Returns an empty array, not null, when no map node, zip output or XML file is found, or
        /// when the scene has no matching milo.
        /// </summary>
        public String[] GetInteriorEntitySetNames(String interiorMaxFilePathname, String miloObjectName)
        {
            // Given the input .max file we need to find the associated export
            // map node, the exported interior XML file and obtain all IG names
            // in the milo definition node.

            ContentNodeMap matchingMapNode = null;
            if (!GetMapNodeFromMaxFilePathname(interiorMaxFilePathname, out matchingMapNode))
                return (new String[] { });

            String sceneXmlPathname = null;
            if (!GetSceneXmlPathnameFromMapNode(matchingMapNode, out sceneXmlPathname))
                return (new String[] { });

            // A cached scene is reused as it is, even if the file on disk changed after it was
            // first loaded.
            if (!this.cachedScenes_.ContainsKey(sceneXmlPathname))
                this.cachedScenes_.Add(sceneXmlPathname, 
                    Scene.Load(sceneXmlPathname, LoadOptions.All, false));

            // Now enumerate through maps in scene matching our scene
            return (GetInteriorEntitySetNames(this.cachedScenes_[sceneXmlPathname], miloObjectName));
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Matches on the file name without folder or extension, ignoring case, and takes the first
        /// map node found. For example, C:\art\int_bank.max matches a map node named INT_BANK.
        /// </summary>
        private bool GetMapNodeFromMaxFilePathname(String maxFilePathname, out ContentNodeMap matchingMapNode)
        {
            // Get all export-map nodes in the root content tree; and find the
            // one that matches our input .max filepath.
            IEnumerable<ContentNodeMap> mapNodes =
                this.configGameView_.Content.Root.FindAll("map").OfType<ContentNodeMap>();
            foreach (ContentNodeMap mapNode in mapNodes)
            {
                String maxFilename = Path.GetFileNameWithoutExtension(maxFilePathname);
                if (String.Compare(maxFilename, mapNode.Name, true) == 0)
                {
                    matchingMapNode = mapNode;
                    return (true);
                }
            }

            matchingMapNode = null;
            return (false);
        }

        private bool GetSceneXmlPathnameFromMapNode(ContentNodeMap mapNode, out String sceneXmlPathname)
        {
            sceneXmlPathname = null;
            // Only the first zip output is used, and then only its first child file whose
            // extension is exactly "xml". The extension check is case-sensitive.
            ContentNodeMapZip zip = mapNode.Outputs.OfType<ContentNodeMapZip>().FirstOrDefault();
            if (null == zip)
                return (false);

            ContentNodeFile xmlFileNode = zip.Children.OfType<ContentNodeFile>().FirstOrDefault(
                fileNode => ("xml" == fileNode.Extension));
            if (null == xmlFileNode)
                return (false);

            sceneXmlPathname = Path.Combine(zip.Path, xmlFileNode.Filename);
            return (true);
        }

        private String[] GetInteriorEntitySetNames(Scene interiorScene, String miloObjectName)
        {
            // Replace removes every occurrence of the suffix, not only the trailing one. For
            // example, bank_milo_ becomes bank.
            if (miloObjectName.EndsWith("_milo_"))
                miloObjectName = miloObjectName.Replace("_milo_", "");

            List<String> entitySetNames = new List<String>();
            TargetObjectDef miloDef = null;
            // The depth-first walk stops at the first milo object whose name matches, ignoring
            // case.
            foreach (TargetObjectDef objectDef in 
                interiorScene.Walk(Scene.WalkMode.DepthFirst))
            {
                if (objectDef.IsMilo() && 
                    String.Compare(objectDef.Name, miloObjectName, true) == 0)
                {
                    miloDef = objectDef;
                    break;
                }
            }

            if (null != miloDef)
            {
                GetInteriorGroupNamesRecursive(miloDef, entitySetNames);
            }

            return (entitySetNames.ToArray());
        }

        /// <summary>
        /// Pre-order walk: a group's name is added before the names of its children. The milo
        /// itself counts if it is an interior group, and duplicate names are kept.
        /// </summary>
        private void GetInteriorGroupNamesRecursive(TargetObjectDef objectDef, List<String> entitySetNames)
        {
            if (objectDef.IsInteriorGroup())
            {
                String groupName = objectDef.GetParameter<String>(ParamNames.OBJECT_GROUP_NAME, ParamDefaults.OBJECT_GROUP_NAME);
                entitySetNames.Add(groupName);
            }

            foreach (TargetObjectDef childDef in objectDef.Children)
                GetInteriorGroupNamesRecursive(childDef, entitySetNames);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.MaxUtils.Interiors namespace
