using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Defines an object that gives access to basic application info.
    /// </summary>
    public interface IBasicApplicationInfoProvider : IProductInfoService, IEmailRecipientProvider
    {
        /// <summary>
        /// Gets the path to the current application's folder.
        /// </summary>
        string ApplicationDirectory { get; }

        /// <summary>
        /// Gets the path to the current project's application setttings folder.
        /// </summary>
        string ProjectApplicationSettingsDirectory { get; }

        /// <summary>
        /// Gets the current version of the application.
        /// </summary>
        string Version { get; }
    } // LORVIVIO.Editor.IBasicApplicationInfoProvider {Interface}
} // LORVIVIO.Editor {Namespace}
