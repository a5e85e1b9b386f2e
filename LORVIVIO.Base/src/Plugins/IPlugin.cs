using System;

namespace LORVIVIO.Base.Plugins
{

    /// <summary>
    /// Plugin interface that all plugins need to implement.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Name of the plugin used for display and identification purposes.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Gets the version of the plugin which is shown on the plugin dashboard.
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// Short description of the plugin that explains the usage.
        /// </summary>
        String Description { get; }
    } // IPlugin

} // LORVIVIO.Base.Plugins namespace
