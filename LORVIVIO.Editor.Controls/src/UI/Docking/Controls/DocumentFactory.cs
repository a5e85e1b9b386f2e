using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Builds documents from one document loaded from template markup. All building is delegated to
    /// the factory created from that document.
    /// </summary>
    public class DocumentFactory
    {
        #region Fields
        private readonly DependencyObjectFactory<RsDocument> _factory;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentFactory"/> class.
        /// </summary>
        internal DocumentFactory(RsDocument document)
        {
            _factory = DependencyObjectFactory.Create(document);
        }
        #endregion

        public RsDocument Build()
        {
            return _factory.Build();
        }
    } // LORVIVIO.Editor.UI.Docking.Controls.DocumentFactory {Class}
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
