/*
 * Controls an enum value by its name. It is hashed as the ASCII bytes of ToString, written as that
 * name inside an Enum element, and read back from the element text.
 */
using System;
using LORVIVIO.TechArt.Extensions;
using System.Xml.Linq;
using System.Text;

namespace LORVIVIO.TechArt.Data
{
    public class DataControllerEnum<TEnum> : DataControllerPrimitive<TEnum>
    {
        public DataControllerEnum(TEnum defaultValue) : base(defaultValue) { }
        public override void Hash(TEnum value, HashStream hashStream) => hashStream.Digest(Encoding.ASCII.GetBytes(value.ToString()));

        public override byte GetPrimitiveByteSize() => 1;

        public override TEnum MetaDeserialize(XElement unparsed)
        {
            // Enum.Parse is case-sensitive here. It throws on text that is neither a defined name
            // nor a number.
            return (TEnum)Enum.Parse(typeof(TEnum), unparsed.Value);
        }

        public override XElement MetaSerialize(TEnum value, bool serializeDefaultValues, uint indentation) =>
            XElement.Parse($"<Enum>{value}</Enum>");
    }
}
