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
    /// Int32 Structure Member.
    /// </summary>
    public class Int32Member : MemberBase, IMemberInitialValue<Int32>, IMemberRange<Int32>,
        IMemberStep<Int32>, IMemberScalar
    {
        /// <summary>
        /// Member's initial value.
        /// </summary>
        [Category("Integer")]
        [Editor(typeof(NumericUpDownEditor), typeof(PropertyValueEditor))]
        [Description("Initial integer value.")]
        public Int32 Init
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
        public Int32 Minimum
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
        public Int32 Maximum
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
        public Int32 Step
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
            get { return "Int32"; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Int32Member()
        {
            // Defaults cover the whole Int32 range, with step 1.
            Reset();
        }

        /// <summary>
        /// Constructor, taking Member XPathNavigator and Structure XmlElementType.
        /// </summary>
        /// <param name="nav"></param>
        public Int32Member(XPathNavigator nav)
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
            this.Maximum = Int32.MaxValue;
            this.Minimum = Int32.MinValue;
            this.Step = 1;
        }

        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="reader"></param>
        public Int32Member(Structure definition, XmlTextReader reader)
            : base(definition, reader)
        {
            Reset();
            ParseMemberData(reader);
            this.ParseMemberInitialValueData<Int32>(reader);
            this.ParseMemberRangeData<Int32>(reader);
            this.ParseMemberStepData<Int32>(reader);
            MemberFactory.ReadToEndOfElement(reader);
        }

        #region IMember Parse Interface Methods

        bool IMemberInitialValue<Int32>.Parse(String s, ref Int32 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, (Int32)0);
        }

        bool IMemberRange<Int32>.ParseMin(String s, ref Int32 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, this.Minimum);
        }

        bool IMemberRange<Int32>.ParseMax(String s, ref Int32 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, this.Maximum);
        }

        bool IMemberStep<Int32>.Parse(String s, ref Int32 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, (Int32)1);
        }

        #endregion // IMember Parse Interface Methods

        #region Helper Functions

        /// <summary>
        /// Parse string representation.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public Int32 Parse(String s)
        {
            // Throws FormatException or OverflowException on bad input.
            return (Int32.Parse(s));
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
            this.ParseMemberInitialValueData<Int32>(nav);

            // Range
            this.ParseMemberRangeData<Int32>(nav);

            // Step
            this.ParseMemberStepData<Int32>(nav);
        }
        #endregion // Helper Functions
    }

} // LORVIVIO.Metadata.Parser namespace
