/*
 * Contract for one event-search criterion tested against one input cell of a grid.
 */
using LORVIVIO.Metadata.Data;

namespace LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner.EventSearches
{
    public interface IEventSearch
    {
        bool RunSearch(StructureTunable eventSearch, InputCell inputCell, ref Grid grid);
    } // IEventSearch
}
