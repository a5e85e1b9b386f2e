/*
 * Contract for objects that take their settings from a LORVIVIO.Base environment.
 */
namespace LORVIVIO.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public interface ICanImportEnvironment
    {
        void Import(LORVIVIO.Base.IEnvironment env);
    } // ICanImportEnvironment
} // LORVIVIO.Configuration
