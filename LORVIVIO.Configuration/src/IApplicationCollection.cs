namespace LORVIVIO.Configuration
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Collection of the configured tool applications, keyed by name.
    /// </summary>
    public interface IApplicationCollection : IEnumerable<IApplication>
    {
        /// <summary>
        /// Get an application by name; false if there is none.
        /// </summary>
        Boolean TryGetApplication(String name, out IApplication application);

        /// <summary>
        /// Get an application by id; false if there is none.
        /// </summary>
        Boolean TryGetApplication(SolvitraApplication id, out IApplication application);
    } // IApplicationCollection
} // LORVIVIO.Configuration
