/*
 * Holds a three-component float vector, read from x, y and z attributes or from a text value, and
 * written back in round-trip form with the invariant culture. Every constructor first gives the
 * vector values: the definition's Init array, or the parsed text. Deserialise then overwrites only
 * the components whose attributes are present. Equality and the text form both use the same
 * space-joined string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Vector3 Tunable; written as x/y/z attributes.
    /// </summary>
    public class Vector3Tunable : TunableBase, ITunableSerialisable
    {
        [Category("Vector"), Description("X component.")]
        public float X { get; set; }

        [Category("Vector"), Description("Y component.")]
        public float Y { get; set; }

        [Category("Vector"), Description("Z component.")]
        public float Z { get; set; }

        public Vector3Tunable(Vector3Member def)
            : base(def)
        {
            // Init must hold at least three entries.
            this.X = def.Init[0];
            this.Y = def.Init[1];
            this.Z = def.Init[2];
        }

        public Vector3Tunable(Vector3Member def, XmlElement node)
            : this(def)
        {
            // Runs after this(def), so an element without a z attribute keeps Z from Init.
            Deserialise(node);
        }

        public Vector3Tunable(Vector3Member def, String s)
            : base(def)
        {
            float[] values;
            // Asks the parser for three floats; when it reports failure, the constructor throws
            // instead of keeping defaults.
            if (!Util.Parser.GetMulitpleFloatValuesFromString(s, null, out values, 3, 0.0f))
                throw new FormatException(String.Format("'{0}' is not a Vector3.", s));
            this.X = values[0];
            this.Y = values[1];
            this.Z = values[2];
        }

        public override void Deserialise(XmlElement node)
        {
            if (node.HasAttribute("x"))
                this.X = ParseComponent(node.GetAttribute("x"));
            if (node.HasAttribute("y"))
                this.Y = ParseComponent(node.GetAttribute("y"));
            if (node.HasAttribute("z"))
                this.Z = ParseComponent(node.GetAttribute("z"));
        }

        new public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement elem = base.Serialise(document, root);
            // Round-trip formatting in the invariant culture keeps a decimal point under any
            // locale, so the attribute reads back as the same float.
            SetXmlAttribute(document, elem, "x", this.X.ToString("R", CultureInfo.InvariantCulture));
            SetXmlAttribute(document, elem, "y", this.Y.ToString("R", CultureInfo.InvariantCulture));
            SetXmlAttribute(document, elem, "z", this.Z.ToString("R", CultureInfo.InvariantCulture));
            return (elem);
        }

        /// <summary>
        /// Whether a tunable of the same type holds an equal vector.
        /// </summary>
        public override bool HasSameValue(ITunable tunable)
        {
            // Compares the text forms, so equal strings mean equal components; a tunable of
            // another type is never equal.
            return (tunable is Vector3Tunable && ToXmlString() == tunable.ToXmlString());
        }

        public override void SetTunableValue(ITunable sourceTunable)
        {
            Vector3Tunable source = (sourceTunable as Vector3Tunable);
            if (null == source)
                return;
            this.X = source.X;
            this.Y = source.Y;
            this.Z = source.Z;
            // Sources of another type are ignored; otherwise InheritParent is copied along with X,
            // Y and Z.
            InheritParent = source.InheritParent;
        }

        public override String ToXmlString()
        {
            // Example: (1, -2.5, 0) becomes "1 -2.5 0".
            return (String.Join(" ", new String[] { this.X.ToString("R", CultureInfo.InvariantCulture), this.Y.ToString("R", CultureInfo.InvariantCulture), this.Z.ToString("R", CultureInfo.InvariantCulture) }));
        }

        private static float ParseComponent(String s)
        {
            float value;
            if (!Util.Parser.TryParseFloat(s, out value))
                throw new FormatException(String.Format("'{0}' is not a float.", s));
            return (value);
        }
    } // Vector3Tunable
}
