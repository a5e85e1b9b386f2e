using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Resources;
using LORVIVIO.Metadata.Util;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Metadata.Parser
{

    /// <summary>
    /// Defines a bitset member.
    /// </summary>
    public class BitsetMember : MemberBase, IMemberEnumValues, IMemberInitialValue<string>
    {

        #region Enumerations

        /// <summary>
        /// Specifies the format type of the bitset member.
        /// </summary>
        public enum BitsetType
        {
            /// <summary>
            /// The bitset is of type; atFixedBitSet8
            /// </summary>
            Fixed8,

            /// <summary>
            /// The bitset is of type; atFixedBitSet16
            /// </summary>
            Fixed16,

            /// <summary>
            /// The bitset is of type; atFixedBitSet32
            /// </summary>
            Fixed32,

            /// <summary>
            /// The bitset is of type; atFixedBitSet (Size number of bits)
            /// </summary>
            Fixed,

            /// <summary>
            /// The bitset is of type; atVariableBitSet
            /// </summary>
            atBitSet,
        }

        #endregion Enumerations

        #region Fields

        /// <summary>
        /// Private field for the <see cref="Init"/> property.
        /// </summary>
        private string m_init;

        /// <summary>
        /// Private field for the <see cref="Type"/> property.
        /// </summary>
        private BitsetType m_type;

        /// <summary>
        /// Private field for the <see cref="Size"/> property.
        /// </summary>
        private uint m_size;

        /// <summary>
        /// Private field for the <see cref="EnumType"/> property.
        /// </summary>
        private string m_enumType;

        /// <summary>
        /// Private field for the <see cref="Values"/> property.
        /// </summary>
        private Dictionary<string, long> m_values;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the initial value of the bitset.
        /// </summary>
        [Description("Initial value.")]
        [Category("Bitset")]
        public string Init
        {
            get { return m_init; }
            set
            {
                SetPropertyValue(value, () => this.Init,
                    new PropertySetDelegate(delegate(Object newValue) { this.m_init = (string)newValue; }));
            }
        }

        /// <summary>
        /// Gets or sets the type of bitset this member is.
        /// </summary>
        [Description("Bitset type; specifying number of bits.")]
        [Category("Bitset")]
        public BitsetType Type
        {
            get { return m_type; }
            set
            {
                SetPropertyValue(value, () => this.Type,
                    new PropertySetDelegate(delegate(Object newValue) { this.m_type = (BitsetType)newValue; }));
            }
        }

        /// <summary>
        /// The number of bits, specified as numBits="#".
        /// </summary>
        [Category("Bitset")]
        [Description("Size (in bits) of the bitset.")]
        public uint Size
        {
            get { return m_size; }
            set
            {
                SetPropertyValue(value, () => this.Size,
                    new PropertySetDelegate(delegate(Object newValue) { this.m_size = (uint)newValue; }));
            }
        }

        /// <summary>
        /// Optional enum type to use for the named bits.
        /// </summary>
        [Category("Bitset")]
        [Description("Enum to use for the bit names (optional).")]
        public string EnumType
        {
            get { return m_enumType; }
            set
            {
                SetPropertyValue(value, () => this.EnumType,
                    new PropertySetDelegate(delegate(Object newValue) { this.m_enumType = (string)newValue; }));
            }
        }

        /// <summary>
        /// Enumeration values to use for the named bits.
        /// </summary>
        public Enumeration EnumerationValues
        {
            get
            {
                return enumerationValues;
            }
        }
        private bool usesValues = false;

        private Enumeration enumerationValues = null;

        /// <summary>
        /// [Enum only] Enumeration values to use for the named bits.
        /// </summary>
        [Description("Enum values.")]
        [Category("Enum")]
        public Dictionary<string, long> Values
        {
            get { return m_values; }
            set
            {
                SetPropertyValue(value, () => this.Values,
                    new PropertySetDelegate(delegate(Object newValue) { this.m_values = (Dictionary<string, long>)newValue; }));
            }
        }

        #endregion Properties

        /// <summary>
        /// Gets the user-friendly type name for this member.
        /// </summary>
        [Browsable(false)]
        public override string FriendlyTypeName
        {
            get { return "Bitset"; }
        }

        #region Constructor(s)
        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="reader"></param>
        public BitsetMember(Structure definition, XmlTextReader reader)
            : base(definition, reader)
        {
            // Defaults must be set before Parse, because attributes only override what they name:
            // size 32 and Fixed32 stay when numBits or type is absent.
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

            m_enumType = String.Empty;
            m_values = null;
            m_size = 32;
            m_type = BitsetType.Fixed32;
        }

        /// <summary>
        /// Necessary resolution after all metadata has been loaded.
        /// </summary>
        protected override void PostprocessInternal(StructureDictionary defDict, ref Dictionary<int, object> lookup)
        {
            // The enumeration is looked up by the hash code of its name, so the lookup table must
            // be keyed the same way. Nothing here runs when the member has no "values" attribute.
            if (!String.IsNullOrEmpty(EnumType))
            {
                object enumeration = null;
                lookup.TryGetValue(EnumType.GetHashCode(), out enumeration);
                if (enumeration is Enumeration)
                {
                    enumerationValues = enumeration as Enumeration;
                    // With numBits="use_values", the size is the enumeration's value count and
                    // replaces any size set during parsing, including the 8/16/32 from a fixed
                    // type.
                    if (usesValues)
                    {
                        Size = (uint)enumerationValues.Values.Count;
                    }
                    
                    // Make sure we can make this into a copy.
                    this.m_values = new Dictionary<string, long>((enumeration as Enumeration).Values);

                    if (!String.IsNullOrEmpty(Init))
                    {
                        // Make sure to format the initvalue correctly to make it look pretty.
                        string[] initValues = this.Init.Split(new char[]{'|'}, StringSplitOptions.RemoveEmptyEntries);
                        List<string> validValues = new List<string>();

                        foreach (String val in initValues)
                        {
                            if (!this.Values.ContainsKey(val))
                            {
                                Dictionary.AddWarning(String.Format(SR.BitsetInvalidInitialValue, val, Filename, LineNumber));
                                continue;
                            }
                            else
                                validValues.Add(val);
                        }

                        // The kept names are rejoined with single spaces, not '|'. For example,
                        // "A|Bogus|B" becomes "A B" and warns about "Bogus". If no name is valid,
                        // Init ends up empty.
                        this.m_init = String.Empty;
                        foreach (String val in validValues)
                            this.m_init += val + " ";

                        // Writes the field directly, so Init's setter is not called for this
                        // rewrite.
                        this.m_init = Init.Trim();
                    }
                }
                else
                {
                    // Values stays null here, which CanBeInstanced later reports.
                    Dictionary.AddError(String.Format(SR.BitsetUnresolvedRef, EnumType, Filename, LineNumber));
                }
            }
        }

        /// <summary>
        /// Method used to check if this member can be correctly instanced.
        /// </summary>
        /// <returns>True when this member can be instanced; otherwise false.</returns>
        public override bool CanBeInstanced()
        {
            bool canBeInstanced = base.CanBeInstanced();

            // If there is no enum type defined, all checks can be bypassed.
            if (String.IsNullOrWhiteSpace(EnumType))
            {
                return canBeInstanced;
            }

            // Check for the enum values being null. This means some unknown location was incorrectly referenced.
            if (this.Values == null)
            {
                Metadata.Log.Error("Unable to instance a bitset member whose enumeration of type '{0}' is unresolved.\nLocation: {1} Line {2} Position {3}", EnumType, Filename, LineNumber, LinePosition);
                canBeInstanced = false;
            }

            return canBeInstanced;
        }
        #endregion // Controller Methods

        #region Private Functions
        /// <summary>
        /// Parse from current location.
        /// </summary>
        /// <param name="reader"></param>
        private void Parse(XmlTextReader reader)
        {
            // Read before anything consumes the start tag, because the reader's position changes
            // once ParseAttributes calls ReadStartElement.
            bool isEmptyElement = reader.IsEmptyElement;
            ParseMemberData(reader);
            // The initial value is read from the same element before ParseAttributes moves the
            // reader past it.
            this.ParseMemberInitialValueData<string>(reader);
            ParseAttributes(reader);
            if (!isEmptyElement)
            {
                // Any text content is read and discarded, then the end tag is consumed.
                if (reader.NodeType == XmlNodeType.Text)
                    reader.ReadString();
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.ReadEndElement();
            }
        }

        private void ParseAttributes(XmlTextReader reader)
        {
            EnumType = reader.GetAttribute("values");
            EnumType = EnumType == null ? String.Empty : EnumType;
            String mod = reader.GetAttribute("numBits");
            int val;
            // A missing or blank numBits keeps the current size (32 after Reset).
            if (!String.IsNullOrEmpty(mod) &&!String.IsNullOrWhiteSpace(mod))
            {
                // The size is deferred to PostprocessInternal, which takes it from the
                // enumeration's value count.
                if (mod == "use_values")
                {
                    this.usesValues = true;
                }
                else
                {
                    val = 0;
                    // Size changes only if the text parses as an integer. An unparsable value
                    // leaves the earlier size.
                    if (Util.Parser.GetIntegerValue(mod, this, out val, 0))
                        Size = (uint)val;
                }
            }

            String type = reader.GetAttribute("type");
            // The fixed8/16/32 types overwrite any numBits size with 8, 16 or 32. So numBits only
            // takes effect for fixed, atBitSet, or when the type is missing or unknown.
            switch (type)
            {
                case "fixed8":
                    Type = BitsetType.Fixed8;
                    Size = 8;
                    break;
                case "fixed16":
                    Type = BitsetType.Fixed16;
                    Size = 16;
                    break;
                case "fixed":
                    Type = BitsetType.Fixed;
                    break;
                case "fixed32":
                    Type = BitsetType.Fixed32;
                    Size = 32;
                    break;
                case "atBitSet":
                    Type = BitsetType.atBitSet;
                    break;
                // On a missing or unknown type, Type stays at its current value (Fixed32 after
                // Reset). An error is recorded and parsing continues.
                default:
                    String error;
                    if (type == null)
                    {
                        error = String.Format(SR.BitsetTypeMissing, type, Filename, LineNumber);
                    }
                    else
                    {
                        error = String.Format(SR.BitsetTypeInvalid, type, Filename, LineNumber);
                    }
                    Dictionary.AddError(error);
                    break;
            }

            // Consumes the start tag. It must come after every GetAttribute call, because
            // attributes are read from the current element.
            reader.ReadStartElement();
        }
        #endregion // Private Functions

        /// <summary>
        /// Parses the string into its instance
        /// </summary>
        /// <param name="s"></param>
        /// <param name="parseResult"></param>
        /// <returns></returns>
        bool IMemberInitialValue<string>.Parse(string s, ref string parseResult)
        {
            // Any string is accepted as is. Flag names are checked only in PostprocessInternal,
            // once the enumeration has been resolved.
            parseResult = s.Clone() as string;
            return true;
        }
    } // BitsetMember
}
