namespace LORVIVIO.ManagedRage.File
{
    /// <summary>
    /// Kind of tokenizer TokenUtility creates.
    /// </summary>
    public enum TokenizerType
    {
        /// <summary>Text tokenizer (AsciiTokenizer).</summary>
        ASCII
    }
}
