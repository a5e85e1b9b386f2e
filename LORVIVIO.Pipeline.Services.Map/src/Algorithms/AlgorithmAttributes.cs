using System;

namespace LORVIVIO.Pipeline.Services.Map.AssetCombine.Algorithms
{
    /// <summary>
    /// Marks an asset combine algorithm that is not loaded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal class DisableAlgorithm : Attribute
    {
    }

    /// <summary>
    /// Marks an asset combine algorithm that is loaded only as a fallback.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal class FallbackAlgorithm : Attribute
    {
    }
}
