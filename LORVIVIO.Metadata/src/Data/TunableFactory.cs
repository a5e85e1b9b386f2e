/*
 * Maps a member definition to the tunable class that holds its value and creates that tunable as a
 * default, from text, or from an XML element. Create sends structures, arrays, maps and pointers
 * to their own constructors and everything else to CreateScalar; both CreateScalarMember overloads
 * go straight to CreateScalar. Every result passes through SetParent, because scalar tunables are
 * constructed without a parent. An unmatched definition, including null, logs a warning and yields
 * null, which callers receive as-is.
 */
using System;
using System.Xml;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Creates tunables for member definitions: default values, values parsed from text, or
    /// values read from an XML element. Members of a type without a tunable give null.
    /// </summary>
    public static class TunableFactory
    {
        #region Public Methods
        /// <summary>
        /// Create a tunable holding the member's default (initial) value.
        /// </summary>
        public static ITunable Create(IModel tunableParent, IMember definition)
        {
            ITunable tunable;
            // The checks run in this order, and the first matching definition type decides the
            // tunable class.
            if (definition is StructMember)
                tunable = new StructureTunable(definition as StructMember, tunableParent);
            else if (definition is ArrayMember)
                tunable = new ArrayTunable(definition as ArrayMember, tunableParent);
            else if (definition is MapMember)
                tunable = new MapTunable(definition as MapMember, tunableParent);
            else if (definition is PointerMember)
                tunable = new PointerTunable(definition as PointerMember, tunableParent);
            else
                tunable = CreateScalar(definition, null, null);
            return (SetParent(tunable, tunableParent));
        }

        /// <summary>
        /// Create a tunable for a single-value member from its text form.
        /// </summary>
        public static ITunable CreateScalarMember(IModel tunableParent, IMember definition, String value)
        {
            // A null value falls through to the default, since CreateScalar uses the text only
            // when it is non-null.
            return (SetParent(CreateScalar(definition, null, value), tunableParent));
        }

        /// <summary>
        /// Create a tunable for a single-value member from its XML element.
        /// </summary>
        public static ITunable CreateScalarMember(IModel tunableParent, IMember definition, XmlElement node)
        {
            // A null node with this overload also gives the default value.
            return (SetParent(CreateScalar(definition, node, null), tunableParent));
        }
        #endregion // Public Methods

        #region Private Methods
        private static ITunable SetParent(ITunable tunable, IModel parent)
        {
            // A null tunable, a tunable not derived from HierarchicalModelBase, or a null parent
            // leaves the parent unset; the tunable is returned in every case.
            if (tunable is HierarchicalModelBase && null != parent)
                (tunable as HierarchicalModelBase).ParentModel = parent;
            return (tunable);
        }

        /// <summary>
        /// Scalar tunable from an element, a text value, or (both null) the default.
        /// </summary>
        private static ITunable CreateScalar(IMember def, XmlElement node, String s)
        {
            // For each type the element wins over the text, and the text over the default. With a
            // node and s = "5", the node is read and "5" is ignored.
            if (def is Int8Member)
                return (null != node ? new Int8Tunable(def as Int8Member, node) : null != s ? new Int8Tunable(def as Int8Member, s) : new Int8Tunable(def as Int8Member, (def as Int8Member).Init.ToString()));
            if (def is Int16Member)
                return (null != node ? new Int16Tunable(def as Int16Member, node) : null != s ? new Int16Tunable(def as Int16Member, s) : new Int16Tunable(def as Int16Member, (def as Int16Member).Init.ToString()));
            if (def is Int32Member)
                return (null != node ? new Int32Tunable(def as Int32Member, node) : null != s ? new Int32Tunable(def as Int32Member, s) : new Int32Tunable(def as Int32Member, (def as Int32Member).Init.ToString()));
            if (def is UInt8Member)
                return (null != node ? new UInt8Tunable(def as UInt8Member, node) : null != s ? new UInt8Tunable(def as UInt8Member, s) : new UInt8Tunable(def as UInt8Member, (def as UInt8Member).Init.ToString()));
            if (def is UInt16Member)
                return (null != node ? new UInt16Tunable(def as UInt16Member, node) : null != s ? new UInt16Tunable(def as UInt16Member, s) : new UInt16Tunable(def as UInt16Member, (def as UInt16Member).Init.ToString()));
            if (def is UInt32Member)
                return (null != node ? new UInt32Tunable(def as UInt32Member, node) : null != s ? new UInt32Tunable(def as UInt32Member, s) : new UInt32Tunable(def as UInt32Member, (def as UInt32Member).Init.ToString()));
            if (def is FloatMember)
                return (null != node ? new FloatTunable(def as FloatMember, node) : null != s ? new FloatTunable(def as FloatMember, s) : new FloatTunable(def as FloatMember));
            if (def is BoolMember)
                return (null != node ? new BoolTunable(def as BoolMember, node) : null != s ? new BoolTunable(def as BoolMember, s) : new BoolTunable(def as BoolMember));
            if (def is StringMember)
                return (null != node ? new StringTunable(def as StringMember, node) : null != s ? new StringTunable(def as StringMember, s) : new StringTunable(def as StringMember));
            if (def is EnumMember)
                return (null != node ? new EnumTunable(def as EnumMember, node) : null != s ? new EnumTunable(def as EnumMember, s) : new EnumTunable(def as EnumMember));
            if (def is BitsetMember)
                return (null != node ? new BitsetTunable(def as BitsetMember, node) : null != s ? new BitsetTunable(def as BitsetMember, s) : new BitsetTunable(def as BitsetMember));
            if (def is Vector2Member)
                return (null != node ? new Vector2Tunable(def as Vector2Member, node) : null != s ? new Vector2Tunable(def as Vector2Member, s) : new Vector2Tunable(def as Vector2Member));
            if (def is Vector3Member)
                return (null != node ? new Vector3Tunable(def as Vector3Member, node) : null != s ? new Vector3Tunable(def as Vector3Member, s) : new Vector3Tunable(def as Vector3Member));
            if (def is Vector4Member)
                return (null != node ? new Vector4Tunable(def as Vector4Member, node) : null != s ? new Vector4Tunable(def as Vector4Member, s) : new Vector4Tunable(def as Vector4Member));

            // A null definition logs an empty name and the type "null" rather than throwing.
            Metadata.Log.Warning("Member '{0}' of type {1} has no tunable; its data is not kept.",
                (null == def ? "" : def.Name), (null == def ? "null" : def.FriendlyTypeName));
            return (null);
        }
        #endregion // Private Methods
    } // TunableFactory
}
