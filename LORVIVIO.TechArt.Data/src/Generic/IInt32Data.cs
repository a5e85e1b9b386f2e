/*
 * Getter-only IData contract for an object that holds a single int Value.
 */
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{

    public interface IInt32Data :
        IData
    {
        int Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
