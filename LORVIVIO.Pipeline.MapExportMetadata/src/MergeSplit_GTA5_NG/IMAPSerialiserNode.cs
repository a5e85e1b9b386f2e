/*
 * Holds an IMAP serialiser together with the path it is written to. Renames, bounds and manifest
 * writes pass straight to the serialiser. Serialise logs and writes it to the stored path, so
 * replacements made after that call do not reach the written file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG;

namespace LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5_NG
{
    /// <summary>
    /// Pairs an IMAP serialiser with the path it will be written to, so dependency renames can be
    /// applied before the file is serialised.
    /// </summary>
    internal class IMAPSerialiserNode
    {
        #region Members
        /// <summary>
        /// Both fields are set once by the constructor and never changed.
        /// </summary>
        private SceneSerialiserIMAP serialiser_;
        private string pathname_;
        #endregion

        #region Properties
        internal BoundingBox2f BoundsXY
        {
            // Read from the serialiser on each access, not cached.
            get { return serialiser_.BoundsXY; }
        }

        internal SceneSerialiserIMAP Serialiser
        {
            get { return serialiser_; }
        }
        #endregion

        #region Constructor(s)
        internal IMAPSerialiserNode(SceneSerialiserIMAP serialiser, string pathname)
        {
            serialiser_ = serialiser;
            pathname_ = pathname;
        }
        #endregion

        #region Controller Methods
        internal void ReplaceDependency(string sourceName, string targetName)
        {
            // A null or empty name on either side makes the call do nothing rather than pass
            // through.
            if (String.IsNullOrEmpty(sourceName) || String.IsNullOrEmpty(targetName))
                return;
            serialiser_.ReplaceDependency(sourceName, targetName);
        }

        internal void ReplaceStaticDependency(string sourceName, IEnumerable<string> targetNames)
        {
            // With no target names, no replacement is attempted.
            if (String.IsNullOrEmpty(sourceName) || !targetNames.Any())
                return;
            serialiser_.ReplaceStaticDependency(sourceName, targetNames);
        }

        internal void Serialise()
        {
            Log.Log__Message("Serialising IMAP to '{0}'", pathname_);
            serialiser_.Serialise(pathname_);
        }

        /// <summary>
        /// Writes into the caller's document; nothing is written to the node's own path here.
        /// </summary>
        internal void WriteManifestData(XDocument manifestAdditionsDocument, IEnumerable<SceneXml.MapExport.ManifestDependency> manifestDependencies)
        {
            serialiser_.WriteManifestData(manifestAdditionsDocument, manifestDependencies);
        }
        #endregion
    }

} // LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5_NG namespace
