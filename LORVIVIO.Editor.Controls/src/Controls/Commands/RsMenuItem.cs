using System;
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.Commands
{
    /// <summary>
    /// A menu item in the style of the editor menus. It can be made for a command instance,
    /// which it runs, or for a command menu, whose items it holds.
    /// </summary>
    public class RsMenuItem : MenuItem
    {
        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsMenuItem"/> class.
        /// </summary>
        static RsMenuItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsMenuItem),
                new FrameworkPropertyMetadata(typeof(RsMenuItem)));
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsMenuItem"/> class.
        /// </summary>
        public RsMenuItem()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsMenuItem"/> class for a command
        /// instance: the item shows the instance's text and runs its command.
        /// </summary>
        /// <param name="instance">
        /// The command instance.
        /// </param>
        public RsMenuItem(CommandInstance instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            this.Header = instance.Text;
            this.Command = instance.Command;
            this.DataContext = instance;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsMenuItem"/> class for a command menu:
        /// the item shows the menu's text and holds the items added to it.
        /// </summary>
        /// <param name="menu">
        /// The command menu.
        /// </param>
        public RsMenuItem(CommandMenu menu)
        {
            if (menu == null)
            {
                throw new ArgumentNullException("menu");
            }

            this.Header = menu.Text;
            this.DataContext = menu;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Creates the container of a sub-item: another <see cref="RsMenuItem"/>.
        /// </summary>
        /// <returns>
        /// A new menu item.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RsMenuItem();
        }

        /// <summary>
        /// Determines whether a sub-item is its own container.
        /// </summary>
        /// <param name="item">
        /// The sub-item.
        /// </param>
        /// <returns>
        /// True for menu items and separators.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItem || item is Separator;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Commands.RsMenuItem {Class}
} // LORVIVIO.Editor.Controls.Commands {Namespace}
