/*
 * Static holder that lets Parallel.For call Generate with only an index. The caller sets DataIn,
 * SerialisationOptions and DataOut beforehand, and each index reads and writes only its own slot.
 */
using LORVIVIO.Pipeline.BoundsProcessor.OrphanedData;
using LORVIVIO.Bounds;

namespace LORVIVIO.Pipeline.BoundsProcessor
{
    /// <summary>
    /// Used in the map section bounds processor for parallelising composite generation
    /// </summary>
    internal static class ParallelCompositeGenerator
    {
        internal static PrimitiveCollection[] DataIn;

        internal static Composite[] DataOut;

        internal static IndexedBounds.SerialisationOptions SerialisationOptions;

        internal static void Generate(int index)
        {
            // High-detail blocks get the high-detail BVH size limit; all others get the standard
            // one.
            if (DataIn[index].IsHighDetail)
            {
                DataOut[index] = 
                    DataIn[index].ToComposite(
                        SerialisationOptions,
                        Config.TheConfig.Options.MaxHighDetailMapBVHDataSize);
            }
            else
            {
                DataOut[index] =
                    DataIn[index].ToComposite(
                        SerialisationOptions,
                        Config.TheConfig.Options.MaxStandardMapBVHDataSize);
            }
        }
    }
}
