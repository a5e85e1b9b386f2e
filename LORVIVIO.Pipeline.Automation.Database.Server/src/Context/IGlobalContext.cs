using LORVIVIO.Pipeline.Automation.Database.Domain.Config;
using LORVIVIO.Pipeline.Automation.Database.Server.TransactionManager;

namespace LORVIVIO.Pipeline.Automation.Database.Server.Context
{
    /// <summary>
    /// Context represents the globally shared information for the application.
    /// </summary>
    public interface IGlobalContext
    {
        /// <summary>
        /// Both members are read-only; callers share one configuration and one factory instead of
        /// building their own.
        /// </summary>
        IDomainConfig DomainConfig { get; }

        ITransactionManagerFactory TransManagerFactory { get; }
    }
} // LORVIVIO.Pipeline.Automation.Database.Server.Context
