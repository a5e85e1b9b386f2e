using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Container for all internal events for the docking control library.
    /// </summary>
    internal static class DockingEvents
    {
        /// <summary>
        /// All of these events bubble and are registered with this class as owner, so they are
        /// attached events: any ancestor can listen through the Add helpers below.
        /// </summary>
        internal static readonly RoutedEvent ItemContextMenuOpeningEvent;

        internal static readonly RoutedEvent ItemMouseLeftDownEvent;

        internal static readonly RoutedEvent ItemPreviewGotFocusEvent;

        internal static readonly RoutedEvent LayoutHideTabChangedEvent;

        internal static readonly RoutedEvent LayoutItemsChangedEvent;

        internal static readonly RoutedEvent LayoutOrientationChangedEvent;

        internal static readonly RoutedEvent LayoutResizeFinishedEvent;

        internal static readonly RoutedEvent LayoutSelectionChangedEvent;

        internal static readonly RoutedEvent LayoutVisibilityChangedEvent;

        internal static readonly RoutedEvent ViewContentFocusedEvent;

        /// <summary>
        /// Initializes static members of the <see cref="DockingEvents"/> class.
        /// </summary>
        static DockingEvents()
        {
            // Item events use the item control as the typed sender, while the layout events below
            // use a plain UIElement sender.
            ItemContextMenuOpeningEvent = EventManager.RegisterRoutedEvent(
                "ItemContextMenuOpening",
                RoutingStrategy.Bubble,
                typeof(UIEventHandler<RsViewGroupItemControl, ItemContextMenuOpeningEventArgs>),
                typeof(DockingEvents));

            ItemMouseLeftDownEvent = EventManager.RegisterRoutedEvent(
                "ItemMouseLeftDown",
                RoutingStrategy.Bubble,
                typeof(UIEventHandler<RsViewGroupItemControl, ItemMouseLeftDownEventArgs>),
                typeof(DockingEvents));

            ItemPreviewGotFocusEvent = EventManager.RegisterRoutedEvent(
                "ItemPreviewGotFocus",
                RoutingStrategy.Bubble,
                typeof(UIEventHandler<RsViewGroupItemControl, ItemPreviewGotFocusEventArgs>),
                typeof(DockingEvents));

            LayoutHideTabChangedEvent = EventManager.RegisterRoutedEvent(
                "LayoutHideTabChanged",
                RoutingStrategy.Bubble,
                typeof(UIEventHandler<UIElement, LayoutHideTabChangedEventArgs>),
                typeof(DockingEvents));

            LayoutItemsChangedEvent = EventManager.RegisterRoutedEvent(
                "LayoutItemsChanged",
                RoutingStrategy.Bubble,
                typeof(UIEventHandler<UIElement, LayoutItemsChangedEventArgs>),
                typeof(DockingEvents));

            LayoutOrientationChangedEvent = EventManager.RegisterRoutedEvent(
                "LayoutOrientationChanged",
                RoutingStrategy.Bubble,
                typeof(UIEventHandler<UIElement, LayoutOrientationChangedEventArgs>),
                typeof(DockingEvents));

            LayoutResizeFinishedEvent = EventManager.RegisterRoutedEvent(
                "LayoutResizeFinished",
                RoutingStrategy.Bubble,
                typeof(UIEventHandler<UIElement, LayoutResizeFinishedEventArgs>),
                typeof(DockingEvents));

            LayoutSelectionChangedEvent = EventManager.RegisterRoutedEvent(
                "LayoutSelectionChanged",
                RoutingStrategy.Bubble,
                typeof(UIEventHandler<UIElement, LayoutSelectionChangedEventArgs>),
                typeof(DockingEvents));

            LayoutVisibilityChangedEvent = EventManager.RegisterRoutedEvent(
                "LayoutVisibilityChanged",
                RoutingStrategy.Bubble,
                typeof(UIEventHandler<UIElement, LayoutVisibilityChangedEventArgs>),
                typeof(DockingEvents));

            // This event's args carry the focused view as well as the source.
            ViewContentFocusedEvent = EventManager.RegisterRoutedEvent(
                "ViewContentFocused",
                RoutingStrategy.Bubble,
                typeof(UIEventHandler<UIElement, ViewContentFocusedEventArgs>),
                typeof(DockingEvents));
        }

        /// <summary>
        /// Adds a handler for the <see cref="ItemContextMenuOpeningEvent"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The <see cref="UIElement"/> or <see cref="ContentElement"/> that listens to this
        /// event.
        /// </param>
        /// <param name="handler">
        /// A reference to the handler to add as a handler for the attached event.
        /// </param>
        internal static void AddItemContextMenuOpeningEventHandler(
            UIElement target,
            UIEventHandler<RsViewGroupItemControl, ItemContextMenuOpeningEventArgs> handler)
        {
            // Handlers added through this helper are not invoked for events already marked
            // handled, because AddHandler is used without the handledEventsToo flag.
            target.AddHandler(ItemContextMenuOpeningEvent, handler);
        }

        /// <summary>
        /// Adds a handler for the <see cref="ItemMouseLeftDownEvent"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The <see cref="UIElement"/> or <see cref="ContentElement"/> that listens to this
        /// event.
        /// </param>
        /// <param name="handler">
        /// A reference to the handler to add as a handler for the attached event.
        /// </param>
        internal static void AddItemMouseLeftDownEventHandler(
            UIElement target,
            UIEventHandler<RsViewGroupItemControl, ItemMouseLeftDownEventArgs> handler)
        {
            target.AddHandler(ItemMouseLeftDownEvent, handler);
        }

        /// <summary>
        /// Adds a handler for the <see cref="ItemPreviewGotFocusEvent"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The <see cref="UIElement"/> or <see cref="ContentElement"/> that listens to this
        /// event.
        /// </param>
        /// <param name="handler">
        /// A reference to the handler to add as a handler for the attached event.
        /// </param>
        internal static void AddItemPreviewGotFocusEventHandler(
            UIElement target,
            UIEventHandler<RsViewGroupItemControl, ItemPreviewGotFocusEventArgs> handler)
        {
            target.AddHandler(ItemPreviewGotFocusEvent, handler);
        }

        /// <summary>
        /// Adds a handler for the <see cref="LayoutHideTabChangedEvent"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The <see cref="UIElement"/> or <see cref="ContentElement"/> that listens to this
        /// event.
        /// </param>
        /// <param name="handler">
        /// A reference to the handler to add as a handler for the attached event.
        /// </param>
        internal static void AddLayoutHideTabChangedEventHandler(
            UIElement target,
            UIEventHandler<UIElement, LayoutHideTabChangedEventArgs> handler)
        {
            target.AddHandler(LayoutHideTabChangedEvent, handler);
        }

        /// <summary>
        /// Adds a handler for the <see cref="LayoutItemsChangedEvent"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The <see cref="UIElement"/> or <see cref="ContentElement"/> that listens to this
        /// event.
        /// </param>
        /// <param name="handler">
        /// A reference to the handler to add as a handler for the attached event.
        /// </param>
        internal static void AddLayoutItemsChangedEventHandler(
            UIElement target,
            UIEventHandler<UIElement, LayoutItemsChangedEventArgs> handler)
        {
            target.AddHandler(LayoutItemsChangedEvent, handler);
        }

        /// <summary>
        /// Adds a handler for the <see cref="LayoutOrientationChangedEvent"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The <see cref="UIElement"/> or <see cref="ContentElement"/> that listens to this
        /// event.
        /// </param>
        /// <param name="handler">
        /// A reference to the handler to add as a handler for the attached event.
        /// </param>
        internal static void AddLayoutOrientationChangedEventHandler(
            UIElement target,
            UIEventHandler<UIElement, LayoutOrientationChangedEventArgs> handler)
        {
            target.AddHandler(LayoutOrientationChangedEvent, handler);
        }

        /// <summary>
        /// Adds a handler for the <see cref="LayoutResizeFinishedEvent"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The <see cref="UIElement"/> or <see cref="ContentElement"/> that listens to this
        /// event.
        /// </param>
        /// <param name="handler">
        /// A reference to the handler to add as a handler for the attached event.
        /// </param>
        internal static void AddLayoutResizeFinishedEventHandler(
            UIElement target,
            UIEventHandler<UIElement, LayoutResizeFinishedEventArgs> handler)
        {
            target.AddHandler(LayoutResizeFinishedEvent, handler);
        }

        /// <summary>
        /// Adds a handler for the <see cref="LayoutSelectionChangedEvent"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The <see cref="UIElement"/> or <see cref="ContentElement"/> that listens to this
        /// event.
        /// </param>
        /// <param name="handler">
        /// A reference to the handler to add as a handler for the attached event.
        /// </param>
        internal static void AddLayoutSelectionChangedEventHandler(
            UIElement target,
            UIEventHandler<UIElement, LayoutSelectionChangedEventArgs> handler)
        {
            target.AddHandler(LayoutSelectionChangedEvent, handler);
        }

        /// <summary>
        /// Adds a handler for the <see cref="LayoutVisibilityChangedEvent"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The <see cref="UIElement"/> or <see cref="ContentElement"/> that listens to this
        /// event.
        /// </param>
        /// <param name="handler">
        /// A reference to the handler to add as a handler for the attached event.
        /// </param>
        internal static void AddLayoutVisibilityChangedEventHandler(
            UIElement target,
            UIEventHandler<UIElement, LayoutVisibilityChangedEventArgs> handler)
        {
            target.AddHandler(LayoutVisibilityChangedEvent, handler);
        }

        /// <summary>
        /// Adds a handler for the <see cref="ViewContentFocusedEvent"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The <see cref="UIElement"/> or <see cref="ContentElement"/> that listens to this
        /// event.
        /// </param>
        /// <param name="handler">
        /// A reference to the handler to add as a handler for the attached event.
        /// </param>
        internal static void AddViewContentFocusedEventHandler(
            UIElement target,
            UIEventHandler<UIElement, ViewContentFocusedEventArgs> handler)
        {
            target.AddHandler(ViewContentFocusedEvent, handler);
        }

        /// <summary>
        /// Raises a routed event. This method provides a way to raise a routed event from within
        /// another class.
        /// </summary>
        /// <param name="item">
        /// The object to use to define the source for the <see cref="RoutedEventArgs"/> that is
        /// used to initialize the event.
        /// </param>
        internal static void RaiseItemContextMenuOpeningEvent(RsViewGroupItemControl item)
        {
            // The item is both the element the event is raised on and the source recorded in the
            // args, so routing starts at the item and bubbles to its ancestors.
            item.RaiseEvent(new ItemContextMenuOpeningEventArgs(item));
        }

        /// <summary>
        /// Raises a routed event. This method provides a way to raise a routed event from within
        /// another class.
        /// </summary>
        /// <param name="item">
        /// The object to use to define the source for the <see cref="RoutedEventArgs"/> that is
        /// used to initialize the event.
        /// </param>
        internal static void RaiseItemMouseLeftDownEvent(RsViewGroupItemControl item)
        {
            item.RaiseEvent(new ItemMouseLeftDownEventArgs(item));
        }

        /// <summary>
        /// Raises a routed event. This method provides a way to raise a routed event from within
        /// another class.
        /// </summary>
        /// <param name="item">
        /// The object to use to define the source for the <see cref="RoutedEventArgs"/> that is
        /// used to initialize the event.
        /// </param>
        internal static void RaiseItemPreviewGotFocusEvent(RsViewGroupItemControl item)
        {
            item.RaiseEvent(new ItemPreviewGotFocusEventArgs(item));
        }

        /// <summary>
        /// Raises a routed event. This method provides a way to raise a routed event from within
        /// another class.
        /// </summary>
        /// <param name="source">
        /// The object to use to define the source for the <see cref="RoutedEventArgs"/> that is
        /// used to initialize the event.
        /// </param>
        internal static void RaiseLayoutHideTabChangedEvent(UIElement source)
        {
            // The layout events start routing at the given source, so only that element and its
            // ancestors can receive them.
            source.RaiseEvent(new LayoutHideTabChangedEventArgs(source));
        }

        /// <summary>
        /// Raises a routed event. This method provides a way to raise a routed event from within
        /// another class.
        /// </summary>
        /// <param name="source">
        /// The object to use to define the source for the <see cref="RoutedEventArgs"/> that is
        /// used to initialize the event.
        /// </param>
        internal static void RaiseLayoutItemsChangedEvent(UIElement source)
        {
            source.RaiseEvent(new LayoutItemsChangedEventArgs(source));
        }

        /// <summary>
        /// Raises a routed event. This method provides a way to raise a routed event from within
        /// another class.
        /// </summary>
        /// <param name="source">
        /// The object to use to define the source for the <see cref="RoutedEventArgs"/> that is
        /// used to initialize the event.
        /// </param>
        internal static void RaiseLayoutOrientationChangedEvent(UIElement source)
        {
            source.RaiseEvent(new LayoutOrientationChangedEventArgs(source));
        }

        /// <summary>
        /// Raises a routed event. This method provides a way to raise a routed event from within
        /// another class.
        /// </summary>
        /// <param name="source">
        /// The object to use to define the source for the <see cref="RoutedEventArgs"/> that is
        /// used to initialize the event.
        /// </param>
        internal static void RaiseLayoutResizeFinishedEvent(UIElement source)
        {
            source.RaiseEvent(new LayoutResizeFinishedEventArgs(source));
        }

        /// <summary>
        /// Raises a routed event. This method provides a way to raise a routed event from within
        /// another class.
        /// </summary>
        /// <param name="source">
        /// The object to use to define the source for the <see cref="RoutedEventArgs"/> that is
        /// used to initialize the event.
        /// </param>
        internal static void RaiseLayoutSelectionChangedEvent(UIElement source)
        {
            source.RaiseEvent(new LayoutSelectionChangedEventArgs(source));
        }

        /// <summary>
        /// Raises a routed event. This method provides a way to raise a routed event from within
        /// another class.
        /// </summary>
        /// <param name="source">
        /// The object to use to define the source for the <see cref="RoutedEventArgs"/> that is
        /// used to initialize the event.
        /// </param>
        internal static void RaiseLayoutVisibilityChangedEvent(UIElement source)
        {
            source.RaiseEvent(new LayoutVisibilityChangedEventArgs(source));
        }

        /// <summary>
        /// Raises a routed event. This method provides a way to raise a routed event from within
        /// another class.
        /// </summary>
        /// <param name="source">
        /// The object to use to define the source for the <see cref="RoutedEventArgs"/> that is
        /// used to initialize the event.
        /// </param>
        /// <param name="view">
        /// The view that contains the content that was focused.
        /// </param>
        internal static void RaiseViewContentFocusedEvent(
            UIElement source,
            RsDockingView view)
        {
            // The view is passed separately from the source because the source element need not be
            // the view itself.
            source.RaiseEvent(new ViewContentFocusedEventArgs(source, view));
        }
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.DockingEvents {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
