using System.Xml.Linq;
using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// File handler command class.
    /// </summary>
    internal class FileHandlerCommand : IFileHandlerCommand
    {
        #region Constants

        /// <summary>
        /// Default command if one is not specified in configuration.
        /// </summary>
        private const string DefaultCommand = "Open";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Shell argument format.
        /// </summary>
        public string ArgsFormat { get; }

        /// <summary>
        /// Command name.
        /// </summary>
        public string Command { get; }

        /// <summary>
        /// Executable path.
        /// </summary>
        public string ExecutablePath { get; }

        /// <summary>
        /// Short description for the shell.
        /// </summary>
        public string ShellDescription { get; }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="handler">Parent file handler.</param>
        /// <param name="xElement">Xml element.</param>
        /// <param name="environment">Environment.</param>
        public FileHandlerCommand(IFileHandler handler, XElement xElement, IEnvironment environment)
        {
            ArgsFormat = environment.Subst(xElement.GetSubElementValue("ArgsFormat", string.Empty));
            // Command falls back to "Open" and ShellDescription falls back to Command, so the
            // order of these two lines matters.
            Command = xElement.GetSubElementValue("Command", DefaultCommand);
            ShellDescription = xElement.GetSubElementValue("ShellDescription", Command);
            // Falls back to the parent application's executable path when no CommandPath is given;
            // the result is expanded either way.
            ExecutablePath = environment.Subst(xElement.GetSubElementValue(
                "CommandPath", handler.Application.ExecutablePath));
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.Configuration.Implementation namespace
