namespace LORVIVIO.Pipeline.Automation.Database.Server.TransactionManager
{
    /// <summary>
    /// Factory for transaction managers.
    /// </summary>
    public interface ITransactionManagerFactory
    {
        /// <summary>
        /// A transaction manager over a new session.
        /// </summary>
        ITransactionManager CreateManager(bool readOnly);
    } // ITransactionManagerFactory
} // LORVIVIO.Pipeline.Automation.Database.Server.TransactionManager
