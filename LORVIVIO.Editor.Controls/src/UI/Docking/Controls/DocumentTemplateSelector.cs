/*
 * SelectTemplate is virtual and by default returns null for any item, meaning no template is
 * chosen.
 */
namespace LORVIVIO.Editor.UI.Docking.Controls
{
    public class DocumentTemplateSelector
    {
        public DocumentTemplateSelector()
        {
        }

        public virtual DocumentTemplate SelectTemplate(object item)
        {
            return null;
        }
    } // LORVIVIO.Editor.UI.Docking.Controls.DocumentTemplateSelector
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
