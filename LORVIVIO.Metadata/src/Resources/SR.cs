/*
 * Holds the format strings used when definition parsing reports errors and warnings. Each is
 * passed to String.Format with arguments in the order its placeholders number them.
 */
using System;

namespace LORVIVIO.Metadata.Resources
{
    /// <summary>
    /// Message texts for definition (PSC) parsing errors and warnings. Each takes the offending
    /// value (where there is one) followed by the filename and line number.
    /// </summary>
    internal static class SR
    {
        /// <summary>
        /// The array and map "missing" messages have no offending value, so the location uses {0}
        /// and {1}. Callers pass two arguments to these and three to the others.
        /// </summary>
        public static readonly String ArrayElementMissing = "Array member has no element type.\\r\\nLocation: {0} Line {1}";
        public static readonly String ArrayTypeInvalid = "Array type '{0}' is not valid.\\r\\nLocation: {1} Line {2}";
        public static readonly String ArrayTypeMissing = "Array member has no type attribute.\\r\\nLocation: {0} Line {1}";
        public static readonly String MapElementMissing = "Map member has no element type.\\r\\nLocation: {0} Line {1}";
        public static readonly String MapTypeInvalid = "Map key type '{0}' is not valid.\\r\\nLocation: {1} Line {2}";
        public static readonly String MapTypeMissing = "Map member has no key attribute.\\r\\nLocation: {0} Line {1}";
        public static readonly String BitsetInvalidInitialValue = "Bitset initial value '{0}' is not a value of its enumeration.\\r\\nLocation: {1} Line {2}";
        public static readonly String BitsetUnresolvedRef = "Bitset enumeration '{0}' is not defined.\\r\\nLocation: {1} Line {2}";
        public static readonly String BitsetTypeInvalid = "Bitset type '{0}' is not valid.\\r\\nLocation: {1} Line {2}";
        /// <summary>
        /// Still takes three arguments even though it reports a missing attribute; the first is
        /// placed just before the full stop.
        /// </summary>
        public static readonly String BitsetTypeMissing = "Bitset member has no type attribute{0}.\\r\\nLocation: {1} Line {2}";
        public static readonly String EnumUnresolvedRef = "Enumeration '{0}' is not defined.\\r\\nLocation: {1} Line {2}";
        public static readonly String StructUnresolvedRef = "Structure '{0}' is not defined.\\r\\nLocation: {1} Line {2}";
        public static readonly String StructDuplicateMember = "Member '{0}' is defined twice.\\r\\nLocation: {1} Line {2}";
        public static readonly String MemberTypeUnknown = "Member type '{0}' is not supported.\\r\\nLocation: {1} Line {2}";
        public static readonly String ValueInvalid = "Value '{0}' is not valid.\\r\\nLocation: {1} Line {2}";
    } // SR

} // LORVIVIO.Metadata.Resources namespace
