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
    /// Int8 Structure Member.
    /// </summary>
    public class Int8Member : MemberBase, IMemberInitialValue<sbyte>, IMemberRange<sbyte>, 
        IMemberStep<sbyte>, IMemberScalar
    {
        /// <summary>
        /// Member's initial value.
        /// </summary>
        [Category("Integer")]
        [Editor(typeof(NumericUpDownEditor), typeof(PropertyValueEditor))]
        [Description("Initial integer value.")]
        public sbyte Init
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
        public sbyte Minimum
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
        public sbyte Maximum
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
        public sbyte Step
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
            get { return "Int8"; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Int8Member()
        {
            // Defaults cover the full sbyte range, -128 to 127, with step 1.
            Reset();
        }

        /// <summary>
        /// Constructor, taking Member XPathNavigator and Structure XmlElementType.
        /// </summary>
        /// <param name="nav"></param>
        public Int8Member(XPathNavigator nav)
        {
            // Reset runs first so that attributes missing from the definition keep their
            // full-range defaults.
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
            this.Maximum = 127;
            this.Minimum = -128;
            this.Step = 1;
        }

        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="reader"></param>
        public Int8Member(Structure definition, XmlTextReader reader)
            : base(definition, reader)
        {
            Reset();
            ParseMemberData(reader);
            this.ParseMemberInitialValueData<sbyte>(reader);
            this.ParseMemberRangeData<sbyte>(reader);
            this.ParseMemberStepData<sbyte>(reader);
            MemberFactory.ReadToEndOfElement(reader);
        }

        #region IMember Parse Interface Methods

        bool IMemberInitialValue<sbyte>.Parse(String s, ref sbyte parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, (sbyte)0);
        }

        bool IMemberRange<sbyte>.ParseMin(String s, ref sbyte parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, this.Minimum);
        }

        bool IMemberRange<sbyte>.ParseMax(String s, ref sbyte parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, this.Maximum);
        }

        bool IMemberStep<sbyte>.Parse(String s, ref sbyte parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, (sbyte)1);
        }

        #endregion // IMember Parse Interface Methods

        #region Helper Functions

        /// <summary>
        /// Parse string representation.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public sbyte Parse(String s)
        {
            // Throws on malformed text or on values outside -128..127.
            return (SByte.Parse(s));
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
            this.ParseMemberInitialValueData<sbyte>(nav);

            // Range
            this.ParseMemberRangeData<sbyte>(nav);

            // Step
            this.ParseMemberStepData<sbyte>(nav);
        }

        #endregion // Helper Functions
    }

} // LORVIVIO.Metadata.Parser namespace
