using System;
using System.Globalization;
using System.Xml.Linq;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Controls ushort values: written as a "value" attribute, and in lists as one number per line.
    /// </summary>
    public class DataControllerUInt16 : DataControllerNumerical<ushort>
    {
        public DataControllerUInt16(ushort defaultValue) : base(defaultValue) { }

        public override void Hash(ushort value, HashStream hashStream) => hashStream.Digest(BitConverter.GetBytes(value));

        public override byte GetPrimitiveByteSize() => 2;

        /// <summary>
        /// An element without a "value" attribute gives the default value.
        /// </summary>
        public override ushort MetaDeserialize(XElement unparsed)
        {
            if (unparsed.TryGetAttributeValue("value", out string value, null))
            {
                return ushort.Parse(value, CultureInfo.InvariantCulture);
            }

            return this.DefaultValue;
        }

        public override XElement MetaSerialize(ushort value, bool serializeDefaultValues, uint indentation) =>
            XElement.Parse($"<UInt16 value = \"{value}\"/>");

        internal override ushort MetaDeserializeString(string unparsedValue) => ushort.Parse(unparsedValue, CultureInfo.InvariantCulture);

        protected override string MetaSerializeCollectionContentTag => "short_array";
    }
}
