namespace LORVIVIO.Base.ComponentModel
{

    #region Core UI Interfaces

    /// <summary>
    /// Represents a Property that can hold a value and express that value.
    /// </summary>
    public interface IModelProperty
    {
        /// <summary>
        /// Describes the property, separate from the value held in Instance.
        /// </summary>
        IPropertyDescriptor Descriptor { get; }
        /// <summary>
        /// Holds the current value that Descriptor describes.
        /// </summary>
        IPropertyInstance Instance { get; }
    }
    #endregion // Core UI Interfaces
} // LORVIVIO.Base.ComponentModel namespace
