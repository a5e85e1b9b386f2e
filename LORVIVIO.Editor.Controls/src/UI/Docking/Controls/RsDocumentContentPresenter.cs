using System.Windows;
using System.Xml.Serialization;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents the visual aspect of the <see cref="RsDocument"/> instances.
    /// </summary>
    internal class RsDocumentContentPresenter : RsViewContentPresenter
    {
        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="RsDocumentContentPresenter"/> class.
        /// </summary>
        static RsDocumentContentPresenter()
        {
            // Picks up the implicit document presenter style instead of the base presenter's
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsDocumentContentPresenter>();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocumentContentPresenter"/> class.
        /// </summary>
        public RsDocumentContentPresenter()
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.RsDocumentContentPresenter {Class}
}
