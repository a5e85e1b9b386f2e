/*
 * Reads and writes two-component float vectors. Hashing feeds the value's bytes to the hash
 * stream. Writing builds a Vector2 element whose x and y attributes are formatted by
 * ToParseableString. Reading takes each attribute back and falls back to the default value's
 * component when it is missing.
 */
using System.Globalization;
using System.Xml.Linq;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Controls Vector2 values, written as an element with "x", "y" attributes.
    /// </summary>
    public class DataControllerVector2 : DataControllerPrimitive<Vector2>
    {
        public DataControllerVector2() : base(new Vector2()) { }

        public override void Hash(Vector2 value, HashStream hashStream) => hashStream.Digest(HashStream.GetBytes(value));

        /// <summary>
        /// 8 bytes: two 4-byte floats.
        /// </summary>
        public override byte GetPrimitiveByteSize() => 8;

        /// <summary>
        /// A missing component keeps the default value's component.
        /// </summary>
        public override Vector2 MetaDeserialize(XElement unparsed)
        {
            float x = ReadComponent(unparsed, "x", this.DefaultValue.X);
            float y = ReadComponent(unparsed, "y", this.DefaultValue.Y);
            return new Vector2(x, y);
        }

        public override XElement MetaSerialize(Vector2 value, bool serializeDefaultValues, uint indentation) =>
            XElement.Parse($"<Vector2 x=\"{value.X.ToParseableString()}\" y=\"{value.Y.ToParseableString()}\"/>");

        private static float ReadComponent(XElement unparsed, string name, float defaultValue)
        {
            // The invariant culture makes a value like 1.5 parse the same under any locale. An
            // attribute that is present but malformed throws a FormatException rather than falling
            // back to the default.
            return unparsed.TryGetAttributeValue(name, out string value, null)
                ? float.Parse(value, CultureInfo.InvariantCulture)
                : defaultValue;
        }
    }
}
