/*
 * Float tunable whose range comes from its member definition. Value starts at Init and is read
 * from and written to a "value" attribute. Validate checks a candidate value against Minimum and
 * Maximum through the shared range helper. Input text goes through the shared float parser, and
 * output is written so it parses back to the same float under any locale.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Float Tunable.
    /// </summary>
    public class FloatTunable : TunableBase, ITunableTyped<float>, ITunableRange<float>, ITunableSerialisable, ITunableScalar<float>
    {
        [Category("Float"), Description("Tunable float value.")]
        public float Value { get; set; }

        [Category("Range"), Description("Tunable float minimum.")]
        public float Minimum
        {
            // The definition is cast with as, so one that does not implement IMemberRange<float>
            // makes this getter throw NullReferenceException. The same holds for Maximum.
            get { return ((Definition as IMemberRange<float>).Minimum); }
        }

        [Category("Range"), Description("Tunable float maximum.")]
        public float Maximum
        {
            get { return ((Definition as IMemberRange<float>).Maximum); }
        }

        public FloatTunable(FloatMember def)
            : base(def)
        {
            this.Value = def.Init;
        }

        public FloatTunable(FloatMember def, XmlElement node)
            : this(def)
        {
            Deserialise(node);
        }

        public FloatTunable(FloatMember def, String s)
            : base(def)
        {
            this.Value = this.Parse(s);
        }

        public override void Deserialise(XmlElement node)
        {
            if (node.HasAttribute("value"))
                this.Value = this.Parse(node.GetAttribute("value"));
        }

        new public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement elem = base.Serialise(document, root);
            SetXmlAttribute(document, elem, "value", ToXmlString());
            return (elem);
        }

        public bool Validate(float newValue)
        {
            // Value is not assigned here; a caller must set it once the check passes.
            return (this.ValidateTunableRange<float>(newValue));
        }

        public float Parse(String s)
        {
            float value;
            if (!Util.Parser.TryParseFloat(s, out value))
                throw new FormatException(String.Format("'{0}' is not a float.", s));
            return (value);
        }

        public override String ToXmlString()
        {
            // "R" writes text that parses back to the identical float, so 0.1f becomes "0.1".
            // Invariant culture keeps a point as the decimal separator under any locale.
            return (Value.ToString("R", CultureInfo.InvariantCulture));
        }
    } // FloatTunable
}
