using System;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using System.Collections.Generic;
using LORVIVIO.SceneXml.MapExport.AssetCombine;
using AssetCombineDocument = LORVIVIO.SceneXml.MapExport.AssetCombine.AssetFile;

namespace LORVIVIO.Pipeline.Services.Map.AssetCombine.Algorithms
{
    /// <summary>
    /// AssetCombine algorithm interface.  This fills the given map asset
    /// collection from the area inputs.
    /// </summary>
    internal interface IAssetCombineAlgorithm
    {
        /// <summary>
        /// Fills the collection passed by ref; the returned bool is ignored by the only shown
        /// caller.
        /// </summary>
        bool ProcessArea(IBranch branch, IUniversalLog log, ref MapAssetCollection map, IEnumerable<AssetCombineInput> inputs);
    }

    /// <summary>
    /// Newer algorithm contract that returns a document instead of filling a collection; exactly
    /// one implementation may be active.
    /// </summary>
    internal interface IAssetCombineAlgorithm2
    {
        /// <summary>
        /// Run algorithm across a given set of area data.
        /// </summary>
        /// <param name="log">Pipeline log.</param>
        /// <param name="branch">Pipeline branch object.</param>
        /// <param name="mapName">Map/Area/ITYP/IMAP name.</param>
        /// <param name="inputs">Enumerable of scene file inputs.</param>
        /// <param name="document">Output AssetCombineDocument instance (if successful).</param>
        /// <returns>True on success; false otherwise.</returns>
        bool ProcessArea(IUniversalLog log, IBranch branch, String mapName, IEnumerable<AssetCombineInput> inputs, out AssetCombineDocument document);
    }
}
