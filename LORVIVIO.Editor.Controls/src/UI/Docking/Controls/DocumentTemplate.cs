/*
 * Supplies an RsDocument from a XAML template: the TemplateContent content property holds a
 * factory, and Load builds a new document from it, or returns an empty RsDocument when no content
 * is set.
 */
using System.Windows;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    [ContentProperty("TemplateContent")]
    public class DocumentTemplate : DockingViewTemplate<RsDocument>
    {
        public DocumentTemplate()
        {
        }

        public DocumentTemplateContent TemplateContent { get; set; }

        /// <inheritdoc/>
        public override RsDocument Load()
        {
            return TemplateContent?.Factory.Build() ?? new RsDocument();
        }
    } // LORVIVIO.Editor.UI.Docking.Controls.DocumentTemplate {Class}
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
