using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Collection of Tokens
    /// </summary>
    internal class TokenCollection
    {
        #region Fields

        /// <summary>
        /// The tokens
        /// </summary>
        private KeyValuePair<String, String>[] tokens_;

        /// <summary>
        /// The index of the next token to read
        /// </summary>
        private int currentTokenIndex_;
        #endregion Fields
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tokens">Input tokens to construct the collection with.</param>
        internal TokenCollection(IEnumerable<KeyValuePair<String, String>> tokens)
        {
            this.tokens_ = tokens.ToArray();
            this.currentTokenIndex_ = 0;
        }
        #endregion Constructors
        #region Methods

        /// <summary>
        /// Gets the name of the next token without moving forward to the next token in the sequence
        /// </summary>
        /// <returns>The name of the next token in the sequence</returns>
        internal String PeekTokenName()
        {
            // Returns "" past the end, so optional-tag checks fail quietly instead of throwing at
            // the end of the input.
            if (this.currentTokenIndex_ >= this.tokens_.Length)
            {
                return "";
            }

            return this.tokens_[this.currentTokenIndex_].Key;
        }

        /// <summary>
        /// Reads the next token as if it was a token name
        /// </summary>
        internal String ReadTokenName()
        {
            // Unlike PeekTokenName, this method has no bounds check and throws
            // IndexOutOfRangeException when it reads past the end.
            return this.tokens_[this.currentTokenIndex_++].Key;
        }

        /// <summary>
        /// Skips the next token
        /// </summary>
        internal void SkipToken()
        {
            // Advances without any bounds or name check; reading past the end fails only on the
            // next indexed read.
            ++this.currentTokenIndex_;
        }

        internal float ReadFloatTokenValue(String tokenName)
        {
            String value = VerifyNextTokenName(tokenName);
            return float.Parse(value);
        }

        internal int ReadIntTokenValue(String tokenName)
        {
            String value = VerifyNextTokenName(tokenName);
            return int.Parse(value);
        }

        internal Matrix34f ReadMatrix34fTokenValue(String tokenName)
        {
            String value = VerifyNextTokenName(tokenName);
            String[] splitCol1 = value.Split(new char[] { ' ', '\t' });
            // The matrix spans four tokens: the named first column and three following tokens
            // whose names hold the other columns, each as three numbers separated by spaces or
            // tabs.
            String[] splitCol2 = ReadTokenName().Split(new char[] { ' ', '\t' });
            String[] splitCol3 = ReadTokenName().Split(new char[] { ' ', '\t' });
            String[] splitCol4 = ReadTokenName().Split(new char[] { ' ', '\t' });

            Vector3f col1 = new Vector3f(float.Parse(splitCol1[0]), float.Parse(splitCol1[1]), float.Parse(splitCol1[2]));
            Vector3f col2 = new Vector3f(float.Parse(splitCol2[0]), float.Parse(splitCol2[1]), float.Parse(splitCol2[2]));
            Vector3f col3 = new Vector3f(float.Parse(splitCol3[0]), float.Parse(splitCol3[1]), float.Parse(splitCol3[2]));
            Vector3f col4 = new Vector3f(float.Parse(splitCol4[0]), float.Parse(splitCol4[1]), float.Parse(splitCol4[2]));

            return new Matrix34f(col1, col2, col3, col4);
        }

        internal String ReadStringTokenValue(String tokenName)
        {
            return VerifyNextTokenName(tokenName);
        }

        internal Vector3f ReadVector3fTokenValue(String tokenName)
        {
            String value = VerifyNextTokenName(tokenName);
            String[] split = value.Split(new char[] { ' ', '\t' });

            float floatX, floatY, floatZ;

            // TryParse is used here, so a malformed component becomes 0 rather than an error,
            // while the integer readers throw on bad input.
            float.TryParse(split[0], out floatX);
            float.TryParse(split[1], out floatY);
            float.TryParse(split[2], out floatZ);

            return new Vector3f(floatX, floatY, floatZ);
        }

        internal Vector4i ReadVector4iTokenValue(String tokenName)
        {
            String value = VerifyNextTokenName(tokenName);
            String[] split = value.Split(new char[] { ' ', '\t' });

            int intX = int.Parse(split[0]);
            int intY = int.Parse(split[1]);
            int intZ = int.Parse(split[2]);
            int intW = int.Parse(split[3]);

            return new Vector4i(intX, intY, intZ, intW);
        }

        internal Vector4i[] ReadMultipleVector4iTokenValues(String tokenName, uint count)
        {
            List<Vector4i> returnValues = new List<Vector4i>();

            String value = VerifyNextTokenName(tokenName);
            String[] split = value.Split(new char[] { ' ', '\t' });

            // The values are laid out flat, four per vector; for example, with count 2, vector 1
            // is made from split[4] through split[7].
            for (int i = 0; i < count; i++)
            {
                int intX = int.Parse(split[(4 * i) + 0]);
                int intY = int.Parse(split[(4 * i) + 1]);
                int intZ = int.Parse(split[(4 * i) + 2]);
                int intW = int.Parse(split[(4 * i) + 3]);

                returnValues.Add(new Vector4i(intX, intY, intZ, intW));
            }

            return returnValues.ToArray();
        }

        internal uint ReadUIntTokenValue(String tokenName)
        {
            String value = VerifyNextTokenName(tokenName);
            return uint.Parse(value);
        }

        /// <summary>
        /// Verifies that the next token has a specific name
        /// </summary>
        private String VerifyNextTokenName(String tokenName)
        {
            // The cursor moves only after a match, so a failed check leaves the position
            // unchanged. Callers depend on this when they treat a tag as optional by catching
            // InvalidDataFormatException.
            KeyValuePair<String, String> currentToken = this.tokens_[this.currentTokenIndex_];
            if (currentToken.Key != tokenName)
            {
                throw new InvalidDataFormatException(String.Format("Encountered token '{0}' when expecting '{1}'", currentToken.Key, tokenName));
            }

            this.currentTokenIndex_++;
            return currentToken.Value;
        }
        #endregion Methods
    }

    /// <summary>
    /// Exception that is thrown when an invalid format is detected while parsing.
    /// </summary>
    public class InvalidDataFormatException : System.Exception
    {
        public InvalidDataFormatException(String message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Exception that is thrown when an unsupported/unknown version of data is encountered
    /// while parsing
    /// </summary>
    public class InvalidDataVersionException : System.Exception
    {
        public InvalidDataVersionException(String message)
            : base(message)
        {
        }
    }
}
