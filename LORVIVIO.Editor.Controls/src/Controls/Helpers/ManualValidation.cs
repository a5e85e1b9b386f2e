using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Shows a validation error over a control without a binding validation rule: the
    /// control's <see cref="Validation.ErrorTemplateProperty"/> template is shown in a
    /// <see cref="ManualValidationAdorner"/> that carries the message.
    /// </summary>
    public static class ManualValidation
    {
        #region Fields
        /// <summary>
        /// Holds the adorner shown over an element.
        /// </summary>
        private static readonly DependencyProperty CurrentAdornerProperty =
            DependencyProperty.RegisterAttached(
                "CurrentManualValidationAdorner",
                typeof(ManualValidationAdorner),
                typeof(ManualValidation),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.NotDataBindable));
        #endregion // Fields

        #region Methods
        /// <summary>
        /// Removes the error shown over the specified element; does nothing when none is shown.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        public static void HideManualValidationAdorner(UIElement element)
        {
            if (element == null)
            {
                return;
            }

            ManualValidationAdorner adorner = element.GetValue(CurrentAdornerProperty) as ManualValidationAdorner;
            if (adorner == null)
            {
                return;
            }

            adorner.ClearChild();
            AdornerLayer.GetAdornerLayer(element)?.Remove(adorner);
            element.ClearValue(CurrentAdornerProperty);
        }

        /// <summary>
        /// Shows the specified message as an error over the element, replacing any error shown
        /// before. Nothing is shown when the element has no adorner layer.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <param name="message">
        /// The error message.
        /// </param>
        public static void ShowManualValidationAdorner(UIElement element, string message)
        {
            if (element == null)
            {
                return;
            }

            HideManualValidationAdorner(element);
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
            {
                return;
            }

            ManualValidationAdorner adorner =
                new ManualValidationAdorner(element, Validation.GetErrorTemplate(element)) { ErrorMessage = message };
            layer.Add(adorner);
            element.SetValue(CurrentAdornerProperty, adorner);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Helpers.ManualValidation {Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
