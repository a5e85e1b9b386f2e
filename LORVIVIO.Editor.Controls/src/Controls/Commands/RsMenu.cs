using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.Commands
{
    /// <summary>
    /// The main menu of an editor window; its items are shown as <see cref="RsMenuItem"/>s.
    /// </summary>
    public class RsMenu : Menu
    {
        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsMenu"/> class.
        /// </summary>
        static RsMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsMenu),
                new FrameworkPropertyMetadata(typeof(RsMenu)));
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
    } // LORVIVIO.Editor.Controls.Commands.RsMenu {Class}
} // LORVIVIO.Editor.Controls.Commands {Namespace}
