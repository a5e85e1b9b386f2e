/*
 * Lets an element re-apply its validation error template each time it loads, for use inside
 * popups: turning SupportValidationInPopup on subscribes a Loaded handler and turning it off
 * removes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.AttachedDependencyProperties
{
    /// <summary>
    /// Contains attached dependency properties for popup windows.
    /// </summary>
    public static class PopupProperties
    {
        #region Fields
        /// <summary>
        /// A dependency property that represents whether the popup should support it's child
        /// controls showing validation when focused.
        /// </summary>
        public static readonly DependencyProperty SupportValidationInPopupProperty;
        #endregion

        /// <summary>
        /// Initializes static members of the <see cref="PopupProperties"/> class.
        /// </summary>
        static PopupProperties()
        {
            SupportValidationInPopupProperty = DependencyProperty.RegisterAttached(
                "SupportValidationInPopup",
                typeof(bool),
                typeof(PopupProperties),
                new PropertyMetadata(false, OnSupportValidationInPopupChanged));
        }

        public static bool GetSupportValidationInPopup(DependencyObject element)
        {
            return (bool)element.GetValue(SupportValidationInPopupProperty);
        }

        public static void SetSupportValidationInPopup(DependencyObject element, bool value)
        {
            element.SetValue(SupportValidationInPopupProperty, value);
        }

        /// <summary>
        /// On each Loaded, an element that currently has a validation error gets its ErrorTemplate
        /// set to null and then back to the same template. The value therefore changes twice, so
        /// the error template is applied afresh. Elements without errors are left alone.
        /// </summary>
        private static void OnLoaded(object sender, EventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }
            else if (Validation.GetHasError(element) == false)
            {
                return;
            }

            ControlTemplate currentTemplate = Validation.GetErrorTemplate(element);
            Validation.SetErrorTemplate(element, null);
            Validation.SetErrorTemplate(element, currentTemplate);
        }

        private static void OnSupportValidationInPopupChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement frameworkElement = d as FrameworkElement;
            if (frameworkElement == null)
            {
                // Only FrameworkElements raise Loaded, so any other target is rejected with an
                // exception rather than ignored.
                throw new NotSupportedException(
                    "SupportValidationInPopup only valid on Framework Elements");
            }

            // The callback runs only when the value actually changes, so setting true twice still
            // subscribes once.
            if ((bool)e.NewValue)
            {
                frameworkElement.Loaded += OnLoaded;
            }
            else
            {
                frameworkElement.Loaded -= OnLoaded;
            }
        }
    }
}
