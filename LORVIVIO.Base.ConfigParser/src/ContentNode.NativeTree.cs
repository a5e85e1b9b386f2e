/*
 * Builds and maintains the managed tree that mirrors a native content node tree. Create picks the
 * managed wrapper class from the node's lower-cased XML source type, and the group constructor
 * calls CreateChildNodes, so a whole subtree is wrapped recursively from one node down. Once the
 * tree exists, ResolveInputNodes links dependencies by finding, through FindByPtr, the managed
 * node for each native input pointer, adding links on both ends. The remove methods change the
 * native node first, then the managed list, then raise the model's changed event.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.Base.ConfigParser
{
    public partial class ContentNode
    {
        #region Public Functions

        /// <summary>
        /// Resolve this node's input dependencies from the native node: each input is added to Inputs, and this
        /// node to the input's Outputs.
        /// </summary>
        public virtual unsafe void ResolveInputNodes()
        {
            // Must run after the model tree is built: inputs are looked up from m_Model.Root, and
            // a native input with no managed node is skipped rather than created.
            int count = Module1.ContentNode_GetInputCount(m_pNode);
            for (int index = 0; index < count; ++index)
            {
                ContentNode input = FindByPtr(m_Model.Root, Module1.ContentNode_GetInput(m_pNode, index));
                if (null == input)
                    continue;
                // The index checks make the call repeatable with no duplicate links; for example,
                // if A already lists B as input, only B's outputs gain A, and only if missing.
                if (-1 == InputIndexOf(input))
                    m_aInputs.Add(input);
                if (-1 == input.OutputIndexOf(this))
                    input.m_aOutputs.Add(this);
            }
        }

        /// <summary>
        /// Remove input node dependency at index.
        /// </summary>
        public unsafe void RemoveInputAt(int index)
        {
            // The managed node at index is read before the native call, so an invalid index fails
            // before native state changes.
            Module1.ContentNode_RemoveInput(m_pNode, m_aInputs[index].m_pNode);
            m_aInputs.RemoveAt(index);
            m_Model.RaiseChangedEvent();
        }

        /// <summary>
        /// Remove output node at index.
        /// </summary>
        public unsafe void RemoveOutputAt(int index)
        {
            Module1.ContentNode_RemoveOutput(m_pNode, m_aOutputs[index].m_pNode);
            m_aOutputs.RemoveAt(index);
            m_Model.RaiseChangedEvent();
        }
        #endregion

        #region Internal Functions

        /// <summary>
        /// Construct the managed node for a native node, by its XML source type.
        /// </summary>
        internal static unsafe ContentNode Create(configParser.ContentNode* pNode, ContentNode parent, ContentModel model)
        {
            // Lower-casing with the invariant culture makes matching case-insensitive; for example
            // "MapZip" selects the "mapzip" case.
            string type = new string(Module1.ContentNode_GetXmlSourceType(pNode)).ToLowerInvariant();
            // Cast once up front; only the file-based cases below pass it on.
            configParser.ContentNodeFile* pFile = (configParser.ContentNodeFile*)pNode;
            switch (type)
            {
                // Both "group" and "directory" become group nodes, whose constructor wraps their
                // children in turn.
                case "group":
                case "directory":
                    return new ContentNodeGroup((configParser.ContentNodeGroup*)pNode, parent, model);
                case "level":
                    return new ContentNodeLevel((configParser.ContentNodeLevel*)pNode, parent, model);
                case "levelimage":
                    return new ContentNodeLevelImage((configParser.ContentNodeLevelImage*)pNode, parent, model);
                case "templatefileeach":
                    return new ContentNodeTemplateFileEach((configParser.ContentNodeTemplateFileEach*)pNode, parent, model);
                case "map":
                    return new ContentNodeMap((configParser.ContentNodeMap*)pNode, parent, model);
                case "file":
                    return new ContentNodeFile(pFile, parent, model);
                case "target":
                    return new ContentNodeTarget(pFile, parent, model);
                case "rpf":
                    return new ContentNodeRpf(pFile, parent, model);
                case "maprpf":
                    return new ContentNodeMapRpf(pFile, parent, model);
                case "vehiclesrpf":
                    return new ContentNodeVehiclesRpf(pFile, parent, model);
                case "zip":
                    return new ContentNodeZip(pFile, parent, model);
                case "mapzip":
                    return new ContentNodeMapZip(pFile, parent, model);
                case "processedmapzip":
                    return new ContentNodeMapProcessedZip(pFile, parent, model);
                case "mapcombinezip":
                    return new ContentNodeMapCombineZip(pFile, parent, model);
                case "vehicleszip":
                    return new ContentNodeVehiclesZip(pFile, parent, model);
                // Any unlisted type still gets a wrapper, so no native node is left out of the
                // tree.
                default:
                    return new ContentNodeUnknown(pNode, parent, model);
            }
        }

        /// <summary>
        /// Construct managed nodes for the native node's children, with this node as their parent.
        /// </summary>
        internal unsafe List<ContentNode> CreateChildNodes()
        {
            List<ContentNode> children = new List<ContentNode>();
            // Each child gets this node as parent; groups among them build their own children, so
            // the native tree is wrapped depth-first.
            int count = Module1.ContentNode_GetChildCount(m_pNode);
            for (int index = 0; index < count; ++index)
                children.Add(Create(Module1.ContentNode_GetChild(m_pNode, index), this, m_Model));
            return children;
        }

        /// <summary>
        /// Find the managed node wrapping a native node, searching root and its groups' children; else null.
        /// </summary>
        private static unsafe ContentNode FindByPtr(ContentNode root, configParser.ContentNode* pNode)
        {
            // A null root yields null, and a match is by native pointer identity; only groups are
            // searched further, since only they hold children here.
            if (null == root || root.m_pNode == pNode)
                return root;
            ContentNodeGroup group = root as ContentNodeGroup;
            if (null == group)
                return null;
            // Depth-first, returning the first match, so the rest of the tree is not searched once
            // found.
            foreach (ContentNode child in group.Children)
            {
                ContentNode found = FindByPtr(child, pNode);
                if (null != found)
                    return found;
            }
            return null;
        }
        #endregion
    }
}
