// Stand-in for the native configParser model data: a typed value (boolean, integer, double or string, or empty)
// with child values.
using System;
using System.Collections.Generic;

// Each native struct's slot (m_Object) is written through pointers by NativeHandle, never by assignment.
#pragma warning disable 0649

namespace configParser
{
    public struct ConfigModelData
    {
        public enum etDataType
        {
            Empty,
            Boolean,
            Integer,
            Double,
            String
        }

        internal IntPtr m_Object;
    }

    internal sealed class ModelDataValue
    {
        public ConfigModelData.etDataType Type;
        public object Value;
        public readonly List<ModelDataValue> Children = new List<ModelDataValue>();

        public ModelDataValue Copy()
        {
            ModelDataValue copy = new ModelDataValue { Type = Type, Value = Value };
            foreach (ModelDataValue child in Children)
                copy.Children.Add(child.Copy());
            return copy;
        }
    }
}
