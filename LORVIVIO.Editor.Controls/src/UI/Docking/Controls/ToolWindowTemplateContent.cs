using System.Linq;
using System.Windows.Markup;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents an object that holds the loaded <see cref="RsToolWindow"/> object.
    /// </summary>
    [XamlDeferLoad(typeof(ToolWindowTemplateLoader), typeof(RsToolWindow))]
    public class ToolWindowTemplateContent
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolWindowTemplateContent"/> class.
        /// </summary>
        /// <param name="xamlReader">
        /// The reader used to load the tool window from.
        /// </param>
        internal ToolWindowTemplateContent(System.Xaml.XamlReader xamlReader)
        {
            // The deferred XAML is loaded right away into one tool window; the cast throws if the
            // root is not a tool window.
            RsToolWindow toolWindow = (RsToolWindow)XamlReader.Load(xamlReader);
            this.Factory = new ToolWindowFactory(toolWindow);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the factory object that is capable of producing instances of the tool window.
        /// </summary>
        public ToolWindowFactory Factory { get; }
        #endregion Properties
    } // LORVIVIO.Editor.UI.Docking.Controls.ToolWindowTemplateContent {Class}
}
