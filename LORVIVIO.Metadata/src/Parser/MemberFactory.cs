/*
 * Turns the PSC element the reader is on into a structure member object, choosing the class from
 * the element name; several names map to one class, for example "char" and "s8" both give an
 * Int8Member. Member constructors read the element's attributes and then call ReadToEndOfElement,
 * so the reader always ends past the element and the caller's loop can move on to the next
 * sibling. An unknown name is skipped and gives null, so a structure can keep loading.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml;
using LORVIVIO.Configuration;
using LORVIVIO.Metadata.Resources;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Creates structure members from PSC member elements.
    /// </summary>
    public static class MemberFactory
    {
        #region Public Methods
        /// <summary>
        /// Create the member for the element the reader is on; the reader is left past the
        /// element. An element of an unsupported type is skipped with a warning and gives null.
        /// </summary>
        public static IMember Create(IBranch branch, Structure parent, XmlTextReader reader)
        {
            // The match on the element name is case-sensitive, so "float" and "Float16" are
            // separate labels. Every branch must leave the reader past the element, or the caller
            // would read the same element again.
            switch (reader.Name)
            {
                case "char":
                case "s8":
                    return (new Int8Member(parent, reader));
                case "u8":
                case "uchar":
                    return (new UInt8Member(parent, reader));
                case "short":
                case "s16":
                    return (new Int16Member(parent, reader));
                case "u16":
                case "ushort":
                    return (new UInt16Member(parent, reader));
                case "int":
                case "s32":
                    return (new Int32Member(parent, reader));
                case "u32":
                case "uint":
                    return (new UInt32Member(parent, reader));
                // Three element names share FloatMember; only the element's attributes, not its
                // name, reach the member.
                case "float":
                case "Float16":
                case "ScalarV":
                    return (new FloatMember(parent, reader));
                case "bool":
                case "BoolV":
                    return (new BoolMember(parent, reader));
                case "string":
                    return (new StringMember(parent, reader));
                case "enum":
                    return (new EnumMember(parent, reader));
                case "bitset":
                    return (new BitsetMember(parent, reader));
                case "Color32":
                    return (CreateColor32Member(parent, reader));
                case "Vector2":
                    return (new Vector2Member(parent, reader));
                case "Vector3":
                    return (new Vector3Member(parent, reader));
                case "Vector4":
                    return (new Vector4Member(parent, reader));
                case "Vec2V":
                    return (new Vec2VMember(parent, reader));
                case "Vec3V":
                    return (new Vec3VMember(parent, reader));
                case "Vec4V":
                    return (new Vec4VMember(parent, reader));
                case "VecBoolV":
                    return (new VecBoolVMember(parent, reader));
                case "Matrix33":
                case "Mat33V":
                    return (new Matrix33MemberBase(parent, reader));
                case "Matrix34":
                case "Mat34V":
                    return (new Matrix34MemberBase(parent, reader));
                case "Matrix44":
                case "Mat44V":
                    return (new Matrix44MemberBase(parent, reader));
                case "struct":
                    return (new StructMember(parent, reader));
                case "pointer":
                    return (new PointerMember(parent, reader));
                // Only array and map members get the branch, unlike the scalar and struct cases.
                case "array":
                    return (new ArrayMember(branch, parent, reader));
                case "map":
                    return (new MapMember(branch, parent, reader));
                default:
                    // The warning is only recorded when both the parent and its dictionary exist.
                    // The element is skipped either way.
                    if (null != parent && null != parent.Dictionary)
                        parent.Dictionary.AddWarning(String.Format(SR.MemberTypeUnknown, reader.Name, parent.Filename, reader.LineNumber));
                    // Skip moves past the whole element and its children, so none of the children
                    // is read as a member. The null return lets Structure.Create continue without
                    // adding anything.
                    reader.Skip();
                    return (null);
            }
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Kept apart so that the colour type (a WPF type) is only loaded when a Color32 member is
        /// met.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IMember CreateColor32Member(Structure parent, XmlTextReader reader)
        {
            return (new Color32Member(parent, reader));
        }
        #endregion // Private Methods

        #region Internal Methods
        /// <summary>
        /// Move past the rest of a member element whose attributes have been read; the reader is
        /// on the element.
        /// </summary>
        internal static void ReadToEndOfElement(XmlTextReader reader)
        {
            // The flag must be read before ReadStartElement, because afterwards it describes the
            // next node. For <pointer name="p"/> the method returns right after ReadStartElement.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;
            // Any child content is skipped whole. The check for None stops the loop at the end of
            // input, so a truncated document cannot make it spin forever.
            while (XmlNodeType.EndElement != reader.MoveToContent() && XmlNodeType.None != reader.NodeType)
                reader.Skip();
            // The end tag is consumed only when the reader is really on one; at the end of input
            // nothing more is read.
            if (XmlNodeType.EndElement == reader.NodeType)
                reader.ReadEndElement();
        }
        #endregion // Internal Methods
    } // MemberFactory

} // LORVIVIO.Metadata.Parser namespace
