/*
 * Holds a two-component float vector, read from x and y attributes or from a text value, and
 * written back in round-trip form with the invariant culture. Values start from the definition's
 * Init array. When reading an element, only the components whose attributes are present are
 * overwritten.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Vector2 Tunable; written as x/y attributes.
    /// </summary>
    public class Vector2Tunable : TunableBase, ITunableSerialisable
    {
        [Category("Vector"), Description("X component.")]
        public float X { get; set; }

        [Category("Vector"), Description("Y component.")]
        public float Y { get; set; }

        public Vector2Tunable(Vector2Member def)
            : base(def)
        {
            // Init must hold at least two entries.
            this.X = def.Init[0];
            this.Y = def.Init[1];
        }

        public Vector2Tunable(Vector2Member def, XmlElement node)
            : this(def)
        {
            // An element with only an x attribute keeps Y from Init.
            Deserialise(node);
        }

        public Vector2Tunable(Vector2Member def, String s)
            : base(def)
        {
            float[] values;
            // Asks the parser for two floats; if it reports failure, a FormatException is thrown
            // instead of keeping any defaults.
            if (!Util.Parser.GetMulitpleFloatValuesFromString(s, null, out values, 2, 0.0f))
                throw new FormatException(String.Format("'{0}' is not a Vector2.", s));
            this.X = values[0];
            this.Y = values[1];
        }

        public override void Deserialise(XmlElement node)
        {
            if (node.HasAttribute("x"))
                this.X = ParseComponent(node.GetAttribute("x"));
            if (node.HasAttribute("y"))
                this.Y = ParseComponent(node.GetAttribute("y"));
        }

        new public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement elem = base.Serialise(document, root);
            // "R" with the invariant culture gives text that parses back to the same float
            // whatever the locale. For example, 0.1f is written as "0.1".
            SetXmlAttribute(document, elem, "x", this.X.ToString("R", CultureInfo.InvariantCulture));
            SetXmlAttribute(document, elem, "y", this.Y.ToString("R", CultureInfo.InvariantCulture));
            return (elem);
        }

        /// <summary>
        /// Whether a tunable of the same type holds an equal vector.
        /// </summary>
        public override bool HasSameValue(ITunable tunable)
        {
            // Compares the space-joined texts, so (1.5, 2) matches only another Vector2 that is
            // written as "1.5 2".
            return (tunable is Vector2Tunable && ToXmlString() == tunable.ToXmlString());
        }

        public override void SetTunableValue(ITunable sourceTunable)
        {
            Vector2Tunable source = (sourceTunable as Vector2Tunable);
            if (null == source)
                return;
            this.X = source.X;
            this.Y = source.Y;
            // A source of another type is ignored; otherwise InheritParent is copied along with
            // the components.
            InheritParent = source.InheritParent;
        }

        public override String ToXmlString()
        {
            return (String.Join(" ", new String[] { this.X.ToString("R", CultureInfo.InvariantCulture), this.Y.ToString("R", CultureInfo.InvariantCulture) }));
        }

        private static float ParseComponent(String s)
        {
            float value;
            if (!Util.Parser.TryParseFloat(s, out value))
                throw new FormatException(String.Format("'{0}' is not a float.", s));
            return (value);
        }
    } // Vector2Tunable
}
