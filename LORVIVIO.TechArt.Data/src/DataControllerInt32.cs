/*
 * Controls an int. It is hashed as the four BitConverter bytes in machine byte order and written
 * alone as an Int32 element with a value attribute. In lists it is written one number per line
 * under an int_array content tag.
 */
using System;
using LORVIVIO.TechArt.Extensions;
using System.Xml.Linq;
using System.Text;
using LORVIVIO.TechArt.Collections;

namespace LORVIVIO.TechArt.Data
{
    public class DataControllerInt32 : DataControllerNumerical<int>
    {
        public DataControllerInt32(int defaultValue) : base(defaultValue) { }
        public override void Hash(int value, HashStream hashStream) => hashStream.Digest(BitConverter.GetBytes(value));

        public override byte GetPrimitiveByteSize() => 4;

        /// <summary>
        /// A missing value attribute gives DefaultValue. Non-numeric or out-of-range text makes
        /// int.Parse throw.
        /// </summary>
        public override int MetaDeserialize(XElement unparsed)
        {
            if (unparsed.TryGetAttributeValue("value", out string value, null))
            {
                return int.Parse(value);
            }

            return this.DefaultValue;
        }

        public override XElement MetaSerialize(int value, bool serializeDefaultValues, uint indentation) =>
            XElement.Parse($"<Int32 value = \"{value}\"/>");

        internal override int MetaDeserializeString(string unparsedValue) => int.Parse(unparsedValue);

        protected override string MetaSerializeCollectionContentTag => "int_array";
    }
}
