/*
 * Controls a DateTime. It is hashed as the eight bytes of its Ticks, written as element text
 * converted to UTC in the invariant culture, and read back treating text without a zone as UTC.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data
{
    public class DataControllerDateTime : DataControllerPrimitive<DateTime>
    {
        public DataControllerDateTime(DateTime defaultValue) : base(defaultValue) { }
        public override void Hash(DateTime value, HashStream hashStream) => hashStream.Digest(BitConverter.GetBytes(value.Ticks));

        public override XElement MetaSerialize(DateTime value, bool serializeDefaultValues, uint indentation) =>
            XElement.Parse("<DateTime>" + value.ToUniversalTime().ToString(DateTimeFormatInfo.InvariantInfo) + "</DateTime>");

        internal override DateTime MetaDeserializeString(string unparsedValue)
        {
            // With AssumeUniversal and no AdjustToUniversal, the parsed time comes back converted
            // to local time.
            return DateTime.Parse(unparsedValue, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeUniversal);
        }

        public override byte GetPrimitiveByteSize() => 8;
    }
}
