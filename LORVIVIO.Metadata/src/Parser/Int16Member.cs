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
    /// Int16 Structure Member.
    /// </summary>
    public class Int16Member : MemberBase, IMemberInitialValue<Int16>, IMemberRange<Int16>,
        IMemberStep<Int16>, IMemberScalar
    {
        /// <summary>
        /// Member's initial value.
        /// </summary>
        [Category("Integer")]
        [Editor(typeof(NumericUpDownEditor), typeof(PropertyValueEditor))]
        [Description("Initial integer value.")]
        public Int16 Init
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
        public Int16 Minimum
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
        public Int16 Maximum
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
        public Int16 Step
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
            get { return "Int16"; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Int16Member()
        {
            // Defaults cover the full Int16 range, -32768 to 32767, with step 1.
            Reset();
        }

        /// <summary>
        /// Constructor, taking Member XPathNavigator and Structure XmlElementType.
        /// </summary>
        /// <param name="nav"></param>
        public Int16Member(XPathNavigator nav)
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
            this.Maximum = 32767;
            this.Minimum = -32768;
            this.Step = 1;
        }

        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="reader"></param>
        public Int16Member(Structure definition, XmlTextReader reader)
            : base(definition, reader)
        {
            Reset();
            ParseMemberData(reader);
            this.ParseMemberInitialValueData<Int16>(reader);
            this.ParseMemberRangeData<Int16>(reader);
            this.ParseMemberStepData<Int16>(reader);
            MemberFactory.ReadToEndOfElement(reader);
        }

        #region IMember Parse Interface Methods

        bool IMemberInitialValue<Int16>.Parse(String s, ref Int16 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, (Int16)0);
        }

        bool IMemberRange<Int16>.ParseMin(String s, ref Int16 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, this.Minimum);
        }

        bool IMemberRange<Int16>.ParseMax(String s, ref Int16 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, this.Maximum);
        }

        bool IMemberStep<Int16>.Parse(String s, ref Int16 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, (Int16)1);
        }

        #endregion // IMember Parse Interface Methods

        #region Helper Functions

        /// <summary>
        /// Parse string representation.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public Int16 Parse(String s)
        {
            // Throws on bad text or on values outside -32768..32767.
            return (Int16.Parse(s));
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
            this.ParseMemberInitialValueData<Int16>(nav);

            // Range
            this.ParseMemberRangeData<Int16>(nav);

            // Step
            this.ParseMemberStepData<Int16>(nav);
        }
        #endregion // Helper Functions
    }

} // LORVIVIO.Metadata.Parser namespace
