using System;
using System.ComponentModel;
using System.Xml;
using LORVIVIO.Metadata.Util;
using System.Windows.Media;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Defines a Color32 member.
    /// </summary>
    public class Color32Member : MemberBase, IMemberInitialValue<Color>
    {
        #region Fields

        /// <summary>
        /// Private field for the <see cref="Init"/> property.
        /// </summary>
        private Color m_init;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Gets the initial value of this member.
        /// </summary>
        [Category("Colour")]
        [Description("Initial colour value.")]
        public Color Init
        {
            get { return m_init; }
            set
            {
                SetPropertyValue(value, () => this.Init,
                    new PropertySetDelegate(delegate(Object newValue) { this.m_init = (Color)newValue; }));
            }
        }

        /// <summary>
        /// Gets the user-friendly type name for this member.
        /// </summary>
        [Browsable(false)]
        public override string FriendlyTypeName
        {
            get { return "Colour32"; }
        }

        #endregion Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="reader"></param>
        public Color32Member(Structure definition, XmlTextReader reader)
            : base(definition, reader)
        {
            // Defaults are set first, so a member without an initial value keeps default(Color).
            Reset();
            Parse(reader);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Resets this instance of the parser.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // default(Color) has every channel zero, so the colour is fully transparent black.
            m_init = default(Color);
        }
        #endregion // Controller Methods

        /// <summary>
        /// Parses the string into its instance
        /// </summary>
        /// <param name="s"></param>
        /// <param name="parseResult"></param>
        /// <returns></returns>
        bool IMemberInitialValue<Color>.Parse(string s, ref Color parseResult)
        {
            // Colors.Black is passed as the fallback value to GetColourValue.
            return Util.Parser.GetColourValue(s, this, out parseResult, Colors.Black);
        }

        #region Private Functions
        /// <summary>
        /// Parse from current location.
        /// </summary>
        /// <param name="reader"></param>
        private void Parse(XmlTextReader reader)
        {
            // Captured before ReadStartElement moves the reader, because afterwards the element
            // can no longer be told apart as self-closing.
            bool isEmptyElement = reader.IsEmptyElement;
            ParseMemberData(reader);
            this.ParseMemberInitialValueData<Color>(reader);
            // Consumes the start tag after the member and initial-value data have been read from
            // its attributes.
            reader.ReadStartElement();
            if (!isEmptyElement)
            {
                if (reader.NodeType == XmlNodeType.Text)
                    reader.ReadString();
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.ReadEndElement();
            }
        }
        #endregion // Private Functions
    }
}
