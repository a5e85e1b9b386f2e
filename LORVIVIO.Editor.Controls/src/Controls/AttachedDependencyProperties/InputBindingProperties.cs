/*
 * Lets XAML name a dependency property whose binding is pushed to its source when Return is
 * pressed. Setting the attached value on a UIElement hooks PreviewKeyDown; the handler passes
 * Return presses to DoUpdateSource, which reads the named property from the event source and
 * updates that property's binding expression.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using LORVIVIO.Editor.Controls.AttachedDependencyProperties;

namespace LORVIVIO.Editor.Controls.AttachedDependencyProperties
{
    public static class InputBindingProperties
    {

        /// <summary>
        /// The default is null, so no handler is attached until a property is named, for example
        /// TextBox.TextProperty on a TextBox.
        /// </summary>
        public static readonly DependencyProperty UpdateBindingOnEnterProperty =
            DependencyProperty.RegisterAttached("UpdateBindingOnEnter", typeof(DependencyProperty), typeof(InputBindingProperties), new PropertyMetadata(default(DependencyProperty), OnUpdateBindingOnEnterPropertyChanged));
        
        public static DependencyProperty GetUpdateBindingOnEnter(DependencyObject obj)
        {
            Contract.Requires<ArgumentNullException>(obj != null);
            return (DependencyProperty)obj.GetValue(UpdateBindingOnEnterProperty);
        }
        
        // ReSharper disable once MemberCanBePrivate.Global - Used by XAML
        public static void SetUpdateBindingOnEnter(DependencyObject obj, DependencyProperty value)
        {
            Contract.Requires<ArgumentNullException>(obj != null);
            obj.SetValue(UpdateBindingOnEnterProperty, value);
        }

        static void DoUpdateSource(object source)
        {
            // The property is read from e.Source, not the sender, so the element that raised the
            // key event must carry the attached value.
            DependencyProperty property = GetUpdateBindingOnEnter(source as DependencyObject);
            UIElement elt = source as UIElement;
            if (property == null || elt == null)
            {
                return;
            }

            // This is null when the property is not data-bound, so there is nothing to update.
            BindingExpression binding = BindingOperations.GetBindingExpression(elt, property);
            if (binding != null)
            {
                binding.UpdateSource();
            }
        }

        static void HandlePreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DoUpdateSource(e.Source);
            }
        }

        private static void OnUpdateBindingOnEnterPropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            UIElement uiElement = obj as UIElement;
            if (uiElement == null)
            {
                return;
            }

            // Remove and/or add handler in case they made this property dynamic
            if (e.OldValue != null)
            {
                // Removing before adding keeps a single subscription when the value changes from
                // one property to another, since old and new are both non-null.
                uiElement.PreviewKeyDown -= HandlePreviewKeyDown;
            }

            if (e.NewValue != null)
            {
                uiElement.PreviewKeyDown += HandlePreviewKeyDown;
            }
        }
    }
}
