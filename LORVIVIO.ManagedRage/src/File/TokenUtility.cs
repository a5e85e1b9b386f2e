using System;

namespace LORVIVIO.ManagedRage.File
{
    /// <summary>
    /// Creates tokenizers over files.
    /// </summary>
    public static class TokenUtility
    {
        /// <summary>
        /// A tokenizer that builds a new file; the file is written on Save.
        /// </summary>
        public static BaseTokenizer CreateTokenizedFile(String filename, TokenizerType type)
        {
            BaseTokenizer tokenizer = new AsciiTokenizer();
            tokenizer.Init(filename, true);
            return tokenizer;
        }

        /// <summary>
        /// A tokenizer that reads an existing text file; throws if the file cannot be read.
        /// </summary>
        public static BaseTokenizer OpenTokenizedFile(String filename)
        {
            BaseTokenizer tokenizer = new AsciiTokenizer();
            tokenizer.Init(filename, false);
            return tokenizer;
        }
    }
}
