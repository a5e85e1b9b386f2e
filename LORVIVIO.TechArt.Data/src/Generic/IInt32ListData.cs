/*
 * List contract that exposes int items as a read-only list, alongside IListData.Count.
 */
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Data.Generic
{
    public interface IInt32ListData : 
        IListData
    {
        IReadOnlyList<int> Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
