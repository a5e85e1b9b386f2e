namespace LORVIVIO.Statistics.Domain.Entities
{
    /// <summary>
    /// A row of a table that holds the values of an enum, so that other entities can reference them.
    /// </summary>
    public class EnumReference<T> : DomainEntityBase
        where T : struct
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public EnumReference()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The enum value.
        /// </summary>
        public virtual T Value
        {
            get;
            set;
        }

        /// <summary>
        /// Display name of the value.
        /// </summary>
        public virtual string Name
        {
            get;
            set;
        }
        #endregion // Properties
    } // EnumReference<T>
} // LORVIVIO.Statistics.Domain.Entities namespace
