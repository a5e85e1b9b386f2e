/*
 * Controls a Guid. It is hashed as its 16 bytes and written inside a Guid element wrapped in
 * braces, which the tripled braces in the format string produce. Guid.Parse reads the braced form
 * back.
 */
using System;
using LORVIVIO.TechArt.Extensions;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data
{
    public class DataControllerGuid : DataControllerPrimitive<Guid>
    {
        public DataControllerGuid(Guid defaultValue) : base(defaultValue) { }
        public override void Hash(Guid value, HashStream hashStream) => hashStream.Digest(value.ToByteArray());

        public override XElement MetaSerialize(Guid value, bool serializeDefaultValues, uint indentation) =>
            XElement.Parse($"<Guid>{{{value}}}</Guid>");

        internal override Guid MetaDeserializeString(string unparsedValue) => Guid.Parse(unparsedValue);

        public override byte GetPrimitiveByteSize() => 16;
    }
}
