using System;
using System.Collections.Generic;
using System.Xml.XPath;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;
using LORVIVIO.Model.Map;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport.Algorithm;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Algorithm
{
    /// <summary>
    /// Basic split algorithm; keeps a non-empty container as a single container.
    /// </summary>
    public class IMAPSplitNaive :
        IIMAPSplitAlgorithm<IMAPContainer>
    {
        #region Constants

        /// <summary>
        /// These limits are not read by Split, which never divides a container however many
        /// entities it holds.
        /// </summary>
        private const int MAXIMUM_ENTITIES_PER_FILE = 450;
        private const int MINIMUM_ENTITIES_PER_FILE = 50;

        #endregion // Constants

        #region Implementation of IIMAPSplitAlgorithm

        /// <summary>
        /// Split an IMAP container using this algorithm.
        /// </summary>
        public void Split(String prefix, IMAPContainer container,
            out List<IMAPContainer> containers,
            bool warnMissingCarGens, Entity.StreamModeType streamMode)
        {
            // The output list is always created, so callers get an empty list rather than null
            // when nothing is emitted.
            containers = new List<IMAPContainer>();
            // An empty input yields no containers at all, not one empty container.
            if (container.Entities.Count == 0)
                return; // Bail out early, no containers need splitting.

            // The input container itself is passed on, not a copy, so later changes to the result
            // also change the caller's container.
            containers.Add(container);
        }

        

        #endregion // Implementation of IIMAPSplitAlgorithm
    }

} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Algorithm namespace
