/*
 * Describes a map member read from an XML element: the "key" attribute sets the key type, and the
 * element's child elements are turned into the value type through MemberFactory. The constructor
 * runs Reset and then Parse, so a new instance is already filled in from the reader.
 * PostprocessInternal must run later to link the value type to its definition, and it may clear
 * that value type. CanBeInstanced then checks the key type against the same accepted list that
 * parsing uses, and it requires a value type that is non-null and can itself be instanced.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Xml;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Util;
using LORVIVIO.Metadata.Resources;
using LORVIVIO.Base.Logging;
using LORVIVIO.Metadata.Data;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Map member definition object.
    /// </summary>
    public class MapMember :
        MemberBase
    {
        #region Variables

        /// <summary>
        /// Type of items in the map.
        /// </summary>
        private IMember m_elementType;
        /// <summary>
        /// Structure if the array type is a structure.
        /// </summary>
        private String m_sElementStructureType;
        /// <summary>
        /// Key type.
        /// </summary>
        private String m_sKeyType;

        #endregion // Variables

        #region Properties

        /// <summary>
        /// Map value type
        /// </summary>
        [Category("Map")]
        [Description("Map value type.")]
        public IMember ElementType
        {
            get { return m_elementType; }
            set { m_elementType = value; }
        }

        /// <summary>
        /// Array value type
        /// </summary>
        [Category("Map")]
        [Description("Array value type.")]
        public String ElementStructureType
        {
            get { return m_sElementStructureType; }
            set { m_sElementStructureType = value; }
        }

        /// <summary>
        /// Map key type.
        /// </summary>
        [Category("Map")]
        [Description("Map key type.")]
        public String KeyType
        {
            get { return m_sKeyType; }
            set { m_sKeyType = value; }
        }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public MapMember(LORVIVIO.Configuration.IBranch branch, Structure definition, XmlTextReader reader)
        : base(definition, reader)
        {
            // Reset runs first so that Parse fills values in over defaults; by the time the
            // constructor returns, the reader has moved past this element.
            this.Reset();
            this.Parse(branch, reader);
        }

        #endregion // Constructor

        #region Postprocess

        /// <summary>
        /// This is where all objects are linked with their definition objects.
        /// </summary>
        protected override void PostprocessInternal(StructureDictionary defDict, ref System.Collections.Generic.Dictionary<int, object> lookup)
        {
            // A map element with no child element leaves ElementType null; this is recorded in the
            // Dictionary error list with file and line rather than thrown.
            if (null == ElementType)
            {
                this.Dictionary.AddError(String.Format(SR.MapElementMissing, Filename, LineNumber));
            }
            else
            {
                // The value type is postprocessed first, with the same dictionary and lookup, so
                // its Definition is already linked when the check below runs.
                this.ElementType.Postprocess(defDict, ref lookup);
                if (this.ElementType is StructMember)
                {
                    // determine if we should null out configuration-specific structs
                    if ((this.ElementType as StructMember).Definition == null)
                    {
                        // Clearing ElementType here makes CanBeInstanced later log that the item
                        // type isn't defined and return false for this map.
                        this.ElementType = null;
                    }
                }
            }
        }

        #endregion // Postprocess

        #region CanBeInstanced

        /// <summary>
        /// Returns true if this member can be instanced by a structure instancer.
        /// </summary>
        /// <returns></returns>
        public override bool CanBeInstanced()
        {
            // The base result is kept and can only be lowered to false; none of the checks below
            // returns early, so every problem is logged in one call.
            bool result = base.CanBeInstanced();

            // This list must stay in step with ParseAttributes. A null KeyType (no "key"
            // attribute) falls to default, so both an absent key and one such as "u64" log an
            // error and make the result false.
            switch (this.KeyType)
            {
                case "s8":
                case "u8":
                case "s16":
                case "u16":
                case "s32":
                case "u32":
                case "atHashString":
                case "atHashValue":
                    break;
                default:
                    Metadata.Log.Error("Unable to instance a map member whose key type isn't recognised as valid.\nLocation: {0} Line {1} Position {2}", this.Filename, this.LineNumber, this.LinePosition);
                    result = false;
                    break;
            }

            if (this.ElementType == null)
            {
                Metadata.Log.Error("Unable to instance a map member whose item type definition isn't defined.\nLocation: {0} Line {1} Position {2}", this.Filename, this.LineNumber, this.LinePosition);
                result = false;
            }
            else
            {
                // A value type that is present still blocks instancing when its own CanBeInstanced
                // returns false.
                if (!this.ElementType.CanBeInstanced())
                {
                    result = false;
                }
            }

            return result;
        }

        #endregion // CanBeInstanced

        #region Parse Functions

        /// <summary>
        /// Parse the structure data.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="reader"></param>
        private void Parse(LORVIVIO.Configuration.IBranch branch, XmlTextReader reader)
        {
            // IsEmptyElement has to be read now, while the reader is on the start tag, because
            // ParseAttributes calls ReadStartElement and moves it.
            bool empty = reader.IsEmptyElement;
            this.ParseMemberData(reader);
            this.ParseAttributes(reader);
            if (!empty)
            {
                // Only a non-empty element has children and an end tag to consume; for an empty
                // element, ReadStartElement has already moved past the whole element.
                this.ParseArrayMemberData(branch, reader);

                // Text left after the value element is read and dropped, so that the end tag can
                // be matched next.
                if (reader.NodeType == XmlNodeType.Text)
                    reader.ReadString();

                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Element attributes.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseAttributes(XmlTextReader reader)
        {
            // GetAttribute gives null when "key" is absent, which lets the default branch tell a
            // missing key apart from an unknown one.
            this.KeyType = reader.GetAttribute("key");
            switch (this.KeyType)
            {
                case "s8":
                case "u8":
                case "s16":
                case "u16":
                case "s32":
                case "u32":
                case "atHashString":
                case "atHashValue":
                    break;
                // An invalid key is only recorded as an error: parsing continues, KeyType keeps
                // the bad value, and CanBeInstanced rejects it later.
                default: 
                    {
                        String error;
                        if (null == this.KeyType)
                            error = String.Format(SR.MapTypeMissing, Filename, LineNumber);
                        else
                            error = String.Format(SR.MapTypeInvalid, this.KeyType, Filename, LineNumber);

                        this.Dictionary.AddError(error);
                    } break;
            }
            // All attributes must be read before this call, because it moves the reader off the
            // start tag onto the element's content.
            reader.ReadStartElement();
        }

        /// <summary>
        /// Array Member Data.
        /// </summary>
        private void ParseArrayMemberData(LORVIVIO.Configuration.IBranch branch, XmlTextReader reader)
        {
            // MoveToContent skips whitespace and comments. The loop runs once per child element,
            // and each new member replaces ElementType, so the last child element decides the
            // value type.
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                this.ElementType = MemberFactory.Create(branch, this.ParentStructure, reader);
                // Only a non-null result is flagged and inspected; a null from the factory leaves
                // ElementType null for PostprocessInternal to report.
                if (this.ElementType != null)
                {
                    this.ElementType.IsSubMember = true;
                    if (this.ElementType is StructMember)
                    {
                        // ElementStructureType is only written when the value is a struct; for any
                        // other value type it keeps its earlier value.
                        ElementStructureType = (this.ElementType as StructMember).m_sStructureType;
                    }
                }
            }
        }

        #endregion // Parse Functions
    }

} // LORVIVIO.Metadata.Parser namespace
