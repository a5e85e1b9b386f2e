using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORVIVIO.TechArt.UI.Extensions
{
    /// <summary>
    /// Extension methods that walk the visual tree.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first data context of type <typeparamref name="T"/> found on the element or its
        /// visual (else logical) parents; null when there is none or the element is null.
        /// </summary>
        public static T SearchUpVisualTreeForViewModelOfType<T>(this DependencyObject element) where T : class
        {
            DependencyObject current = element;
            while (current != null)
            {
                if (current is FrameworkElement frameworkElement && frameworkElement.DataContext is T viewModel)
                {
                    return viewModel;
                }
                if (current is FrameworkContentElement contentElement && contentElement.DataContext is T contentViewModel)
                {
                    return contentViewModel;
                }

                DependencyObject parent = (current is Visual) ? VisualTreeHelper.GetParent(current) : null;
                current = parent ?? LogicalTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// The first descendant of type <typeparamref name="T"/>, breadth first; null when there is
        /// none.
        /// </summary>
        public static T GetFirstOrDefaultChildOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null)
            {
                return null;
            }

            System.Collections.Generic.Queue<DependencyObject> queue = new System.Collections.Generic.Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is T match)
                    {
                        return match;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// Scrolls the grid so the item sits in the middle of the view, where the rows allow it.
        /// A null item does nothing.
        /// </summary>
        public static void ScrollIntoViewCenter(this DataGrid dataGrid, object item)
        {
            if (item == null)
            {
                return;
            }

            dataGrid.ScrollIntoView(item);
            ScrollViewer scrollViewer = dataGrid.GetFirstOrDefaultChildOfType<ScrollViewer>();
            int index = dataGrid.Items.IndexOf(item);
            if (scrollViewer == null || index < 0 || !scrollViewer.CanContentScroll)
            {
                return;
            }

            // With row virtualisation the vertical offset counts rows.
            double offset = index - (scrollViewer.ViewportHeight / 2.0);
            scrollViewer.ScrollToVerticalOffset(System.Math.Max(0.0, offset));
        }
    }
}
