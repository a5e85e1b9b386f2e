using System;
using System.ComponentModel;
using System.Xml;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// String Structure Member (all string storage types: member, pointer, atString,
    /// atHashString...).
    /// </summary>
    public class StringMember : MemberBase, IMemberInitialValue<String>
    {
        #region Properties
        /// <summary>
        /// Member's initial value.
        /// </summary>
        [Category("String")]
        [Description("Initial string value.")]
        public String Init { get; set; }

        /// <summary>
        /// String storage type, e.g. "atString" or "member".
        /// </summary>
        [Category("String")]
        [Description("String storage type.")]
        public String Type { get; set; }

        /// <summary>
        /// Size of a fixed string buffer (-1 when not given).
        /// </summary>
        [Category("String")]
        [Description("Size of a fixed string buffer.")]
        public int Size { get; set; }

        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return "String"; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        public StringMember(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader)
        {
            Reset();
            ParseMemberData(reader);
            this.ParseMemberInitialValueData<String>(reader);
            this.Type = reader.GetAttribute("type");
            int size;
            String sizeAttr = reader.GetAttribute("size");
            if (null != sizeAttr && Util.Parser.GetIntegerValue(sizeAttr, this, out size, -1))
                this.Size = size;
            MemberFactory.ReadToEndOfElement(reader);
        }
        #endregion // Constructor(s)

        #region Public Methods
        public override void Reset()
        {
            base.Reset();
            this.Init = String.Empty;
            this.Type = String.Empty;
            this.Size = -1;
        }

        bool IMemberInitialValue<String>.Parse(String s, ref String parseResult)
        {
            parseResult = s;
            return (true);
        }
        #endregion // Public Methods
    } // StringMember

} // LORVIVIO.Metadata.Parser namespace
