/*
 * List contract that exposes bool items as a read-only list, alongside IListData.Count.
 */
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Data.Generic
{
    public interface IBooleanListData : 
        IListData
    {
        IReadOnlyList<bool> Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
