/*
 * List contract that exposes Guid items as a read-only list, alongside IListData.Count.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Data.Generic
{

    public interface IGuidListData : 
        IListData
    {
        IReadOnlyList<Guid> Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
