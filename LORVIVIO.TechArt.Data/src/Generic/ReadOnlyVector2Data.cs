/*
 * Read-only view over a Vector2Data. The constructor locks the wrapped object, Value reads through
 * its interface, and ToEditable hands back a separate deep copy.
 */
using LORVIVIO.Math;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    public class ReadOnlyVector2Data :
        ReadOnlyData,
        IVector2Data
    {
        Vector2Data Vector2Data { get; }
        public ReadOnlyVector2Data(Vector2Data vector2Data)
            : base(vector2Data)
        {
            // This locks the caller's own object rather than a copy of it.
            vector2Data.Lock();
            Vector2Data = vector2Data;
        }
        
        public Vector2 Value
        {
            get { return ((IVector2Data)Vector2Data).Value; }
        }


        public Vector2Data ToEditable()
        {
            return Vector2Data.DeepCopy();
        }
    }
} // LORVIVIO.TechArt.Data.Generic
