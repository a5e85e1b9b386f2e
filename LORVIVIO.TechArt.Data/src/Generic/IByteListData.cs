/*
 * List contract that exposes byte items as a read-only list, alongside IListData.Count.
 */
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Data.Generic
{
    public interface IByteListData : 
        IListData
    {
        IReadOnlyList<byte> Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
