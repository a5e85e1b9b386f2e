/*
 * List contract that exposes System.Drawing Color items as a read-only list, alongside
 * IListData.Count.
 */
using System.Collections.Generic;
using System.Drawing;

namespace LORVIVIO.TechArt.Data.Generic
{
    public interface IColorListData : 
        IListData
    {
        IReadOnlyList<Color> Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
