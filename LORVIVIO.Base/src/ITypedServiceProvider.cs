namespace LORVIVIO.Base
{

    /// <summary>
    /// Describes a service provider that returns services defined by a generic
    /// type parameter.
    /// </summary>
    public interface ITypedServiceProvider
    {
        #region Methods

        /// <summary>
        /// Gets the service object defined by the specified generic type parameter.
        /// </summary>
        /// <typeparam name="TService">
        /// The type of service object to get.
        /// </typeparam>
        /// <returns>
        /// A service object of type defined in the type parameter or a null reference
        /// if no service object of that type exists.
        /// </returns>
        TService GetService<TService>()
            where TService : class;

        #endregion Methods
    } // LORVIVIO.Base.ITypedServiceProvider
} // LORVIVIO.Base
