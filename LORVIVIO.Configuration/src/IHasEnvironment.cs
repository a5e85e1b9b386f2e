/*
 * Contract for objects that expose their LORVIVIO.Base environment.
 */
namespace LORVIVIO.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public interface IHasEnvironment
    {
        LORVIVIO.Base.IEnvironment Environment { get; }
    } // IHasEnvironment 
} // LORVIVIO.Configuration
