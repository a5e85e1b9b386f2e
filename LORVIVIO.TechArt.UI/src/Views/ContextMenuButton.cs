using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LORVIVIO.TechArt.UI.Views
{
    /// <summary>
    /// Represents a custom <see cref="Button"/> that will display the set context
    /// menu when pushed.
    /// </summary>
    public class ContextMenuButton : Button
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContextMenuButton"/> class.
        /// </summary>
        public ContextMenuButton()
        {
            // An explicit local Style stops this control picking up an implicit style keyed by its
            // own type; the button style from application resources is used instead, or no style
            // when none is found.
            this.Style = Application.Current.TryFindResource(typeof(Button)) as Style;
        }

        /// <summary>
        /// Handles the click button event by setting up and displaying the button context menu.
        /// </summary>
        protected override void OnClick()
        {
            if (ContextMenu == null)
            {
                return;
            }

            // Placement is set on every click so the menu always opens below this button, wherever
            // the menu was shown last.
            ContextMenu.PlacementTarget = this;
            ContextMenu.Placement = PlacementMode.Bottom;
            ContextMenu.Visibility = Visibility.Visible;
            ContextMenu.IsOpen = true;
        }
    }
} // LORVIVIO.TechArt.UI.Views
