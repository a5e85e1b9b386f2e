using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies that the property pointer policy to use.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PointerPolicyAttribute : Attribute
    {
        public PointerPolicyAttribute(
            string pointerPolicy,
            Type pointerType = null,
            string fromString = null,
            string toString = null)
        {
            PointerPolicy = pointerPolicy;
            PointerType = pointerType;
            // These hold method names only. They are not resolved or checked here.
            FromString_MethodName = fromString;
            ToString_MethodName = toString;

            // The flags are computed once with an ordinal, case-sensitive comparison. At most one
            // is true, and all are false for any unrecognised or null policy string.
            PolicyIsExternal = string.Equals(PointerPolicy, "External");
            PolicyIsOwner = string.Equals(PointerPolicy, "Owner");
            PolicyIsSimpleOwner = string.Equals(PointerPolicy, "SimpleOwner");
            PolicyIsLink = string.Equals(PointerPolicy, "Link");
            PolicyIsLazyLink = string.Equals(PointerPolicy, "LazyLink");
        }

        /// <summary>
        /// Gets the type of pointer that's used.
        /// </summary>
        public Type PointerType { get; }

        /// <summary>
        /// Gets the pointer policy that's associated with this property.
        /// </summary>
        public string PointerPolicy { get; }

        /// <summary>
        /// Gets a value indicating whether the pointer policy is external.
        /// </summary>
        public bool PolicyIsExternal { get; }

        /// <summary>
        /// Gets a value indicating whether the pointer policy is owner.
        /// </summary>
        public bool PolicyIsOwner { get; }

        /// <summary>
        /// Gets a value indicating whether the pointer policy is simple owner.
        /// </summary>
        public bool PolicyIsSimpleOwner { get; }

        /// <summary>
        /// Gets a value indicating whether the pointer policy is link.
        /// </summary>
        public bool PolicyIsLink { get; }

        /// <summary>
        /// Gets a value indicating whether the pointer policy is lazy link.
        /// </summary>
        public bool PolicyIsLazyLink { get; }

        /// <summary>
        /// Gets the call from string method.
        /// </summary>
        public string FromString_MethodName { get; }

        /// <summary>
        /// Gets the call to string method.
        /// </summary>
        public string ToString_MethodName { get; }
    } // LORVIVIO.Editor.Attributes.PointerPolicyAttribute
} // LORVIVIO.Editor.Attributes
