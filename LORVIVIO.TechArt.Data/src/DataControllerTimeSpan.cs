/*
 * Controls a TimeSpan. It is hashed as the eight bytes of its Ticks and written in the invariant c
 * format, which TimeSpan.Parse with the invariant culture reads back. For example, one day, two
 * hours, three minutes and 4.5 seconds is written as 1.02:03:04.5000000.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data
{
    public class DataControllerTimeSpan : DataControllerPrimitive<TimeSpan>
    {
        public DataControllerTimeSpan(TimeSpan defaultValue) : base(defaultValue) { }
        public override void Hash(TimeSpan value, HashStream hashStream) => hashStream.Digest(BitConverter.GetBytes(value.Ticks));

        public override XElement MetaSerialize(TimeSpan value, bool serializeDefaultValues, uint indentation) =>
            XElement.Parse($"<TimeSpan>{value:c}</TimeSpan>");

        internal override TimeSpan MetaDeserializeString(string unparsedValue)
        {
            return TimeSpan.Parse(unparsedValue, CultureInfo.InvariantCulture);
        }

        public override byte GetPrimitiveByteSize() => 8;
    }
}
