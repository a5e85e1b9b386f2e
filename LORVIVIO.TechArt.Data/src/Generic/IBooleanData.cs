/*
 * Getter-only IData contract for an object that holds a single bool Value.
 */
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{

    public interface IBooleanData :
        IData
    {
        bool Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
