using FluentMigrator;

namespace LORVIVIO.Services.Persistence.Migrations
{
    /// <summary>
    /// Attribute to specify additional information about the database
    /// migration.
    /// </summary>
    /// <remarks>
    /// Transaction behavior is set to <see cref="TransactionBehavior.Default"/>
    /// unless the caller specifies otherwise.
    /// </remarks>
    public class DatetimeMigrationAttribute : MigrationAttribute
    {
        /// <summary>
        /// Who wrote the file
        /// </summary>
        private readonly string _author;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatetimeMigrationAttribute"/> class.
        /// 
        /// The attribute isn't going to be used to construct an object as part of and 
        /// interop call so it shouldn't matter that the constructor requires that 
        /// amount of arguments.
        /// </summary>
        /// <param name="author">Author of the migration.</param>
        /// <param name="year">The year in which the migration was written.</param>
        /// <param name="month">The month the migration was written.</param>
        /// <param name="day">The day the migration was written.</param>
        /// <param name="hour">The hour it was written.</param>
        /// <param name="minute">The minute it was written.</param>
        /// <param name="description">The migration description.</param>
        /// <param name="transactionBehavior">Transaction behaviour for the migration.</param>
        public DatetimeMigrationAttribute(string author, int year, int month, int day, int hour, int minute,
            string description = null, TransactionBehavior transactionBehavior = TransactionBehavior.Default)
            : base(CalculateValue(year, month, day, hour, minute), transactionBehavior, description)
        {
            // Stored only; the author plays no part in the version number.
            this._author = author;
        }

        /// <summary>
        /// Gets who the file was written by.
        /// </summary>
        public string Author
        {
            get { return this._author; }
        }

        /// <summary>
        /// Calculates the version number that should be set from the different parts of the
        /// datetime object.
        /// </summary>
        /// <param name="year">The year the version number was created.</param>
        /// <param name="month">The month the version number was created.</param>
        /// <param name="day">The day the version number was created.</param>
        /// <param name="hour">The hour the version number was created.</param>
        /// <param name="minute">The minute the version number was created.</param>
        /// <returns>An appropraitely formatted version number.</returns>
        private static long CalculateValue(int year, int month, int day, int hour, int minute)
        {
            // Each field below the year takes two decimal digits: year, month, day, hour, minute.
            // For example, 1, 2, 3, 4, 5 gives 102030405. Later times give larger versions. The L
            // suffixes keep the arithmetic in long, because year * 100000000 overflows int.
            // Nothing range-checks the fields, so minute 60 with hour 4 gives the same version as
            // hour 5 minute 0.
            return (year * 100000000L) + (month * 1000000L) + (day * 10000L) + (hour * 100L) + minute;
        }
    }
}
