using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.SceneXml.MapExport.Framework
{
    /// <summary>
    /// SLOD2 lookups across containers: SLOD2 objects live in district LOD containers, their
    /// SLOD1 children in district map containers that point at them through container LOD
    /// reference objects.
    /// </summary>
    public partial class InterContainerLODManager
    {
        #region Public Methods
        /// <summary>
        /// SLOD1 objects, in the district map containers, whose LOD parent is a container LOD
        /// reference to the SLOD2 object.
        /// </summary>
        public TargetObjectDef[] GetSLOD2ObjectLODChildren(TargetObjectDef slod2ObjectDef)
        {
            List<TargetObjectDef> lodChildren = new List<TargetObjectDef>();
            foreach (Scene scene in LoadScenes(GetDistrictMapContainerSceneXmlNodes(Entity.Branch, slod2ObjectDef.MyScene.Filename)))
                GetSLOD2ObjectLODChildrenFromScene(slod2ObjectDef, scene, lodChildren);
            return (lodChildren.ToArray());
        }

        /// <summary>
        /// The SLOD2 object a container LOD reference object points at (by its RefName), from the
        /// district LOD containers; null when none is found.
        /// </summary>
        public TargetObjectDef GetSourceSLOD2ObjectDef(TargetObjectDef containerLODRefObjectDef)
        {
            String refName = containerLODRefObjectDef.RefName;
            if (String.IsNullOrEmpty(refName))
                return (null);
            foreach (Scene scene in LoadScenes(GetDistrictLODMapContainerSceneXmlNodes(Entity.Branch, containerLODRefObjectDef.MyScene.Filename)))
            {
                TargetObjectDef slod2 = GetObjectDefFromScene(refName, scene);
                if (null != slod2)
                    return (slod2);
            }
            return (null);
        }

        /// <summary>
        /// Index, in its map data's entity order, of the SLOD2 object that is the LOD parent of
        /// an SLOD1 object; -1 when it is not found.
        /// </summary>
        public int GetSLOD2ParentIndex(TargetObjectDef slod1ObjectDef)
        {
            if (null == slod1ObjectDef.LOD || null == slod1ObjectDef.LOD.Parent)
                return (-1);
            TargetObjectDef slod2 = GetSourceSLOD2ObjectDef(slod1ObjectDef.LOD.Parent);
            if (null == slod2)
                return (-1);
            String iplGroup = slod2.GetAttribute<String>(AttrNames.OBJ_IPL_GROUP, String.Empty);
            return (GetObjectIMAPIndexFromScene(slod2.Name, slod2.MyScene, iplGroup));
        }
        #endregion // Public Methods

        #region Private Methods
        private IEnumerable<Scene> LoadScenes(IEnumerable<IContentNode> sceneXmlNodes)
        {
            foreach (IContentNode node in sceneXmlNodes)
            {
                IFilesystemNode file = node as IFilesystemNode;
                if (null == file || !System.IO.File.Exists(file.AbsolutePath))
                    continue;
                Scene scene = this.sceneCollection_.LoadScene(file.AbsolutePath);
                if (null != scene)
                    yield return (scene);
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.SceneXml.MapExport.Framework namespace
