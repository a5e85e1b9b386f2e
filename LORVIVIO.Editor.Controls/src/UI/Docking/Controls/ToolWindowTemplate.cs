using System.Windows.Markup;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represens the templated info for a single tool window.
    /// </summary>
    [ContentProperty("TemplateContent")]
    public class ToolWindowTemplate : DockingViewTemplate<RsToolWindow>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolWindowTemplate"/> class.
        /// </summary>
        public ToolWindowTemplate()
        {
        }

        /// <summary>
        /// Gets or sets the xml literal that is the templated for the new tool window control.
        /// </summary>
        public ToolWindowTemplateContent TemplateContent { get; set; }

        /// <summary>
        /// When overridden by a derived class; loads the control that uses this template as its.
        /// </summary>
        /// <returns>
        /// The control that this template has loaded.
        /// </returns>
        public override RsToolWindow Load()
        {
            // When no template content is given, a plain tool window is returned, so Load never
            // yields null from this path.
            return this.TemplateContent?.Factory.Build() ?? new RsToolWindow();
        }
    } // LORVIVIO.Editor.UI.Docking.Controls.ToolWindowTemplate {Class}
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
