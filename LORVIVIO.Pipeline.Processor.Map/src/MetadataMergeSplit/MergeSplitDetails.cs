/*
 * Holds the result of a metadata merge lookup: the merge node, its input scene XML nodes, the
 * processed scene XML nodes they reference, and the path of the MapExportAdditions file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Processor.Map.MetadataMergeSplit
{
    internal class MergeSplitDetails
    {
        #region Properties
        internal IContentNode MetadataMergeSplitNode
        {
            get;
            private set;
        }

        internal IContentNode[] InputSceneXmlNodes
        {
            get;
            private set;
        }

        internal IContentNode[] SceneXmlNodeDependencies
        {
            get;
            private set;
        }

        internal String MapExportAdditionsPathname
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// ToArray copies both sequences, so later changes to the caller's list or set do not
        /// affect the stored arrays.
        /// </summary>
        internal MergeSplitDetails(IContentNode metadataMergeSplitNode, IEnumerable<IContentNode> inputSceneXmlNodes, IEnumerable<IContentNode> sceneXmlNodeDependencies, String mapExportAdditionsPathname)
        {
            this.MetadataMergeSplitNode = metadataMergeSplitNode;
            this.InputSceneXmlNodes = inputSceneXmlNodes.ToArray();
            this.SceneXmlNodeDependencies = sceneXmlNodeDependencies.ToArray();
            this.MapExportAdditionsPathname = mapExportAdditionsPathname;
        }
        #endregion // Constructor(s)
    } // MergeSplitDetails
}
