/*
 * Abstract base for tokenizers that wrap a native tokenizer held in m_BaseTokenizer. Token calls
 * copy their string arguments to temporary ANSI buffers, call the native routine and free the
 * buffer before returning. Subclasses supply opening, saving, binary detection and delimiter
 * output.
 */
using System;
using System.Runtime.InteropServices;

using LORVIVIO.ManagedRage;
using LORVIVIO.ManagedRage.File;

namespace LORVIVIO.ManagedRage.File
{
    public abstract partial class BaseTokenizer : System.IDisposable
    {
        #region Constructors
        public BaseTokenizer()
        {
        }

        /// <summary>
        /// m_Initialised is static in the base class, so the first Init on any subclass sets up the
        /// native layer for all of them.
        /// </summary>
        public virtual void Init()
        {
            if (!m_Initialised)
            {
                cRage.Init();
                m_Initialised = true;
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Treats m_BaseTokenizer as an ASCII tokenizer. The unsigned result is cast to int, so
        /// values above int.MaxValue come back negative; for example 0xFFFFFFFF gives -1.
        /// </summary>
        unsafe public virtual int GetHexU32(bool error)
        {
            return (int)asciiTokenizer_GetHexU32((rage.fiAsciiTokenizer*)m_BaseTokenizer, error);
        }
        #endregion

        #region Defered Implementations
        internal abstract void Init(String filename, bool create);
        public abstract void Save();
        public abstract bool IsBinary();
        public abstract ValueType PutDelimiter(String src);

        /// <summary>
        /// By default a delimiter is read by matching it as an ordinary token.
        /// </summary>
        public virtual void GetDelimiter(String delimiter)
        {
            MatchToken(delimiter);
        }

        unsafe public virtual void MatchToken(String match)
        {
            sbyte* ansiMatch = (sbyte*)Marshal.StringToHGlobalAnsi(match);
            baseTokenizer_MatchToken(m_BaseTokenizer, ansiMatch);
            Marshal.FreeHGlobal((IntPtr)ansiMatch);
        }

        /// <summary>
        /// consume must hold a boxed bool; any other boxed type throws InvalidCastException at the
        /// cast.
        /// </summary>
        unsafe public virtual bool CheckToken(String check, ValueType consume)
        {
            sbyte* ansiCheck = (sbyte*)Marshal.StringToHGlobalAnsi(check);
            bool match = baseTokenizer_CheckToken(m_BaseTokenizer, ansiCheck, (bool)consume);
            Marshal.FreeHGlobal((IntPtr)ansiCheck);
            return match;
        }

        unsafe public virtual bool CheckIToken(String check, ValueType consume)
        {
            sbyte* ansiCheck = (sbyte*)Marshal.StringToHGlobalAnsi(check);
            bool match = baseTokenizer_CheckIToken(m_BaseTokenizer, ansiCheck, (bool)consume);
            Marshal.FreeHGlobal((IntPtr)ansiCheck);
            return match;
        }

        /// <summary>
        /// Reads the next token into a throwaway string and discards it.
        /// </summary>
        public virtual void IgnoreToken()
        {
            String token = "";
            GetToken(ref token, 1);
        }
        #endregion

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        unsafe public rage.fiStream* m_TuningStream;

        /// <summary>
        /// Every token call goes through this pointer, so it must point at a live native tokenizer
        /// before any of them runs.
        /// </summary>
        unsafe protected rage.fiBaseTokenizer* m_BaseTokenizer;

        static protected bool m_Initialised = false;
    }
}
