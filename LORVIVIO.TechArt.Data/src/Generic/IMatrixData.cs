/*
 * Getter-only IData contract for an object that holds a single Matrix Value.
 */
using LORVIVIO.Math;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    public interface IMatrixData :
        IData
    {
        Matrix Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
