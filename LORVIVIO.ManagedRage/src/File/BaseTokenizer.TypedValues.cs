using System;
using System.Globalization;
using LORVIVIO.ManagedRage.Math;

namespace LORVIVIO.ManagedRage.File
{
    /// <summary>
    /// Typed reads and writes built on the token calls: bytes and shorts (written as numbers in text),
    /// vectors, "name value" pairs and braced blocks.
    /// </summary>
    public abstract partial class BaseTokenizer
    {
        #region Writing
        /// <summary>
        /// Writes the text as it is.
        /// </summary>
        public virtual void Put(String src)
        {
            Put(src, 0);
        }

        /// <summary>
        /// Writes the low eight bits of the value, followed by a space.
        /// </summary>
        public virtual void PutByte(int value)
        {
            Put(value & 0xFF);
        }

        /// <summary>
        /// Writes the low sixteen bits of the value, followed by a space.
        /// </summary>
        public virtual void PutShort(int value)
        {
            Put(value & 0xFFFF);
        }

        /// <summary>
        /// Writes the three components, each followed by a space.
        /// </summary>
        public virtual void Put(Vector3 value)
        {
            Put(value.x);
            Put(value.y);
            Put(value.z);
        }

        /// <summary>
        /// Writes the four components, each followed by a space.
        /// </summary>
        public virtual void Put(Vector4 value)
        {
            Put(value.x);
            Put(value.y);
            Put(value.z);
            Put(value.w);
        }

        /// <summary>
        /// Opens a block: "{" on a line of its own, then one more indent level.
        /// </summary>
        public virtual void StartBlock()
        {
            StartLine();
            PutDelimiter("{");
            EndLine();
            Indent(1);
        }

        /// <summary>
        /// Closes the block StartBlock opened: one indent level less, then "}" on a line of its own.
        /// </summary>
        public virtual void EndBlock()
        {
            Indent(-1);
            StartLine();
            PutDelimiter("}");
            EndLine();
        }
        #endregion

        #region Reading
        /// <summary>
        /// Reads a number; with error set a token that is not an integer throws FormatException, without it
        /// the token is read as 0.
        /// </summary>
        public virtual int GetInt(bool error)
        {
            if (error)
                return GetInt();
            String token = "";
            int value;
            GetToken(ref token, 128);
            return Int32.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// Reads a number; with error set a token that is not a number throws FormatException, without it the
        /// token is read as 0.
        /// </summary>
        public virtual float GetFloat(bool error)
        {
            if (error)
                return GetFloat();
            String token = "";
            float value;
            GetToken(ref token, 128);
            return Single.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0f;
        }

        /// <summary>
        /// Reads a byte written by PutByte (the low eight bits of the number read).
        /// </summary>
        public virtual int GetByte()
        {
            return GetByte(true);
        }

        public virtual int GetByte(bool error)
        {
            return GetInt(error) & 0xFF;
        }

        /// <summary>
        /// Reads a short written by PutShort (the low sixteen bits of the number read).
        /// </summary>
        public virtual int GetShort()
        {
            return GetInt() & 0xFFFF;
        }

        public virtual Vector2 GetVector2()
        {
            float x = GetFloat();
            float y = GetFloat();
            return new Vector2(x, y);
        }

        public virtual Vector3 GetVector3()
        {
            return GetVector3(true);
        }

        public virtual Vector3 GetVector3(bool error)
        {
            float x = GetFloat(error);
            float y = GetFloat(error);
            float z = GetFloat(error);
            return new Vector3(x, y, z);
        }

        public virtual Vector4 GetVector4()
        {
            float x = GetFloat();
            float y = GetFloat();
            float z = GetFloat();
            float w = GetFloat();
            return new Vector4(x, y, z, w);
        }

        /// <summary>
        /// Matches the name token, then reads the integer that follows it.
        /// </summary>
        public virtual int MatchInt(String match)
        {
            MatchToken(match);
            return GetInt();
        }

        /// <summary>
        /// Matches the name token, then reads the number that follows it.
        /// </summary>
        public virtual float MatchFloat(String match)
        {
            MatchToken(match);
            return GetFloat();
        }
        #endregion
    }
}
