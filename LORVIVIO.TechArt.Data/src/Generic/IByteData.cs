/*
 * Getter-only IData contract for an object that holds a single byte Value.
 */
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{

    public interface IByteData :
        IData
    {
        byte Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
