using System;

namespace LORVIVIO.Base.Metadata.Attributes
{
    /// <summary>
    /// Used to mark generated code automatically by the Code Generator.  Can be used at either the class,
    /// struct or enum level.  Marking code as generated allows us to create tools that can work out what
    /// code can be manipulated by tools and what can't.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Enum)]
    public class CodeGeneratedAttribute : Attribute
    {
        #region Properties

        /// <summary>
        /// Null when the default constructor is used; the full constructor always sets all three
        /// properties.
        /// </summary>
        public string DefinitionFilename { get; }

        public byte[] DefinitionTextFileChecksum { get; }

        public byte[] DefinitionUnicodeFileChecksum { get; }

        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CodeGeneratedAttribute()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="definitionFilename"></param>
        /// <param name="definitionTextFileChecksum"></param>
        /// <param name="definitionUnicodeFileChecksum"></param>
        public CodeGeneratedAttribute(String definitionFilename, byte[] definitionTextFileChecksum, byte[] definitionUnicodeFileChecksum)
        {
            // Empty or whitespace-only names are rejected as well as null, and the exception names
            // no parameter.
            if (String.IsNullOrWhiteSpace(definitionFilename))
            {
                throw new ArgumentException("Invalid filename provided.");
            }

            if (definitionTextFileChecksum == null)
            {
                throw new ArgumentNullException("definitionTextFileChecksum");
            }

            if (definitionUnicodeFileChecksum == null)
            {
                throw new ArgumentNullException("definitionUnicodeFileChecksum");
            }

            this.DefinitionFilename = definitionFilename;
            this.DefinitionTextFileChecksum = definitionTextFileChecksum;
            this.DefinitionUnicodeFileChecksum = definitionUnicodeFileChecksum;
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.Base.Metadata.Attributes namespace
