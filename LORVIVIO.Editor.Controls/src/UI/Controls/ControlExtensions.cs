using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LORVIVIO.Editor;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Defines the extension methods for the graphical user interface primitive controls.
    /// </summary>
    public static class ControlExtensions
    {
        #region Fields
        /// <summary>
        /// The cached property used to set whether a selector can select multiple items.
        /// </summary>
        private static PropertyInfo _canSelectMultiple;

        /// <summary>
        /// The cached method used to remove a logical child from its parent.
        /// </summary>
        private static MethodInfo _removeLogicalChild;

        /// <summary>
        /// The cached method used to transfer can execute events.
        /// </summary>
        private static MethodInfo _transferCanExecute;

        /// <summary>
        /// The cached method used to transfer executed events.
        /// </summary>
        private static MethodInfo _transferExecuted;
        #endregion // Fields

        #region Methods
        /// <summary>
        /// Gets the container for the specified item from the given items control.
        /// </summary>
        /// <param name="itemsControl">
        /// The items control that contains an item container to return.
        /// </param>
        /// <param name="index">
        /// The index of the item container to return.
        /// </param>
        /// <returns>
        /// The container for the item at the specified index, within the given items
        /// control.
        /// </returns>
        public static DependencyObject ContainerFromIndex(
            this ItemsControl itemsControl, int index)
        {
            // Returns null when the index is out of range or when no container has been generated
            // for that item yet, as with virtualized items that are scrolled out of view.
            return itemsControl.ItemContainerGenerator.ContainerFromIndex(index);
        }

        /// <summary>
        /// Gets the container for the specified item from the given items control.
        /// </summary>
        /// <param name="itemsControl">
        /// The items control that contains an item container to return.
        /// </param>
        /// <param name="item">
        /// The item that is contained within the item container to return
        /// </param>
        /// <returns>
        /// The item container which contains the given item from the specified items
        /// control.
        /// </returns>
        public static DependencyObject ContainerFromItem(this ItemsControl itemsControl, object item)
        {
            // Returns null when the item is not in the control or its container has not been
            // generated.
            return itemsControl.ItemContainerGenerator.ContainerFromItem(item);
        }

        /// <summary>
        /// Checks to see if the specified element has a
        /// <see cref="F:FrameworkElement.ContextMenu" /> set to be shown.
        /// This also compared it with the parent if the value has not been set on the current
        /// element but is set higher up the tree so the highest context menu is used.
        /// </summary>
        /// <param name="element">
        /// The element this object is currently working with.
        /// </param>
        /// <param name="args">
        /// The event argument object that came from the event telling us to possibly
        /// show the context menu.
        /// </param>
        /// <returns>
        /// True if the context menu has been set for the current element or one of its
        /// parents; otherwise, false.
        /// </returns>
        public static bool HasSetContextMenu(
            this FrameworkElement element, ContextMenuEventArgs args)
        {
            // The target is the nearest element between the original source and this element that
            // has an enabled context menu able to show. It is null when the walk reaches this
            // element first.
            DependencyObject targetElement = GetTargetElement(element, args);
            ContextMenu menu = null;
            if (targetElement != null)
            {
                menu = (ContextMenu)targetElement.GetValue(FrameworkElement.ContextMenuProperty);
            }

            // This step is reached when no descendant qualified, or when the qualifying element's
            // property read back null.
            if (menu == null)
            {
                // we didn't find target element or the context menu was null.
                // We need to check if it is actually set if its null because if it isn't set
                // we can still return true and show the parent element its content menu.
                if (element.ReadLocalValue(FrameworkElement.ContextMenuProperty) == null)
                {
                    return true;
                }

                // This may be an inherited or styled value. When it is null as well, the method
                // returns false.
                menu = element.ContextMenu;
            }

            if (menu != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the translated position of the specified visual's parent flyout.
        /// </summary>
        /// <param name="visual">
        /// The visual whose parent flyout is retrieved.
        /// </param>
        /// <returns>
        /// The parent flyout of the specified visual.
        /// </returns>
        public static RsFlyoutBase GetParentFlyout(this UIElement visual)
        {
            // A null visual gives null instead of passing null to the flyout lookup.
            return visual == null ? null : RsFlyoutBase.GetParentFlyout(visual);
        }

        /// <summary>
        /// Gets the root flyout from the given visual.
        /// </summary>
        /// <param name="visual">
        /// The visual whose flyout ancestors are checked to find the root.
        /// </param>
        /// <returns>
        /// The root flyout that is either this item or one of its ancestors. If the given
        /// menu is not part of a flyout null is returned instead.
        /// </returns>
        public static RsFlyoutBase GetRootFlyout(this UIElement visual)
        {
            // Each flyout's placement target can itself sit inside another flyout. The walk climbs
            // through those targets until a flyout has no target or the target has no parent
            // flyout, and the last flyout found is the root. It returns null when the visual is
            // not inside any flyout.
            RsFlyoutBase parent = visual.GetParentFlyout();
            RsFlyoutBase last = null;
            while (parent != null)
            {
                last = parent;
                FrameworkElement target = parent.GetPlacementTarget();
                parent = target == null ? null : target.GetParentFlyout();
            }

            return last;
        }

        /// <summary>
        /// Gets the root menu from the given menu.
        /// </summary>
        /// <param name="menu">
        /// The menu whose flyout ancestors are checked to find the root.
        /// </param>
        /// <returns>
        /// The root menu that is either the given menu or one of its ancestors. If the
        /// given menu is null, null is returned instead.
        /// </returns>
        public static RsMenuBase GetRootMenu(this RsMenuBase menu)
        {
            if (menu == null)
            {
                return null;
            }

            // A menu bar is always a root, so its parent flyouts are never walked.
            if (menu is RsMenuBar)
            {
                return menu;
            }

            RsMenuBase parent = null;
            while (menu != null)
            {
                // Each pass records the current menu as the candidate root, then moves up only
                // when the flyout's placement target is a menu item hosted in another menu. Any
                // other kind of target stops the walk.
                RsFlyoutBase flyout = menu.GetParentFlyout();
                parent = menu;
                menu = null;
                if (flyout == null)
                {
                    continue;
                }

                RsMenuBaseItem item = flyout.GetPlacementTarget() as RsMenuBaseItem;
                if (item != null)
                {
                    menu = item.GetParentMenuFromItem();
                }
            }

            return parent;
        }

        /// <summary>
        /// Gets the root menu from the given menu item.
        /// </summary>
        /// <param name="item">
        /// The menu item whose flyout ancestors are checked to find the root.
        /// </param>
        /// <returns>
        /// An object representing the root menu the given menu item belongs to.
        /// </returns>
        public static IRootMenu GetRootMenu(this RsMenuBaseItem item)
        {
            // The menu bar case is checked before the null case. An item directly in a bar returns
            // the bar, and an item outside any menu gets a root that targets the item itself.
            RsMenuBase menu = item.GetParentMenuFromItem();
            RsMenuBar bar = menu as RsMenuBar;
            if (bar != null)
            {
                return new MenuBarRoot(bar);
            }

            if (menu == null)
            {
                return new NoMenuRoot(item);
            }

            RsMenuBase lastMenu = null;
            UIElement target = null;
            RsFlyoutBase flyout = null;
            // Same climb as the menu overload, except the last flyout and its placement target are
            // kept as well. MenuRoot uses them to hide the flyout and as the command target.
            while (menu != null)
            {
                flyout = menu.GetParentFlyout();
                lastMenu = menu;
                menu = null;
                if (flyout == null)
                {
                    // Setting menu to null before continuing ends the loop. The flyout then holds
                    // the null from this pass, so the root menu is not inside any flyout.
                    continue;
                }

                target = flyout.GetPlacementTarget();
                RsMenuBaseItem newItem = target as RsMenuBaseItem;
                if (newItem != null)
                {
                    menu = newItem.GetParentMenuFromItem();
                }
            }

            return new MenuRoot(lastMenu, flyout, target);
        }

        /// <summary>
        /// Gets the index of the specified child container within the specified items
        /// control.
        /// </summary>
        /// <param name="itemsControl">
        /// The items control that contains the specified child container.
        /// </param>
        /// <param name="container">
        /// The container for the item who index should be returned.
        /// </param>
        /// <returns>
        /// The index for the specified container from the specified items control.
        /// </returns>
        public static int IndexFromContainer(
            this ItemsControl itemsControl, DependencyObject container)
        {
            // A null container gives -1 without asking the generator. The generator also returns
            // -1 for a container it does not own.
            return container == null ? -1 : itemsControl.ItemContainerGenerator.IndexFromContainer(container);
        }

        /// <summary>
        /// Gets the index of the item control used to present the specified item.
        /// </summary>
        /// <param name="itemsControl">
        /// The items control that contains the container for the specified item.
        /// </param>
        /// <param name="item">
        /// The item within the specified items control whose index should be returned.
        /// </param>
        /// <returns>
        /// The index of the item control within the specified items control that is used
        /// to present the specified item.
        /// </returns>
        public static int IndexFromItem(this ItemsControl itemsControl, object item)
        {
            ItemContainerGenerator generator = itemsControl.ItemContainerGenerator;
            DependencyObject container = generator.ContainerFromItem(item);
            // An item with no generated container gives -1, even when the item is in the Items
            // collection.
            if (container != null)
            {
                return generator.IndexFromContainer(container);
            }

            return -1;
        }

        /// <summary>
        /// Checks to see if the specified dependency objecct is enabled.
        /// Because some of the dependency objects can be either of two types and a few of
        /// they can be derived classes of another we that we don't explicitly check for.
        /// The default value if the object doesn't 'support' being disabled is to
        /// return true.
        /// </summary>
        /// <param name="obj">
        /// The object the is being checked.
        /// </param>
        /// <returns>
        /// True if the object is enabled; otherwise, false.
        /// </returns>
        public static bool IsElementEnabled(this DependencyObject obj)
        {
            // The checks run in order from UIElement to ContentElement to UIElement3D because
            // these types have no shared IsEnabled. Any other DependencyObject, and null, counts
            // as enabled.
            DependencyObject dObj = obj;
            UIElement uiObj;
            ContentElement ceObj;
            UIElement3D e3Obj;

            if (dObj != null)
            {
                if ((uiObj = dObj as UIElement) != null)
                {
                    return uiObj.IsEnabled;
                }
                else if ((ceObj = dObj as ContentElement) != null)
                {
                    return ceObj.IsEnabled;
                }
                else if ((e3Obj = dObj as UIElement3D) != null)
                {
                    return e3Obj.IsEnabled;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes a child from the tree of logical elements that directly belong to the
        /// parent.
        /// This isn't a public method so we need to use reflection to access it.
        /// </summary>
        /// <param name="element">
        /// The parent element to which the specified object belongs.
        /// </param>
        /// <param name="child">
        /// The child element to remove from the tree of logical elements that directly
        /// belong to the parent.
        /// </param>
        public static void RemoveLogicalChildHelper(this DependencyObject element, object child)
        {
            // Lazy caching is not synchronized. Concurrent first calls only repeat the same lookup
            // and overwrite the field with an equivalent value.
            if (_removeLogicalChild == null)
            {
                CreateRemoveLogicalChildMethod();
            }

            // Static method, so the target is null. If the reflected lookup finds no match, the
            // field stays null and this call throws a NullReferenceException.
            _removeLogicalChild.Invoke(null, new object[] { element, child });
        }

        /// <summary>
        /// Sets whether or not multiple items can be selected.
        /// This is a internal read-only dependency property so we need to use reflection
        /// to call it.
        /// This isn't the best way of doing it but its quicker than going off and
        /// defining a new version of the list box.
        /// </summary>
        /// <param name="selector">This object extension.</param>
        /// <param name="value">True to allow for multiple items to be selected.</param>
        public static void SetCanSelectMultiple(this Selector selector, bool value)
        {
            if (_canSelectMultiple == null)
            {
                CreateCanSelectMultipleProperty();
            }

            // Sets the internal CanSelectMultiple instance property on the framework Selector. The
            // lookup in FindProperty asks only for non-public members.
            _canSelectMultiple.SetValue(selector, value);
        }

        /// <summary>
        /// Transfers a preview command event from one source to another.
        /// </summary>
        /// <param name="newSource">
        /// The new source that the event should be raised on.
        /// </param>
        /// <param name="e">
        /// The event argument object representing the canExecute event being transferred.
        /// </param>
        public static void Transfer(this IInputElement newSource, CanExecuteRoutedEventArgs e)
        {
            if (_transferCanExecute == null)
            {
                _transferCanExecute = CreateTransferCanExecuteMethod();
            }

            // The argument order must match the reflected TransferEvent(IInputElement,
            // CanExecuteRoutedEventArgs) overload.
            _transferCanExecute.Invoke(null, new object[] { newSource, e });
        }

        /// <summary>
        /// Transfers a preview command event from one source to another.
        /// </summary>
        /// <param name="newSource">
        /// The new source that the event should be raised on.
        /// </param>
        /// <param name="e">
        /// The event argument object representing the executed event being transferred.
        /// </param>
        public static void Transfer(this IInputElement newSource, ExecutedRoutedEventArgs e)
        {
            if (_transferExecuted == null)
            {
                _transferExecuted = CreateTransferExecutedMethod();
            }

            // The argument order must match the reflected TransferEvent(IInputElement,
            // ExecutedRoutedEventArgs) overload.
            _transferExecuted.Invoke(null, new object[] { newSource, e });
        }

        /// <summary>
        /// Retrieves the target element that we are clearly tyring to show the context
        /// menu on.
        /// </summary>
        /// <param name="element">
        /// The element whose context we are working with.
        /// </param>
        /// <param name="args">
        /// The event argument object.
        /// </param>
        /// <returns>
        /// The actual element that we should be showing the context menu on.
        /// </returns>
        private static DependencyObject GetTargetElement(
            FrameworkElement element, ContextMenuEventArgs args)
        {
            DependencyObject originalSource = args.OriginalSource as DependencyObject;
            // Walks the visual parents from the original source up to, but not including, this
            // element. An original source that is not a DependencyObject, such as a text run,
            // gives null at once.
            while (originalSource != null && element != originalSource)
            {
                if (HasContextMenuToShow(originalSource))
                {
                    return originalSource;
                }

                originalSource = TreeNavigation.GetVisualParent(originalSource);
            }

            return null;
        }

        /// <summary>
        /// Finds a instance property object based on its name.
        /// </summary>
        /// <param name="type">
        /// The type whose properties are going to be searched through.
        /// </param>
        /// <param name="name">
        /// The name of the property to return.
        /// </param>
        /// <returns>
        /// A <see cref="T:PropertyInfo" /> object representing the requested instance
        /// property.	
        /// </returns>
        private static PropertyInfo FindProperty(this Type type, string name)
        {
            // Only non-public instance properties are found. A public property with the same name
            // would not match.
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;
            return type.GetProperty(name, Flags);
        }

        /// <summary>
        /// Finds a static method based upon its name and a list of argument types.
        /// </summary>
        /// <param name="type">
        /// The type whose properties are going to be searched through.
        /// </param>
        /// <param name="name">
        /// The name of the method to return.
        /// </param>
        /// <param name="types">
        /// An array of arguments types to be used to overload the method.
        /// </param>
        /// <returns>
        /// A <see cref="T:MethodInfo" /> object representing the requested static method.
        /// </returns>
        private static MethodInfo FindStaticMethod(this Type type, string name, Type[] types)
        {
            var flags = BindingFlags.Static | BindingFlags.NonPublic;
            // The exact parameter types pick one overload, which is needed because CommandManager
            // has two TransferEvent methods. The result is null when nothing matches.
            return type.GetMethod(name, flags, null, types, null);
        }

        /// <summary>
        /// Gets the parent menu items this item is presented in.
        /// </summary>
        /// <param name="item">The item whose parent is being looked for.</param>
        /// <returns>
        /// A reference to the menu object that contains this presentation of that menu
        /// item, or null if this item isn't placed within a menu.
        /// </returns>
        private static RsMenuBase GetParentMenuFromItem(this RsMenuBaseItem item)
        {
            // Null when the item's container is not owned by an items control, or when the owner
            // is not an RsMenuBase.
            return ItemsControl.ItemsControlFromItemContainer(item) as RsMenuBase;
        }

        /// <summary>
        /// Checks to see if the specified dependency objecct is has a context menu to show.
        /// </summary>
        /// <param name="obj">
        /// The object the is being checked.
        /// </param>
        /// <returns>
        /// True if the object has a context menu and the context menu says to show the
        /// context menu; otherwise, false.
        /// </returns>
        private static bool HasContextMenuToShow(DependencyObject obj)
        {
            // A disabled element qualifies only when ShowOnDisabled is set. The service's
            // IsEnabled must be true in every case.
            if (ContextMenuService.GetContextMenu(obj) != null &&
                ContextMenuService.GetIsEnabled(obj))
            {
                if (IsElementEnabled(obj) || ContextMenuService.GetShowOnDisabled(obj))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the method to enable us to accesse the protected internal
        /// CanSelectMultipleProperty property.
        /// </summary>
        private static void CreateCanSelectMultipleProperty()
        {
            _canSelectMultiple = typeof(Selector).FindProperty("CanSelectMultiple");
        }

        /// <summary>
        /// Creates the method to enable us to call the protected internal method
        /// RemoveLogicalChild function.
        /// </summary>
        private static void CreateRemoveLogicalChildMethod()
        {
            var types = new Type[]
                { typeof(DependencyObject), typeof(object) };
            _removeLogicalChild = typeof(LogicalTreeHelper).FindStaticMethod(
                "RemoveLogicalChild", types);
        }

        /// <summary>
        /// Creates the method to enable us to call the protected internal method
        /// TransferEvent function.
        /// </summary>
        /// <returns>
        /// The method to use to call the TransferEvent function for can execute events.
        /// </returns>
        private static MethodInfo CreateTransferCanExecuteMethod()
        {
            var types = new Type[]
                { typeof(IInputElement), typeof(CanExecuteRoutedEventArgs) };
            return typeof(CommandManager).FindStaticMethod("TransferEvent", types);
        }

        /// <summary>
        /// Creates the method to enable us to call the protected internal method
        /// TransferEvent function.
        /// </summary>
        /// <returns>
        /// The method to use to call the TransferEvent function for executed events.
        /// </returns>
        private static MethodInfo CreateTransferExecutedMethod()
        {
            var types = new Type[]
                { typeof(IInputElement), typeof(ExecutedRoutedEventArgs) };
            return typeof(CommandManager).FindStaticMethod("TransferEvent", types);
        }
        #endregion

        #region Classes
        /// <summary>
        /// Represents a root menu that is a menu bar.
        /// </summary>
        private class MenuBarRoot : IRootMenu
        {
            #region Fields
            /// <summary>
            /// The menu bar that is the root.
            /// </summary>
            private readonly RsMenuBar _menuBar;
            #endregion // Fields

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="MenuBarRoot"/> class.
            /// </summary>
            /// <param name="menuBar">
            /// The menu bar that is the root.
            /// </param>
            public MenuBarRoot(RsMenuBar menuBar)
            {
                _menuBar = menuBar;
            }
            #endregion // Constructors

            #region Properties
            /// <summary>
            /// Gets the element that commands should be targeted at.
            /// </summary>
            public UIElement CommandTarget
            {
                get { return _menuBar; }
            }
            #endregion // Properties

            #region Methods
            /// <summary>
            /// Exits the menu bar.
            /// </summary>
            public void Exit()
            {
                _menuBar.Exit();
            }
            #endregion // Methods
        } // ControlExtensions.MenuBarRoot {Class}

        /// <summary>
        /// Represents a root menu that is placed inside a flyout.
        /// </summary>
        private class MenuRoot : IRootMenu
        {
            #region Fields
            /// <summary>
            /// The root flyout the menu is placed in.
            /// </summary>
            private readonly RsFlyoutBase _flyout;

            /// <summary>
            /// The root menu.
            /// </summary>
            private readonly RsMenuBase _menu;
            #endregion // Fields

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="MenuRoot"/> class.
            /// </summary>
            /// <param name="menu">
            /// The root menu.
            /// </param>
            /// <param name="rootFlyout">
            /// The root flyout the menu is placed in.
            /// </param>
            /// <param name="target">
            /// The placement target of the root flyout.
            /// </param>
            public MenuRoot(RsMenuBase menu, RsFlyoutBase rootFlyout, UIElement target)
            {
                _flyout = rootFlyout;
                _menu = menu;
                // Commands go to the root flyout's placement target. They fall back to the root
                // menu when no flyout or target was found.
                CommandTarget = target ?? menu;
            }
            #endregion // Constructors

            #region Properties
            /// <summary>
            /// Gets the element that commands should be targeted at.
            /// </summary>
            public UIElement CommandTarget { get; }
            #endregion // Properties

            #region Methods
            /// <summary>
            /// Exits the menu and hides the root flyout.
            /// </summary>
            public void Exit()
            {
                _menu.Exit();
                // The flyout is null when the root menu is not inside any flyout, so there is only
                // the menu to exit.
                _flyout?.Hide();
            }
            #endregion // Methods
        } // ControlExtensions.MenuRoot {Class}

        /// <summary>
        /// Represents the root of a menu item that isn't placed within a menu.
        /// </summary>
        private class NoMenuRoot : IRootMenu
        {
            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="NoMenuRoot"/> class.
            /// </summary>
            /// <param name="visual">
            /// The element that commands should be targeted at.
            /// </param>
            public NoMenuRoot(UIElement visual)
            {
                CommandTarget = visual;
            }
            #endregion // Constructors

            #region Properties
            /// <summary>
            /// Gets the element that commands should be targeted at.
            /// </summary>
            public UIElement CommandTarget { get; }
            #endregion // Properties

            #region Methods
            /// <summary>
            /// Does nothing as there is no menu to exit.
            /// </summary>
            public void Exit()
            {
            }
            #endregion // Methods
        } // ControlExtensions.NoMenuRoot {Class}
        #endregion // Classes
    } // LORVIVIO.Editor.UI.Controls.ControlExtensions {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
