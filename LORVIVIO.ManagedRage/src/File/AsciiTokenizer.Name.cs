using System;

namespace LORVIVIO.ManagedRage.File
{
    public partial class AsciiTokenizer
    {
        /// <summary>
        /// The file the tokenizer reads or writes, as GetFilename.
        /// </summary>
        public String Filename()
        {
            return m_Filename;
        }

        /// <summary>
        /// The tokenizer's name, used in messages: the file it was opened on.
        /// </summary>
        public String GetName()
        {
            return m_Filename;
        }
    }
}
