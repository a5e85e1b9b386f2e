using System;
using System.Collections.Generic;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// A node of the content tree (file, directory, asset, archive entry).
    /// </summary>
    public interface IContentNode : IHasParameters
    {
        /// <summary>
        /// Node name.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Content tree this node is part of.
        /// </summary>
        IContentTree Owner { get; }

        /// <summary>
        /// Node unique identifier.
        /// </summary>
        Guid ID { get; }

        /// <summary>
        /// Node parameters.
        /// </summary>
        IDictionary<String, Object> Parameters { get; }

        /// <summary>
        /// Copy the parameters of another node onto this node (its values win).
        /// </summary>
        void CopyParametersFrom(IContentNode fromNode);
    } // IContentNode interface

} // LORVIVIO.Pipeline.Core namespace
