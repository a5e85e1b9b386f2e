using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Defines the additional members that a running application instance must provide so that it can be run as
    /// a single instance application.
    /// </summary>
    /// <remarks>
    /// This interface can only be implemented by an <see cref="T:System.Windows.Application" /> instance.
    /// </remarks>
    public interface IManagedApplication
    {
        /// <summary>
        /// Gets the mode the application can run in.
        /// </summary>
        ApplicationMode Mode { get; }

        /// <summary>
        /// Gets the name of the mutex used to detect whether a previous instance of the application has been opened.
        /// </summary>
        string MutexName { get; }

        /// <summary>
        /// Represents the method that gets called by the <see cref="T:ApplicationStateService"/>
        /// when another instance of this application has been opened.
        /// </summary>
        /// <param name="arguments">
        /// The arguments that were passed as the startup arguments to the application.
        /// </param>
        void ActivationCallback(string[] arguments);

        /// <summary>
        /// Represents the method that handles the external arguments passed as an argument list to certain
        /// operations.
        /// </summary>
        /// <param name="arguments">
        /// The arguments that need to be handled.
        /// </param>
        /// <returns>
        /// A value indicating whether the specified arguments were both valid and have been executed
        /// successfully.
        /// </returns>
        bool HandleExternalArguments(string[] arguments);

        /// <summary>
        /// Sets the startup arguments that the application was opened with or are passed to
        /// an already existing instance.
        /// </summary>
        /// <param name="arguments">
        /// The arguments as they were passed by the user.
        /// </param>
        /// <returns>
        /// A value indicating whether the arguments were set successfully.
        /// </returns>
        bool SetStartArguments(string[] arguments);
    } // LORVIVIO.Editor.Controls.IManagedApplication {Interface}
} // LORVIVIO.Editor.Controls {Namespace}
