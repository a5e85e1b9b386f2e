/*
 * Describes a bool field of a structure, read from that member's element in the definition XML.
 * Its only setting beyond the shared member data is an initial value, which defaults to false.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Bool Structure Member.
    /// </summary>
    public class BoolMember : MemberBase, IMemberInitialValue<bool>, IMemberScalar
    {
        #region Properties
        [Category("Bool")]
        [Description("Initial bool value.")]
        public bool Init { get; set; }

        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return "bool"; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        public BoolMember(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader)
        {
            // Reset runs first so anything the element leaves out keeps its default;
            // ReadToEndOfElement then leaves the reader past this member.
            Reset();
            ParseMemberData(reader);
            this.ParseMemberInitialValueData<bool>(reader);
            MemberFactory.ReadToEndOfElement(reader);
        }
        #endregion // Constructor(s)

        #region Public Methods
        public override void Reset()
        {
            base.Reset();
            this.Init = false;
        }

        bool IMemberInitialValue<bool>.Parse(String s, ref bool parseResult)
        {
            // Text the parser rejects falls back to false, the same value Reset gives.
            return Util.Parser.GetBoolValue(s, this, out parseResult, false);
        }
        #endregion // Public Methods
    } // BoolMember

} // LORVIVIO.Metadata.Parser namespace
