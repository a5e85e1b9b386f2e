using System;
using System.Reflection;
using System.Windows;
using System.Xaml;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Helper class that provides common validation for control templates to ensure that they meet certain criteria
    /// before applying.
    /// </summary>
    public static class TemplateValidator
    {
        #region Fields
        /// <summary>
        /// The cached information about the non-public RootType property of the template content.
        /// </summary>
        private static PropertyInfo _rootTypeContextInfo;

        /// <summary>
        /// The cached information about the non-public SchemaContext property of the template content.
        /// </summary>
        private static PropertyInfo _schemaContextInfo;
        #endregion

        #region Methods
        /// <summary>
        /// Gets the information about the non-public RootType property of the template content.
        /// </summary>
        private static PropertyInfo RootTypeContextInfo
        {
            get
            {
                // The lookup result is cached; if the property is absent the lookup is repeated on
                // each access and GetValue will fail.
                if (_rootTypeContextInfo == null)
                {
                    _rootTypeContextInfo = GetInfo("RootType");
                }

                return _rootTypeContextInfo;
            }
        }

        /// <summary>
        /// Gets the information about the non-public SchemaContext property of the template content.
        /// </summary>
        private static PropertyInfo SchemaContextInfo
        {
            get
            {
                if (_schemaContextInfo == null)
                {
                    _schemaContextInfo = GetInfo("SchemaContext");
                }

                return _schemaContextInfo;
            }
        }

        /// <summary>
        /// Validates the specified framework template by checking if it meets the
        /// requirements to be assigned to a control whose template type can be
        /// can be assigned from the specified T class.
        /// </summary>
        /// <typeparam name="T">
        /// The type that the validation call will use as a check to ensure the framework template will
        /// apply to a control whose template type is assignable from this type.
        /// </typeparam>
        /// <param name="template">
        /// The framework template that should be validated.
        /// </param>
        /// <returns>
        /// True if the specified framework template is valid for applying to a control whose template can
        /// be assigned from the given T class; otherwise, false.
        /// </returns>
        public static bool Validate<T>(FrameworkTemplate template)
        {
            // Templates loaded from XAML carry deferred content and no visual tree, while
            // code-built templates use a FrameworkElementFactory, so each needs its own check.
            if (template.HasContent)
            {
                return ValidateContent<T>(template);
            }

            return ValidateVisualTree<T>(template);
        }

        /// <summary>
        /// Gets the context object that is available for the specified template content.
        /// </summary>
        /// <param name="content">
        /// The content whose schema context should be obtained.
        /// </param>
        /// <returns>
        /// The schema context that corresponds to the specified content.
        /// </returns>
        private static XamlSchemaContext GetContext(TemplateContent content)
        {
            return SchemaContextInfo.GetValue(content) as XamlSchemaContext;
        }

        /// <summary>
        /// Gets the reflection information about the non-public property with the specified name.
        /// </summary>
        /// <param name="name">
        /// The name of the property whose information should be fetched.
        /// </param>
        /// <returns>
        /// The information about the non-public property with the specified name.
        /// </returns>
        private static PropertyInfo GetInfo(string name)
        {
            // RootType and SchemaContext are non-public on TemplateContent, so they can only be
            // read through reflection.
            return typeof(TemplateContent).GetProperty(
                name,
                BindingFlags.Instance | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Gets the root type object that is available for the specified template content.
        /// </summary>
        /// <param name="content">
        /// The content whose root type should be obtained.
        /// </param>
        /// <returns>
        /// The root type that corresponds to the specified content.
        /// </returns>
        private static XamlType GetRootType(TemplateContent content)
        {
            return RootTypeContextInfo.GetValue(content) as XamlType;
        }

        /// <summary>
        /// Validates the specified template check when its root type is defined by checking to see whether
        /// the template is assignable to a control whose template type can be can be
        /// assigned from the specified T class.
        /// </summary>
        /// <typeparam name="T">
        /// The type that the validation call will use as a check to ensure the framework template will
        /// apply to a control whose template type is assignable from this type.
        /// </typeparam>
        /// <param name="template">
        /// The framework template that should be validated.
        /// </param>
        /// <returns>
        /// True if the specified framework template will correctly assignable to a control whose template can
        /// be assigned from the given T class; otherwise, false.
        /// </returns>
        private static bool ValidateContent<T>(FrameworkTemplate template)
        {
            TemplateContent content = template.Template;
            // T is resolved through the template's own schema context so both types are compared
            // in the same XAML type system.
            XamlType actualType = GetContext(content).GetXamlType(typeof(T));
            XamlType rootType = GetRootType(content);
            // A template with no known root type is treated as invalid.
            return rootType != null && rootType.CanAssignTo(actualType);
        }

        /// <summary>
        /// Validates the specified template check when its root type is defined by the visual tree by checking to
        /// see whether the template is assignable to a control whose template type can be can be
        /// assigned from the specified T class.
        /// </summary>
        /// <typeparam name="T">
        /// The type that the validation call will use as a check to ensure the framework template will
        /// apply to a control whose template type is assignable from this type.
        /// </typeparam>
        /// <param name="template">
        /// The framework template that should be validated.
        /// </param>
        /// <returns>
        /// True if the specified framework template will correctly assignable to a control whose template can
        /// be assigned from the given T class; otherwise, false.
        /// </returns>
        private static bool ValidateVisualTree<T>(FrameworkTemplate template)
        {
            FrameworkElementFactory visualTree = template.VisualTree;
            // A template with neither content nor a visual tree fails validation.
            return visualTree != null && typeof(T).IsAssignableFrom(visualTree.Type);
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.Primitives.TemplateValidator {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
