/*
 * Controls a float. It is hashed through HashStream.GetBytes and written alone as a Single element
 * with a value attribute. In lists it is written one number per line under a short_array content
 * tag. Both forms are written through ToParseableString.
 */
using System;
using LORVIVIO.TechArt.Extensions;
using System.Xml.Linq;
using System.Text;
using LORVIVIO.TechArt.Collections;

namespace LORVIVIO.TechArt.Data
{
    public class DataControllerSingle : DataControllerNumerical<float>
    {
        public DataControllerSingle(float defaultValue) : base(defaultValue) { }
        public override void Hash(float value, HashStream hashStream) => hashStream.Digest(HashStream.GetBytes(value));

        public override byte GetPrimitiveByteSize() => 4;

        public override float MetaDeserialize(XElement unparsed)
        {
            // A missing value attribute gives DefaultValue.
            if (unparsed.TryGetAttributeValue("value", out string value, null))
            {
                // float.Parse uses the invariant culture, as the writer's ToParseableString does,
                // so the two agree on the decimal point.
                return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }

            return this.DefaultValue;
        }

        public override XElement MetaSerialize(float value, bool serializeDefaultValues, uint indentation) =>
            XElement.Parse($"<Single value = \"{value.ToParseableString()}\"/>");

        /// <summary>
        /// Replacing the base ToString keeps list lines in the same invariant form that
        /// MetaDeserializeString reads.
        /// </summary>
        protected override string MetaSerializeString(float value) => value.ToParseableString();

        /// <summary>
        /// Parses each list line and each dictionary key held by this controller.
        /// </summary>
        internal override float MetaDeserializeString(string unparsedValue) => float.Parse(unparsedValue, System.Globalization.CultureInfo.InvariantCulture);

        protected override string MetaSerializeCollectionContentTag => "short_array";
    }
}
