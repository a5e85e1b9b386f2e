/*
 * Controls a string, which needs no copying or locking. It is hashed as UTF-32 bytes, written as
 * the text of a String element, and read back from the element text.
 */
using System;
using LORVIVIO.TechArt.Extensions;
using System.Xml.Linq;
using System.Text;

namespace LORVIVIO.TechArt.Data
{
    public class DataControllerString : DataController<string, string>
    {
        public DataControllerString(string defaultValue = null) : base(defaultValue) { }
        /// <summary>
        /// Four bytes per char matches the UTF-32 width that Hash feeds.
        /// </summary>
        public override long GetByteSize(string value) => value.Length * 4;
        public override void Hash(string value, HashStream hashStream) 
        {
            // Null and empty feed nothing, so they hash the same.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            hashStream.Digest(Encoding.UTF32.GetBytes(value));
        }

        public override string AsReadOnly(string value) => value;

        public override void Lock(string value) { }

        /// <summary>
        /// string.Equals compares ordinally, so case matters and null equals only null.
        /// </summary>
        public override bool InDefaultState(string value) => string.Equals(this.DefaultValue, value);

        public override string MetaDeserialize(System.Xml.Linq.XElement unparsed) => unparsed.Value;

        public override System.Xml.Linq.XElement MetaSerialize(string value, bool serializeDefaultValues, uint indentation) =>
            new XElement("String", value);

        internal override string MetaDeserializeString(string unparsedValue) => unparsedValue;
    }
}
