/*
 * Getter-only IData contract for an object that holds a single float Value.
 */
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{

    public interface ISingleData :
        IData
    {
        float Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
