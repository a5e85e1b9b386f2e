using System.Windows.Markup;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents the content of the view in a deferred form, that will load
    /// on demand.
    /// </summary>
    [XamlDeferLoad(typeof(DocumentTemplateLoader), typeof(RsDocument))]
    public class DocumentTemplateContent
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentTemplateContent"/> class.
        /// </summary>
        /// <param name="reader">
        /// The xaml reader object containing the document template content.
        /// </param>
        internal DocumentTemplateContent(System.Xaml.XamlReader reader)
        {
            // The deferred markup is loaded into one document, and the factory is created from it.
            // A root element that is not an RsDocument throws InvalidCastException.
            RsDocument document = (RsDocument)XamlReader.Load(reader);
            Factory = new DocumentFactory(document);
        }
        #endregion

        public DocumentFactory Factory { get; }
    } // LORVIVIO.Editor.UI.Docking.Controls.DocumentTemplateContent {Class}
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
