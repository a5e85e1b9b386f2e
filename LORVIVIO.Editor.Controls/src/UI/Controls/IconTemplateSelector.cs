using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Chooses the <see cref="IconTemplate"/> shown for an item; the base selector chooses none.
    /// </summary>
    public class IconTemplateSelector
    {
        #region Methods
        /// <summary>
        /// Chooses the icon template for the data context of the specified element.
        /// </summary>
        /// <param name="owner">
        /// The element that shows the icon.
        /// </param>
        /// <returns>
        /// The icon template to use; null when no icon should be shown.
        /// </returns>
        public IconTemplate SelectTemplate(FrameworkElement owner)
        {
            return owner == null ? null : this.SelectTemplate(owner.DataContext, owner);
        }

        /// <summary>
        /// When overridden in a derived class chooses the icon template for the specified item.
        /// </summary>
        /// <param name="item">
        /// The data item.
        /// </param>
        /// <param name="container">
        /// The element that shows the icon.
        /// </param>
        /// <returns>
        /// The icon template to use; null when no icon should be shown.
        /// </returns>
        public virtual IconTemplate SelectTemplate(object item, DependencyObject container)
        {
            return null;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.IconTemplateSelector {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
