namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    /// <summary>
    /// Represents a base control that allows the user to select a colour that has the ability to
    /// be dragged and lifted.
    /// </summary>
    public abstract class ColourSelectorDragControlBase : ColourSelectorControlBase
    {
        #region Properties
        /// <summary>
        /// Gets a value indicating whether this control is currently being dragging around.
        /// </summary>
        public bool IsDragging { get; protected set; }
        #endregion
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
}
