using LORVIVIO.Statistics.Domain.Config;
using LORVIVIO.Statistics.Server.TransManager;

namespace LORVIVIO.Statistics.Server.Context
{
    /// <summary>
    /// What every service of the server shares: the database and the managers that work on it.
    /// </summary>
    public interface IGlobalContext
    {
        #region Properties
        IDomainConfig DomainConfig { get; }

        ITransManagerFactory TransManagerFactory { get; }
        #endregion // Properties
    } // IGlobalContext
} // LORVIVIO.Statistics.Server.Context namespace
