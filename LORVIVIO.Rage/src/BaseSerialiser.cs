using System;
using System.Text;
using LORVIVIO.ManagedRage;
using LORVIVIO.ManagedRage.File;
using LORVIVIO.ManagedRage.Math;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Rage
{
    /// <summary>
    /// BaseSerialiser is an abstract base class; it cannot be directly 
    /// instantiated and must be implemented.
    /// </summary>
    public abstract class BaseSerialiser : ISerialiser
    {
        /// <summary> The tokenizer (ascii or binary)
        /// </summary>
        /// <remarks>
        /// Could consider relaxing the encapsulation here but want to give some
        /// thought into how exporters may use the Write/Read methods otherwise.
        /// </remarks>
        public BaseTokenizer Tokenizer { get; set; }

        /// <summary> True if we are saving/writing to the file
        /// </summary>
        public bool Writing { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        internal BaseSerialiser(BaseTokenizer tokenizer, bool writing)
        {
            this.Tokenizer = tokenizer;
            this.Writing = writing;
        }

        #region ISerialiser interface
        /// <summary>
        /// Serialise a bool boolean  value to the file in Ascii format
        /// </summary>
        public void Serialise(ref bool value, string tag)
        {
            BeginValue(ref tag);
            Serialise(ref value);
            EndValue();
        }

        /// <summary>
        /// Serialise a boolean boolean  value to the file in Ascii format
        /// </summary>
        public void Serialise(ref bool value)
        {
            if (this.Writing)
            {
                // Booleans are stored as one byte. On read only the value 1 means true, and any
                // other byte gives false.
                this.Tokenizer.PutByte(value ? 1 : 0);
            }
            else
            {
                value = this.Tokenizer.GetByte().Equals(1) ? true : false;
            }
        }

        /// <summary>
        /// Serialise a integer value to the file in Ascii format
        /// </summary>
        public void Serialise(ref int value, string tag)
        {
            BeginValue(ref tag);
            Serialise(ref value);
            EndValue();
        }

        /// <summary>
        /// Serialise a integer value to the file in Ascii format
        /// </summary>
        public void Serialise(ref int value)
        {
            if (this.Writing)
            {
                this.Tokenizer.Put(value);
            }
            else
            {
                value = this.Tokenizer.GetInt();
            }
        }

        /// <summary>
        /// Serialise a byte value to the file in Ascii format
        /// </summary>
        public void Serialise(ref byte value, string tag)
        {
            BeginValue(ref tag);
            Serialise(ref value);
            EndValue();
        }

        /// <summary>
        /// Serialise a byte value to the file in Ascii format
        /// </summary>
        public void Serialise(ref byte value)
        {
            if (this.Writing)
            {
                this.Tokenizer.PutByte((int)value);
            }
            else
            {
                value = (byte)this.Tokenizer.GetByte();
            }
        }

        /// <summary>
        /// Serialise a float value to the file in Ascii format
        /// </summary>
        public void Serialise(ref float value, string tag)
        {
            BeginValue(ref tag);
            Serialise(ref value);
            EndValue();
        }

        /// <summary>
        /// Serialise a float value to the file in Ascii format
        /// </summary>
        public void Serialise(ref float value)
        {
            if (this.Writing)
            {
                this.Tokenizer.Put(value);
            }
            else
            {
                value = this.Tokenizer.GetFloat();
            }
        }

        /// <summary>
        /// Serialise a unsigned integer value to the file in Ascii format
        /// </summary>
        public void Serialise(ref uint value, string tag)
        {
            BeginValue(ref tag);
            Serialise(ref value);
            EndValue();
        }

        /// <summary>
        /// Serialise a unsigned integer value to the file in Ascii format
        /// </summary>
        public void Serialise(ref uint value)
        {
            if (this.Writing)
            {
                // Unsigned values go through the int path. Values above int.MaxValue are written
                // as negative ints, and the uint cast on read restores the same bits.
                this.Tokenizer.Put((int)value);
            }
            else
            {
                value = (uint)this.Tokenizer.GetInt();
            }
        }

        /// <summary>
        /// Serialise a 2-component vector value to the file in Ascii format
        /// </summary>
        public void Serialise(ref Vector2f value, string tag)
        {
            BeginValue(ref tag);
            Serialise(ref value);
            EndValue();
        }

        /// <summary>
        /// Serialise a 2-component vector value to the file in Ascii format
        /// </summary>
        public void Serialise(ref Vector2f value)
        {
            if (this.Writing)
            {
                this.Tokenizer.Put(value.X);
                this.Tokenizer.Put(value.Y);
            }
            else
            {
                Vector2 v = this.Tokenizer.GetVector2();
                value = new Vector2f(v.x, v.y);
            }
        }

        /// <summary>
        /// Serialise a 3-component vector value to the file in Ascii format
        /// </summary>
        public void Serialise(ref Vector3f value, string tag)
        {
            BeginValue(ref tag);
            Serialise(ref value);
            EndValue();
        }

        /// <summary>
        /// Serialise a 3-component vector value to the file in binary format
        /// </summary>
        public void Serialise(ref Vector3f value)
        {
            if (this.Writing)
            {
                this.Tokenizer.Put(value.X);
                this.Tokenizer.Put(value.Y);
                this.Tokenizer.Put(value.Z);
            }
            else
            {
                Vector3 v = this.Tokenizer.GetVector3();
                value = new Vector3f(v.x, v.y, v.z);
            }
        }

        /// <summary>
        /// Serialise a 4-component vector value to the file in Ascii format
        /// </summary>
        public void Serialise(ref Vector4f value, string tag)
        {
            BeginValue(ref tag);
            Serialise(ref value);
            EndValue();
        }

        /// <summary>
        /// Serialise a 4-component vector value to the file in Ascii format
        /// </summary>
        public void Serialise(ref Vector4f value)
        {
            if (this.Writing)
            {
                this.Tokenizer.Put(value.X);
                this.Tokenizer.Put(value.Y);
                this.Tokenizer.Put(value.Z);
                this.Tokenizer.Put(value.W);
            }
            else
            {
                Vector4 v = this.Tokenizer.GetVector4();
                value = new Vector4f(v.x, v.y, v.z, v.w);
            }
        }

        /// <summary>
        /// Serialise a string value to the file in Ascii format
        /// </summary>
        public void Serialise(ref string value, string tag)
        {
            BeginValue(ref tag);
            Serialise(ref value);
            EndValue();
        }

        /// <summary>
        /// Serialise a string value to the file in Ascii format
        /// </summary>
        public void Serialise(ref string value)
        {
            if (this.Writing)
            {
                if (this.Tokenizer.IsBinary())
                {
                    // The binary length counts one more byte than value.Length for a terminator,
                    // and the read side drops that last byte. Value.Length counts UTF-16 chars
                    // rather than encoded bytes.
                    this.Tokenizer.PutShort(value.Length + 1);
                    this.Tokenizer.Put(value);
                }
                else
                {
                    // Quotes are added in text mode so the value is written as one token.
                    this.Tokenizer.Put(String.Format("\"{0}\"", value));
                }
            }
            else
            {
                if (this.Tokenizer.IsBinary())
                {
                    // A stored length of 0 makes the second buffer size -1 and throws. Every
                    // written string has a length of at least 1.
                    int nStringLength = this.Tokenizer.GetShort();
                    byte[] buffer = new Byte[nStringLength];
                    for (int n = 0; n < nStringLength; ++n)
                    {
                        buffer[n] = (byte)this.Tokenizer.GetByte();
                    }

                    // Copies all but the final byte, so the terminator counted in the stored
                    // length is left out of the decoded string.
                    byte[] buffer2 = new Byte[nStringLength - 1];
                    for (int n = 0; n < nStringLength - 1; ++n)
                        buffer2[n] = buffer[n];

                    value = Encoding.UTF8.GetString(buffer2);
                }
                else
                {
                    string token = String.Empty;
                    // In text mode the string is read as a single token of at most 128 characters.
                    // Whether the quotes added on write are removed is decided by the tokenizer.
                    this.Tokenizer.GetToken(ref token, 128);
                    value = token;
                }
            }
        }

        /// <summary>
        /// Writes a tag for a given block to an Ascii Tokenizer.
        /// </summary>
        public void BeginValue(ref string tag)
        {
            if (this.Writing)
            {
                this.Tokenizer.StartLine();
                this.Tokenizer.PutDelimiter(tag);
                this.Tokenizer.PutDelimiter(" ");
            }
            else
            {
                // On read the tag has to match the next token. Tags are only checked and never
                // stored, so the write and read orders must agree.
                this.Tokenizer.GetDelimiter(tag);
            }
        }

        /// <summary>
        /// Ends a block of data
        /// </summary>
        public void EndValue()
        {
            if (this.Writing)
                this.Tokenizer.EndLine();
        }

        /// <summary>
        /// Begins the block.
        /// </summary>
        public void BeginBlock()
        {
            if (this.Writing)
            {
                this.Tokenizer.StartLine();
                this.Tokenizer.PutDelimiter("{");
                this.Tokenizer.EndLine();
                // Indentation goes up after the opening brace and down before the closing one, so
                // nested blocks stay aligned; each BeginBlock needs a matching EndBlock.
                this.Tokenizer.Indent(1);
            }
            else
            {
                this.Tokenizer.GetDelimiter("{");
            }
        }

        /// <summary>
        /// Ends the block.
        /// </summary>
        public void EndBlock()
        {
            if (this.Writing)
            {
                this.Tokenizer.Indent(-1);
                this.Tokenizer.StartLine();
                this.Tokenizer.PutDelimiter("}");
                this.Tokenizer.EndLine();
            }
            else
            {
                this.Tokenizer.GetDelimiter("}");
            }
        }
        #endregion // ISerialiser interface

        /// <summary>
        /// Puts/Gets a separator in/from the tokenizer
        /// </summary>
        /// <param name="sep">Separator to put.</param>
        public void Separator(ref string sep)
        {
            if (this.Writing)
            {
                this.Tokenizer.PutDelimiter(sep);
                // A space follows the separator on write so that the next value is kept apart from
                // it in text output.
                this.Tokenizer.PutDelimiter(" ");
            }
            else
            {
                this.Tokenizer.GetDelimiter(sep);
            }
        }
    } // End of BaseSerialiser 
} // End of LORVIVIO.Rage namespace
