using System;

namespace LORVIVIO.Base.Metadata.Attributes
{
    /// <summary>
    /// Used to mark generated code automatically by the Code Generator at the property level.
    /// Marking code as generated allows us to create tools that can work out what
    /// code can be manipulated by tools and what can't.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Property)]
    public class CodeGeneratedPropertyAttribute : Attribute
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CodeGeneratedPropertyAttribute()
        {
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.Base.Metadata.Attributes namespace
