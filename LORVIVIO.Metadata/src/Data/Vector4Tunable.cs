/*
 * Holds a four-component float vector, read from x, y, z and w attributes or from a text value,
 * and written back in round-trip form with the invariant culture. The definition-only constructor
 * fills all four components from Init. The element constructor calls it first, so Deserialise only
 * needs to overwrite the attributes that are present. The text constructor instead requires all
 * four values at once and throws when the parser reports failure. HasSameValue and ToXmlString
 * share one space-joined form.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Vector4 Tunable; written as x/y/z/w attributes.
    /// </summary>
    public class Vector4Tunable : TunableBase, ITunableSerialisable
    {
        [Category("Vector"), Description("X component.")]
        public float X { get; set; }

        [Category("Vector"), Description("Y component.")]
        public float Y { get; set; }

        [Category("Vector"), Description("Z component.")]
        public float Z { get; set; }

        [Category("Vector"), Description("W component.")]
        public float W { get; set; }

        public Vector4Tunable(Vector4Member def)
            : base(def)
        {
            // Init must hold at least four entries.
            this.X = def.Init[0];
            this.Y = def.Init[1];
            this.Z = def.Init[2];
            this.W = def.Init[3];
        }

        public Vector4Tunable(Vector4Member def, XmlElement node)
            : this(def)
        {
            // Runs after this(def), so a missing w attribute leaves W at Init[3].
            Deserialise(node);
        }

        public Vector4Tunable(Vector4Member def, String s)
            : base(def)
        {
            float[] values;
            // Asks the parser for four floats; when it reports failure, a FormatException is
            // thrown and no default is kept.
            if (!Util.Parser.GetMulitpleFloatValuesFromString(s, null, out values, 4, 0.0f))
                throw new FormatException(String.Format("'{0}' is not a Vector4.", s));
            this.X = values[0];
            this.Y = values[1];
            this.Z = values[2];
            this.W = values[3];
        }

        public override void Deserialise(XmlElement node)
        {
            if (node.HasAttribute("x"))
                this.X = ParseComponent(node.GetAttribute("x"));
            if (node.HasAttribute("y"))
                this.Y = ParseComponent(node.GetAttribute("y"));
            if (node.HasAttribute("z"))
                this.Z = ParseComponent(node.GetAttribute("z"));
            if (node.HasAttribute("w"))
                this.W = ParseComponent(node.GetAttribute("w"));
        }

        new public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement elem = base.Serialise(document, root);
            // The invariant culture keeps a decimal point under any locale, and "R" writes enough
            // digits to parse back to the same float.
            SetXmlAttribute(document, elem, "x", this.X.ToString("R", CultureInfo.InvariantCulture));
            SetXmlAttribute(document, elem, "y", this.Y.ToString("R", CultureInfo.InvariantCulture));
            SetXmlAttribute(document, elem, "z", this.Z.ToString("R", CultureInfo.InvariantCulture));
            SetXmlAttribute(document, elem, "w", this.W.ToString("R", CultureInfo.InvariantCulture));
            return (elem);
        }

        /// <summary>
        /// Whether a tunable of the same type holds an equal vector.
        /// </summary>
        public override bool HasSameValue(ITunable tunable)
        {
            // Two Vector4Tunables are equal when their space-joined texts match, such as "0 1 0 1"
            // for (0, 1, 0, 1).
            return (tunable is Vector4Tunable && ToXmlString() == tunable.ToXmlString());
        }

        public override void SetTunableValue(ITunable sourceTunable)
        {
            Vector4Tunable source = (sourceTunable as Vector4Tunable);
            if (null == source)
                return;
            this.X = source.X;
            this.Y = source.Y;
            this.Z = source.Z;
            this.W = source.W;
            // A source of another type is ignored; otherwise InheritParent is copied along with
            // all four components.
            InheritParent = source.InheritParent;
        }

        public override String ToXmlString()
        {
            // Example: (1, 0.5, -3, 0) becomes "1 0.5 -3 0".
            return (String.Join(" ", new String[] { this.X.ToString("R", CultureInfo.InvariantCulture), this.Y.ToString("R", CultureInfo.InvariantCulture), this.Z.ToString("R", CultureInfo.InvariantCulture), this.W.ToString("R", CultureInfo.InvariantCulture) }));
        }

        private static float ParseComponent(String s)
        {
            float value;
            if (!Util.Parser.TryParseFloat(s, out value))
                throw new FormatException(String.Format("'{0}' is not a float.", s));
            return (value);
        }
    } // Vector4Tunable
}
