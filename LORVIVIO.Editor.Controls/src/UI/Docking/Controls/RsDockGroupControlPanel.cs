using LORVIVIO.Editor.UI.Controls;
using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    public class RsDockGroupControlPanel : RsSplitterStackPanel
    {
        #region Constructor
        public RsDockGroupControlPanel()
            : base()
        {
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Checks to see if the given element is visible.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        protected override bool IsElementVisible(UIElement element)
        {
            // Collapsed and Hidden children both count as invisible, so the split layout leaves
            // them out.
            return element.Visibility == Visibility.Visible;
        }
        #endregion
    } // LORVIVIO.Editor.UI.Docking.Controls.RsDockGroupControlPanel {Class}
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
