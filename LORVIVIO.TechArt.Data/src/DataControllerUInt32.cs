using System;
using System.Globalization;
using System.Xml.Linq;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Controls uint values: written as a "value" attribute, and in lists as one number per line.
    /// </summary>
    public class DataControllerUInt32 : DataControllerNumerical<uint>
    {
        public DataControllerUInt32(uint defaultValue) : base(defaultValue) { }

        public override void Hash(uint value, HashStream hashStream) => hashStream.Digest(BitConverter.GetBytes(value));

        public override byte GetPrimitiveByteSize() => 4;

        /// <summary>
        /// An element without a "value" attribute gives the default value.
        /// </summary>
        public override uint MetaDeserialize(XElement unparsed)
        {
            if (unparsed.TryGetAttributeValue("value", out string value, null))
            {
                return uint.Parse(value, CultureInfo.InvariantCulture);
            }

            return this.DefaultValue;
        }

        public override XElement MetaSerialize(uint value, bool serializeDefaultValues, uint indentation) =>
            XElement.Parse($"<UInt32 value = \"{value}\"/>");

        internal override uint MetaDeserializeString(string unparsedValue) => uint.Parse(unparsedValue, CultureInfo.InvariantCulture);

        protected override string MetaSerializeCollectionContentTag => "int_array";
    }
}
