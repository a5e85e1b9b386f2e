namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a object that can select a tool window template.
    /// </summary>
    public class ToolWindowTemplateSelector
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolWindowTemplateSelector"/> class.
        /// </summary>
        public ToolWindowTemplateSelector()
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// When overridden, allows an application developer to customize the logic for choosing a template for a
        /// tool window.
        /// </summary>
        /// <param name="item">
        /// The tool window to choose the template for.
        /// </param>
        /// <returns>
        /// The <see cref="ToolWindowTemplate"/> to use to display a tool window.If no default logic is 
        /// present, this method returns null.
        /// </returns>
        public virtual ToolWindowTemplate SelectTemplate(object item)
        {
            // The base selector never picks a template; subclasses supply the logic.
            return null;
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.ToolWindowTemplateSelector {Class}
}
