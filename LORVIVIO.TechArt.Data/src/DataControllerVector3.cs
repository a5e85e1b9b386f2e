/*
 * Reads and writes three-component float vectors. Hashing feeds the value's bytes to the hash
 * stream. Writing builds a Vector3 element whose x, y and z attributes are formatted by
 * ToParseableString. Reading takes each attribute back and keeps the default value's component
 * wherever one is missing.
 */
using System.Globalization;
using System.Xml.Linq;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Controls Vector3 values, written as an element with "x", "y", "z" attributes.
    /// </summary>
    public class DataControllerVector3 : DataControllerPrimitive<Vector3>
    {
        public DataControllerVector3() : base(new Vector3()) { }

        public override void Hash(Vector3 value, HashStream hashStream) => hashStream.Digest(HashStream.GetBytes(value));

        /// <summary>
        /// 12 bytes: three 4-byte floats.
        /// </summary>
        public override byte GetPrimitiveByteSize() => 12;

        /// <summary>
        /// A missing component keeps the default value's component.
        /// </summary>
        public override Vector3 MetaDeserialize(XElement unparsed)
        {
            float x = ReadComponent(unparsed, "x", this.DefaultValue.X);
            float y = ReadComponent(unparsed, "y", this.DefaultValue.Y);
            float z = ReadComponent(unparsed, "z", this.DefaultValue.Z);
            // Each component is read independently. Example: <Vector3 x="1" z="2"/> gives (1,
            // default Y, 2).
            return new Vector3(x, y, z);
        }

        public override XElement MetaSerialize(Vector3 value, bool serializeDefaultValues, uint indentation) =>
            XElement.Parse($"<Vector3 x=\"{value.X.ToParseableString()}\" y=\"{value.Y.ToParseableString()}\" z=\"{value.Z.ToParseableString()}\"/>");

        private static float ReadComponent(XElement unparsed, string name, float defaultValue)
        {
            // Parsing uses the invariant culture, so "1.5" reads the same under any locale. A
            // malformed value throws rather than falling back.
            return unparsed.TryGetAttributeValue(name, out string value, null)
                ? float.Parse(value, CultureInfo.InvariantCulture)
                : defaultValue;
        }
    }
}
