namespace LORVIVIO.Services.Persistence.Transactions
{
    /// <summary>
    /// Factory used to construct transaction manager objects.
    /// </summary>
    public interface ITransactionManagerFactory
    {
        /// <summary>
        /// Creates a new transaction manager object.
        /// </summary>
        /// <param name="readOnly">Whether the session should be read-only.</param>
        /// <returns>New transaction manager object.</returns>
        ITransactionManager CreateTransactionManager(bool readOnly);
    }
}
