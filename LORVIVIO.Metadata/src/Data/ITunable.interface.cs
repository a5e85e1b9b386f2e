using LORVIVIO.Metadata.Model;

namespace LORVIVIO.Metadata.Data
{
    #region ITunableTyped Interface
    /// <summary>
    /// 
    /// </summary>
    public interface ITunableTyped<T>
    {
        /// <summary>
        /// The value of this tunable.
        /// </summary>
        T Value { get; set; }
    }
    #endregion // ITunableTyped Interface

    #region ITunableInitialValue<T> Interface
    /// <summary>
    /// 
    /// </summary>
    public interface ITunableInitialValue<T>
    {
        /// <summary>
        /// 
        /// </summary>
        T Init { get; set; }
    } // ITunableInitialValue<T>
    #endregion // ITunableInitialValue<T> Interface

    #region ITunableValidatable<T> Interface
    /// <summary>
    /// 
    /// </summary>
    public interface ITunableValidatable<T>
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="newValue"></param>
        /// <returns></returns>
        bool Validate(T newValue);
    } // ITunableValidatable<T>
    #endregion // ITunableValidatable<T> Interface

    #region ITunableRange<T> Interface
    /// <summary>
    /// 
    /// </summary>
    public interface ITunableRange<T> : ITunableValidatable<T>
    {
        /// <summary>
        /// 
        /// </summary>
        T Minimum { get; }
        /// <summary>
        /// 
        /// </summary>
        T Maximum { get; }
    } // ITunableRange<T>
    #endregion // ITunableRange<T> Interface

}
