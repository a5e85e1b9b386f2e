using System.Windows;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// When implemented represents an element that can be used to control the visibility of the tool tip it is
    /// associated with.
    /// </summary>
    public interface IToolTipVisibilityController
    {
        #region Methods

        /// <summary>
        /// Determines whether the tool tip can be displayed using this controller.
        /// </summary>
        /// <param name="position">
        /// The position of the mouse relative to the parent object with this tool tip displayed on.
        /// </param>
        /// <returns>
        /// A value indicating whether this controller can show the tool tip it is associated with.
        /// </returns>
        bool CanShowToolTip(Point position);

        /// <summary>
        /// Retrieves the content that is to be displayed on the displayed tool tip.
        /// </summary>
        /// <returns>
        /// The object to use as the content when displaying the tool tip.
        /// </returns>
        object GetToolTipContent();

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Helpers.IToolTipVisibilityController {Interface}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
