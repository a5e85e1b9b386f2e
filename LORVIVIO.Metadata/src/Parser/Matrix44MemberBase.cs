/*
 * Describes a matrix member read from XML whose initial value is sixteen floats, together with a
 * minimum, a maximum, a step and a decimal-place count. The constructor calls Reset and then the
 * XmlTextReader Parse, which runs the base-class helpers for each group before moving the reader
 * past the element. An XPathNavigator Parse reads the same groups in the same order. The explicit
 * interface methods convert strings for each group, and each passes the same default value that
 * Reset assigns.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Resources;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Matches Matrix34MemberBase in structure, including the XPathNavigator parse; the initial
    /// value of sixteen floats and FriendlyTypeName are what differ.
    /// </summary>
    public class Matrix44MemberBase : MemberBase, IMemberInitialValue<float[]>, IMemberRange<float>, IMemberStep<float>, IMemberDecimalPlace
    {
        #region Variables

        /// <summary>
        /// Sixteen zeros after Reset; the Init setter will still take an array of any length.
        /// </summary>
        private float[] m_init;
        private float m_minimum;
        private float m_maximum;
        private float m_step;
        /// <summary>
        /// Starts at -1, from Reset and also from the decimal-place parse default.
        /// </summary>
        private int m_decimalPlaces;

        #endregion // Variables

        #region Properties

        /// <summary>
        /// Initial value.
        /// </summary>
        public float[] Init
        {
            get { return this.m_init; }
            set
            {
                // Each setter goes through SetPropertyValue with a delegate that stores the value;
                // getters read the field directly, and Reset bypasses these setters.
                this.SetPropertyValue(value, () => this.Init,
                    new PropertySetDelegate(newValue => { this.m_init = ((float[])(newValue)); }));
            }
        }

        /// <summary>
        /// Minimum value.
        /// </summary>
        public float Minimum
        {
            get { return this.m_minimum; }
            set
            {
                this.SetPropertyValue(value, () => this.Minimum,
                    new PropertySetDelegate(newValue => { this.m_minimum = ((float)(newValue)); }));
            }
        }

        /// <summary>
        /// Maximum value.
        /// </summary>
        public float Maximum
        {
            get { return this.m_maximum; }
            set
            {
                this.SetPropertyValue(value, () => this.Maximum,
                    new PropertySetDelegate(newValue => { this.m_maximum = ((float)(newValue)); }));
            }
        }

        /// <summary>
        /// Step value.
        /// </summary>
        public float Step
        {
            get { return this.m_step; }
            set
            {
                this.SetPropertyValue(value, () => this.Step,
                    new PropertySetDelegate(newValue => { this.m_step = ((float)(newValue)); }));
            }
        }

        /// <summary>
        /// Display precision.
        /// </summary>
        public int DecimalPlaces
        {
            get { return this.m_decimalPlaces; }
            set
            {
                this.SetPropertyValue(value, () => this.DecimalPlaces,
                    new PropertySetDelegate(newValue => { this.m_decimalPlaces = ((int)(newValue)); }));
            }
        }

        /// <summary>
        /// Human readable type name (used in the Structure Browser).
        /// </summary>
        [Browsable(false)]
        public override string FriendlyTypeName
        {
            get { return "Matrix44"; }
        }

        #endregion // Properties

        #region Constructor(s)

        public Matrix44MemberBase(Structure definition, XmlTextReader reader)
            : base(definition, reader)
        {
            // Reset comes before Parse, so anything the element does not set stays at its default.
            this.Reset();
            this.Parse(reader);
        }


        #endregion // Constructor(s)

        #region Reset

        /// <summary>
        /// Reset to defaults.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Sixteen elements, the same count that IMemberInitialValue.Parse passes.
            this.m_init = new float[16];
            this.m_maximum = 3.4028234e+35f;  // These values will be overridden by the parsed values.
            this.m_minimum = -3.4028234e+35f;  // Makes the XML schema valid.
            // The step and decimal-place defaults match the values that their parse methods pass
            // below.
            this.m_step = 0.1f;
            this.m_decimalPlaces = -1;
        }

        #endregion // Reset

        #region IMemberInitialValue

        bool IMemberInitialValue<float[]>.Parse(String s, ref float[] parseResult)
        {
            // Passes a count of 16 and 0f, the same length and fill value that Reset gives m_init.
            return Util.Parser.GetMulitpleFloatValuesFromString(s, this, out parseResult, 16, 0f);
        }

        #endregion // IMemberInitialValue

        #region IMemberRange

        bool IMemberRange<float>.ParseMin(String s, ref float parseResult)
        {
            // The two bounds share one magnitude with opposite signs, the same as in Reset.
            return Util.Parser.GetFloatValue(s, this, out parseResult, -3.4028234e+35f);
        }

        bool IMemberRange<float>.ParseMax(String s, ref float parseResult)
        {
            return Util.Parser.GetFloatValue(s, this, out parseResult, 3.4028234e+35f);
        }

        #endregion // IMemberRange

        #region IMemberStep

        bool IMemberStep<float>.Parse(String s, ref float parseResult)
        {
            // 0.1f matches the step that Reset sets.
            return Util.Parser.GetFloatValue(s, this, out parseResult, 0.1f);
        }

        #endregion // IMemberStep

        #region IMemberDecimalPlace

        bool IMemberDecimalPlace.Parse(String s, ref int parseResult)
        {
            // -1 matches the DecimalPlaces value that Reset sets.
            return Util.Parser.GetIntegerValue(s, this, out parseResult, -1);
        }

        #endregion // IMemberDecimalPlace

        #region Parse Functions

        /// <summary>
        /// Parse with XPath.
        /// </summary>
        /// <param name="nav"></param>
        private void Parse(XPathNavigator nav)
        {
            // The same five groups, in the same order, as the reader overload; there are no tags
            // to step over on a navigator.
            this.ParseMemberData(nav);
            this.ParseMemberInitialValueData<float[]>(nav);
            this.ParseMemberRangeData<float>(nav);
            this.ParseMemberStepData<float>(nav);
            this.ParseMemberDecimalPlaceData(nav);
        }

        /// <summary>
        /// Parse the structure data.
        /// </summary>
        /// <param name="reader"></param>
        private void Parse(XmlTextReader reader)
        {
            // Read before ReadStartElement, because afterwards the reader sits on a different
            // node.
            bool empty = reader.IsEmptyElement;
            this.ParseMemberData(reader);
            // These helpers see the reader still on the start tag, where the element's attributes
            // are available.
            this.ParseMemberInitialValueData<float[]>(reader);
            this.ParseMemberRangeData<float>(reader);
            this.ParseMemberStepData<float>(reader);
            this.ParseMemberDecimalPlaceData(reader);

            // On an empty element this consumes the whole element, so the end-tag read below is
            // guarded by empty.
            reader.ReadStartElement();
            // Text between the tags is read and dropped before the end tag is checked.
            if (reader.NodeType == XmlNodeType.Text)
                reader.ReadString();

            if (!empty && reader.NodeType == XmlNodeType.EndElement)
                reader.ReadEndElement();
        }

        #endregion // Parse Functions
    }

} // LORVIVIO.Metadata.Parser namespace
