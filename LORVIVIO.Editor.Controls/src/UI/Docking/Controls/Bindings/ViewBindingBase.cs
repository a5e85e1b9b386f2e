using System.Windows.Input;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls.Bindings
{
    /// <summary>
    /// Represents an base class for the bindings specifically for docking views.  These classes
    /// the <see cref="Input.DockingCommands"/>.
    /// </summary>
    public abstract class ViewBindingBase : UI.Input.CommandAction<RsViewGroupItemControl>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewBindingBase"/> class.
        /// </summary>
        /// <param name="command">
        /// The command this binding is to bind.
        /// </param>
        public ViewBindingBase(RoutedCommand command)
            : base(command)
        {
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Gets the targeting view from the specified command arguments.
        /// </summary>
        /// <param name="args">
        /// The event arguments containing the command information.
        /// </param>
        /// <returns>
        /// The view the attached command is operating on.
        /// </returns>
        protected static RsViewGroupItemControl GetTargetView(ICommandRoutedArgs args)
        {
            // A parameter of the right type wins; otherwise the sender is used, so menu items
            // without a parameter target the item the command was raised on.
            return GetParameter<RsViewGroupItemControl>(args) ?? GetSender(args);
        }
        #endregion Methods
    }
}
