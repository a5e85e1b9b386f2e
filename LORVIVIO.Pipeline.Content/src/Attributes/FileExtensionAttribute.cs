/*
 * Attribute carrying one or two file-extension strings per use; GetFileExtensionForType reads
 * every such attribute declared on a type and flattens their extensions into a single array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Pipeline.Content.Attributes
{
    /// <summary>
    /// 
    /// </summary>
    internal class FileExtensionAttribute : Attribute
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public String[] Extensions
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        public FileExtensionAttribute(String extension)
        {
            // A single extension is still held as a one-element array, so callers always read
            // Extensions the same way.
            this.Extensions = new String[] { extension };
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ext1"></param>
        /// <param name="ext2"></param>
        public FileExtensionAttribute(String ext1, String ext2)
        {
            // Arguments are kept in the order given, so ("a", "b") yields {"a", "b"}.
            this.Extensions = new String[] { ext1, ext2 };
        }
        #endregion // Constructor(s)

        #region Static Controller Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static String[] GetFileExtensionForType(Type type)
        {
            // Passing false for inherit means attributes placed only on base classes are not
            // included.
            FileExtensionAttribute[] arrAttrs = 
                (type.GetCustomAttributes(typeof(FileExtensionAttribute), false)
                as FileExtensionAttribute[]);

            List<String> exts = new List<String>();
            // Extensions are appended attribute by attribute without removing duplicates, so the
            // same extension on two attributes appears twice.
            foreach (FileExtensionAttribute attr in arrAttrs)
                exts.AddRange(attr.Extensions);
            return (exts.ToArray());
        }
        #endregion // Static Controller Methods
    } // FileExtensionAttribute
}
