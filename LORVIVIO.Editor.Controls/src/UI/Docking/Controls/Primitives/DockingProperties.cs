using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// The attached properties and events the docking controls share. The properties are
    /// inherited, so a value set on a manager, window or group reaches everything inside it.
    /// </summary>
    public static class DockingProperties
    {
        #region Fields
        /// <summary>
        /// Identifies the AllowsBookmarks attached property: whether a view closed inside the
        /// element leaves a bookmark to reopen it at the same place.
        /// </summary>
        public static readonly DependencyProperty AllowsBookmarksProperty =
            DependencyProperty.RegisterAttached("AllowsBookmarks", typeof(bool), typeof(DockingProperties),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Identifies the CanCollapse attached property: whether a group inside the element is
        /// removed when it becomes empty.
        /// </summary>
        public static readonly DependencyProperty CanCollapseProperty =
            DependencyProperty.RegisterAttached("CanCollapse", typeof(bool), typeof(DockingProperties),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Identifies the IsDocked attached property: whether the element lies in the docked
        /// layout of a manager rather than in a floating window.
        /// </summary>
        public static readonly DependencyProperty IsDockedProperty =
            DependencyProperty.RegisterAttached("IsDocked", typeof(bool), typeof(DockingProperties),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Identifies the IsHiddenChanged routed event.
        /// </summary>
        public static readonly RoutedEvent IsHiddenChangedEvent =
            EventManager.RegisterRoutedEvent("IsHiddenChanged", RoutingStrategy.Bubble,
                typeof(UIEventHandler<UIElement, IsHiddenChangedEventArgs>), typeof(DockingProperties));
        #endregion // Fields

        #region Methods
        /// <summary>
        /// Gets a value indicating whether views closed inside the element leave bookmarks.
        /// </summary>
        public static bool GetAllowsBookmarks(DependencyObject element)
        {
            return (bool)element.GetValue(AllowsBookmarksProperty);
        }

        /// <summary>
        /// Sets a value indicating whether views closed inside the element leave bookmarks.
        /// </summary>
        public static void SetAllowsBookmarks(DependencyObject element, bool value)
        {
            element.SetValue(AllowsBookmarksProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether groups inside the element collapse when empty.
        /// </summary>
        public static bool GetCanCollapse(DependencyObject element)
        {
            return (bool)element.GetValue(CanCollapseProperty);
        }

        /// <summary>
        /// Sets a value indicating whether groups inside the element collapse when empty.
        /// </summary>
        public static void SetCanCollapse(DependencyObject element, bool value)
        {
            element.SetValue(CanCollapseProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the element lies in the docked layout.
        /// </summary>
        public static bool GetIsDocked(DependencyObject element)
        {
            return (bool)element.GetValue(IsDockedProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the element lies in the docked layout.
        /// </summary>
        public static void SetIsDocked(DependencyObject element, bool value)
        {
            element.SetValue(IsDockedProperty, value);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.DockingProperties {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
