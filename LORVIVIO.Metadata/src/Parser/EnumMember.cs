/*
 * Parses one enum member element of a structure definition and later ties it to its enumeration.
 * The constructor resets the member and reads its attributes, leaving the enumeration unresolved.
 * PostprocessInternal then finds the Enumeration whose type name matches EnumType and copies its
 * values. Only after that can TryGetValue turn names or numbers into values, and can
 * CanBeInstanced succeed. GetName turns values back into names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Resources;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Enum Structure Member; its values come from an enumdef resolved by post-processing.
    /// </summary>
    public class EnumMember : MemberBase, IMemberEnumValues, IMemberInitialValue<String>, IMemberScalar
    {
        #region Properties
        /// <summary>
        /// Initial value name.
        /// </summary>
        [Category("Enum")]
        [Description("Initial value.")]
        public String Init { get; set; }

        /// <summary>
        /// Enumeration data type name.
        /// </summary>
        [Category("Enum")]
        [Description("Enumeration type.")]
        public String EnumType { get; private set; }

        /// <summary>
        /// Enumeration value names and values; set by post-processing.
        /// </summary>
        [Category("Enum")]
        [Description("Enum values.")]
        public Dictionary<String, long> Values { get; set; }

        /// <summary>
        /// Enumeration definition; set by post-processing.
        /// </summary>
        [Browsable(false)]
        public Enumeration Enumeration { get; private set; }

        /// <summary>
        /// TunableBase.Name falls back to this type name when the member has no name, as an array
        /// element does.
        /// </summary>
        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return "Enum"; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        public EnumMember(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader)
        {
            // Reset runs first so that Values starts as null, which marks the enumeration as
            // unresolved until post-processing.
            Reset();
            ParseMemberData(reader);
            this.ParseMemberInitialValueData<String>(reader);
            String type = reader.GetAttribute("type");
            // A missing type attribute leaves EnumType empty, so post-processing cannot resolve it
            // and records an error.
            this.EnumType = (null == type ? String.Empty : Namespace.ConvertDataTypeToFriendlyName(type));
            MemberFactory.ReadToEndOfElement(reader);
        }
        #endregion // Constructor(s)

        #region Public Methods
        public override void Reset()
        {
            base.Reset();
            this.Init = String.Empty;
            this.EnumType = String.Empty;
            this.Values = null;
        }

        /// <summary>
        /// Value of an enumeration name or number; false when it is neither.
        /// </summary>
        public bool TryGetValue(String s, out long value)
        {
            // Input is trimmed and names are tried before numbers. With Values {A=0, B=5}, " B "
            // gives 5, while "7" is not a name and falls through to integer parsing. A null string
            // is treated as empty.
            String name = (null == s ? String.Empty : s.Trim());
            if (null != this.Values && this.Values.TryGetValue(name, out value))
                return (true);
            return (Util.Parser.TryParseInteger(name, out value));
        }

        /// <summary>
        /// Name of an enumeration value, or the number as text when it has no name.
        /// </summary>
        public String GetName(long value)
        {
            // Uses the first name the enumeration gives for the value; a value with no name, such
            // as 9, comes back as "9".
            String name = (null == this.Enumeration ? null : this.Enumeration.GetName(value));
            return (null == name ? value.ToString() : name);
        }

        /// <summary>
        /// The initial value stays as text, so any name is accepted here even if the enumeration
        /// does not define it.
        /// </summary>
        bool IMemberInitialValue<String>.Parse(String s, ref String parseResult)
        {
            parseResult = s;
            return (true);
        }

        public override bool CanBeInstanced()
        {
            // Checked after post-processing: a member whose enumeration was never found still has
            // Values null and is refused.
            bool canBeInstanced = base.CanBeInstanced();
            if (null == this.Values)
            {
                Metadata.Log.Error("Unable to instance an enum member whose enumeration of type '{0}' is unresolved.\nLocation: {1} Line {2} Position {3}", EnumType, Filename, LineNumber, LinePosition);
                canBeInstanced = false;
            }
            return (canBeInstanced);
        }
        #endregion // Public Methods

        #region MemberBase Overrides
        protected override void PostprocessInternal(StructureDictionary defDict, ref Dictionary<int, Object> lookup)
        {
            Object enumeration;
            // Lookup entries are keyed by the hash code of a type name, so EnumType must already
            // be the friendly name.
            if (lookup.TryGetValue(this.EnumType.GetHashCode(), out enumeration) && enumeration is Enumeration)
            {
                this.Enumeration = (enumeration as Enumeration);
                // Copies the values, so changing this member's Values leaves the shared
                // Enumeration untouched.
                this.Values = new Dictionary<String, long>(this.Enumeration.Values);
            }
            else if (null != this.Dictionary)
            {
                // Values stays null, so CanBeInstanced later refuses this member.
                this.Dictionary.AddError(String.Format(SR.EnumUnresolvedRef, this.EnumType, Filename, LineNumber));
            }
        }
        #endregion // MemberBase Overrides
    } // EnumMember

} // LORVIVIO.Metadata.Parser namespace
