namespace LORVIVIO.Base
{
    /// <summary>
    /// Bracket syntax used for an environment variable's key.
    /// </summary>
    public enum EnvironmentBracketType
    {
        /// <summary>
        /// "$(name)".
        /// </summary>
        Normal,

        /// <summary>
        /// "${name}".
        /// </summary>
        NoParenthesis,

        /// <summary>
        /// Square-bracket variables (RS_ASSETS); stored in the "$(name)" form.
        /// </summary>
        Square,
    } // EnvironmentBracketType
} // LORVIVIO.Base namespace
