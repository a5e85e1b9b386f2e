/*
 * Keeps a ScrollViewer inside an element in step with two attached offset properties that bind
 * two-way and update their source on every change. Changing an offset property scrolls the
 * ScrollViewer returned by GetVisualDescendent and writes back the offset the viewer actually
 * reached. Enabling EnableScrollOffsetBinding, either at once or on the first Loaded, applies the
 * stored vertical offset. It also hooks a vertical ScrollBar, so user scrolling flows back into
 * VerticalScrollOffset and from there to its binding source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.Controls.AttachedDependencyProperties
{
    public static class ScrollInfoProperties
    {
        #region Fields
        public static readonly DependencyProperty EnableScrollOffsetBindingProperty;

        public static readonly DependencyProperty HorizontalScrollOffsetProperty;

        public static readonly DependencyProperty VerticalScrollOffsetProperty;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes the
        /// <see cref="ScrollInfoProperties"/>
        /// static member.
        /// </summary>
        static ScrollInfoProperties()
        {
            // Two-way by default with a PropertyChanged trigger, so each offset change reaches the
            // bound source immediately.
            VerticalScrollOffsetProperty = DependencyProperty.RegisterAttached(
                "VerticalScrollOffset",
                typeof(double),
                typeof(ScrollInfoProperties),
                new FrameworkPropertyMetadata(
                    0.0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnVerticalScrollOffsetChanged)
                { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            HorizontalScrollOffsetProperty = DependencyProperty.RegisterAttached(
                "HorizontalScrollOffset",
                typeof(double),
                typeof(ScrollInfoProperties),
                new FrameworkPropertyMetadata(
                    0.0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnHorizontalScrollOffsetChanged)
                { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            EnableScrollOffsetBindingProperty = DependencyProperty.RegisterAttached(
                "EnableScrollOffsetBinding",
                typeof(bool),
                typeof(ScrollInfoProperties),
                new PropertyMetadata(false, OnEnableScrollOffsetBindingChanged));
        }
        #endregion

        #region Methods
        public static bool GetEnableScrollOffsetBinding(
            DependencyObject element)
        {
            return (bool)element.GetValue(EnableScrollOffsetBindingProperty);
        }

        public static double GetHorizontalScrollOffset(
            DependencyObject element)
        {
            return (double)element.GetValue(HorizontalScrollOffsetProperty);
        }

        public static double GetVerticalScrollOffset(
            DependencyObject element)
        {
            return (double)element.GetValue(VerticalScrollOffsetProperty);
        }

        public static void SetEnableScrollOffsetBinding(
            DependencyObject element,
            bool value)
        {
            element.SetValue(EnableScrollOffsetBindingProperty, value);
        }

        public static void SetHorizontalScrollOffset(
            DependencyObject element,
            double value)
        {
            element.SetValue(HorizontalScrollOffsetProperty, value);
        }

        public static void SetVerticalScrollOffset(
            DependencyObject element,
            double value)
        {
            element.SetValue(VerticalScrollOffsetProperty, value);
        }

        /// <summary>
        /// Needs the element's visual tree to be built, which is why
        /// OnEnableScrollOffsetBindingChanged waits for Loaded when the element is not yet loaded.
        /// Only the vertical offset is applied and fed back here; user scrolling in the horizontal
        /// direction is not hooked.
        /// </summary>
        private static void LoadedLogic(FrameworkElement element)
        {
            var scrollViewer = element.GetVisualDescendent<ScrollViewer>();
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset(
                    GetVerticalScrollOffset(element));
            }

            var scrollbars = element.GetVisualDescendents<ScrollBar>();
            foreach (ScrollBar scrollbar in scrollbars)
            {
                // Only the first vertical ScrollBar found is hooked, because the break stops the
                // loop. The handler captures the element and stays attached to that bar.
                if (scrollbar.Orientation == Orientation.Vertical)
                {
                    scrollbar.ValueChanged += (s, args) =>
                        {
                            SetVerticalScrollOffset(element, args.NewValue);
                        };
                    break;
                }
            }
        }

        private static void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }
            // Detach so the setup runs only on the first load, not on every reload.
            element.Loaded -= OnElementLoaded;

            LoadedLogic(element);
        }

        private static void OnEnableScrollOffsetBindingChanged(
            DependencyObject s,
            DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = s as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // Only a true value is acted on.
            if ((bool)e.NewValue)
            {
                if (element.IsLoaded)
                {
                    LoadedLogic(element);
                }
                else
                {
                    element.Loaded += OnElementLoaded;
                }
            }
        }

        private static void OnHorizontalScrollOffsetChanged(
            DependencyObject s,
            DependencyPropertyChangedEventArgs e)
        {
            var element = s as FrameworkElement;
            if (element == null)
            {
                return;
            }

            var scrollViewer = element.GetVisualDescendent<ScrollViewer>();
            if (scrollViewer == null)
            {
                return;
            }

            var offset = (double)e.NewValue;
            // The exact comparison ends the feedback loop: the write-back below re-enters this
            // callback with the viewer's own offset, which then matches, and the callback returns.
            if (scrollViewer.HorizontalOffset == offset)
            {
                return;
            }

            scrollViewer.ScrollToHorizontalOffset(offset);
            // UpdateLayout applies the scroll synchronously, so HorizontalOffset already holds the
            // clamped value. For example, asking for 500 when the content can scroll only 300
            // leaves the viewer at 300, and 300 is written back to the property and its source.
            scrollViewer.UpdateLayout();
            SetHorizontalScrollOffset(element, scrollViewer.HorizontalOffset);
        }

        private static void OnVerticalScrollOffsetChanged(
            DependencyObject s,
            DependencyPropertyChangedEventArgs e)
        {
            var element = s as FrameworkElement;
            if (element == null)
            {
                return;
            }

            var scrollViewer = element.GetVisualDescendent<ScrollViewer>();
            if (scrollViewer == null)
            {
                return;
            }

            var offset = (double)e.NewValue;
            // Same loop guard as the horizontal case, so writing back the reached offset does not
            // scroll a second time.
            if (scrollViewer.VerticalOffset == offset)
            {
                return;
            }

            scrollViewer.ScrollToVerticalOffset(offset);
            scrollViewer.UpdateLayout();
            // Writes back the offset the viewer reached, which can differ from the request after
            // clamping, so bound sources see the real position.
            SetVerticalScrollOffset(element, scrollViewer.VerticalOffset);
        }
        #endregion
    } // ScrollInfoProperties
} // LORVIVIO.Editor.Controls.AttachedDependencyProperties
