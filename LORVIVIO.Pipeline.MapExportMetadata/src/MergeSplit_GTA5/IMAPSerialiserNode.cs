/*
 * Wraps an IMAP scene serialiser together with the path it will be written to, so callers can
 * retarget the IMAP's ITYP dependencies and then write it out. Each call passes straight to the
 * wrapped serialiser. The guards here drop empty names before they reach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.SceneXml.MapExport.Project.GTA5;
using LORVIVIO.SceneXml.MapExport.Framework;
using LORVIVIO.Base.Math;
using LORVIVIO.SceneXml.MapExport;

namespace LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5
{
internal class IMAPSerialiserNode
{
    #region Members

    private SceneSerialiserIMAP serialiser_;
    private string pathname_;

    #endregion

    #region Properties

    internal BoundingBox2f BoundsXY
    {
        get { return serialiser_.BoundsXY; }
    }

    #endregion

    #region Constructor(s)

    public IMAPSerialiserNode(SceneSerialiserIMAP serialiser, string pathname)
    {
        serialiser_ = serialiser;
        pathname_ = pathname;
    }

    #endregion

    #region Controller Methods

    /// <summary>
    /// Skips the call when either name is null or empty, which leaves the IMAP's dependencies
    /// unchanged.
    /// </summary>
    public void ReplaceDependency(string sourceName, string targetName)
    {
        if (String.IsNullOrEmpty(sourceName) || String.IsNullOrEmpty(targetName))
        {
            return;
        }
        serialiser_.ReplaceDependency(sourceName, targetName);
    }

    /// <summary>
    /// Applies the same guard to the source name, and an empty target list also skips the call.
    /// targetNames must not be null, because Any() is called on it directly and would throw.
    /// </summary>
    public void ReplaceStaticDependency(string sourceName, IEnumerable<string> targetNames)
    {
        if (String.IsNullOrEmpty(sourceName) || !targetNames.Any())
        {
            return;
        }
        serialiser_.ReplaceStaticDependency(sourceName, targetNames);        
    }

    public void AddDependenciesForCoreGame(IDictionary<string, string> archetypeToITYPMap)
    {
        serialiser_.AddDependenciesForCoreGame(archetypeToITYPMap);
    }

    public void Serialise()
    {
        Log.Log__Message("Serialising IMAP to '{0}'", pathname_);
        serialiser_.Serialise(pathname_);
    }

    public void WriteManifestData(XDocument manifestAdditionsDocument)
    {
        serialiser_.WriteManifestData(manifestAdditionsDocument, null);        
    }

    #endregion
}

} // LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5 namespace
