using LORVIVIO.ManagedRage;
using LORVIVIO.ManagedRage.File;
using LORVIVIO.Platform;

namespace LORVIVIO.Rage
{
    /// <summary>
    /// New method extensions for the existing AsciiTokenizer class.
    /// </summary>
    public static class Extensions
    {
        #region AsciiTokenizer

        /// <summary>
        /// Put a delimiter X times in the tokenizer.
        /// </summary>
        public static void PutMultipleDelimeter(this AsciiTokenizer tokenizer, string delim, int count)
        {
            // A count of zero or less writes nothing.
            for (int i = 0; i < count; ++i)
                tokenizer.PutDelimiter(delim);
        }

        /// <summary>
        /// Put a text string into the tokenizer.
        /// </summary>
        public static void Put(this AsciiTokenizer tokenizer, string str)
        {
            // The second argument is passed as zero on every call made here.
            tokenizer.Put(str, 0);
        }

        /// <summary>
        /// Put a text string into the tokenizer, but ensure it starts on a new line (and is
        /// indented appropriately).
        /// </summary>
        /// <seealso cref="AsciiTokenizer.Indent"/>
        public static void PutIndented(this AsciiTokenizer tokenizer, string str)
        {
            // StartLine comes first so the text begins on its own line at the current indent.
            tokenizer.StartLine();
            tokenizer.Put(str);
        }
        #endregion
    }
} // LORVIVIO.Rage namespace
