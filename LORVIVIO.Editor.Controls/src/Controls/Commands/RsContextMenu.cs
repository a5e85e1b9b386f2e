using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.Commands
{
    /// <summary>
    /// A context menu in the style of the editor menus; its items are shown as
    /// <see cref="RsMenuItem"/>s.
    /// </summary>
    public class RsContextMenu : ContextMenu
    {
        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsContextMenu"/> class.
        /// </summary>
        static RsContextMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsContextMenu),
                new FrameworkPropertyMetadata(typeof(RsContextMenu)));
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Creates the container of an item: a <see cref="RsMenuItem"/>.
        /// </summary>
        /// <returns>
        /// A new menu item.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RsMenuItem();
        }

        /// <summary>
        /// Determines whether an item is its own container.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// True for menu items and separators.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItem || item is Separator;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Commands.RsContextMenu {Class}
} // LORVIVIO.Editor.Controls.Commands {Namespace}
