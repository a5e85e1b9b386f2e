/*
 * Controls a byte. It is hashed as that single byte and written alone as a Byte element with a
 * value attribute. In lists it is written one number per line under a char_array content tag.
 */
using System;
using LORVIVIO.TechArt.Extensions;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data
{
    public class DataControllerByte : DataControllerNumerical<byte>
    {
        public DataControllerByte(byte defaultValue) : base(defaultValue) { }
        public override void Hash(byte value, HashStream hashStream) => hashStream.Digest(new byte[] { value });

        public override byte GetPrimitiveByteSize() => 1;

        protected override string MetaSerializeCollectionContentTag => "char_array";

        /// <summary>
        /// A missing value attribute gives DefaultValue. Text outside 0 to 255, such as 256, makes
        /// byte.Parse throw.
        /// </summary>
        public override byte MetaDeserialize(XElement unparsed)
        {
            if (unparsed.TryGetAttributeValue("value", out string value, null))
            {
                return byte.Parse(value);
            }

            return this.DefaultValue;
        }

        public override XElement MetaSerialize(byte value, bool serializeDefaultValues, uint indentation) => 
            XElement.Parse($"<Byte value = \"{value}\"/>");
        /// <summary>
        /// Parses each list line and each dictionary key held by this controller.
        /// </summary>
        internal override byte MetaDeserializeString(string unparsedValue) => byte.Parse(unparsedValue);
    }
}
