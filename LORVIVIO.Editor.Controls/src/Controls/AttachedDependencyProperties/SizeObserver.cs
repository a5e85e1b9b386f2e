/*
 * Mirrors an element's ActualWidth and ActualHeight into two attached properties that can be bound
 * to a source, since the actual sizes themselves are read-only. Turning Observe on subscribes to
 * SizeChanged and copies the sizes at once. Each later size change copies them again through
 * UpdateObservedSizesForElement, and turning Observe off unsubscribes.
 */
using System.Windows;
using System.Windows.Data;

namespace LORVIVIO.Editor.Controls.AttachedDependencyProperties
{
    public static class SizeObserver
    {
        #region Fields
        public static readonly DependencyProperty ObservedHeightProperty;

        public static readonly DependencyProperty ObservedWidthProperty;

        public static readonly DependencyProperty ObserveProperty;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes the <see cref="SizeObserver"/> static member.
        /// </summary>
        static SizeObserver()
        {
            // Only a callback is supplied, so the default is false and the callback runs only on
            // real changes; setting true twice subscribes once.
            ObserveProperty =
                DependencyProperty.RegisterAttached(
                "Observe",
                typeof(bool),
                typeof(SizeObserver),
                new FrameworkPropertyMetadata(OnObserveChanged));

            // Registered without metadata, so ObservedWidth and ObservedHeight default to 0.0 and
            // have no change callbacks; UpdateObservedSizesForElement writes them.
            ObservedWidthProperty =
                DependencyProperty.RegisterAttached(
                "ObservedWidth",
                typeof(double),
                typeof(SizeObserver));

            ObservedHeightProperty =
                DependencyProperty.RegisterAttached(
                "ObservedHeight",
                typeof(double),
                typeof(SizeObserver));
        }
        #endregion Constructors

        #region Methods
        public static bool GetObserve(FrameworkElement element)
        {
            if (element == null)
            {
                throw new SmartArgumentNullException(() => element);
            }

            return (bool)element.GetValue(ObserveProperty);
        }

        public static double GetObservedHeight(FrameworkElement element)
        {
            if (element == null)
            {
                throw new SmartArgumentNullException(() => element);
            }

            return (double)element.GetValue(ObservedHeightProperty);
        }

        public static double GetObservedWidth(FrameworkElement element)
        {
            if (element == null)
            {
                throw new SmartArgumentNullException(() => element);
            }

            return (double)element.GetValue(ObservedWidthProperty);
        }

        public static void SetObserve(FrameworkElement element, bool value)
        {
            if (element == null)
            {
                throw new SmartArgumentNullException(() => element);
            }

            element.SetValue(ObserveProperty, value);
        }

        public static void SetObservedHeight(FrameworkElement element, double value)
        {
            if (element == null)
            {
                throw new SmartArgumentNullException(() => element);
            }

            element.SetValue(ObservedHeightProperty, value);
        }

        public static void SetObservedWidth(FrameworkElement element, double value)
        {
            if (element == null)
            {
                throw new SmartArgumentNullException(() => element);
            }

            element.SetValue(ObservedWidthProperty, value);
        }

        private static void OnContextChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            UpdateObservedSizesForElement((FrameworkElement)s);
        }

        private static void OnFrameworkElementSizeChanged(object s, SizeChangedEventArgs e)
        {
            UpdateObservedSizesForElement((FrameworkElement)s);
        }

        private static void OnLoadedChanged(object s, RoutedEventArgs e)
        {
            UpdateObservedSizesForElement((FrameworkElement)s);
        }

        private static void OnObserveChanged(
            DependencyObject s,
            DependencyPropertyChangedEventArgs e)
        {
            // A direct cast: setting Observe on anything that is not a FrameworkElement throws
            // InvalidCastException here.
            FrameworkElement item = (FrameworkElement)s;
            if ((bool)e.NewValue == true)
            {
                item.SizeChanged += OnFrameworkElementSizeChanged;
                // Copy the current sizes right away so the bound source does not wait for the next
                // resize; before the first layout pass the actual sizes are 0.
                UpdateObservedSizesForElement(item);
            }
            else
            {
                item.SizeChanged -= OnFrameworkElementSizeChanged;
            }
        }

        /// <summary>
        /// Writes each actual size and then pushes it to the binding source. SetCurrentValue
        /// changes the value without replacing any binding set on the observed property.
        /// </summary>
        private static void UpdateObservedSizesForElement(FrameworkElement element)
        {
            DependencyProperty widthProp = ObservedWidthProperty;
            element.SetCurrentValue(widthProp, element.ActualWidth);
            BindingExpression widthBinding =
                BindingOperations.GetBindingExpression(element, widthProp);
            if (widthBinding != null)
            {
                // The explicit UpdateSource transfers the width to the source whatever the
                // binding's UpdateSourceTrigger is. For example, a OneWayToSource binding on
                // ObservedWidth receives 240 as soon as the element is laid out 240 wide.
                widthBinding.UpdateSource();
            }

            DependencyProperty heightProp = ObservedHeightProperty;
            element.SetCurrentValue(heightProp, element.ActualHeight);
            BindingExpression heightBinding =
                BindingOperations.GetBindingExpression(element, heightProp);
            if (heightBinding != null)
            {
                heightBinding.UpdateSource();
            }
        }
        #endregion Methods
    } // SizeObserver
} // LORVIVIO.Editor.Controls.AttachedDependencyProperties
