using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.ManagedRage.File
{
    /// <summary>
    /// Text tokenizer over a file: reads its tokens, or, when created, builds the file and writes it on Save.
    /// Create one through TokenUtility.
    /// </summary>
    public partial class AsciiTokenizer : BaseTokenizer
    {
        private String m_Filename;

        #region Defered Implementations
        internal unsafe override void Init(String filename, bool create)
        {
            Init();
            m_Filename = filename;
            sbyte* ansiFilename = (sbyte*)Marshal.StringToHGlobalAnsi(filename);
            try
            {
                m_BaseTokenizer = (rage.fiBaseTokenizer*)new_ascii_tokenizer(ansiFilename, create);
            }
            finally
            {
                Marshal.FreeHGlobal((IntPtr)ansiFilename);
            }
        }

        unsafe public override void Save()
        {
            asciiTokenizer_Save((rage.fiAsciiTokenizer*)m_BaseTokenizer);
        }

        public override bool IsBinary()
        {
            return false;
        }

        /// <summary>
        /// A delimiter is written as it is. Returns true.
        /// </summary>
        public override ValueType PutDelimiter(String src)
        {
            Put(src, 0);
            return true;
        }
        #endregion

        public String GetFilename()
        {
            return m_Filename;
        }

        protected override unsafe void Dispose(bool disposing)
        {
            if (m_BaseTokenizer != null)
            {
                delete_tokenizer(m_BaseTokenizer);
                m_BaseTokenizer = null;
            }
            base.Dispose(disposing);
        }
    }
}
