/*
 * Getter-only IData contract for an object that holds one System.Drawing Color.
 */
using System.Drawing;

namespace LORVIVIO.TechArt.Data.Generic
{

    public interface IColorData :
        IData
    {
        Color Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
