using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// When implemented, represents an object that can bind two values together via a dependency
    /// property.
    /// </summary>
    public interface IBinder
    {
        #region Methods

        /// <summary>
        /// Sets the path that the current instance is bound to.
        /// </summary>
        /// <param name="source">
        /// The object that is hosting the source property.
        /// </param>
        /// <param name="property">
        /// The property off of the <paramref name="source"/> object that should be the source
        /// for current data bounded instance.
        /// </param>
        void To(DependencyObject source, DependencyProperty property);
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.IBinder {Interface}
} // LORVIVIO.Editor.UI.Data
