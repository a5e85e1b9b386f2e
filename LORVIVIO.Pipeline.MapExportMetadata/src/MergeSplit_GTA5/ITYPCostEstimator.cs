/*
 * Estimates an ITYP container's cost as a flat charge per archetype plus a flat charge per counted
 * extension. ITYPContainerBuilder compares this estimate with a limit to decide when to close a
 * container.
 */
using System;
using System.Linq;
using LORVIVIO.SceneXml.MapExport.Project.GTA5.Collections;
using LORVIVIO.SceneXml.MapExport.Framework.Collections;
using LORVIVIO.SceneXml.MapExport;

namespace LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5
{
internal static class ITYPCostEstimator
{
    #region Constants

    private static readonly double archetypeItemCost_ = 214.0;
    private static readonly double archetypeExtensionItemCost_ = 160.0;

    #endregion Constants
    
    #region Controller Methods

    /// <summary>
    /// Extensions for which Is2dfxLightEffect() returns true are not counted. Example: 3 archetypes
    /// carrying 4 extensions, one of them a light effect, give 3*214 + 3*160 = 1122. An empty
    /// container costs 0.
    /// </summary>
    internal static double EstimateContainerContentCost(ITYPContainer container)
    {
        int numArchetypes = container.Archetypes.Length;
        Extension[] extensions = container.Archetypes.SelectMany(archetype => archetype.Extensions).ToArray();
        int numExtensions = extensions.Count(extension => (!extension.Object.Is2dfxLightEffect()));

        double archetypeCost = (numArchetypes * archetypeItemCost_);
        double archetypeExtensionItemCost = (numExtensions * archetypeExtensionItemCost_);
        return (archetypeCost + archetypeExtensionItemCost);
    }

    #endregion Controller Methods
}

} // LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5 namespace
