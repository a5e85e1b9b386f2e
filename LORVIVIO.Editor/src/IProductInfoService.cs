namespace LORVIVIO.Editor
{
    /// <summary>
    /// When implemented gives the name of the running product.
    /// </summary>
    public interface IProductInfoService
    {
        #region Properties
        /// <summary>
        /// Gets the name of the product shown to the user.
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Gets the unique name of the product, under which it stands in the tools
        /// configuration's application collection.
        /// </summary>
        string UniqueName { get; }
        #endregion
    } // LORVIVIO.Editor.IProductInfoService {Interface}
} // LORVIVIO.Editor {Namespace}
