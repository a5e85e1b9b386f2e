/*
 * Keeps a member's string value, reading it from an element's text and writing it back as a text
 * node. A null definition Init or a null parsed string becomes an empty string, while Deserialise
 * takes InnerText as it is.
 */
using System;
using System.ComponentModel;
using System.Xml;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// String Tunable; the string is the element's text.
    /// </summary>
    public class StringTunable : TunableBase, ITunableSerialisable, ITunableScalar<String>
    {
        [Category("String"), Description("Tunable string value.")]
        public String Value { get; set; }

        public StringTunable(StringMember def)
            : base(def)
        {
            // A definition with no Init starts as an empty string rather than null.
            this.Value = (null == def.Init ? String.Empty : def.Init);
        }

        public StringTunable(StringMember def, XmlElement node)
            : this(def)
        {
            // The default from this(def) is set first, then replaced by the element's whole inner
            // text, including text inside any child elements.
            Deserialise(node);
        }

        public StringTunable(StringMember def, String s)
            : base(def)
        {
            this.Value = this.Parse(s);
        }

        /// <summary>
        /// Constructor; from member definition, parent and value.
        /// </summary>
        public StringTunable(StringMember def, IModel parent, String s)
            : base(def, parent)
        {
            this.Value = this.Parse(s);
        }

        public override void Deserialise(XmlElement node)
        {
            this.Value = node.InnerText;
        }

        new public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement elem = base.Serialise(document, root);
            // An empty value gives an empty element, and InnerText of that reads back as an empty
            // string, so the value round-trips.
            if (!String.IsNullOrEmpty(this.Value))
                elem.AppendChild(document.CreateTextNode(this.Value));
            return (elem);
        }

        /// <summary>
        /// Serialise as an array element ("Item").
        /// </summary>
        public XmlElement SerialiseToArray(XmlDocument document, bool root)
        {
            // Unlike Serialise, this builds the "Item" element directly without base.Serialise, so
            // the element carries only the text.
            XmlElement elem = document.CreateElement("Item");
            if (!String.IsNullOrEmpty(this.Value))
                elem.AppendChild(document.CreateTextNode(this.Value));
            return (elem);
        }

        public String Parse(String s)
        {
            return (null == s ? String.Empty : s);
        }

        public override String ToXmlString()
        {
            return (this.Value);
        }
    } // StringTunable
}
