namespace LORVIVIO.Base.Language
{
    public interface IPosition
    {
        // Position information from parser to track columns/lines for error handling/etc.
        uint StartLine { get; }
        /// <summary>
        /// Lines and columns are unsigned, so negative positions cannot be represented.
        /// </summary>
        uint StartColumn { get; }
        uint EndLine { get; }
        uint EndColumn { get; }
    }

} // LORVIVIO.Base.Language namespace
