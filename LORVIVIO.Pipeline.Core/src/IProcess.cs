using System;
using System.Collections.Generic;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// A process of the content tree: a processor turning input nodes into output nodes.
    /// </summary>
    public interface IProcess : IHasParameters
    {
        /// <summary>
        /// Full class name of the processor that builds this process.
        /// </summary>
        String ProcessorClassName { get; }

        /// <summary>
        /// Content tree that owns this process.
        /// </summary>
        IContentTree Owner { get; }

        /// <summary>
        /// Input nodes.
        /// </summary>
        IEnumerable<IContentNode> Inputs { get; }

        /// <summary>
        /// Output nodes.
        /// </summary>
        IEnumerable<IContentNode> Outputs { get; }

        /// <summary>
        /// Nodes the process also depends on, besides its inputs.
        /// </summary>
        IEnumerable<IContentNode> AdditionalDependentContent { get; }

        /// <summary>
        /// Process state.
        /// </summary>
        ProcessState State { get; set; }

        /// <summary>
        /// When the process rebuilds.
        /// </summary>
        RebuildType Rebuild { get; set; }

        /// <summary>
        /// Whether the process may build on a remote agent.
        /// </summary>
        AllowRemoteType AllowRemote { get; }

        /// <summary>
        /// Process parameters.
        /// </summary>
        IDictionary<String, Object> Parameters { get; }
    } // IProcess interface

} // LORVIVIO.Pipeline.Core namespace
