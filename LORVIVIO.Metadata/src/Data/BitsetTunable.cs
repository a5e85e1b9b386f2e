/*
 * Holds a bitset member's value as text and moves it between that form and XML. Every constructor
 * and Deserialise pass their input through Parse, so values set through them are either empty or
 * names separated by single spaces. The constructor that takes a node first sets Value from the
 * definition's Init text, and the element's inner text then replaces it. Serialise and
 * SerialiseToArray write the same text and differ only in the element that holds it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Bitset Tunable; the set bits' names (or a number when the bitset has no enumeration) as
    /// space-separated text.
    /// </summary>
    public class BitsetTunable : TunableBase, ITunableSerialisable, ITunableScalar<String>
    {
        [Category("Bitset"), Description("Tunable bitset value.")]
        public String Value { get; set; }

        public BitsetTunable(BitsetMember def)
            : base(def)
        {
            this.Value = this.Parse(def.Init);
        }

        public BitsetTunable(BitsetMember def, XmlElement node)
            : this(def)
        {
            Deserialise(node);
        }

        public BitsetTunable(BitsetMember def, String s)
            : base(def)
        {
            this.Value = this.Parse(s);
        }

        public override void Deserialise(XmlElement node)
        {
            this.Value = this.Parse(node.InnerText);
        }

        new public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement elem = base.Serialise(document, root);
            // An empty value adds no text child, so the element is written empty.
            if (!String.IsNullOrEmpty(this.Value))
                elem.AppendChild(document.CreateTextNode(this.Value));
            return (elem);
        }

        /// <summary>
        /// Serialise as an array element ("Item").
        /// </summary>
        public XmlElement SerialiseToArray(XmlDocument document, bool root)
        {
            XmlElement elem = document.CreateElement("Item");
            if (!String.IsNullOrEmpty(this.Value))
                elem.AppendChild(document.CreateTextNode(this.Value));
            return (elem);
        }

        /// <summary>
        /// Normalise bit names separated by whitespace or '|' to single spaces.
        /// </summary>
        public String Parse(String s)
        {
            if (null == s)
                return (String.Empty);
            // For example, "A | B\n  C" splits into A, B and C, with the empty pieces dropped, and
            // becomes "A B C"; a string of separators alone becomes empty.
            return (String.Join(" ", s.Split(new char[] { ' ', '|', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)));
        }

        public override String ToXmlString()
        {
            return (this.Value);
        }
    } // BitsetTunable
}
