using LORVIVIO.Configuration;
namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// Represents a class that manages acess to files on the network cache.
    /// </summary>
    public interface ICacheManager
    {

        /// <summary>
        /// The branch object that describes the current pipeline environment.
        /// </summary>
        IBranch Branch { get; }

    } // ICacheManager interface
}
