using LORVIVIO.Base.OS;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides a base for desktop applications that need no tools configuration: the command
    /// line is parsed as it is.
    /// </summary>
    public abstract class RsBasicApplication : RsApplicationBase
    {
        #region Properties
        /// <summary>
        /// Gets the parsed command line; null until the start arguments are set.
        /// </summary>
        public Getopt CommandLineArguments { get; private set; }

        /// <summary>
        /// Gets the address of the application's release notes; null for none.
        /// </summary>
        public virtual string ReleaseNotesUrl
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the address of the application's usage statistics; null for none.
        /// </summary>
        public virtual string TelemetryUrl
        {
            get { return null; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Parses the start arguments into <see cref="CommandLineArguments"/>; the options are
        /// those registered with RegisterCommandlineArg.
        /// </summary>
        /// <param name="arguments">
        /// The start arguments.
        /// </param>
        /// <returns>
        /// True if the application should start.
        /// </returns>
        public override bool SetStartArguments(string[] arguments)
        {
            if (!base.SetStartArguments(arguments))
            {
                return false;
            }

            this.CommandLineArguments = new Getopt(this.GetStartArguments(), this.GetRegisteredOptions());
            return true;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsBasicApplication {Class}
} // LORVIVIO.Editor.Controls {Namespace}
