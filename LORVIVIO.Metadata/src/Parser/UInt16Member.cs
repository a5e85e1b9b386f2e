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
    /// UInt16 Structure Member.
    /// </summary>
    public class UInt16Member : MemberBase, IMemberInitialValue<UInt16>, IMemberRange<UInt16>,
        IMemberStep<UInt16>, IMemberScalar
    {
        /// <summary>
        /// Member's initial value.
        /// </summary>
        [Category("Integer")]
        [Editor(typeof(NumericUpDownEditor), typeof(PropertyValueEditor))]
        [Description("Initial integer value.")]
        public UInt16 Init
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
        public UInt16 Minimum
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
        public UInt16 Maximum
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
        public UInt16 Step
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
            get { return "UInt16"; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public UInt16Member()
        {
            // Defaults cover 0 to 65535, with step 1.
            Reset();
        }

        /// <summary>
        /// Constructor, taking Member XPathNavigator and Structure XmlElementType.
        /// </summary>
        /// <param name="nav"></param>
        public UInt16Member(XPathNavigator nav)
        {
            // Reset runs first so that attributes left out of the XML keep their defaults.
            Reset();
            Parse(nav);
        }

        /// <summary>
        /// Resets member to defaults.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.Init = 0;
            this.Maximum = 65535;
            this.Minimum = 0;
            this.Step = 1;
        }

        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="reader"></param>
        public UInt16Member(Structure definition, XmlTextReader reader)
            : base(definition, reader)
        {
            Reset();
            ParseMemberData(reader);
            this.ParseMemberInitialValueData<UInt16>(reader);
            this.ParseMemberRangeData<UInt16>(reader);
            this.ParseMemberStepData<UInt16>(reader);
            MemberFactory.ReadToEndOfElement(reader);
        }

        #region IMember Parse Interface Methods

        bool IMemberInitialValue<UInt16>.Parse(String s, ref UInt16 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, (UInt16)0);
        }

        bool IMemberRange<UInt16>.ParseMin(String s, ref UInt16 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, this.Minimum);
        }

        bool IMemberRange<UInt16>.ParseMax(String s, ref UInt16 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, this.Maximum);
        }

        bool IMemberStep<UInt16>.Parse(String s, ref UInt16 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, (UInt16)1);
        }

        #endregion // IMember Parse Interface Methods

        #region Helper Functions

        /// <summary>
        /// Parse string representation.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public UInt16 Parse(String s)
        {
            // Throws on negative, too large or non-numeric text.
            return (UInt16.Parse(s));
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
            this.ParseMemberInitialValueData<UInt16>(nav);

            // Range
            this.ParseMemberRangeData<UInt16>(nav);

            // Step
            this.ParseMemberStepData<UInt16>(nav);
        }

        #endregion // Helper Functions
    }

} // LORVIVIO.Metadata.Parser namespace
