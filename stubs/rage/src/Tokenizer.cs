// Stand-in for the native rage tokenizers (fiStream, fiBaseTokenizer, fiAsciiTokenizer): an ASCII tokenizer that
// reads tokens from a text file, or builds a text file and writes it out on Save. A token is a run of characters
// up to white space or one of the punctuation characters { } ( ) [ ] < > , ; = (each a token of its own), or a
// double-quoted string. A colon stays part of its word, as in the "Vers:" and "Version:" keys of entity type files.
using System;
using System.Globalization;
using System.IO;
using System.Text;

// Each native struct's slot (m_Object) is written through pointers by NativeHandle, never by assignment.
#pragma warning disable 0649

namespace rage
{
    public struct fiStream { internal IntPtr m_Object; }
    public struct fiBaseTokenizer { internal IntPtr m_Object; }
    public struct fiAsciiTokenizer { internal IntPtr m_Object; }

    internal sealed class AsciiTokenizerData
    {
        private const string Punctuation = "{}()[]<>,;=";
        private readonly string m_Text;
        private int m_Position;
        private readonly StringBuilder m_Output;
        private int m_Indent;

        public readonly string Filename;

        public AsciiTokenizerData(string filename, bool create)
        {
            Filename = filename;
            if (create)
                m_Output = new StringBuilder();
            else
                m_Text = System.IO.File.ReadAllText(filename);
        }

        #region Reading
        private int Line
        {
            get
            {
                int line = 1;
                for (int i = 0; i < m_Position && i < m_Text.Length; ++i)
                    if (m_Text[i] == '\n')
                        ++line;
                return line;
            }
        }

        private Exception Error(string message)
        {
            return new FormatException(String.Format("{0}({1}): {2}", Filename, Line, message));
        }

        /// <summary>The next token and the position after it; null at the end of the text.</summary>
        private string Scan(out int end)
        {
            int i = m_Position;
            while (i < m_Text.Length && Char.IsWhiteSpace(m_Text[i]))
                ++i;
            if (i >= m_Text.Length)
            {
                end = i;
                return null;
            }
            if (Punctuation.IndexOf(m_Text[i]) >= 0)
            {
                end = i + 1;
                return m_Text.Substring(i, 1);
            }
            if (m_Text[i] == '"')
            {
                int close = m_Text.IndexOf('"', i + 1);
                end = close < 0 ? m_Text.Length : close + 1;
                return m_Text.Substring(i + 1, (close < 0 ? m_Text.Length : close) - i - 1);
            }
            int start = i;
            while (i < m_Text.Length && !Char.IsWhiteSpace(m_Text[i]) && Punctuation.IndexOf(m_Text[i]) < 0)
                ++i;
            end = i;
            return m_Text.Substring(start, i - start);
        }

        public string Next()
        {
            int end;
            string token = Scan(out end);
            m_Position = end;
            return token;
        }

        public bool Check(string expected, bool consume, StringComparison comparison)
        {
            int end;
            string token = Scan(out end);
            bool match = token != null && String.Equals(token, expected, comparison);
            if (match && consume)
                m_Position = end;
            return match;
        }

        public void Match(string expected)
        {
            string token = Next();
            if (token != expected)
                throw Error(String.Format("expected '{0}', found '{1}'", expected, token ?? "end of file"));
        }

        public int NextInt()
        {
            string token = Next();
            int value;
            if (token == null || !Int32.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                throw Error(String.Format("expected an integer, found '{0}'", token ?? "end of file"));
            return value;
        }

        public float NextFloat()
        {
            string token = Next();
            float value;
            if (token == null || !Single.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw Error(String.Format("expected a number, found '{0}'", token ?? "end of file"));
            return value;
        }

        public uint NextHex(bool error)
        {
            string token = Next() ?? String.Empty;
            if (token.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                token = token.Substring(2);
            uint value;
            if (UInt32.TryParse(token, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                return value;
            if (error)
                throw Error(String.Format("expected a hexadecimal number, found '{0}'", token));
            return 0;
        }
        #endregion

        #region Writing
        private StringBuilder Output
        {
            get
            {
                if (m_Output == null)
                    throw new InvalidOperationException(Filename + " was opened for reading.");
                return m_Output;
            }
        }

        public void Put(string text) { Output.Append(text); }
        public void Indent(int change) { m_Indent = Math.Max(0, m_Indent + change); }

        /// <summary>Starts a new line at the current indent, unless the output already stands at one.</summary>
        public void StartLine()
        {
            if (Output.Length > 0 && Output[Output.Length - 1] != '\n')
                Output.Append('\n');
            Output.Append('\t', m_Indent);
        }

        public void EndLine() { Output.Append('\n'); }

        public bool Save()
        {
            System.IO.File.WriteAllText(Filename, Output.ToString());
            return true;
        }
        #endregion
    }
}
