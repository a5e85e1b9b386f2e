namespace LORVIVIO.Configuration.Sources
{
    /// <summary>
    /// A generic interface that is inherited by all application sources
    /// </summary>
    public interface IApplicationSource
    {
        /// <summary>
        /// Path to the executable that should be invoked when launching the application
        /// </summary>
        string ExecutablePath { get; }
    }
}
