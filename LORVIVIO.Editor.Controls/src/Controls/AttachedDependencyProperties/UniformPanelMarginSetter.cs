/*
 * Copies one Thickness from a Panel onto the Margin of each FrameworkElement child when the panel
 * loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.AttachedDependencyProperties
{
    /// <summary>
    /// Class that adds a Margin property to a panel that is applied to all its children.
    /// </summary>
    public static class UniformPanelMarginSetter
    {
        /// <summary>
        /// The <see cref="DependencyProperty"/> object that represents the
        /// Margin attached dependency property.
        /// </summary>
        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.RegisterAttached(
            "Margin",
            typeof(Thickness),
            typeof(UniformPanelMarginSetter),
            new UIPropertyMetadata(new Thickness(), OnMarginChanged));

        public static Thickness GetMargin(DependencyObject element)
        {
            return (Thickness)element.GetValue(MarginProperty);
        }

        public static void SetMargin(DependencyObject element, Thickness value)
        {
            element.SetValue(MarginProperty, value);
        }

        private static void OnMarginChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Panel panel = sender as Panel;
            if (panel == null)
            {
                return;
            }

            // The margin is not applied here: it reaches the children only when the panel next
            // raises Loaded, so children added after that keep their own margins until another
            // Loaded.
            panel.Loaded += Panel_Loaded;
        }

        /// <summary>
        /// Reads the panel's current attached Margin on each Loaded, so the latest value set before
        /// loading is the one applied; children that are not FrameworkElements are skipped.
        /// </summary>
        private static void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            var panel = sender as Panel;
            foreach (var child in panel.Children)
            {
                var fe = child as FrameworkElement;
                if (fe != null)
                {
                    fe.Margin = GetMargin(panel);
                }
            }
        }
    }
}
