/*
 * Read-only view over a Vector3Data. The constructor locks the wrapped object, Value reads through
 * its interface, and ToEditable hands back a separate deep copy.
 */
using LORVIVIO.Math;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    public class ReadOnlyVector3Data :
        ReadOnlyData,
        IVector3Data
    {
        Vector3Data Vector3Data { get; }
        public ReadOnlyVector3Data(Vector3Data vector3Data)
            : base(vector3Data)
        {
            // This locks the caller's own object rather than a copy of it.
            vector3Data.Lock();
            Vector3Data = vector3Data;
        }
        
        public Vector3 Value
        {
            get { return ((IVector3Data)Vector3Data).Value; }
        }


        public Vector3Data ToEditable()
        {
            return Vector3Data.DeepCopy();
        }
    }
} // LORVIVIO.TechArt.Data.Generic
