using System;
using System.Activities.Presentation.PropertyEditing;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using NumericUpDownEditor = System.Activities.Presentation.PropertyEditing.PropertyValueEditor;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// UInt8 Structure Member.
    /// </summary>
    public class UInt8Member : MemberBase, IMemberInitialValue<byte>, IMemberRange<byte>,
        IMemberStep<byte>, IMemberScalar
    {
        /// <summary>
        /// Member's initial value.
        /// </summary>
        [Category("Integer")]
        [Editor(typeof(NumericUpDownEditor), typeof(PropertyValueEditor))]
        [Description("Initial integer value.")]
        public byte Init
        {
            get;
            set;
        }

        /// <summary>
        /// Member minimum value.
        /// </summary>
        [Category("Integer")]
        [Editor(typeof(NumericUpDownEditor), typeof(PropertyValueEditor))]
        [Description("Minimum integer value.")]
        public byte Minimum
        {
            get;
            set;
        }

        /// <summary>
        /// Member maximum value.
        /// </summary>
        [Category("Integer")]
        [Editor(typeof(NumericUpDownEditor), typeof(PropertyValueEditor))]
        [Description("Maximum integer value.")]
        public byte Maximum
        {
            get;
            set;
        }

        /// <summary>
        /// Member step value for UI widget(s).
        /// </summary>
        [Category("Integer")]
        [Editor(typeof(NumericUpDownEditor), typeof(PropertyValueEditor))]
        [Description("UI widget increment/decrement value.")]
        public byte Step
        {
            get;
            set;
        }

        /// <summary>
        /// User-friendly type name; useful for debugging.
        /// </summary>
        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return "UInt8"; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public UInt8Member()
        {
            // Defaults cover 0 to 255, with step 1.
            Reset();
        }

        /// <summary>
        /// Constructor, taking Member XPathNavigator and Structure XmlElementType.
        /// </summary>
        /// <param name="nav"></param>
        public UInt8Member(XPathNavigator nav)
        {
            // Reset runs first so that attributes left out of the XML keep their defaults.
            Reset();
            Parse(nav);
        }

        /// <summary>
        /// Reset member to defaults.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.Init = 0;
            this.Maximum = 255;
            this.Minimum = 0;
            this.Step = 1;
        }

        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="reader"></param>
        public UInt8Member(Structure definition, XmlTextReader reader)
            : base(definition, reader)
        {
            Reset();
            ParseMemberData(reader);
            this.ParseMemberInitialValueData<byte>(reader);
            this.ParseMemberRangeData<byte>(reader);
            this.ParseMemberStepData<byte>(reader);
            MemberFactory.ReadToEndOfElement(reader);
        }

        #region IMember Parse Interface Methods

        bool IMemberInitialValue<byte>.Parse(String s, ref byte parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, (byte)0);
        }

        bool IMemberRange<byte>.ParseMin(String s, ref byte parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, this.Minimum);
        }

        bool IMemberRange<byte>.ParseMax(String s, ref byte parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, this.Maximum);
        }

        bool IMemberStep<byte>.Parse(String s, ref byte parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, (byte)1);
        }

        #endregion // IMember Parse Interface Methods

        #region Helper Functions

        /// <summary>
        /// Parse string representation.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public byte Parse(String s)
        {
            // Throws on negative, too large or non-numeric text.
            return (Byte.Parse(s));
        }

        /// <summary>
        /// Parse member definition data from XmlElement.
        /// </summary>
        /// <param name="nav"></param>
        private void Parse(XPathNavigator nav)
        {
            // Parse base element info
            ParseMemberData(nav);

            // Init value
            this.ParseMemberInitialValueData<byte>(nav);

            // Range
            this.ParseMemberRangeData<byte>(nav);

            // Step
            this.ParseMemberStepData<byte>(nav);
        }

        #endregion // Helper Functions
    }

} // LORVIVIO.Metadata.Parser namespace
