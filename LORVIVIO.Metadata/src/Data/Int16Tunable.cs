using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Int16 Tunable.
    /// </summary>
    public class Int16Tunable : TunableBase, ITunableRange<Int16>, ITunableSerialisable
    {
        #region Properties

        /// <summary>
        /// Tunable value.
        /// </summary>
        [Category("Integer")]
        [Description("Tunable integer value.")]
        public Int16 Value
        {
            get;
            set;
        }
        
        /// <summary>
        /// Tunable minimum value.
        /// </summary>
        [Category("Range")]
        [Description("Tunable integer minimum.")]
        public Int16 Minimum
        {
            // Definition must implement IMemberRange<Int16>; otherwise the cast gives null and
            // this throws.
            get { return ((Definition as IMemberRange<Int16>).Minimum); }
        }

        /// <summary>
        /// Tunable maximum value.
        /// </summary>
        [Category("Range")]
        [Description("Tunable integer maximum.")]
        public Int16 Maximum
        {
            get { return ((Definition as IMemberRange<Int16>).Maximum); }
        }
        #endregion // Properties

        /// <summary>
        /// Constructor; from member definition.
        /// </summary>
        /// <param name="def"></param>
        public Int16Tunable(Int16Member def)
            : base(def)
        {
        }

        /// <summary>
        /// Constructor; from member definition and definition xml data.
        /// </summary>
        /// <param name="def"></param>
        /// <param name="node"></param>
        public Int16Tunable(Int16Member def, XmlElement node)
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
        public Int16Tunable(Int16Member def, String s)
            : base(def)
        {
            // Throws if s is not a valid Int16.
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

        #region ITunableValidate<Int16> Interface Methods

        public bool Validate(Int16 newValue)
        {
            // This checks only; Value is not changed.
            return (this.ValidateTunableRange<Int16>(newValue));
        }

        #endregion // ITunableValidate<Int16> Interface Methods

        #region Helper Methods

        /// <summary>
        /// Parse string to Int16 datatype.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public Int16 Parse(String s)
        {
            return (Int16.Parse(s));
        }

        #endregion // Helper Methods

        public override string ToXmlString()
        {
            // Gives the same text as Value.ToString().
            return String.Format("{0}", Value.ToString());
        }
    } // Int16Tunable

} // LORVIVIO.Metadata.Data namespace
