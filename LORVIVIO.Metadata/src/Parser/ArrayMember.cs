/*
 * Builds an array member from the XML element of a structure definition and records its element
 * type, size and storage kind. The constructor resets the common fields, then parsing reads the
 * size, the common attributes and the type from the start tag, consumes that tag, and builds the
 * element member from the child elements through MemberFactory. Post-processing resolves the
 * element against the structure dictionary and drops a struct element whose definition stayed
 * unresolved, keeping only its recorded type name for FriendlyTypeName. CanBeInstanced then fails
 * when the element is missing or cannot itself be instanced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml;
using LORVIVIO.Configuration;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Resources;

namespace LORVIVIO.Metadata.Parser
{

    /// <summary>
    /// Parser array member.
    /// </summary>
    public class ArrayMember : MemberBase
    {
        #region Properties
        /// <summary>
        /// Array element type.
        /// </summary>
        [Category("Array")]
        [Description("Array element type.")]
        public IMember ElementType { get; set; }

        /// <summary>
        /// Array element type.
        /// </summary>
        [Category("Array")]
        [Description("Array element type.")]
        public String ElementStructureType { get; set; }

        /// <summary>
        /// Static size of array (required for some types).
        /// </summary>
        [Category("Array")]
        [Description("Static size of array (required for some types).")]
        public int Size { get; set; }

        /// <summary>
        /// Type of the array.
        /// </summary>
        [Category("Array")]
        [Description("Type of the array.")]
        public ArrayClass ArrayType { get; set; }

        /// <summary>
        /// Member variable name to use for the size.
        /// </summary>  
        [Category("Array")]
        [Description("Member variable name to use for the size.")]
        public String SizeVariable { get; set; }

        /// <summary>
        /// Number of bits to use for the index (16, 32)
        /// </summary>
        [Category("Array")]
        [Description("Number of bits to use for the index (16, 32).")]
        public int IndexBits { get; set; }
        #endregion // Properties

        #region Enumerations
        /// <summary>
        /// Storage kind of the array; ParseAttributes maps the "type" attribute to every value here
        /// except STL_vector.
        /// </summary>
        public enum ArrayClass
        {
            RAGE_atArray,
            RAGE_atFixedArray,
            RAGE_atRangeArray,
            Pointer,
            Member,
            STL_vector,
        };
        #endregion // Enumerations

        #region IMember Interface
        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                // ElementType is null after post-processing clears an unresolved struct element;
                // the recorded structure type name is used then.
                builder.AppendFormat("Array of {0}", null != ElementType ? ElementType.FriendlyTypeName : ElementStructureType);
                return (builder.ToString());
            }

        }
        #endregion // IMember Interface

        #region Constructor(s)
        public ArrayMember(IBranch branch, Structure definition, XmlTextReader reader)
            : base(definition, reader)
        {
            // Reset must come before Parse so that HideFrom is an empty array when the element has
            // no hideFrom attribute, because ParseMemberData assigns it only when the attribute is
            // present.
            Reset();
            Parse(branch, reader);
        }
        #endregion // Constructor(s)

        #region MemberBase Overrides
        /// <summary>
        /// Post-process this member.
        /// </summary>
        protected override void PostprocessInternal(StructureDictionary defDict, ref Dictionary<int, Object> lookup)
        {
            // ElementType is null here when no child element produced a member.
            if (null == ElementType)
            {
                Dictionary.AddError(String.Format(SR.ArrayElementMissing, Filename, LineNumber));
                return;
            }

            // The base Postprocess runs PostprocessInternal only on its first call, so repeated
            // post-processing of the element does no extra work.
            ElementType.Postprocess(defDict, ref lookup);

            if (ElementType is StructMember)
            {
                if ((ElementType as StructMember).Definition == null)
                {
                    // Clearing the element makes CanBeInstanced fail, and FriendlyTypeName then
                    // falls back to ElementStructureType.
                    ElementType = null;
                }
            }
        }
        #endregion // MemberBase Overrides

        #region Public methods
        /// <summary>
        /// Returns whether the member is a fixed size array or not
        /// </summary>
        /// <returns>True if the member is a fixed size array, false if a dynamic array</returns>
        public bool IsFixedSize()
        {
            // RAGE_atArray, STL_vector and any other value count as dynamic.
            switch (ArrayType)
            {
                case ArrayClass.RAGE_atFixedArray: { return true; }
                case ArrayClass.RAGE_atRangeArray: { return true; }
                case ArrayClass.Pointer: { return true; }
                case ArrayClass.Member: { return true; }
                default: { return false; }
            }
        }

        /// <summary>
        /// Return status of whether this member can be instanced.
        /// </summary>
        /// <returns>True if this member can be instanced, false otherwise.</returns>
        public override bool CanBeInstanced()
        {
            // The base check passes when the name is not blank, when there is no parent structure,
            // or when the member is a sub-member.
            bool canBeInstanced = base.CanBeInstanced();

            if (ElementType == null)
            {
                Metadata.Log.Error("Unable to instance a array member whose item type definition isn't defined.\nLocation: {0} Line {1} Position {2}", Filename, LineNumber, LinePosition);
                canBeInstanced = false;
            }
            else
            {
                if (!ElementType.CanBeInstanced())
                {
                    canBeInstanced = false;
                }
            }

            return (canBeInstanced);
        }
        #endregion // Public methods

        #region Parsing
        /// <summary>
        /// Parser object method.
        /// </summary>
        /// <param name="reader"></param>
        private void Parse(IBranch branch, XmlTextReader reader)
        {
            // This must be read before ParseAttributes calls ReadStartElement, which moves the
            // reader off the start tag.
            bool isEmpty = reader.IsEmptyElement;

            // Size stays -1 when the attribute is missing or is not an integer; for example,
            // size="8" gives 8, while size="eight" leaves -1.
            Size = -1;
            String sizeAttr = reader.GetAttribute("size");
            if (null != sizeAttr)
            {
                int size = 0;
                if (Int32.TryParse(sizeAttr, out size))
                {
                    Size = size;
                }
            }

            // ParseMemberData reads the name (with "m_" removed), ui_name, ui_liveedit,
            // description, noInit, onWidgetChanged, hideWidgets and hideFrom while the reader is
            // still on the start tag.
            ParseMemberData(reader);
            ParseAttributes(reader);

            if (!isEmpty)
            {
                ParseArrayMemberData(branch, reader);

                // Stray text content is skipped and the closing tag consumed, so the reader ends
                // after this array element.
                if (XmlNodeType.Text == reader.NodeType)
                    reader.ReadString();

                if (XmlNodeType.EndElement == reader.NodeType)
                    reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Parse array specific attribute data.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseAttributes(XmlTextReader reader)
        {
            // A missing or unknown type logs an error and leaves ArrayType at its enum default,
            // RAGE_atArray.
            String type = reader.GetAttribute("type");
            switch (type)
            {
                case "member":
                    ArrayType = ArrayClass.Member;
                    break;
                case "pointer":
                    ArrayType = ArrayClass.Pointer;
                    break;
                // "virtual" is treated the same as "pointer".
                case "virtual":
                    ArrayType = ArrayClass.Pointer;
                    break;
                case "atArray":
                    ArrayType = ArrayClass.RAGE_atArray;
                    break;
                case "atFixedArray":
                    ArrayType = ArrayClass.RAGE_atFixedArray;
                    break;
                case "atRangeArray":
                    ArrayType = ArrayClass.RAGE_atRangeArray;
                    break;
                default:
                    String message = null != type ?
                        String.Format(SR.ArrayTypeInvalid, type, Filename, LineNumber) :
                        String.Format(SR.ArrayTypeMissing, Filename, LineNumber);
                    Dictionary.AddError(message);
                    break;
            }

            // Consuming the start tag positions the reader on the child content that
            // ParseArrayMemberData reads.
            reader.ReadStartElement();
        }

        /// <summary>
        /// Parse array member subelements.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseArrayMemberData(IBranch branch, XmlTextReader reader)
        {
            // MoveToContent skips whitespace and comments; each child element's result overwrites
            // ElementType, so the last child decides the element type, and a null result leaves no
            // element.
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                ElementType = MemberFactory.Create(branch, ParentStructure, reader);
                if (ElementType != null)
                {
                    // Marking the element as a sub-member lets it pass the base CanBeInstanced
                    // without a name.
                    ElementType.IsSubMember = true;
                    if (ElementType is StructMember)
                    {
                        // The struct type name is saved here because post-processing may later set
                        // ElementType to null.
                        ElementStructureType = (ElementType as StructMember).m_sStructureType;
                    }
                }
            }
        }
        #endregion // Parsing
    }

} // LORVIVIO.Metadata.Parser namespace
