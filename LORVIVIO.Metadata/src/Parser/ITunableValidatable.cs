namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Interface definition for things that have a valid flag.
    /// </summary>
    public interface ITunableValidatable
    {
        /// <summary>
        /// True iff the object is valid.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Perform validation.
        /// </summary>
        /// <returns>True iff the validation succeeded.</returns>
        bool Validate();
    }

} // LORVIVIO.Metadata.Parser namespace
