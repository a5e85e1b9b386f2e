/*
 * Tunable for an enumeration member that stores the chosen value as a long. The EnumMember
 * definition converts between names and numbers. The value is written back as its name, either as
 * element text or as an "Item" array element.
 */
using System;
using System.ComponentModel;
using System.Xml;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Enum Tunable; written as the value's name.
    /// </summary>
    public class EnumTunable : TunableBase, ITunableSerialisable, ITunableScalar<long>
    {
        [Category("Enum"), Description("Tunable enum value.")]
        public long Value { get; set; }

        /// <summary>
        /// Name of the value (the number as text when it has no name).
        /// </summary>
        [Browsable(false)]
        public String ValueAsString
        {
            get { return ((Definition as EnumMember).GetName(this.Value)); }
        }

        public EnumTunable(EnumMember def)
            : base(def)
        {
            long value;
            // An empty Init, or one the definition cannot resolve, leaves Value at 0 without
            // throwing.
            if (!String.IsNullOrEmpty(def.Init) && def.TryGetValue(def.Init, out value))
                this.Value = value;
        }

        public EnumTunable(EnumMember def, XmlElement node)
            : this(def)
        {
            Deserialise(node);
        }

        public EnumTunable(EnumMember def, String s)
            : base(def)
        {
            // Unlike the XmlElement constructor, this one never applies Init and throws
            // FormatException on unknown text.
            this.Value = this.Parse(s);
        }

        public override void Deserialise(XmlElement node)
        {
            // A "value" attribute wins over the element text, even when the attribute is blank.
            // Blank or whitespace text leaves the Init value in place.
            String text = (node.HasAttribute("value") ? node.GetAttribute("value") : node.InnerText);
            if (!String.IsNullOrWhiteSpace(text))
                this.Value = this.Parse(text);
        }

        new public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement elem = base.Serialise(document, root);
            // The name goes in as text content, not as a "value" attribute as in the bool and
            // float tunables.
            elem.AppendChild(document.CreateTextNode(ToXmlString()));
            return (elem);
        }

        /// <summary>
        /// Serialise as an array element ("Item").
        /// </summary>
        public XmlElement SerialiseToArray(XmlDocument document, bool root)
        {
            // Builds a bare "Item" element without calling the base serialiser, so it carries no
            // attributes from it.
            XmlElement elem = document.CreateElement("Item");
            elem.AppendChild(document.CreateTextNode(ToXmlString()));
            return (elem);
        }

        /// <summary>
        /// Value of an enumeration name or number.
        /// </summary>
        public long Parse(String s)
        {
            long value;
            if (!(Definition as EnumMember).TryGetValue(s, out value))
                throw new FormatException(String.Format("'{0}' is not a value of enumeration {1}.", s, (Definition as EnumMember).EnumType));
            return (value);
        }

        public override String ToXmlString()
        {
            return (this.ValueAsString);
        }
    } // EnumTunable
}
