/*
 * Read-only view over a Vector4ListData. The constructor locks the wrapped object, Value returns
 * that object's interface view of its list, and ToEditable hands back a separate deep copy.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Math;

namespace LORVIVIO.TechArt.Data.Generic
{
    public class ReadOnlyVector4ListData :
        ReadOnlyListData,
        IVector4ListData
    {
        Vector4ListData Vector4ListData { get; }
        public ReadOnlyVector4ListData(Vector4ListData vector4ListData)
            : base(vector4ListData)
        {
            vector4ListData.Lock();
            Vector4ListData = vector4ListData;
        }
        
        public IReadOnlyList<Vector4> Value
        {
            get { return ((IVector4ListData)Vector4ListData).Value; }
        }


        public override Int32 Count
        {
            // Count is read from the interface view of the list that was locked at construction.
            get { return Value.Count; }
        }


        public Vector4ListData ToEditable()
        {
            return Vector4ListData.DeepCopy();
        }
    }
} // LORVIVIO.TechArt.Data.Generic
