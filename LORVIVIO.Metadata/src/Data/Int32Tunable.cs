using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;
using System.Linq;
using LORVIVIO.Base;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Tunable int32 out object.
    /// </summary>
    public class Int32Tunable :
        TunableBase,
        ITunableTyped<Int32>,
        ITunableRange<Int32>,
        ITunableValidatable<Int32>,
        ITunableSerialisable,
        ITunableScalar<Int32>,
        ITunable
    {
        /// <summary>
        /// Setting this does no range check; call Validate first when the value must stay within
        /// Minimum and Maximum.
        /// </summary>
        [Category("Integer"), Description("Tunable integer value.")]
        public Int32 Value
        {
            get;
            set;
        }

        [Category("Range"), Description("Tunable integer minimum.")]
        public Int32 Minimum
        {
            // Read from the definition on every call, so the range is never stored on the tunable
            // itself.
            get
            {
                var def = Definition as IMemberRange<Int32>;
                return def.Minimum;
            }
        }

        [Category("Range"), Description("Tunable integer maximum.")]
        public Int32 Maximum
        {
            get
            {
                var def = Definition as IMemberRange<Int32>;
                return def.Maximum;
            }
        }

        /// <summary>
        /// Constructor; from definition.
        /// </summary>
        public Int32Tunable(Int32Member def)
            :
            base(def)
        {
        }

        /// <summary>
        /// Constructor; from definition and XML node to deserialise from.
        /// </summary>
        public Int32Tunable(Int32Member def, XmlElement node)
            :
            base(def)
        {
            // Only the first value attribute is read; when there is none, Value keeps its default
            // of zero.
            this.Deserialise(node);
        }
        /// <summary>
        /// Constructor; from definition and string to parse.
        /// </summary>
        public Int32Tunable(Int32Member def, String s)
            :
            base(def)
        {
            // Int32.Parse throws on null, on text that is not an integer, and on values outside
            // the Int32 range.
            this.Value = this.Parse(s);
        }

        #region Control Methods
        /// <summary>
        /// Deserialise this tunable from an XML element.
        /// </summary>
        public override void Deserialise(XmlElement node)
        {
            XPathNavigator nav = node.CreateNavigator();
            // Only the first match is used; the assert checks in debug builds that there is no
            // second match.
            XPathNodeIterator it = nav.Select(XPATH_ATTR_VALUE);
            while (it.MoveNext())
            {
                this.Value = this.Parse(it.Current.Value);
                Debug.Assert(!it.MoveNext());
                break;
            }
        }

        /// <summary>
        /// Serialise this object to an Xml element.
        /// </summary>
        public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement node = base.Serialise(document, root);
            // Written as plain decimal text so that Parse can read it back when the document is
            // loaded.
            SetXmlAttribute(document, node, "value", this.Value.ToString());
            return node;
        }

        /// <summary>
        /// Validate a new value for this tunable; checking against any range
        /// constraints defined in our structure definition.
        /// </summary>
        public bool Validate(Int32 newValue)
        {
            // Checks against the definition's range only; Value is left unchanged whatever the
            // result.
            return this.ValidateTunableRange<Int32>(newValue);
        }
        
        /// <summary>
        /// Parsing helper method.
        /// </summary>
        public Int32 Parse(String s)
        {
            return Int32.Parse(s);
        }

        /// <summary>
        /// Same text as the serialised value attribute.
        /// </summary>
        public override String ToXmlString()
        {
            return String.Format("{0}", Value);
        }
        #endregion // Control Methods
    }

    /// <summary>
    /// Tunable uint8 out object.
    /// </summary>
    public class UInt8Tunable :
        TunableBase,
        ITunableTyped<byte>,
        ITunableRange<byte>,
        ITunableValidatable<byte>,
        ITunableSerialisable,
        ITunableScalar<byte>,
        ITunable
    {
        /// <summary>
        /// Setting this does no range check; call Validate first.
        /// </summary>
        [Category("Integer"), Description("Tunable integer value.")]
        public byte Value
        {
            get;
            set;
        }

        [Category("Range"), Description("Tunable integer minimum.")]
        public byte Minimum
        {
            get
            {
                // Always taken from the definition, so the range is shared by every tunable of
                // that member.
                var def = Definition as IMemberRange<byte>;
                return def.Minimum;
            }
        }

        [Category("Range"), Description("Tunable integer maximum.")]
        public byte Maximum
        {
            get
            {
                var def = Definition as IMemberRange<byte>;
                return def.Maximum;
            }
        }

        /// <summary>
        /// Constructor; from definition.
        /// </summary>
        public UInt8Tunable(UInt8Member def)
            :
            base(def)
        {
        }

        /// <summary>
        /// Constructor; from definition and XML node to deserialise from.
        /// </summary>
        public UInt8Tunable(UInt8Member def, XmlElement node)
            :
            base(def)
        {
            // If there is no value attribute, Value stays zero.
            this.Deserialise(node);
        }

        /// <summary>
        /// Constructor; from definition and string to parse.
        /// </summary>
        public UInt8Tunable(UInt8Member def, String s)
            :
            base(def)
        {
            // byte.Parse throws on text that is not a number or lies outside 0 to 255, so "256"
            // and "-1" both fail.
            this.Value = this.Parse(s);
        }

        #region Control Methods
        /// <summary>
        /// Deserialise this tunable from an XML element.
        /// </summary>
        public override void Deserialise(XmlElement node)
        {
            XPathNavigator nav = node.CreateNavigator();
            // Only the first match is applied; a second match trips the assert in debug builds.
            XPathNodeIterator it = nav.Select(XPATH_ATTR_VALUE);
            while (it.MoveNext())
            {
                this.Value = this.Parse(it.Current.Value);
                Debug.Assert(!it.MoveNext());
                break;
            }
        }

        /// <summary>
        /// Serialise this object to an Xml element.
        /// </summary>
        public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement node = base.Serialise(document, root);
            // Decimal text such as "200", which Parse reads back.
            SetXmlAttribute(document, node, "value", this.Value.ToString());
            return node;
        }

        /// <summary>
        /// Validate a new value for this tunable; checking against any range
        /// constraints defined in our structure definition.
        /// </summary>
        public bool Validate(byte newValue)
        {
            return this.ValidateTunableRange<byte>(newValue);
        }

        /// <summary>
        /// Parsing helper method.
        /// </summary>
        public byte Parse(String s)
        {
            // byte.Parse throws OverflowException for values outside 0 to 255 and FormatException
            // for non-numeric text.
            return byte.Parse(s);
        }

        public override String ToXmlString()
        {
            return String.Format("{0}", Value);
        }
        #endregion // Control Methods
    }

    /// <summary>
    /// Tunable uint16 out object.
    /// </summary>
    public class UInt16Tunable :
        TunableBase,
        ITunableTyped<UInt16>,
        ITunableRange<UInt16>,
        ITunableValidatable<UInt16>,
        ITunableSerialisable,
        ITunableScalar<UInt16>,
        ITunable
    {
        /// <summary>
        /// No range check on set; call Validate before assigning.
        /// </summary>
        [Category("Integer"), Description("Tunable integer value.")]
        public UInt16 Value
        {
            get;
            set;
        }

        [Category("Range"), Description("Tunable integer minimum.")]
        public UInt16 Minimum
        {
            get
            {
                var def = Definition as IMemberRange<UInt16>;
                return def.Minimum;
            }
        }

        [Category("Range"), Description("Tunable integer maximum.")]
        public UInt16 Maximum
        {
            get
            {
                var def = Definition as IMemberRange<UInt16>;
                return def.Maximum;
            }
        }

        /// <summary>
        /// Constructor; from definition.
        /// </summary>
        public UInt16Tunable(UInt16Member def)
            :
            base(def)
        {
        }

        /// <summary>
        /// Constructor; from definition and XML node to deserialise from.
        /// </summary>
        public UInt16Tunable(UInt16Member def, XmlElement node)
            :
            base(def)
        {
            // With no value attribute, Value stays zero.
            this.Deserialise(node);
        }

        /// <summary>
        /// Constructor; from definition and string to parse.
        /// </summary>
        public UInt16Tunable(UInt16Member def, String s)
            :
            base(def)
        {
            this.Value = this.Parse(s);
        }

        #region Control Methods
        /// <summary>
        /// Deserialise this tunable from an XML element.
        /// </summary>
        public override void Deserialise(XmlElement node)
        {
            XPathNavigator nav = node.CreateNavigator();
            // The first match wins; the assert flags duplicates only in debug builds.
            XPathNodeIterator it = nav.Select(XPATH_ATTR_VALUE);
            while (it.MoveNext())
            {
                this.Value = this.Parse(it.Current.Value);
                Debug.Assert(!it.MoveNext());
                break;
            }
        }

        /// <summary>
        /// Serialise this object to an Xml element.
        /// </summary>
        public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement node = base.Serialise(document, root);
            SetXmlAttribute(document, node, "value", this.Value.ToString());
            return node;
        }

        /// <summary>
        /// Validate a new value for this tunable; checking against any range
        /// constraints defined in our structure definition.
        /// </summary>
        public bool Validate(ushort newValue)
        {
            return this.ValidateTunableRange<UInt16>(newValue);
        }

        /// <summary>
        /// Parsing helper method.
        /// </summary>
        public UInt16 Parse(String s)
        {
            // UInt16.Parse accepts 0 to 65535; "65536" or "-1" throws OverflowException.
            return UInt16.Parse(s);
        }

        public override String ToXmlString()
        {
            return String.Format("{0}", Value);
        }
        #endregion // Control Methods
    }

    /// <summary>
    /// Tunable uint32 out object.
    /// </summary>
    public class UInt32Tunable :
        TunableBase,
        ITunableTyped<UInt32>,
        ITunableRange<UInt32>,
        ITunableValidatable<UInt32>,
        ITunableSerialisable,
        ITunableScalar<UInt32>,
        ITunable
    {
        /// <summary>
        /// No range check on set; call Validate before assigning.
        /// </summary>
        [Category("Tunable"), Description("Tunable integer value.")]
        public UInt32 Value
        {
            get;
            set;
        }

        [Category("Range"), Description("Tunable integer minimum.")]
        public UInt32 Minimum
        {
            get
            {
                var def = Definition as IMemberRange<UInt32>;
                return def.Minimum;
            }
        }

        [Category("Range"), Description("Tunable integer maximum.")]
        public UInt32 Maximum
        {
            get
            {
                var def = Definition as IMemberRange<UInt32>;
                return def.Maximum;
            }
        }

        /// <summary>
        /// Constructor; from definition.
        /// </summary>
        public UInt32Tunable(UInt32Member def)
            :
            base(def)
        {
        }

        /// <summary>
        /// Constructor; from definition and XML node to deserialise from.
        /// </summary>
        public UInt32Tunable(UInt32Member def, XmlElement node)
            :
            base(def)
        {
            // With no value attribute, Value stays zero.
            this.Deserialise(node);
        }

        /// <summary>
        /// Constructor; from definition and string to parse.
        /// </summary>
        public UInt32Tunable(UInt32Member def, String s)
            :
            base(def)
        {
            this.Value = this.Parse(s);
        }

        #region Control Methods
        /// <summary>
        /// Deserialise this tunable from an XML element.
        /// </summary>
        public override void Deserialise(XmlElement node)
        {
            XPathNavigator nav = node.CreateNavigator();
            XPathNodeIterator it = nav.Select(XPATH_ATTR_VALUE);
            while (it.MoveNext())
            {
                // Parses directly rather than through Parse; both use UInt32.Parse, so they accept
                // the same text.
                this.Value = UInt32.Parse(it.Current.Value);
                Debug.Assert(!it.MoveNext());
                break;
            }
        }

        /// <summary>
        /// Serialise this object to an Xml element.
        /// </summary>
        public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement node = base.Serialise(document, root);
            SetXmlAttribute(document, node, "value", this.Value.ToString());
            return node;
        }

        /// <summary>
        /// Validate a new value for this tunable; checking against any range
        /// constraints defined in our structure definition.
        /// </summary>
        public bool Validate(UInt32 newValue)
        {
            return this.ValidateTunableRange<UInt32>(newValue);
        }

        /// <summary>
        /// Parsing helper method.
        /// </summary>
        public UInt32 Parse(String s)
        {
            // UInt32.Parse accepts 0 to 4294967295; any negative text throws OverflowException.
            return UInt32.Parse(s);
        }

        public override String ToXmlString()
        {
            return String.Format("{0}", Value);
        }
        #endregion // Control Methods
    }
} // LORVIVIO.Metadata.Data namespace
