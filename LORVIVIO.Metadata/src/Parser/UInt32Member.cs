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
    /// UInt32 Structure Member.
    /// </summary>
    public class UInt32Member : MemberBase, IMemberInitialValue<UInt32>, IMemberRange<UInt32>,
        IMemberStep<UInt32>, IMemberScalar
    {
        /// <summary>
        /// Member's initial value.
        /// </summary>
        [Category("Integer")]
        [Editor(typeof(NumericUpDownEditor), typeof(PropertyValueEditor))]
        [Description("Initial integer value.")]
        public UInt32 Init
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
        public UInt32 Minimum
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
        public UInt32 Maximum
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
        public UInt32 Step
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
            get { return "UInt32"; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public UInt32Member()
        {
            // Defaults cover the whole UInt32 range, with step 1.
            Reset();
        }

        /// <summary>
        /// Constructor, taking Member XPathNavigator and Structure XmlElementType.
        /// </summary>
        /// <param name="nav"></param>
        public UInt32Member(XPathNavigator nav)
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
            this.Maximum = UInt32.MaxValue;
            this.Minimum = 0;
            this.Step = 1;
        }

        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="reader"></param>
        public UInt32Member(Structure definition, XmlTextReader reader)
            : base(definition, reader)
        {
            Reset();
            ParseMemberData(reader);
            this.ParseMemberInitialValueData<UInt32>(reader);
            this.ParseMemberRangeData<UInt32>(reader);
            this.ParseMemberStepData<UInt32>(reader);
            MemberFactory.ReadToEndOfElement(reader);
        }

        #region IMember Parse Interface Methods

        bool IMemberInitialValue<UInt32>.Parse(String s, ref UInt32 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, (UInt32)0);
        }

        bool IMemberRange<UInt32>.ParseMin(String s, ref UInt32 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, this.Minimum);
        }

        bool IMemberRange<UInt32>.ParseMax(String s, ref UInt32 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, this.Maximum);
        }

        bool IMemberStep<UInt32>.Parse(String s, ref UInt32 parseResult)
        {
            return Util.Parser.GetIntegralValue(s, this, out parseResult, (UInt32)1);
        }

        #endregion // IMember Parse Interface Methods

        #region Helper Functions

        /// <summary>
        /// Parse string representation.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public UInt32 Parse(String s)
        {
            UInt32 result = this.Init;
            // Unlike the other member types, this never throws; bad input gives back Init, for
            // example "-5" with Init 7 returns 7.
            return (UInt32.TryParse(s, out result) == true ? result : this.Init);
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
            this.ParseMemberInitialValueData<UInt32>(nav);

            // Range
            this.ParseMemberRangeData<UInt32>(nav);

            // Step
            this.ParseMemberStepData<UInt32>(nav);
        }

        #endregion // Helper Functions
    }

} // LORVIVIO.Metadata.Parser namespace
