using System.Collections.Generic;

namespace LORVIVIO.Base
{
    /// <summary>
    /// Environment of variables used to expand configuration strings; a stack of key:value
    /// dictionaries where only the top layer is visible.  Keys are stored in their bracketed
    /// form, e.g. "$(toolsroot)".
    /// </summary>
    public interface IEnvironment : IEnumerable<KeyValuePair<string, string>>
    {
        #region Methods
        /// <summary>
        /// Add (or overwrite) a variable in the top layer; "$()" is applied automatically.
        /// </summary>
        void Add(string variable, string value);

        /// <summary>
        /// Add (or overwrite) a variable in the top layer using the given bracket syntax.
        /// </summary>
        void Add(string variable, string value, EnvironmentBracketType bracket);

        /// <summary>
        /// Substitute environment variables in a string.
        /// </summary>
        string Subst(string value);

        /// <summary>
        /// Substitute disk paths with the longest matching environment variables.
        /// </summary>
        string ReverseSubst(string value);

        /// <summary>
        /// Whether the value holds any variable markers that could require substitution.
        /// </summary>
        bool RequiresSubst(string value);

        /// <summary>
        /// Clear all variables from the top layer.
        /// </summary>
        void Clear();

        /// <summary>
        /// Push a copy of the top layer onto the stack.
        /// </summary>
        void Push();

        /// <summary>
        /// Pop the top layer; the bottom layer is never removed (returns false).
        /// </summary>
        bool Pop();
        #endregion // Methods
    } // IEnvironment
} // LORVIVIO.Base namespace
