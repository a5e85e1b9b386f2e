/*
 * Describes a float field of a structure, read from its member element: an initial value, a range,
 * a UI step and a decimal-place count. The constructor resets every setting to its default before
 * the parsers overwrite what the element supplies. Each Parse method falls back to the same value
 * that Reset gives that setting.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Float Structure Member.
    /// </summary>
    public class FloatMember : MemberBase, IMemberInitialValue<float>, IMemberRange<float>,
        IMemberStep<float>, IMemberDecimalPlace, IMemberScalar
    {
        #region Properties
        [Category("Float")]
        [Description("Initial float value.")]
        public float Init { get; set; }

        [Category("Float")]
        [Description("Minimum float value.")]
        public float Minimum { get; set; }

        [Category("Float")]
        [Description("Maximum float value.")]
        public float Maximum { get; set; }

        [Category("Float")]
        [Description("UI widget increment/decrement value.")]
        public float Step { get; set; }

        [Category("Float")]
        [Description("UI widget decimal places.")]
        public int DecimalPlaces { get; set; }

        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return "Float"; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        public FloatMember(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader)
        {
            // Runs before the parsers so that settings the element omits end up with the values
            // assigned in Reset.
            Reset();
            ParseMemberData(reader);
            this.ParseMemberInitialValueData<float>(reader);
            this.ParseMemberRangeData<float>(reader);
            this.ParseMemberStepData<float>(reader);
            this.ParseMemberDecimalPlaceData(reader);
            // Leaves the reader past this member's element.
            MemberFactory.ReadToEndOfElement(reader);
        }
        #endregion // Constructor(s)

        #region Public Methods
        public override void Reset()
        {
            base.Reset();
            this.Init = 0.0f;
            // The default range is symmetric: Minimum is the negative of Maximum.
            this.Minimum = -3.4028234e+35f;
            this.Maximum = 3.4028234e+35f;
            this.Step = 0.1f;
            this.DecimalPlaces = -1;
        }

        bool IMemberInitialValue<float>.Parse(String s, ref float parseResult)
        {
            // Each fallback here equals the value Reset assigns the same setting, so a rejected
            // attribute gives the same result as a missing one.
            return Util.Parser.GetFloatValue(s, this, out parseResult, 0.0f);
        }

        bool IMemberRange<float>.ParseMin(String s, ref float parseResult)
        {
            return Util.Parser.GetFloatValue(s, this, out parseResult, -3.4028234e+35f);
        }

        bool IMemberRange<float>.ParseMax(String s, ref float parseResult)
        {
            return Util.Parser.GetFloatValue(s, this, out parseResult, 3.4028234e+35f);
        }

        bool IMemberStep<float>.Parse(String s, ref float parseResult)
        {
            return Util.Parser.GetFloatValue(s, this, out parseResult, 0.1f);
        }

        bool IMemberDecimalPlace.Parse(String s, ref int parseResult)
        {
            return Util.Parser.GetIntegerValue(s, this, out parseResult, -1);
        }
        #endregion // Public Methods
    } // FloatMember

} // LORVIVIO.Metadata.Parser namespace
