using System;
using System.Collections.Generic;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// Collects the inputs, outputs and parameters of a process before it is made.
    /// </summary>
    public interface IProcessBuilder : IHasParameters
    {
        /// <summary>
        /// Processor class name of the process.
        /// </summary>
        String ProcessorClassName { get; }

        /// <summary>
        /// Content tree the process is made in.
        /// </summary>
        IContentTree Owner { get; }

        ICollection<IContentNode> Inputs { get; }
        ICollection<IContentNode> Outputs { get; }
        ICollection<IContentNode> AdditionalDependentContent { get; }
        IDictionary<String, Object> Parameters { get; }

        /// <summary>
        /// Make the process in the content tree.
        /// </summary>
        IProcess ToProcess();
    } // IProcessBuilder interface

} // LORVIVIO.Pipeline.Core namespace
