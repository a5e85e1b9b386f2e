using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml.MapExport.Occlusion
{
    /// <summary>
    /// Occluders of an occlusion scene. Occlusion objects are first recorded as placeholders;
    /// TranslatePlaceholders turns them into box and mesh models, and Split groups the models
    /// into nodes small enough for one map data file each. Occluders in an IPL group go into a
    /// node of their own per group.
    /// </summary>
    public class Container
    {
        #region Properties
        /// <summary>Streaming extents set by a streaming extents override box; null when none.</summary>
        public BoundingBox3f StreamingExtentsOverride { get; set; }

        /// <summary>Whether any occluder has been recorded.</summary>
        public bool HasData
        {
            get { return (m_BoxPlaceholders.Count > 0 || m_MeshPlaceholders.Count > 0 || m_Models.Count > 0); }
        }

        /// <summary>Summed data size of the translated models outside IPL groups.</summary>
        public int DataSize
        {
            get { return (m_Models.Sum(m => m.DataSize)); }
        }
        #endregion // Properties

        #region Member Data
        private readonly List<TargetObjectDef> m_BoxPlaceholders = new List<TargetObjectDef>();
        private readonly List<TargetObjectDef> m_MeshPlaceholders = new List<TargetObjectDef>();
        private readonly List<Model> m_Models = new List<Model>();
        private readonly Dictionary<String, List<Model>> m_GroupModels = new Dictionary<String, List<Model>>();
        #endregion // Member Data

        #region Controller Methods
        public void AddBoxPlaceholder(TargetObjectDef obj)
        {
            m_BoxPlaceholders.Add(obj);
        }

        public void AddMeshPlaceholder(TargetObjectDef obj)
        {
            m_MeshPlaceholders.Add(obj);
        }

        /// <summary>
        /// Turns the placeholders into models, by IPL group; placeholders are consumed.
        /// </summary>
        public void TranslatePlaceholders(Scene[] scenes)
        {
            foreach (TargetObjectDef obj in m_BoxPlaceholders)
                AddModel(new Box(obj));
            foreach (TargetObjectDef obj in m_MeshPlaceholders)
                AddModel(new Mesh(obj));
            m_BoxPlaceholders.Clear();
            m_MeshPlaceholders.Clear();
        }

        /// <summary>
        /// Leaf nodes of the models outside IPL groups, each at most maxNodeDataSize (unless a
        /// single model is larger).
        /// </summary>
        public Node[] Split(int maxNodeDataSize)
        {
            if (0 == m_Models.Count)
                return (new Node[0]);
            Node root = new Node(m_Models);
            root.Split(maxNodeDataSize);
            return (root.GetLeafNodesRecursive());
        }

        /// <summary>
        /// One node per IPL group, named after the group with an "_occl" suffix.
        /// </summary>
        public IEnumerable<Tuple<String, Node>> GetIMAPGroupNodes()
        {
            foreach (KeyValuePair<String, List<Model>> group in m_GroupModels)
                yield return (Tuple.Create(group.Key + "_occl", new Node(group.Value)));
        }
        #endregion // Controller Methods

        #region Private Methods
        private void AddModel(Model model)
        {
            String group = model.Object.GetAttribute(AttrNames.OBJ_IPL_GROUP, AttrDefaults.OBJ_IPL_GROUP);
            if (String.IsNullOrEmpty(group) || "undefined" == group.ToLower())
            {
                m_Models.Add(model);
                return;
            }
            group = group.ToLower();
            if (!m_GroupModels.ContainsKey(group))
                m_GroupModels.Add(group, new List<Model>());
            m_GroupModels[group].Add(model);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.SceneXml.MapExport.Occlusion namespace
