using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a simple factory object that is capable of creating the same tool instance over and
    /// over.
    /// </summary>
    public class ToolWindowFactory
    {
        #region Fields
        private readonly DependencyObjectFactory<RsToolWindow> _factory;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolWindowFactory"/> class.
        /// </summary>
        /// <param name="toolWindow">
        /// The tool window template that the build new instances from.
        /// </param>
        internal ToolWindowFactory(RsToolWindow toolWindow)
        {
            // The template is kept as a prototype; each Build produces a separate tool window from
            // it, so the template is not placed in the tree itself.
            this._factory = DependencyObjectFactory.Create(toolWindow);
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Instantiates the object this factory is using.
        /// </summary>
        /// <returns>
        /// A new instance of the object this factory has been setup to instantiate.
        /// </returns>
        public RsToolWindow Build()
        {
            return this._factory.Build();
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.ToolWindowFactory {Class}
}
