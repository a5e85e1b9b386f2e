using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Content.Algorithm
{
    /// <summary>
    /// Process queries over a content tree. Every query is a deferred PLINQ expression, so the
    /// results come unordered and are recomputed on each enumeration.
    /// </summary>
    public static class Search
    {
        #region Search Method Extensions
        /// <summary>
        /// Find all processes in a content tree with a specific input node.
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public static IEnumerable<IProcess> FindProcessesWithInput(
            this IContentTree tree, IContentNode node)
        {
            // Contains on the inputs uses the collection's equality for nodes, so a node with the
            // same Name and Owner can match even when it is a different instance.
            return (tree.Processes.AsParallel().Where(p => p.Inputs.Contains(node)));
        }

        /// <summary>
        /// Find all processes in a content tree with a specific input node
        /// and specific content tree processor class name.
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="node"></param>
        /// <param name="processorClassName"></param>
        /// <returns></returns>
        public static IEnumerable<IProcess> FindProcessesWithInput(this IContentTree tree,
            IContentNode node, String processorClassName)
        {
            if (String.IsNullOrEmpty(processorClassName))
            {
                // An empty or null name is rejected up front. Otherwise Equals would silently
                // match nothing.
                throw new ArgumentException("processorClassName cannot be null or empty!",
                    "processorClassName");
            }
            return (tree.Processes.AsParallel().Where(p => p.ProcessorClassName.Equals(
                processorClassName) && p.Inputs.Contains(node)));
        }

        /// <summary>
        /// Find all processes in a content tree with a specific output node.
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public static IEnumerable<IProcess> FindProcessesWithOutput(
            this IContentTree tree, IContentNode node)
        {
            return (tree.Processes.AsParallel().Where(p => p.Outputs.Contains(node)));
        }

        /// <summary>
        /// Find all processes in a content tree with a specific output node
        /// and specific content tree processor class name.
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="node"></param>
        /// <param name="processorClassName"></param>
        /// <returns></returns>
        public static IEnumerable<IProcess> FindProcessesWithOutput(this IContentTree tree,
            IContentNode node, String processorClassName)
        {
            if (String.IsNullOrEmpty(processorClassName))
            {
                throw new ArgumentException("processorClassName cannot be null or empty!",
                    "processorClassName");
            }
            return (tree.Processes.AsParallel().Where(p => p.ProcessorClassName.Equals(
                processorClassName) && p.Outputs.Contains(node)));
        }

        /// <summary>
        /// Find all processes in a content tree with a specific node.
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public static IEnumerable<IProcess> FindProcessesWithNode(
            this IContentTree tree, IContentNode node)
        {
            IEnumerable<IProcess> asInput = FindProcessesWithInput(tree, node);
            IEnumerable<IProcess> asOutput = FindProcessesWithOutput(tree, node);
            // A process that has the node as both an input and an output appears twice in the
            // result.
            return (asInput.Concat(asOutput));
        }

        /// <summary>
        /// Find all processes in a content tree with a specific processor name.
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="processorName"></param>
        /// <returns></returns>
        public static IEnumerable<IProcess> FindProcessesOfType(
            this IContentTree tree, String processorName)
        {
            // With == a null name matches processes whose ProcessorClassName is null, unlike the
            // overloads above, which reject a null name.
            return (tree.Processes.AsParallel().
                Where(p => (p.ProcessorClassName == processorName)));
        }
        #endregion // Search Methods
    }
}
