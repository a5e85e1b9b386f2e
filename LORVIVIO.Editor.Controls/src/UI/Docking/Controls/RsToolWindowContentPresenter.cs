using System.Windows;
using System.Xml.Serialization;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents the visual aspect of the <see cref="RsToolWindow"/> instances.
    /// </summary>
    internal class RsToolWindowContentPresenter : RsViewContentPresenter
    {
        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsToolWindowContentPresenter"/> class.
        /// </summary>
        static RsToolWindowContentPresenter()
        {
            // Picks up the implicit tool-window presenter style instead of the base presenter's
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsToolWindowContentPresenter>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsToolWindowContentPresenter"/> class.
        /// </summary>
        public RsToolWindowContentPresenter()
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.RsToolWindowContentPresenter {Class}
}
