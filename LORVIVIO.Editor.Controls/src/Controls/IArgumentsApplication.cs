namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Defines the members required for an application that can adjust its startup arguments.
    /// </summary>
    public interface IArgumentsApplication
    {
        /// <summary>
        /// Adjusts the startup arguments the application was opened with.
        /// </summary>
        /// <param name="arguments">
        /// The startup arguments to adjust.
        /// </param>
        void AdjustStartupArguments(ref string[] arguments);
    } // LORVIVIO.Editor.Controls.IArgumentsApplication {Interface}
} // LORVIVIO.Editor.Controls {Namespace}
