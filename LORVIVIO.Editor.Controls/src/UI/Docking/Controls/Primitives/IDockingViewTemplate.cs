namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// When implemented, represents an object that can be consumed by the docking framework as a
    /// way of loading a view.
    /// </summary>
    internal interface IDockingViewTemplate
    {
        #region Methods

        /// <summary>
        /// Creates a <see cref="RsDockingView"/> object that describes the view that this instance
        /// can construct back.
        /// </summary>
        RsDockingView Load();

        #endregion Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.IDockingViewTemplate {Interface}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives
