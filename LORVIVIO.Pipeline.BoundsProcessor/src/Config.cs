/*
 * Holds the process-wide processor configuration; IndexedBounds.Process reads MaxBVHDataSize from
 * it, so it must be set before Process runs.
 */
using LORVIVIO.Pipeline.Services.BoundsProcessor;

namespace LORVIVIO.Pipeline.BoundsProcessor
{
    internal class Config
    {
        internal static BoundsProcessorConfig TheConfig
        {
            get;
            set;
        }
    }
}
