using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.ManagedRage.File
{
    public abstract partial class BaseTokenizer
    {
        #region Public Functions
        /// <summary>
        /// Reads the next token into dest, cut to maxLen - 1 characters. Returns its length; 0 at the end of
        /// the file.
        /// </summary>
        unsafe public virtual int GetToken(ref String dest, int maxLen)
        {
            sbyte* buffer = (sbyte*)Marshal.AllocHGlobal(System.Math.Max(maxLen, 1));
            int length = baseTokenizer_GetToken(m_BaseTokenizer, buffer, maxLen);
            dest = new String(buffer, 0, length);
            Marshal.FreeHGlobal((IntPtr)buffer);
            return length;
        }

        unsafe public virtual int GetInt()
        {
            return baseTokenizer_GetInt(m_BaseTokenizer);
        }

        unsafe public virtual float GetFloat()
        {
            return baseTokenizer_GetFloat(m_BaseTokenizer);
        }

        public virtual bool CheckToken(String check)
        {
            return CheckToken(check, true);
        }

        public virtual bool CheckIToken(String check)
        {
            return CheckIToken(check, true);
        }

        /// <summary>
        /// Writes the text as it is; the second argument is not used by text tokenizers.
        /// </summary>
        unsafe public virtual void Put(String src, int flags)
        {
            sbyte* ansiText = (sbyte*)Marshal.StringToHGlobalAnsi(src);
            baseTokenizer_Put(m_BaseTokenizer, ansiText);
            Marshal.FreeHGlobal((IntPtr)ansiText);
        }

        /// <summary>
        /// Writes the value followed by a space.
        /// </summary>
        public virtual void Put(int value)
        {
            Put(value.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ", 0);
        }

        /// <summary>
        /// Writes the value (round-trip form) followed by a space.
        /// </summary>
        public virtual void Put(float value)
        {
            Put(value.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + " ", 0);
        }

        /// <summary>
        /// Starts a new line at the current indent.
        /// </summary>
        unsafe public virtual void StartLine()
        {
            baseTokenizer_StartLine(m_BaseTokenizer);
        }

        unsafe public virtual void EndLine()
        {
            baseTokenizer_EndLine(m_BaseTokenizer);
        }

        /// <summary>
        /// Changes the indent of the lines started after this call by change levels.
        /// </summary>
        unsafe public virtual void Indent(int change)
        {
            baseTokenizer_Indent(m_BaseTokenizer, change);
        }
        #endregion
    }
}
