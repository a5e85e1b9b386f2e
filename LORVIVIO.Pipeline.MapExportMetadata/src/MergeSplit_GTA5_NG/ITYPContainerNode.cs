/*
 * Pairs an ITYP container with the path it is written to. Both are set once by the constructor and
 * cannot be changed from outside, so a node's output file is fixed when the builder creates it.
 */
using System;

using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections;

namespace LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5_NG
{
    internal class ITYPContainerNode
    {
        #region Constructor(s)
        internal ITYPContainerNode(ITYPContainer container, String pathname)
        {
            this.Container = container;
            this.Pathname = pathname;
        }
        #endregion // Constructor(s)
        #region Properties
        /// <summary>
        /// ITYP container.
        /// </summary>
        internal ITYPContainer Container
        {
            get;
            private set;
        }

        /// <summary>
        /// Absolute pathname to output ITYP file.
        /// </summary>
        internal String Pathname
        {
            get;
            private set;
        }
        #endregion // Properties
    }
} // LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5_NG namespace
