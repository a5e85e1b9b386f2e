using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.SceneXml;

namespace LORVIVIO.MaxUtils
{
    /// <summary>
    /// Inter-container LOD helper class.
    /// </summary>
    public class InterContainerLODHelper
    {
        #region Member Data
        private ConfigGameView configGameView_;
        private Dictionary<String, Scene> cachedScenes_;
        #endregion // Member Data

        #region Constructor(s)
        public InterContainerLODHelper()
        {
        }
        #endregion // Constructor(s)

        #region Initialisation
        /// <summary>
        /// Must be called before use; the scene cache lasts until Shutdown.
        /// </summary>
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
        /// Calculate the maximum child LOD distance for the imposter 
        /// container (with name 'nodeName').  The container this 
        /// imposter is for is named 'containerName'; which is used
        /// to find the correct parent content-node and then the
        /// exported scene XML for that container.
        /// </summary>
        /// <param name="containerName">name of the container the imposter is for</param>
        /// <returns>computed maximum child LOD distance (0 for failure)</returns>
        public float GetMaxChildLODDistance(String containerName, String nodeName)
        {
            // Looks up the container's map node; its parent group holds the imposter map nodes.
            ContentNode containerNode = this.configGameView_.Content.Root.FindFirst(containerName, "map");
            if (null == containerNode)
                return (0.0f);

            if ((null == containerNode.Parent) || (!(containerNode.Parent is ContentNodeGroup)))
                return (0.0f); // Root node has no parent.

            ContentNodeGroup groupNode = (ContentNodeGroup)(containerNode.Parent);
            // Find all exported imposter map nodes.
            var impostorNodes = from node in groupNode.Children.OfType<ContentNodeMap>()
                                where ((ContentNodeMap.MapSubType.Imposter == node.MapType) ||
                                       (ContentNodeMap.MapSubType.ImposterProcessing == node.MapType))
                                select node;

            float maxChildLODDistance = 0.0f;
            foreach (ContentNodeMap imposterNode in impostorNodes)
            {
                // We assume imposter containers export to zip files.
                if (imposterNode.Outputs.Count() == 1 && imposterNode.Outputs[0] is ContentNodeMapZip)
                {
                    ContentNodeMapZip zip = (ContentNodeMapZip)imposterNode.Outputs[0];
                    ContentNodeFile xmlFileNode = zip.Children.OfType<ContentNodeFile>()
                                                  .FirstOrDefault(fileNode => (fileNode.Extension == "xml"));
                    if (null != xmlFileNode)
                    {
                        String scenePathname = Path.Combine(zip.Path, xmlFileNode.Filename);
                        if (File.Exists(scenePathname))
                        {
                            // Scenes are cached by path and never reloaded, so later edits to the
                            // file are not seen before Shutdown.
                            if (!this.cachedScenes_.ContainsKey(scenePathname))
                                this.cachedScenes_.Add(scenePathname, new Scene(scenePathname, imposterNode,
                                    LoadOptions.All, false));

                            Scene scene = this.cachedScenes_[scenePathname];
                            foreach (TargetObjectDef obj in scene.Walk(Scene.WalkMode.BreadthFirst))
                            {
                                // Only objects whose LOD parent is a container LOD reference named
                                // nodeName (case ignored) count.
                                if (obj.IsObject() && null != obj.LOD && null != obj.LOD.Parent &&
                                    obj.LOD.Parent.IsContainerLODRefObject() && 
                                    String.Compare(obj.LOD.Parent.RefName, nodeName, true) == 0)
                                {
                                    // Current parent LOD link is to our imposter node.
                                    float childLODDistance = obj.GetAttribute<float>(
                                        AttrNames.OBJ_LOD_DISTANCE, AttrDefaults.OBJ_LOD_DISTANCE);
                                    if (childLODDistance > maxChildLODDistance)
                                        maxChildLODDistance = childLODDistance;
                                }
                            }
                            
                        }
                    }
                }
            }

            return (maxChildLODDistance);
        }
        #endregion // Public Methods
    }

} // LORVIVIO.MaxUtils namespace
