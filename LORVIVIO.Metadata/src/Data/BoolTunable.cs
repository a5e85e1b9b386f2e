/*
 * Nullable-bool tunable. Its value comes from the member definition's Init, from the "value"
 * attribute of an XML element, or from text. It is written back as a "value" attribute. Text that
 * the shared bool parser rejects makes Parse throw FormatException.
 */
using System;
using System.ComponentModel;
using System.Xml;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Bool Tunable. A null value stands for an undetermined state (several files disagree).
    /// </summary>
    public class BoolTunable : TunableBase, ITunableSerialisable, ITunableScalar<bool?>
    {
        [Category("Bool"), Description("Tunable bool value.")]
        public bool? Value { get; set; }

        public BoolTunable(BoolMember def)
            : base(def)
        {
            this.Value = def.Init;
        }

        public BoolTunable(BoolMember def, XmlElement node)
            : this(def)
        {
            Deserialise(node);
        }

        public BoolTunable(BoolMember def, String s)
            : base(def)
        {
            this.Value = this.Parse(s);
        }

        public override void Deserialise(XmlElement node)
        {
            // Without the attribute, the Init value set by the chained constructor stays.
            if (node.HasAttribute("value"))
                this.Value = this.Parse(node.GetAttribute("value"));
        }

        new public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement elem = base.Serialise(document, root);
            SetXmlAttribute(document, elem, "value", ToXmlString());
            return (elem);
        }

        public bool? Parse(String s)
        {
            bool value;
            // Parse never returns null, so the undetermined state can only come from Init or from
            // setting Value directly.
            if (!Util.Parser.GetBoolValue(s, null, out value, false))
                throw new FormatException(String.Format("'{0}' is not a bool.", s));
            return (value);
        }

        public override String ToXmlString()
        {
            // Both null and false are written as "false", so the undetermined state does not
            // survive a write and read.
            return (Value == true ? "true" : "false");
        }
    } // BoolTunable
}
