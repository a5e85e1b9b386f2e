using System;
using System.Xml;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Constant definition: one const element of a PSC file.
    /// </summary>
    public class Constant
    {
        #region Properties
        public String Name { get; private set; }

        public String Value { get; private set; }

        public String Filename { get; private set; }
        #endregion // Properties

        #region Static Methods
        /// <summary>
        /// Create a constant from the const element the reader is on; the reader is left past the
        /// element.
        /// </summary>
        public static Constant Create(String filename, XmlTextReader reader)
        {
            Constant constant = new Constant();
            constant.Filename = filename;
            constant.Name = reader.GetAttribute("name");
            constant.Value = reader.GetAttribute("value");
            reader.Skip();
            return (constant);
        }
        #endregion // Static Methods
    } // Constant

} // LORVIVIO.Metadata.Parser namespace
