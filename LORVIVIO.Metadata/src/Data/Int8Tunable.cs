using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Int8 Tunable.  Exposes smaller datatype of value.
    /// </summary>
    public class Int8Tunable : TunableBase, ITunableRange<SByte>, ITunableSerialisable
    {
        #region Properties

        /// <summary>
        /// Tunable value.
        /// </summary>
        [Category("Integer")]
        [Description("Tunable integer value.")]
        public SByte Value
        {
            get;
            set;
        }

        /// <summary>
        /// Tunable minimum value.
        /// </summary>
        [Category("Range")]
        [Description("Tunable integer minimum.")]
        public SByte Minimum
        {
            // Definition must implement IMemberRange<SByte>; otherwise the cast gives null and
            // this throws.
            get { return ((Definition as IMemberRange<SByte>).Minimum); }
        }

        /// <summary>
        /// Tunable maximum value.
        /// </summary>
        [Category("Range")]
        [Description("Tunable integer maximum.")]
        public SByte Maximum
        {
            get { return ((Definition as IMemberRange<SByte>).Maximum); }
        }
        #endregion // Properties

        /// <summary>
        /// Constructor; from member definition.
        /// </summary>
        /// <param name="def"></param>
        public Int8Tunable(Int8Member def)
            : base(def)
        {
        }

        /// <summary>
        /// Constructor; from member definition and definition xml data.
        /// </summary>
        /// <param name="def"></param>
        /// <param name="node"></param>
        public Int8Tunable(Int8Member def, XmlElement node)
            : base(def)
        {
            // A node with no value attribute leaves Value at its default of 0.
            Deserialise(node);
        }

        /// <summary>
        /// Constructor; from member definition and string.
        /// </summary>
        /// <param name="def"></param>
        /// <param name="s"></param>
        public Int8Tunable(Int8Member def, String s)
            : base(def)
        {
            // Throws if s is not a valid sbyte.
            this.Value = this.Parse(s);
        }

        /// <summary>
        /// Deserialise this tunable from an XmlElement.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        override public void Deserialise(XmlElement node)
        {
            XPathNavigator nav = node.CreateNavigator();
            XPathNodeIterator iterValue = nav.Select(XPATH_ATTR_VALUE);
            while (iterValue.MoveNext())
            {
                // Only the first match is used; later matches are ignored.
                this.Value = this.Parse(iterValue.Current.Value);
                break;
            }
        }

        /// <summary>
        /// Serialise this tunable to an XmlElement.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        new public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement elem = base.Serialise(document, root);
            // Hides the base Serialise with new, so a call through a TunableBase reference skips
            // the value attribute.
            TunableBase.SetXmlAttribute(document, elem, "value", this.Value.ToString());
            return (elem);
        }

        #region ITunableValidate<Int8> Interface Methods

        public bool Validate(SByte newValue)
        {
            // This checks only; Value is not changed.
            return (this.ValidateTunableRange<SByte>(newValue));
        }

        #endregion // ITunableValidate<Int8> Interface Methods

        #region Helper Methods

        /// <summary>
        /// Parse string to SByte datatype.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public SByte Parse(String s)
        {
            return (SByte.Parse(s));
        }

        #endregion // Helper Methods

        public override string ToXmlString()
        {
            // Uses the current culture's formatting, which is the same as Value.ToString().
            return String.Format("{0}", Value.ToString());
        }

    } // Int8Tunable

} // LORVIVIO.Metadata.Data namespace
