/*
 * Contract for types that expose a CommandOptions instance to their callers.
 */
namespace LORVIVIO.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public interface ICommandOptionsProvider
    {
        CommandOptions CommandOptions { get; } 
    } // ICommandOptionsProvider
} // LORVIVIO.Configuration
