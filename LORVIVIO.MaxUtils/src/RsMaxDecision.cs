/*
 * Serializable holder for an array of option values, an array of option labels, a chosen value and
 * a comment. GetObjectData writes these under fixed keys and the deserialization constructor reads
 * the same keys. A key renamed on only one side makes reading fail.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.MaxUtils
{
    [Serializable()]
    public class RsMaxDecision : ISerializable
    {
        public object[] optionVals;
        public object[] optionLabels;
        public object val;
        public String comment;

        //Constructor
        public RsMaxDecision()
        {
            optionVals = new object[0];
            optionLabels = new object[0];
            // The default chosen value is a bare object, not null.
            val = new object();
            comment = "";
        }
        
        // Overridden constructor for serialization/deserialization
        public RsMaxDecision(SerializationInfo info, StreamingContext ctxt)
        {
            optionVals = (object[])info.GetValue("optionVals", typeof(object[]));
            optionLabels = (object[])info.GetValue("optionLabels", typeof(object[]));
            // The field val is stored under the key "value", not under its own name.
            val    = info.GetValue("value", typeof(object));
            comment = (string)info.GetValue("comment", typeof(string));
        }
        
        // Serialization function.
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("optionVals", optionVals);
            info.AddValue("optionLabels", optionLabels);
            info.AddValue("value", val);
            info.AddValue("comment", comment);
        }
    };
}
