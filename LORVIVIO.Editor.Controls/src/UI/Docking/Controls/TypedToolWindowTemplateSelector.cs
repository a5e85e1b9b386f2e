using System;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents an object that selects a tool window template using the type of the view object.
    /// </summary>
    [ContentProperty("Templates")]
    public class TypedToolWindowTemplateSelector : ToolWindowTemplateSelector
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TypedToolWindowTemplateSelector"/> class.
        /// </summary>
        public TypedToolWindowTemplateSelector()
        {
            this.Templates = new Collection<ToolWindowTemplate>();
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the list of tool window templates that this selector has to check against.
        /// </summary>
        public Collection<ToolWindowTemplate> Templates { get; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Selects the best tool window template for the given tool window.
        /// </summary>
        /// <param name="item">
        /// The tool window to select the template for.
        /// </param>
        /// <returns>
        /// The <see cref="ToolWindowTemplate"/> to use to display a tool window.If no default logic is 
        /// present, this method returns null.
        /// </returns>
        public override ToolWindowTemplate SelectTemplate(object item)
        {
            // Walks from the exact type up through its base classes, so a template for a base type
            // covers derived tool windows unless a closer match exists. A null item returns null.
            for (Type itemType = item?.GetType(); itemType != null; itemType = itemType.BaseType)
            {
                ToolWindowTemplate matchedTemplate = this.GetTemplateFromType(itemType);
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
        /// The tool window template that matches the given type or null if no match is found.
        /// </returns>
        private ToolWindowTemplate GetTemplateFromType(Type type)
        {
            foreach (ToolWindowTemplate template in this.Templates)
            {
                // Only exact matches count; the first of any duplicates wins, and templates
                // without a data type are ignored.
                if (template.DataType != null && template.DataType == type)
                {
                    return template;
                }
            }

            return null;
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.TypedToolWindowTemplateSelector {Class}
}
