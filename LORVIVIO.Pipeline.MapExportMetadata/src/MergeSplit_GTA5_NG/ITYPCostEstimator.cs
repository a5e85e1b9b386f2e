/*
 * Gives a rough size score for an ITYP container: a fixed cost per archetype plus a fixed cost per
 * archetype extension that is not a 2dfx light effect. The controller compares these scores with
 * its merge and split limits.
 */
using System;
using System.Linq;

using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections;

namespace LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5_NG
{
    internal static class ITYPCostEstimator
    {
        #region Constants
        private static readonly double archetypeItemCost_ = 214.0;

        private static readonly double archetypeExtensionItemCost_ = 160.0;
        #endregion // Constants

        #region Static Controller Methods
        internal static double EstimateContainerContentCost(ITYPContainer container)
        {
            Int32 archetypeCount = container.Archetypes.Length;
            Extension[] extensions = container.Archetypes.SelectMany(archetype => archetype.Extensions).ToArray();
            Int32 archetypeExtensionCount = extensions.Count(extension => (false == extension.Object.Is2dfxLightEffect()));
            // Example: two archetypes, one with three extensions of which one is a light effect,
            // score 2 × 214 + 2 × 160 = 748; an empty container scores 0.
            Double archetypeItemCostTotal = (archetypeCount * archetypeItemCost_);
            Double archetypeExtensionItemCostTotal = (archetypeExtensionCount * archetypeExtensionItemCost_);
            return (archetypeItemCostTotal + archetypeExtensionItemCostTotal);
        }
        #endregion // Static Controller Methods
    }
} // LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5_NG namespace
