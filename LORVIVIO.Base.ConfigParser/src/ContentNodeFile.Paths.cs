using System;

namespace LORVIVIO.Base.ConfigParser
{
    public partial class ContentNodeFile
    {
        #region Properties
        /// <summary>
        /// File name, with its extension.
        /// </summary>
        public unsafe string Filename
        {
            get { return new string(Module1.ContentNodeFile_GetFilename((configParser.ContentNodeFile*)this.GetPtr())); }
        }

        /// <summary>
        /// File extension, without its dot.
        /// </summary>
        public unsafe string Extension
        {
            get { return new string(Module1.ContentNodeFile_GetExtension((configParser.ContentNodeFile*)this.GetPtr())); }
        }

        /// <summary>
        /// Absolute directory of the file.
        /// </summary>
        public unsafe string Path
        {
            get { return new string(Module1.ContentNodeFile_GetAbsoluteDirectory((configParser.ContentNodeFile*)this.GetPtr())); }
        }
        #endregion // Properties
    }
}
