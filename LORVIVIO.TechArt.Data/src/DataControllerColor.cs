/*
 * Controls a Color. It is hashed as four bytes in R, G, B, A order and written as a Color element
 * holding A, R, G, B as eight hex digits after 0x.
 */
using System.Drawing;
using LORVIVIO.TechArt.Extensions;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data
{
    public class DataControllerColor : DataControllerPrimitive<Color>
    {
        public DataControllerColor(Color defaultValue) : base(defaultValue) { }
        public override void Hash(Color value, HashStream hashStream) => hashStream.Digest(new byte[] { value.R, value.G, value.B, value.A });

        public override byte GetPrimitiveByteSize() => 4;

        public override Color MetaDeserialize(XElement unparsed)
        {
            if (unparsed.TryGetAttributeValue("value", out string value, null))
            {
                return ColorTranslator.FromHtml(value);
            }

            return this.DefaultValue;
        }

        /// <summary>
        /// Each channel becomes two upper-case hex digits, so opaque red is written as 0xFFFF0000.
        /// </summary>
        public override XElement MetaSerialize(Color color, bool serializeDefaultValues, uint indentation) =>
            XElement.Parse($"<Color value=\"0x{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}\"/>");
    }
}
