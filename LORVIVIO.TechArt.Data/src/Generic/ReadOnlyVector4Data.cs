/*
 * Read-only view over a Vector4Data. The constructor locks the wrapped object, Value reads through
 * its interface, and ToEditable hands back a separate deep copy.
 */
using LORVIVIO.Math;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    public class ReadOnlyVector4Data :
        ReadOnlyData,
        IVector4Data
    {
        Vector4Data Vector4Data { get; }
        public ReadOnlyVector4Data(Vector4Data vector4Data)
            : base(vector4Data)
        {
            // This locks the caller's own object rather than a copy of it.
            vector4Data.Lock();
            Vector4Data = vector4Data;
        }
        
        public Vector4 Value
        {
            get { return ((IVector4Data)Vector4Data).Value; }
        }


        public Vector4Data ToEditable()
        {
            return Vector4Data.DeepCopy();
        }
    }
} // LORVIVIO.TechArt.Data.Generic
