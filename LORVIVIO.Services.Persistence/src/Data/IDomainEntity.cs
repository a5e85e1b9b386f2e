namespace LORVIVIO.Services.Persistence.Data
{
    /// <summary>
    /// Defines the structure of a Domain Entity object (an object that can
    /// be written to or read from a database data table).
    /// </summary>
    /// <remarks>
    /// This can be used in a similar way to the IEquatable interface, you can
    /// use this to test that the object is persisted somewhere, as a collection
    /// type or as a parameter to a function.
    /// </remarks>
    public interface IDomainEntity
    {
        /// <summary>
        /// An long that is unique to each domain entity.  This uniqueness is enforced
        /// in the database.
        /// </summary>
        long Id { get; }
    }
} // LORVIVIO.Services.Persistence.Data namespace
