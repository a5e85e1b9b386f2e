namespace LORVIVIO.Configuration
{
    using System;

    /// <summary>
    /// One automation branch configuration (an item of automationConfig.meta).
    /// </summary>
    public interface IAutomationConfig
    {
        /// <summary>
        /// Automation branch name (e.g. "prod").
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Automation configuration directory, expanded.
        /// </summary>
        String FullPathConfigDirectory();

        /// <summary>
        /// Automation services configuration file, expanded.
        /// </summary>
        String FullServicesConfigPath();
    } // IAutomationConfig
} // LORVIVIO.Configuration
