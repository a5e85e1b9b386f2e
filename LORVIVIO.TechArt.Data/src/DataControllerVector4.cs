/*
 * Reads and writes four-component float vectors. Hashing feeds the value's bytes to the hash
 * stream. Writing builds a Vector4 element whose x, y, z and w attributes are formatted by
 * ToParseableString. Reading takes each attribute back and keeps the default value's component for
 * any that is absent.
 */
using System.Globalization;
using System.Xml.Linq;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Controls Vector4 values, written as an element with "x", "y", "z", "w" attributes.
    /// </summary>
    public class DataControllerVector4 : DataControllerPrimitive<Vector4>
    {
        public DataControllerVector4() : base(new Vector4()) { }

        public override void Hash(Vector4 value, HashStream hashStream) => hashStream.Digest(HashStream.GetBytes(value));

        /// <summary>
        /// 16 bytes: four 4-byte floats.
        /// </summary>
        public override byte GetPrimitiveByteSize() => 16;

        /// <summary>
        /// A missing component keeps the default value's component.
        /// </summary>
        public override Vector4 MetaDeserialize(XElement unparsed)
        {
            float x = ReadComponent(unparsed, "x", this.DefaultValue.X);
            float y = ReadComponent(unparsed, "y", this.DefaultValue.Y);
            float z = ReadComponent(unparsed, "z", this.DefaultValue.Z);
            float w = ReadComponent(unparsed, "w", this.DefaultValue.W);
            // Each component is read independently. Example: <Vector4 w="1"/> gives the default X,
            // Y and Z with W set to 1.
            return new Vector4(x, y, z, w);
        }

        public override XElement MetaSerialize(Vector4 value, bool serializeDefaultValues, uint indentation) =>
            XElement.Parse($"<Vector4 x=\"{value.X.ToParseableString()}\" y=\"{value.Y.ToParseableString()}\" z=\"{value.Z.ToParseableString()}\" w=\"{value.W.ToParseableString()}\"/>");

        private static float ReadComponent(XElement unparsed, string name, float defaultValue)
        {
            // The invariant culture keeps the decimal point fixed whatever the locale is. Only a
            // missing attribute uses the default; a malformed one throws a FormatException.
            return unparsed.TryGetAttributeValue(name, out string value, null)
                ? float.Parse(value, CultureInfo.InvariantCulture)
                : defaultValue;
        }
    }
}
