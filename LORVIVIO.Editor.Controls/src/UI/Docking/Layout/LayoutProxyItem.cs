namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents an item within the layout that directly references a object that
    /// isn't a <see cref="LayoutItem"/>. This is the base class that all these
    /// objects inherit form.
    /// </summary>
    public abstract class LayoutProxyItem : LayoutItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutProxyItem"/> class.
        /// </summary>
        protected LayoutProxyItem()
        {
        }

        #region Properties
        /// <summary>
        /// Gets or sets the identifier for the object being represented by this
        /// instance.
        /// </summary>
        public string Id { get; set; }
        #endregion
    } // LORVIVIO.Editor.UI.Docking.Layout.LayoutProxyItem {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
