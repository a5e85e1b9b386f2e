namespace LORVIVIO.Editor.UI
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using LORVIVIO.Editor.UI.Controls;
    using LORVIVIO.Editor.UI.Native;

    /// <summary>
    /// Extension helpers for walking the visual and logical trees, hit testing, and locating items
    /// hosts and focus targets.
    /// </summary>
    internal static class TreeNavigation
    {
        private static DataTemplateSelector _defaultSelector;

        /// <summary>
        /// Resolved lazily on first use because it reads a non-public static through reflection.
        /// </summary>
        private static DataTemplateSelector DefaultSelector
        {
            get
            {
                if (_defaultSelector == null)
                {
                    CreateDefaultSelector();
                }

                return _defaultSelector;
            }
        }

        /// <summary>
        /// Gets the chain of elements from the given visual element down to the element under the cursor.
        /// </summary>
        /// <param name="visual">The top most visual element to look for children on.</param>
        /// <returns>
        /// A sequence of elements starting at the given visual and ending at the element under the cursor.
        /// </returns>
        public static DependencyObject[] CursorHitTest(this Visual visual)
        {
            // Screen coordinates from the OS are converted into the visual's own space before hit
            // testing.
            POINT p = NativeMethods.GetCursorPos();
            Point cursorPos = visual.PointFromScreen(new Point(p.X, p.Y));

            // If nothing is hit, source is null. The list then starts with null and no parents are
            // added.
            DependencyObject source = visual.GetElementHit(cursorPos);
            List<DependencyObject> hierarchy = new List<DependencyObject>(20) { source };
            // Walking upward while inserting at index 0 keeps the order root-to-leaf. The walk
            // stops at the visual, or at the tree root if the visual is not an ancestor.
            foreach (DependencyObject element in source.GetVisualParents())
            {
                hierarchy.Insert(0, element);
                if (element == visual)
                {
                    break;
                }
            }

            return hierarchy.ToArray();
        }

        /// <summary>
        /// Finds the data template that is suitable for the hiven data object.
        /// </summary>
        /// <param name="element">The visual element that will be querying.</param>
        /// <param name="data">The data object to find suitable data template for.</param>
        /// <returns>
        /// A data template from this visual element or an instance that will be used by this
        /// visual element that has been set to the given data object if any found; otherwise,
        /// null.
        /// </returns>
        public static DataTemplate FindDataTemplate(this FrameworkElement element, object data)
        {
            return DefaultSelector.SelectTemplate(data, element);
        }

        /// <summary>
        /// Gets the closest menu or toolbar that is a visual ancestor of the given element.
        /// </summary>
        /// <param name="visual">The element to start searching from.</param>
        /// <returns>
        /// The closest menu or toolbar found, including the element itself; otherwise, null.
        /// </returns>
        public static DependencyObject GetCommandContainerAncestor(this IInputElement visual)
        {
            // Non-DependencyObject inputs, such as a ContentElement-less IInputElement, return
            // null. The start element itself is tested before its parents.
            if (visual is DependencyObject element)
            {
                while (element != null)
                {
                    if (element is MenuBase || element is ToolBar)
                    {
                        return element;
                    }

                    element = element is Visual || element is Visual3D
                        ? VisualTreeHelper.GetParent(element)
                        : LogicalTreeHelper.GetParent(element);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the innermost visual of the <see cref="UIElement"/> that is under the specified point.
        /// </summary>
        /// <param name="visual">The visual that will be used to query.</param>
        /// <param name="point">The point, relative to the visual, that indicates the position of the parameter.</param>
        /// <returns>
        /// The innermost <see cref="Visual"/> DependencyObject under the specified point; or a null reference
        /// (Nothing in Visual Basic) if a <see cref="Visual"/> is not found at the specified point, which can
        /// occur if the point is outside the bounds of the visual tree.
        /// </returns>
        public static DependencyObject GetElementHit(this Visual visual, Point point)
        {
            DependencyObject result = null;
            // Visuals are reported topmost first, so stopping on the first result gives the
            // visible, innermost hit. Invisible UIElements are filtered out by HitTest.
            HitTest(visual, (testResult) =>
            {
                result = testResult.VisualHit;
                return HitTestResultBehavior.Stop;
            }, point);

            return result;
        }

        /// <summary>
        /// Gets the container element that represents the first item in the items host.
        /// </summary>
        /// <param name="itemsControl">The container element to get the first child from.</param>
        /// <returns>
        /// The <see cref="UIElement"/>, could be null, that represents the container element that marks
        /// the presence of the first item in the items host.
        /// </returns>
        public static UIElement GetFirstVisibleContainer(this ItemsControl itemsControl)
        {
            Panel itemsHost = itemsControl.GetItemsHost();
            if (itemsHost == null)
            {
                return null;
            }

            // Children are scanned in visual order, and the first visible child that is its own
            // container wins. Collapsed and Hidden items are skipped.
            int count = VisualTreeHelper.GetChildrenCount(itemsHost);
            for (int i = 0; i < count; i++)
            {
                if (VisualTreeHelper.GetChild(itemsHost, i) is UIElement element &&
                    element.Visibility == Visibility.Visible &&
                    itemsControl.IsItemItsOwnContainer(element))
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the first descendent of this visual element that is focusable.
        /// </summary>
        /// <param name="visual">The visual element to search under.</param>
        /// <returns>
        /// The first descendent of this visual that is focusable; otherwise, null if none found.
        /// </returns>
        public static FrameworkElement GetFocusableDescendent(this Visual visual)
        {
            // The search is depth-first over visual children, excluding the visual itself. The
            // first focusable FrameworkElement stops the search.
            return visual.Find<FrameworkElement>(v =>
            {
                if (v is Selector selector)
                {
                    // A selector first offers its selected or first container. Otherwise the
                    // selector itself is tested just below, if focusable.
                    FrameworkElement match = GetFocusableDescendent(selector);
                    if (match != null && match.Focusable)
                    {
                        return new MatchResult<FrameworkElement>(match);
                    }
                }

                if (v is FrameworkElement element && element.Focusable)
                {
                    return new MatchResult<FrameworkElement>(element);
                }

                return MatchResult<FrameworkElement>.KeepSearching;
            });
        }

        /// <summary>
        /// Gets the item host for the items control that hosts this collection.
        /// </summary>
        /// <remarks>
        /// The <see cref="ItemsControl.ItemsPanel"/> does not necessarily give you the item host
        /// panel, instead to get the best results, walk the items controls child hierarchy, do
        /// not use the ItemsPanel template as the root, and stop at the first panel with the
        /// <see cref="Panel.IsItemsHost"/> property set to true. This extension does exactly that.
        /// </remarks>
        /// <param name="itemsControl">The items control to get the items host for.</param>
        /// <returns>The panel responsible for hosting the collections items.</returns>
        public static Panel GetItemsHost(this ItemsControl itemsControl)
        {
            // The search skips the items control itself (includeSelf is false), so its own type
            // does not trigger the ItemsControl stop rule.
            return itemsControl.Find(v =>
            {
                // Make sure that if we find another items control along the way stop
                // looking as this one does not own the items host we are after.
                if (v is ItemsControl)
                {
                    // Stopping here prunes only this branch. Find still goes on to sibling
                    // subtrees.
                    return MatchResult<Panel>.StopSearching;
                }

                if (v is Panel panel && panel.IsItemsHost)
                {
                    if (ItemsControl.GetItemsOwner(panel) == itemsControl)
                    {
                        return new MatchResult<Panel>(panel);
                    }

                    // An items host owned by a different items control ends the search in this
                    // branch.
                    return MatchResult<Panel>.StopSearching;
                }

                return MatchResult<Panel>.KeepSearching;
            });
        }

        /// <summary>
        /// Looks above this dependency object for another dependency object that
        /// is part of the visual tree and is of the given type.
        /// </summary>
        /// <typeparam name="T">
        /// A type parameter relating to the type to find in the visual tree.
        /// </typeparam>
        /// <param name="visual">
        /// The dependency object to search the ancestors of.
        /// </param>
        /// <returns>
        /// The first ancestor of the given type found above the given
        /// visual or null if no ancestors of the given type are found.
        /// </returns>
        public static T GetVisualAncestor<T>(this DependencyObject visual)
            where T : class
        {
            if (visual == null)
            {
                return default;
            }

            // Recursion ends at the root because the parent there is null. A non-visual start
            // gives a null parent and a null result.
            DependencyObject parent = visual.GetVisualParent();
            if (parent is T result)
            {
                return result;
            }

            return parent.GetVisualAncestor<T>();
        }

        /// <summary>
        /// Looks under this dependency object for another dependency object that
        /// is part of the visual tree and is holds the given type.
        /// </summary>
        /// <typeparam name="T">
        /// A type parameter relating to the type to find in the underlying visual tree.
        /// </typeparam>
        /// <param name="visual">
        /// The dependency object to search for underlying dependency objects.
        /// </param>
        /// <returns>
        /// The first dependency object of the given type found under the given root
        /// visual or null of no dependency objects of the given type are found.
        /// </returns>
        public static T GetVisualDescendent<T>(this DependencyObject visual)
            where T : class
        {
            if (visual == null)
            {
                return default;
            }

            // Only Visuals are descended. Visual3D children are not walked.
            if (visual is Visual)
            {
                int count = VisualTreeHelper.GetChildrenCount(visual);

                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(visual, i);
                    // Each child is tested before its subtree, so the result is depth-first
                    // pre-order and excludes the start object.
                    if (child is T result)
                    {
                        return result;
                    }

                    T foundChild = child.GetVisualDescendent<T>();
                    if (foundChild != null)
                    {
                        return foundChild;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a collection of descendents from a specified visual that are of the given type.
        /// </summary>
        /// <typeparam name="T">The type of elements to search for.</typeparam>
        /// <param name="visual">The visual element to find all descendents in.</param>
        /// <returns>An IEnumerable containing the objects from the visual.</returns>
        public static IEnumerable<T> GetVisualDescendents<T>(this DependencyObject visual)
            where T : class
        {
            if (visual == null)
            {
                yield break;
            }

            if (visual is Visual)
            {
                int childCount = VisualTreeHelper.GetChildrenCount(visual);
                for (int i = 0; i < childCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(visual, i);
                    // The start object is excluded. Each child and its subtree follow in
                    // depth-first pre-order.
                    foreach (T childResult in child.GetVisualDescendentsInHost<T>())
                    {
                        yield return childResult;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the descendents of the specified object that are of the given type, in
        /// depth-first pre-order: the visual children of an object that has them, otherwise its
        /// logical children (content that is not in the visual tree, such as closed popups).
        /// </summary>
        /// <typeparam name="T">The type of elements to search for.</typeparam>
        /// <param name="root">The object to find all descendents in; it is not included.</param>
        /// <returns>An IEnumerable containing the descendents of the given type.</returns>
        public static IEnumerable<T> GetVisualOrLogicalDescendents<T>(this DependencyObject root)
            where T : class
        {
            if (root == null)
            {
                yield break;
            }

            List<DependencyObject> children = new List<DependencyObject>();
            int visualCount = root is Visual || root is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetChildrenCount(root)
                : 0;
            for (int i = 0; i < visualCount; i++)
            {
                children.Add(VisualTreeHelper.GetChild(root, i));
            }

            if (visualCount == 0)
            {
                foreach (object child in LogicalTreeHelper.GetChildren(root))
                {
                    if (child is DependencyObject dependencyChild)
                    {
                        children.Add(dependencyChild);
                    }
                }
            }

            foreach (DependencyObject child in children)
            {
                if (child is T match)
                {
                    yield return match;
                }

                foreach (T descendent in child.GetVisualOrLogicalDescendents<T>())
                {
                    yield return descendent;
                }
            }
        }

        /// <summary>
        /// Looks above this dependency object for another dependency object that
        /// is part of the visual or logical tree and is of the given type.
        /// </summary>
        /// <typeparam name="T">
        /// A type parameter relating to the type to find in the visual or logical tree.
        /// </typeparam>
        /// <param name="visual">
        /// The dependency object to search the ancestors of.
        /// </param>
        /// <returns>
        /// The first ancestor of the given type found above the given
        /// visual or null if no ancestors of the given type are found.
        /// </returns>
        public static T GetVisualOrLogicalAncestor<T>(this DependencyObject visual)
            where T : class
        {
            if (visual == null)
            {
                return default;
            }

            DependencyObject parent = visual.GetVisualOrLogicalParent();
            if (parent is T result)
            {
                return result;
            }

            return parent.GetVisualOrLogicalAncestor<T>();
        }

        /// <summary>
        /// Gets the parent of the specified visual or logical tree object.
        /// </summary>
        /// <param name="child">The visual or logical object which. </param>
        /// <returns>
        /// The parent of the specified visual or logical tree object.
        /// </returns>
        public static DependencyObject GetVisualOrLogicalParent(this DependencyObject child)
        {
            // The visual parent is preferred, and the logical parent is used only when there is
            // none. This crosses into popups and other detached visual roots.
            if (child is Visual || child is Visual3D)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(child);
                if (parent != null)
                {
                    return parent;
                }
            }

            return LogicalTreeHelper.GetParent(child);
        }

        /// <summary>
        /// Gets the visual parent of the specified visual tree object.
        /// </summary>
        /// <param name="child">The visual object to get the parent of.</param>
        /// <returns>
        /// The visual parent of the specified object; otherwise, null if it is not a visual.
        /// </returns>
        public static DependencyObject GetVisualParent(this DependencyObject child)
        {
            if (child is Visual || child is Visual3D)
            {
                return VisualTreeHelper.GetParent(child);
            }

            return null;
        }

        /// <summary>
        /// Tests to see whether this visual or logical object has the specified visual
        /// or logical ancestor.
        /// </summary>
        /// <param name="visual">The visual to test ancestors on.</param>
        /// <param name="parent">The ancestor to test on.</param>
        /// <returns>
        /// True if the parameter <paramref name="visual"/> has the <paramref name="parent"/>
        /// as one of its logical or visual ancestor; otherwise, false.
        /// </returns>
        public static bool HasVisualOrLogicalAncestor(
            this DependencyObject visual,
            DependencyObject parent)
        {
            if (visual == null)
            {
                return false;
            }

            // The walk climbs until the parent is null. Passing null as parent therefore returns
            // true for any non-null visual.
            DependencyObject visualParent = visual.GetVisualOrLogicalParent();
            if (visualParent == parent)
            {
                return true;
            }

            return visualParent.HasVisualOrLogicalAncestor(parent);
        }

        /// <summary>
        /// Tests to whether this visual or logical object has the specified visual
        /// or logical parent.
        /// </summary>
        /// <param name="visual">The visual to test the parent on.</param>
        /// <param name="parent">The visual parent to test for.</param>
        /// <returns>
        /// True if the parameter <paramref name="visual"/> has the <paramref name="parent"/>
        /// as its logical or visual parent; otherwise, false.
        /// </returns>
        public static bool HasVisualOrLogicalParent(
            this DependencyObject visual,
            DependencyObject parent)
        {
            if (visual == null)
            {
                return false;
            }

            if (visual.GetVisualOrLogicalParent() == parent)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests to see whether the visual parent of this object is a panel hosting items.
        /// </summary>
        /// <param name="visual">The visual to test.</param>
        /// <returns>
        /// True if the visual parent is a panel that is an items host; otherwise, false.
        /// </returns>
        public static bool IsInItemsHost(this DependencyObject visual)
        {
            return visual.GetVisualParent() is Panel panel && panel.IsItemsHost;
        }

        public static bool IsInsideCommandBar(this object visual)
        {
            DependencyObject element = visual as DependencyObject;
            while (element != null)
            {
                // && binds tighter than ||, so this matches a main-menu Menu, any MenuItem, or any
                // ToolBarTray.
                if (element is Menu menu && menu.IsMainMenu ||
                    element is MenuItem ||
                    element is ToolBarTray)
                {
                    return true;
                }
                else if (element is RsMenuBase || element is RsMenuBaseItem)
                {
                    return true;
                }

                // The walk uses both trees, so elements inside menu popups still find their menu.
                element = element.GetVisualOrLogicalParent();
            }

            return false;
        }

        public static bool IsInsideCommandBar(this Window window, Point point)
        {
            bool result = false;
            // All hits under the point are examined, topmost first, until one lies inside a
            // command bar.
            HitTest(window, (testResult) =>
            {
                if (testResult.VisualHit.IsInsideCommandBar())
                {
                    result = true;
                    return HitTestResultBehavior.Stop;
                }

                return HitTestResultBehavior.Continue;
            }, point);

            return result;
        }

        private static DependencyObject ContainerFromItem(this ItemsControl itemsControl, object item)
        {
            return itemsControl.ItemContainerGenerator.ContainerFromItem(item);
        }

        private static void CreateDefaultSelector()
        {
            // The property is static, so the instance is only used to obtain the type. It reads a
            // non-public WPF member and will throw if that member cannot be found.
            ContentPresenter p = new ContentPresenter();
            PropertyInfo info = p.GetType().GetProperty(
                "DefaultTemplateSelector", BindingFlags.NonPublic | BindingFlags.Static);
            _defaultSelector = (DataTemplateSelector)info.GetValue(null);
        }

        /// <summary>
        /// Depth-first pre-order search. A predicate result with no match and ContinueSearch false
        /// prunes only that subtree.
        /// </summary>
        private static T Find<T>(
            this DependencyObject visual,
            Func<DependencyObject, MatchResult<T>> predicate,
            bool includeSelf = false)
            where T : class
        {
            if (visual == null)
            {
                return null;
            }

            if (includeSelf)
            {
                MatchResult<T> result = predicate(visual);
                if (result.Match != null)
                {
                    return result.Match;
                }

                if (!result.ContinueSearch)
                {
                    return null;
                }
            }

            if (visual is Visual)
            {
                int count = VisualTreeHelper.GetChildrenCount(visual);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(visual, i);
                    // Children are always tested themselves (includeSelf true). Only the root call
                    // skips its own node by default.
                    T foundChild = child.Find(predicate, true);
                    if (foundChild != null)
                    {
                        return foundChild;
                    }
                }
            }

            return null;
        }

        private static DependencyObject GetFirstVisibleContainer(Selector selector)
        {
            Panel itemsHost = selector.GetItemsHost();
            if (itemsHost == null)
            {
                return null;
            }

            // Only child 0 is checked here, regardless of its visibility, unlike the public
            // overload.
            if (VisualTreeHelper.GetChildrenCount(itemsHost) > 0)
            {
                DependencyObject child = VisualTreeHelper.GetChild(itemsHost, 0);
                if (selector.IsItemItsOwnContainer(child))
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the focusable container of the selected item, or selects and returns the
        /// first container when nothing is selected.
        /// </summary>
        /// <param name="selector">The selector to search under.</param>
        /// <returns>
        /// The focusable container; otherwise, null if none found.
        /// </returns>
        private static FrameworkElement GetFocusableDescendent(Selector selector)
        {
            // Read through the dependency property, so the value is the same whether or not a
            // SelectedItem wrapper exists.
            object selected = selector.GetValue(Selector.SelectedItemProperty);
            if (selected != null)
            {
                FrameworkElement elementToFocus;
                // Items that are UI elements act as their own containers. Others are mapped
                // through the generator, which gives null for unrealised items.
                if (selector.IsItemItsOwnContainer(selected))
                {
                    elementToFocus = selected as FrameworkElement;
                }
                else
                {
                    elementToFocus = selector.ContainerFromItem(selected) as FrameworkElement;
                }

                if (elementToFocus != null && elementToFocus.Focusable)
                {
                    return elementToFocus;
                }
            }
            else
            {
                if (GetFirstVisibleContainer(selector) is FrameworkElement visibleContainer &&
                    visibleContainer.Focusable)
                {
                    // Side effect: when nothing is selected, the first container found becomes
                    // selected before it is returned for focusing.
                    Selector.SetIsSelected(visibleContainer, true);
                    return visibleContainer;
                }
            }

            return null;
        }

        private static IEnumerable<T> GetVisualDescendentsInHost<T>(this DependencyObject visual)
            where T : class
        {
            if (visual == null)
            {
                yield break;
            }

            // The node itself is yielded before its children, giving pre-order.
            if (visual is T result)
            {
                yield return result;
            }

            if (visual is Visual)
            {
                int childCount = VisualTreeHelper.GetChildrenCount(visual);
                for (int i = 0; i < childCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(visual, i);
                    foreach (T childResult in child.GetVisualDescendentsInHost<T>())
                    {
                        yield return childResult;
                    }
                }
            }
        }

        /// <summary>
        /// Recursive iterators nest one level per ancestor, so deep trees cost O(depth^2) steps to
        /// walk fully.
        /// </summary>
        private static IEnumerable<DependencyObject> GetVisualParents(this DependencyObject child)
        {
            if (child is Visual || child is Visual3D)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(child);
                if (parent != null)
                {
                    yield return parent;

                    foreach (DependencyObject descendent in parent.GetVisualParents())
                    {
                        yield return descendent;
                    }
                }
            }
        }

        private static void HitTest(Visual visual, HitTestResultCallback callback, Point point)
        {
            PointHitTestParameters hitTestParameters = new PointHitTestParameters(point);

            VisualTreeHelper.HitTest(
                visual,
                potentialTarget =>
                {
                    // Invisible UIElements and their whole subtree are excluded from hit results.
                    if (potentialTarget is UIElement element && !element.IsVisible)
                    {
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                    }

                    return HitTestFilterBehavior.Continue;
                },
                callback,
                hitTestParameters);
        }

        private struct MatchResult<T>
            where T : class
        {
            /// <summary>
            /// No match, keep searching children.
            /// </summary>
            public static readonly MatchResult<T> KeepSearching = new MatchResult<T>(true);

            /// <summary>
            /// default gives a null Match and ContinueSearch false, which prunes this subtree.
            /// </summary>
            public static readonly MatchResult<T> StopSearching = default;

            public MatchResult(bool continueSearching)
            {
                Match = default;
                ContinueSearch = continueSearching;
            }

            public MatchResult(T match)
            {
                Match = match;
                // A found match always ends the search.
                ContinueSearch = false;
            }

            public bool ContinueSearch { get; set; }

            public T Match { get; set; }
        }
    }
}
