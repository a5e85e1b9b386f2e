namespace LORVIVIO.Base.OS
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Argument provider interface used to encapsulate and abstract the 
    /// source of command line argument data.
    /// </summary>
    public interface ICommandLineArgumentProvider
    {
        #region Properties
        /// <summary>
        /// Trailing arguments.
        /// </summary>
        IReadOnlyList<string> TrailingArguments { get; }

        /// <summary>
        /// Arguments dictionary indexer (e.g. options['option-name']).
        /// </summary>
        /// <param name="opt">Argument name.</param>
        /// <returns>Option object or null.</returns>
        object this[String opt] { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Determines whether the argument dictionary contains a specific 
        /// option.
        /// </summary>
        /// <param name="opt">Option name.</param>
        /// <returns>True if the option exists.</returns>
        bool ContainsOption(String opt);
        /// <summary>
        /// Return friendly usage string.
        /// </summary>
        /// <returns>Usage string.</returns>
        String GetUsage();
        #endregion // Methods
    }

} // LORVIVIO.Base.OS namespace
