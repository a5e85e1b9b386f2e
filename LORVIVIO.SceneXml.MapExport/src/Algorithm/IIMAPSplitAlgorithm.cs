using System.Collections.Generic;
using LORVIVIO.SceneXml.MapExport.Framework;
using LORVIVIO.SceneXml.MapExport.Framework.Collections;

namespace LORVIVIO.SceneXml.MapExport.Algorithm
{
    /// <summary>
    /// Container Node IMAP Split Algorithm interface
    /// </summary>
    public interface IIMAPSplitAlgorithm<ContainerClass>
        where ContainerClass : IMAPContainer, new()
    {
        /// <summary>
        /// Split a container into one or more containers
        /// The supplied containers should be added to the containers list output (don't just replace!)
        /// </summary>
        void Split(string prefix, ContainerClass container, out List<ContainerClass> containers, bool warnMissingCarGens, Entity.StreamModeType streamMode);
    }

    
} // LORVIVIO.SceneXml.MapExport.Algorithm namespace
