using System;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents an object that selects a document template using the type of the view object.
    /// </summary>
    [ContentProperty("Templates")]
    public class TypedDocumentTemplateSelector : DocumentTemplateSelector
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TypedDocumentTemplateSelector"/> class.
        /// </summary>
        public TypedDocumentTemplateSelector()
        {
            this.Templates = new Collection<DocumentTemplate>();
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the list of document templates that this selector has to check against.
        /// </summary>
        public Collection<DocumentTemplate> Templates { get; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Selects the best document template for the given document.
        /// </summary>
        /// <param name="item">
        /// The document to select the template for.
        /// </param>
        /// <returns>
        /// The <see cref="DocumentTemplate"/> to use to display a document.If no default logic is 
        /// present, this method returns null.
        /// </returns>
        public override DocumentTemplate SelectTemplate(object item)
        {
            // Walks from the item's exact type up through its base classes, so the most derived
            // match wins. Interfaces are never tried, and a null item returns null.
            for (Type itemType = item?.GetType(); itemType != null; itemType = itemType.BaseType)
            {
                DocumentTemplate matchedTemplate = this.GetTemplateFromType(itemType);
                if (matchedTemplate != null)
                {
                    return matchedTemplate;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the template within the <see cref="Templates"/> property that has its data type
        /// property set to the specified value.
        /// </summary>
        /// <param name="type">
        /// The value to match against.
        /// </param>
        /// <returns>
        /// The document template that matches the given type or null if no match is found.
        /// </returns>
        private DocumentTemplate GetTemplateFromType(Type type)
        {
            foreach (DocumentTemplate template in this.Templates)
            {
                // Only exact type matches count; if two templates share a type, the first in the
                // list wins, and templates with no data type are never chosen.
                if (template.DataType != null && template.DataType == type)
                {
                    return template;
                }
            }

            return null;
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.TypedDocumentTemplateSelector {Class}
}
