/*
 * Controls a bool. It is hashed as one byte, written as a Boolean element with a value attribute,
 * and read back from that attribute.
 */
using System;
using LORVIVIO.TechArt.Extensions;
using System.Text;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data
{
    public class DataControllerBoolean : DataControllerPrimitive<bool>
    {
        public DataControllerBoolean(bool defaultValue) : base(defaultValue) { }
        public override void Hash(bool value, HashStream hashStream) => hashStream.Digest(BitConverter.GetBytes(value));

        public override byte GetPrimitiveByteSize() => 1;

        public override bool MetaDeserialize(XElement unparsed)
        {
            // A missing value attribute gives DefaultValue. bool.Parse ignores case and throws on
            // any text other than true or false.
            if (unparsed.TryGetAttributeValue("value", out string value, null))
            {
                return bool.Parse(value);
            }

            return this.DefaultValue;
        }

        public override XElement MetaSerialize(bool value, bool serializeDefaultValues, uint indentation) => 
            XElement.Parse($"<Boolean value = \"{value.ToLowerString()}\"/>");
    }
}
