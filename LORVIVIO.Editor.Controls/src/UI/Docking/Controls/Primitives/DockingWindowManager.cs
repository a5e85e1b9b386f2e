using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Controls.Actions;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Native;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides methods to manage the state of the floating dockable windows.
    /// </summary>
    internal class DockingWindowManager : IEnumerable<RsDockingFloatingWindow>
    {
        #region Fields

        /// <summary>
        /// The managed windows in the order they were last activated.
        /// </summary>
        private readonly List<WindowInfo> _activationHistory;

        /// <summary>
        /// A collection of redirectors that redirect events on the floating windows to the
        /// site (the control that contains at least a menu or toolbar).
        /// </summary>
        private readonly EventRedirectors _eventRedirectors;

        /// <summary>
        /// The collections of windows managed by this instance of the
        /// <see cref="DockingWindowManager"/> class.
        /// </summary>
        private readonly List<RsDockingFloatingWindow> _windows;

        /// <summary>
        /// The top-level window that hosts the control.
        /// </summary>
        private WindowInfo _owner;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DockingWindowManager"/> class.
        /// </summary>
        /// <param name="site"></param>
        public DockingWindowManager(RsDockingManager site)
        {
            // The site is both the object handed back through Manager and the element every
            // redirected floating window event is raised on.
            this.Manager = site;
            this._activationHistory = new List<WindowInfo>();
            this._eventRedirectors = new EventRedirectors(site);
            this._windows = new List<RsDockingFloatingWindow>();
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Occurs when one of the windows managed by this instance is activated by the user.
        /// </summary>
        public event EventHandler WindowActivated;

        /// <summary>
        /// Occurs when one of the windows managed by this instance is closing.
        /// </summary>
        public event CancelEventHandler WindowClosing;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets the number of windows contained inside this instance.
        /// </summary>
        public int Count => this._windows.Count;

        /// <summary>
        /// Gets the site that this instance was constructed with.
        /// </summary>
        public RsDockingManager Manager { get; }

        /// <summary>
        /// Gets the handle for the window registered to be the top window for this
        /// instance.
        /// </summary>
        public IntPtr OwnerHandle => this._owner?.Handle ?? IntPtr.Zero;

        /// <summary>
        /// Returns the window at the specified position.
        /// </summary>
        /// <returns>
        /// The window at the zero-based specified index.
        /// </returns>
        public RsDockingFloatingWindow this[int index] => this._windows[index];

        #endregion Properties

        #region Methods

        /// <summary>
        /// Closes all the managed windows.
        /// </summary>
        public void Close()
        {
            // Handlers are detached before Close so that OnWindowClosed does not remove entries
            // from _windows while this loop is enumerating it.
            foreach (RsDockingFloatingWindow window in this._windows)
            {
                window.Closing -= this.OnWindowClosing;
                window.Closed -= this.OnWindowClosed;
                window.Activated -= this.OnWindowActivated;
                window.Close();
            }

            // Clearing the history and then adding the owner back leaves the owner as the only
            // drag target once all floating windows are gone.
            this._activationHistory.Clear();
            this._windows.Clear();

            // If no owner has been set, the history is left empty.
            if (this._owner != null)
            {
                this._activationHistory.Add(this._owner);
            }
        }

        /// <summary>
        /// Creates a new window that contains the specified control.
        /// </summary>
        /// <param name="control">The control to put inside the created window.</param>
        /// <returns>The window created for the specified view.</returns>
        public RsDockingFloatingWindow Create(RsViewGroupItemControl control)
        {
            WindowPosition position = new WindowPosition(control);
            return this.Create(position);
        }

        /// <summary>
        /// Creates a new window that contains the specified control.
        /// </summary>
        /// <param name="control">The control to put inside the created window.</param>
        /// <returns>The window created for the specified view.</returns>
        public RsDockingFloatingWindow Create(RsViewGroupControl control)
        {
            WindowPosition position = new WindowPosition(control);
            return this.Create(position);
        }

        /// <summary>
        /// Creates a new window for the specified layout.
        /// </summary>
        /// <param name="layout">
        /// The layout to build the window from.
        /// </param>
        /// <returns>
        /// The newly created window.
        /// </returns>
        public RsDockingFloatingWindow Create(Docking.Layout.FloatingLayout layout)
        {
            // Layout coordinates are used as they stand; the screen point computed inside this
            // constructor does not affect the result.
            WindowPosition position = new WindowPosition(this.Manager, layout);
            return this.Create(position);
        }

        /// <inheritdoc/>
        public IEnumerator<RsDockingFloatingWindow> GetEnumerator()
        {
            return this._windows.GetEnumerator();
        }

        /// <summary>
        /// Returns the windows stored in this instance.
        /// </summary>
        /// <returns></returns>
        public WindowInfo[] GetWindows()
        {
            // The array is a snapshot in activation order, most recently activated first, with the
            // owner added at registration time; later activations do not change it.
            return this._activationHistory.ToArray();
        }

        /// <summary>
        /// Hides all managed windows.
        /// </summary>
        public void Hide()
        {
        }

        /// <summary>
        /// Registers the window that should be the owner window for any new
        /// geometry windows that get created.
        /// </summary>
        /// <param name="owner">
        /// The new owner window to register.
        /// </param>
        public void SetOwner(WindowInfo owner)
        {
            // The previous owner's title listener and history entry are dropped first so that
            // changing owners does not leave two owners in the history.
            if (this._owner != null)
            {
                Window.TitleProperty.RemoveValueChanged(this._owner.Window, this.OnOwnerTitleChanged);
                this._activationHistory.Remove(this._owner);
            }

            this._owner = owner;
            if (owner != null)
            {
                // The owner is appended at the end, while activated floating windows are inserted
                // at the front, so floating windows come before the owner in the history.
                this._activationHistory.Add(this._owner);
                Window.TitleProperty.AddValueChanged(this._owner.Window, this.OnOwnerTitleChanged);

                // The icon listener is added only for chromeless owners, and nothing in this
                // method ever removes it.
                if (this._owner.Window is RsChromelessWindow)
                {
                    RsChromelessWindow.IconSourceProperty.AddValueChanged(this._owner.Window,
                        this.OnOwnerIconSourceChanged);
                }
            }

            // Windows created before this call are re-parented to the new owner; a null owner
            // leaves them without an owner window.
            foreach (RsDockingFloatingWindow window in this._windows)
            {
                window.Owner = this._owner?.Window;
            }
        }

        /// <summary>
        /// Shows all managed windows.
        /// </summary>
        public void Show()
        {
        }

        /// <summary>
        /// Creates a new window that contains the specified control.
        /// </summary>
        /// <param name="position">
        /// The position to show the window at.
        /// </param>
        /// <returns>
        /// The window created with the specified parameters.
        /// </returns>
        private RsDockingFloatingWindow Create(WindowPosition position)
        {
            RsDockingFloatingWindow window = this.CreateWindow(position);
            // These settings run after the window is built in CreateWindow and override anything
            // set there; they must be in place before the caller shows the window.
            window.HideTitleBar = true;
            window.ShowInTaskbar = false;
            window.CanMinimizeWindow = false;
            // Closing, Closed and Activated are subscribed here and are unsubscribed either in
            // OnWindowClosed or in Close.
            window.Closing += this.OnWindowClosing;
            window.Closed += this.OnWindowClosed;
            window.Activated += this.OnWindowActivated;

            // The window is added to the list only after its handlers are attached, so every
            // window in _windows is already wired to this manager.
            this._windows.Add(window);
            return window;
        }

        /// <summary>
        /// Creates a new window that contains the specified control.
        /// </summary>
        /// <param name="position">The position to show the window at.</param>
        /// <returns>The window created with the specified parameters.</returns>
        private RsDockingFloatingWindow CreateWindow(WindowPosition position)
        {
            // The owner may be null or may not be chromeless; in either case the new window starts
            // with no title bar icon.
            RsChromelessWindow owner = this._owner?.Window as RsChromelessWindow;
            IconSource source = owner?.IconSource;

            RsDockingFloatingWindow window = new RsDockingFloatingWindow
            {
                WindowManager = this,
                WindowStartupLocation = WindowStartupLocation.Manual,
                ShowActivated = true,
                Height = position.Height,
                Width = position.Width,
                Top = position.Y,
                Left = position.X,
                Owner = this._owner?.Window,
                Title = this._owner?.Window.Title,
                TitleBarIconSource = source
            };

            // The theme is synchronized after Owner has been set in the initializer above.
            UIEnvironment.SynchronizeWindowThemeWithOwner(window);
            // Every new window forwards the same fixed set of routed events to the site, so the
            // site sees commands and layout events from floating windows as well.
            this._eventRedirectors.Redirect(window);
            return window;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._windows.GetEnumerator();
        }

        /// <summary>
        /// Called when the icon source in the owner window has changed. This will update all the
        /// already created floating windows to make sure their icon source is up to date.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOwnerIconSourceChanged(object sender, EventArgs e)
        {
            // The owner is read again on every change so that the shared icon stays current; all
            // floating windows receive the same icon instance.
            IconSource source = (this._owner?.Window as RsChromelessWindow)?.IconSource;
            foreach (RsDockingFloatingWindow window in this._windows)
            {
                window.TitleBarIconSource = source;
            }
        }

        /// <summary>
        /// Called when the title of the owner window has changed. This will update all the already
        /// created floating windows to make sure their title is up to date.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOwnerTitleChanged(object sender, EventArgs e)
        {
            foreach (RsDockingFloatingWindow window in this._windows)
            {
                // All floating windows mirror the owner's title, so the floating windows never
                // have titles of their own.
                window.Title = this._owner.Window.Title;
            }
        }

        /// <summary>
        /// Called when each of the tool windows are activated by the user.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWindowActivated(object sender, EventArgs e)
        {
            RsDockingFloatingWindow window = (RsDockingFloatingWindow)sender;
            // Any earlier entry for this handle is removed first, so each window appears once in
            // the history and the front entry is always the latest window activated.
            this.RemoveFromHistory(window.Handle);
            // Each activation stores a new WindowInfo, so entries are matched by handle rather
            // than by reference.
            this._activationHistory.Insert(0, new WindowInfo(window));
            // The floating window is passed as the sender, not this manager.
            this.WindowActivated?.Invoke(window, EventArgs.Empty);
        }

        /// <summary>
        /// Called when each of the tool windows has been closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            ((Window)sender).Closed -= this.OnWindowClosed;
            ((Window)sender).Closing -= this.OnWindowClosing;
            ((Window)sender).Activated -= this.OnWindowActivated;
            // By this point the window is closed, so it is no longer counted, enumerated or
            // updated from the owner; its history entries are removed as well.
            this._windows.Remove((RsDockingFloatingWindow)sender);
            this._activationHistory.RemoveAll(info => info != null && info.Window == sender);
        }

        /// <summary>
        /// Called when any of the tool windows are closing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            RsDockingFloatingWindow window = (RsDockingFloatingWindow)sender;

            // A fresh args object is used so that subscribers start from an uncanceled state; the
            // result is copied back to decide whether the window closes.
            var closeArgs = new CancelEventArgs();
            this.WindowClosing?.Invoke(window, closeArgs);
            // Cancel is copied back as it stands, so a window stays open only if a subscriber
            // cancels the close.
            e.Cancel = closeArgs.Cancel;
        }

        /// <summary>
        /// Removes the window with the specified handle from the history queue.
        /// </summary>
        /// <param name="handle"></param>
        private void RemoveFromHistory(IntPtr handle)
        {
            // The loop runs backwards so that RemoveAt does not shift entries that are still to be
            // checked; every entry with a matching handle is removed.
            for (int i = this._activationHistory.Count - 1; i >= 0; i--)
            {
                if (this._activationHistory[i].Handle == handle)
                {
                    this._activationHistory.RemoveAt(i);
                }
            }
        }

        #endregion Methods

        #region Structs

        /// <summary>
        /// Represents the position of a window on the screen.
        /// </summary>
        private struct WindowPosition
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="WindowPosition"/> struct.
            /// </summary>
            /// <param name="control">
            /// The control to initialize the window position for.
            /// </param>
            public WindowPosition(RsViewGroupItemControl control)
            {
                // The screen point is converted back to device-independent units, because that is
                // what Window.Left and Window.Top expect.
                Point floatingLocation = GetFloatingLocation(control);
                this.X = floatingLocation.X;
                this.Y = floatingLocation.Y;
                // The size is taken from the item's owning element rather than from the item
                // itself, so the floating window matches the whole group the item came from.
                this.Height = control.Owner.ActualHeight;
                this.Width = control.Owner.ActualWidth;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="WindowPosition"/> struct.
            /// </summary>
            /// <param name="control">
            /// The control to initialize the window position for.
            /// </param>
            public WindowPosition(RsViewGroupControl control)
            {
                Point floatingLocation = GetFloatingLocation(control);
                this.X = floatingLocation.X;
                this.Y = floatingLocation.Y;
                this.Height = control.ActualHeight;
                this.Width = control.ActualWidth;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="WindowPosition"/> struct.
            /// </summary>
            /// <param name="manager">
            /// The manager in which the layout is being rendered.
            /// </param>
            /// <param name="layout">
            /// The layout to initialize the window from.
            /// </param>
            public WindowPosition(RsDockingManager manager, Docking.Layout.FloatingLayout layout)
            {
                // The screen position of the manager's origin is computed here but never used.
                Point zero = new Point();
                Point position = manager.PointToScreen(zero);

                this.X = layout.Left;
                this.Y = layout.Top;
                this.Height = layout.Height;
                this.Width = layout.Width;
            }

            #endregion Constructors

            #region Properties

            /// <summary>
            /// Gets the height of the window.
            /// </summary>
            public double Height { get; }

            /// <summary>
            /// Gets the width of the window.
            /// </summary>
            public double Width { get; }

            /// <summary>
            /// Gets the horizontal position of the window.
            /// </summary>
            public double X { get; }

            /// <summary>
            /// Gets the vertical position of the window.
            /// </summary>
            public double Y { get; }

            #endregion Properties

            #region Methods

            /// <summary>
            /// Returns the visual's top-left corner in screen coordinates, scaled to
            /// device-independent units.
            /// </summary>
            private static Point GetFloatingLocation(Visual visual)
            {
                // PointToScreen throws if the visual is not connected to a PresentationSource.
                Point screenPosition = visual.PointToScreen(new Point(0, 0));
                return GetTransformFromDevice(visual).Transform(screenPosition);
            }

            private static Matrix GetTransformFromDevice(Visual visual)
            {
                PresentationSource presentationSource = PresentationSource.FromVisual(visual);
                Matrix? matrix = presentationSource?.CompositionTarget?.TransformFromDevice;
                // If there is no presentation source or composition target, the identity matrix is
                // used, which leaves the point in raw device pixels.
                return matrix ?? Matrix.Identity;
            }

            #endregion Methods
        }

        #endregion Structs

        #region Classes

        /// <summary>
        /// Represents an object that is able to redirect an event on one control to another.
        /// </summary>
        private abstract class EventRedirector
        {
            #region Fields

            /// <summary>
            /// The identifier of the event that is going to be redirected.
            /// </summary>
            private readonly RoutedEvent _routedEvent;

            /// <summary>
            /// The control that gets the original event raised on it.
            /// </summary>
            private readonly UIElement _site;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="EventRedirector"/> class.
            /// </summary>
            /// <param name="site">The site.</param>
            /// <param name="routedEvent">The routed event.</param>
            protected EventRedirector(UIElement site, RoutedEvent routedEvent)
            {
                // The site is the element every captured event is raised on again.
                this._site = site;
                this._routedEvent = routedEvent;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Redirects the specified event to the managed site.
            /// </summary>
            /// <param name="window">The window.</param>
            public abstract void RedirectToSite(Window window);

            /// <summary>
            /// Adds the handler for the managed event to the specified object.
            /// </summary>
            /// <param name="window">The window.</param>
            /// <param name="handler">The handler.</param>
            protected void AddHandler(Window window, Delegate handler)
            {
                // The handler is attached at the window, so the window receives events that bubble
                // up from any element inside it.
                window.AddHandler(this._routedEvent, handler);
            }

            /// <summary>
            /// Redirects the event to the managed site.
            /// </summary>
            /// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
            protected void Redirect(RoutedEventArgs e)
            {
                // The original args object is raised again on the site, so Handled and other state
                // changes made at the site are visible to the original routing.
                this._site.RaiseEvent(e);
            }

            #endregion Methods
        }

        /// <summary>
        /// Represents an object that is able to redirect an event on one control to another.
        /// </summary>
        /// <typeparam name="TSender">
        /// The type of the sender on the original event.
        /// </typeparam>
        /// <typeparam name="TArgs">
        /// The type of the event arguments on the original event.
        /// </typeparam>
        private abstract class EventRedirector<TSender, TArgs> : EventRedirector
            where TSender : UIElement
            where TArgs : UIRoutedEventArgs
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="EventRedirector{TSender,TArgs}"/>
            /// class.
            /// </summary>
            /// <param name="site">The site.</param>
            /// <param name="routedEvent">The routed event.</param>
            protected EventRedirector(UIElement site, RoutedEvent routedEvent)
                : base(site, routedEvent)
            {
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Redirects the specified event to the managed site.
            /// </summary>
            /// <param name="window">The window.</param>
            public override void RedirectToSite(Window window)
            {
                // Converting the method group to UIEventHandler gives AddHandler a delegate type
                // that matches the routed event's handler type.
                UIEventHandler<TSender, TArgs> handler = this.Handler;
                this.AddHandler(window, handler);
            }

            private void Handler(TSender sender, TArgs e)
            {
                this.Redirect(e);
            }

            #endregion Methods
        }

        /// <summary>
        /// A collection of redirectors that redirect events on the floating windows to the
        /// site (the control that contains at least a menu or toolbar).
        /// </summary>
        private class EventRedirectors
        {
            #region Fields

            /// <summary>
            /// A collection of redirectors that redirect events on the floating windows to the
            /// site (the control that contains at least a menu or toolbar).
            /// </summary>
            private readonly EventRedirector[] _redirectors;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="EventRedirectors"/> class.
            /// </summary>
            /// <param name="site"></param>
            public EventRedirectors(UIElement site)
            {
                // Each redirector attaches one routed event handler per window, so adding or
                // removing an entry changes which events from floating windows reach the site.
                this._redirectors = new EventRedirector[]
                {
                    new CanExecuteEvent(site),
                    new ExecutedEvent(site),
                    new ItemContextMenuOpeningEvent(site),
                    new ItemMouseLeftDownEvent(site),
                    new ItemPreviewGotFocusEvent(site),
                    new ViewGroupHeaderTornEvent(site),
                    new ViewGroupItemTornEvent(site),
                    new ViewGroupItemActivatedEvent(site),
                    new ViewGroupItemDeactivatedEvent(site),
                    new LayoutResizeFinishedEvent(site),
                    new LayoutOrientationChangedEvent(site),
                    new LayoutSelectionChangedEvent(site),
                    new LayoutHideTabChangedEvent(site),
                    new LayoutVisibilityChangedEvent(site),
                    new LayoutItemsChangedEvent(site),
                    new ViewContentFocusedEvent(site)
                };
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Redirects all the events managed by this instance to the given site.
            /// </summary>
            /// <param name="window">The site to redirect the managed events to.</param>
            public void Redirect(Window window)
            {
                // Handlers are added on every call, so redirecting the same window twice would
                // raise each event twice on the site.
                foreach (EventRedirector redirector in this._redirectors)
                {
                    redirector.RedirectToSite(window);
                }
            }

            #endregion Methods

            #region Classes

            /// <summary>
            /// Represents an object that is able to redirect the
            /// <see cref="CommandManager.CanExecuteEvent"/> event on one control to another.
            /// </summary>
            private class CanExecuteEvent : EventRedirector
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="CanExecuteEvent"/> class.
                /// </summary>
                /// <param name="site"></param>
                public CanExecuteEvent(UIElement site)
                    : base(site, CommandManager.CanExecuteEvent)
                {
                }

                #endregion Constructors

                #region Methods

                /// <summary>
                /// Redirects the specified event to the managed site.
                /// </summary>
                /// <param name="window">The window.</param>
                public override void RedirectToSite(Window window)
                {
                    // The command-specific delegate type is required because CanExecute is raised
                    // with CanExecuteRoutedEventArgs.
                    CanExecuteRoutedEventHandler handler = this.Handler;
                    this.AddHandler(window, handler);
                }

                private void Handler(object sender, CanExecuteRoutedEventArgs e)
                {
                    // Re-raising CanExecute on the site lets command bindings on the site enable
                    // commands whose targets are inside floating windows.
                    this.Redirect(e);
                }

                #endregion Methods
            }

            /// <summary>
            /// Represents an object that is able to redirect the
            /// <see cref="CommandManager.ExecutedEvent"/> event on one control to another.
            /// </summary>
            private class ExecutedEvent : EventRedirector
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="ExecutedEvent"/> class.
                /// </summary>
                /// <param name="site"></param>
                public ExecutedEvent(UIElement site)
                    : base(site, CommandManager.ExecutedEvent)
                {
                }

                #endregion Constructors

                #region Methods

                /// <summary>
                /// Redirects the specified event to the managed site.
                /// </summary>
                /// <param name="window">The window.</param>
                public override void RedirectToSite(Window window)
                {
                    // The command-specific delegate type is required because Executed is raised
                    // with ExecutedRoutedEventArgs.
                    ExecutedRoutedEventHandler handler = this.Handler;
                    this.AddHandler(window, handler);
                }

                private void Handler(object sender, ExecutedRoutedEventArgs e)
                {
                    this.Redirect(e);
                }

                #endregion Methods
            }

            /// <summary>
            /// Redirects the
            /// <see cref="DockingEvents.ItemContextMenuOpeningEvent"/> event that occurs on each
            /// of the RsViewGroupItemControl objects.
            /// </summary>
            private class ItemContextMenuOpeningEvent
                : EventRedirector<RsViewGroupItemControl, ItemContextMenuOpeningEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="ItemContextMenuOpeningEvent"/>
                /// class.
                /// </summary>
                /// <param name="site"></param>
                public ItemContextMenuOpeningEvent(UIElement site)
                    : base(site, DockingEvents.ItemContextMenuOpeningEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="DockingEvents.ItemMouseLeftDownEvent"/> event that
            /// occurs on each of the RsViewGroupItemControl objects.
            /// </summary>
            private class ItemMouseLeftDownEvent
                : EventRedirector<RsViewGroupItemControl, ItemMouseLeftDownEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="ItemMouseLeftDownEvent"/> class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public ItemMouseLeftDownEvent(UIElement site)
                    : base(site, DockingEvents.ItemMouseLeftDownEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="DockingEvents.ItemPreviewGotFocusEvent"/> event that
            /// occurs on each of the RsViewGroupItemControl objects.
            /// </summary>
            private class ItemPreviewGotFocusEvent
                : EventRedirector<RsViewGroupItemControl, ItemPreviewGotFocusEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="ItemPreviewGotFocusEvent"/>
                /// class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public ItemPreviewGotFocusEvent(UIElement site)
                    : base(site, DockingEvents.ItemPreviewGotFocusEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="DockingEvents.LayoutHideTabChangedEvent"/> event that
            /// occurs on each each the UIElement objects.
            /// </summary>
            private class LayoutHideTabChangedEvent
                : EventRedirector<UIElement, LayoutHideTabChangedEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="LayoutHideTabChangedEvent"/> class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public LayoutHideTabChangedEvent(UIElement site)
                    : base(site, DockingEvents.LayoutHideTabChangedEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="DockingEvents.LayoutItemsChangedEvent"/> event that
            /// occurs on each each the UIElement objects.
            /// </summary>
            private class LayoutItemsChangedEvent :
                EventRedirector<UIElement, LayoutItemsChangedEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="LayoutItemsChangedEvent"/> class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public LayoutItemsChangedEvent(UIElement site)
                    : base(site, DockingEvents.LayoutItemsChangedEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="DockingEvents.LayoutOrientationChangedEvent"/> event that
            /// occurs on each each the UIElement objects.
            /// </summary>
            private class LayoutOrientationChangedEvent
                : EventRedirector<UIElement, LayoutOrientationChangedEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the 
                /// <see cref="LayoutOrientationChangedEvent"/> class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public LayoutOrientationChangedEvent(UIElement site)
                    : base(site, DockingEvents.LayoutOrientationChangedEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="DockingEvents.LayoutResizeFinishedEvent"/> event that
            /// occurs on each each the UIElement objects.
            /// </summary>
            private class LayoutResizeFinishedEvent
                : EventRedirector<UIElement, LayoutResizeFinishedEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="LayoutResizeFinishedEvent"/> 
                /// class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public LayoutResizeFinishedEvent(UIElement site)
                    : base(site, DockingEvents.LayoutResizeFinishedEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="DockingEvents.LayoutSelectionChangedEvent"/> event that
            /// occurs on each the UIElement objects.
            /// </summary>
            private class LayoutSelectionChangedEvent
                : EventRedirector<UIElement, LayoutSelectionChangedEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="LayoutSelectionChangedEvent"/> 
                /// class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public LayoutSelectionChangedEvent(UIElement site)
                    : base(site, DockingEvents.LayoutSelectionChangedEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="DockingEvents.LayoutVisibilityChangedEvent"/> event that
            /// occurs on each the UIElement objects.
            /// </summary>
            private class LayoutVisibilityChangedEvent
                : EventRedirector<UIElement, LayoutVisibilityChangedEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="LayoutVisibilityChangedEvent"/>
                /// class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public LayoutVisibilityChangedEvent(UIElement site)
                    : base(site, DockingEvents.LayoutVisibilityChangedEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="DockingEvents.ViewContentFocusedEvent"/> event that occurs
            /// on each each the UIElement objects.
            /// </summary>
            private class ViewContentFocusedEvent
                : EventRedirector<UIElement, ViewContentFocusedEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="ViewContentFocusedEvent"/> 
                /// class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public ViewContentFocusedEvent(UIElement site)
                    : base(site, DockingEvents.ViewContentFocusedEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="RsViewGroupHeaderControl.TornEvent"/> event that occurs 
            /// on each of the RsViewGroupHeaderControl objects.
            /// </summary>
            private class ViewGroupHeaderTornEvent
                : EventRedirector<RsViewGroupHeaderControl, ViewGroupHeaderTornEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="ViewGroupHeaderTornEvent"/> 
                /// class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public ViewGroupHeaderTornEvent(UIElement site)
                    : base(site, RsViewGroupHeaderControl.TornEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="RsViewGroupItemControl.ActivatedEvent"/> event that occurs
            /// on each of the RsViewGroupItemControl objects.
            /// </summary>
            private class ViewGroupItemActivatedEvent
                : EventRedirector<RsViewGroupItemControl, ViewGroupItemActivatedEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="ViewGroupItemActivatedEvent"/>
                /// class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public ViewGroupItemActivatedEvent(UIElement site)
                    : base(site, RsViewGroupItemControl.ActivatedEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="RsViewGroupItemControl.DeactivatedEvent"/> event that
            /// occurs on each of the RsViewGroupItemControl objects.
            /// </summary>
            private class ViewGroupItemDeactivatedEvent
                : EventRedirector<RsViewGroupItemControl, ViewGroupItemDeactivatedEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="ViewGroupItemDeactivatedEvent"/>
                /// class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public ViewGroupItemDeactivatedEvent(UIElement site)
                    : base(site, RsViewGroupItemControl.DeactivatedEvent)
                {
                }

                #endregion Constructors
            }

            /// <summary>
            /// Redirects the <see cref="RsViewGroupItemControl.TornEvent"/> event that occurs on
            /// each of the RsViewGroupItemControl objects.
            /// </summary>
            private class ViewGroupItemTornEvent
                : EventRedirector<RsViewGroupItemControl, ViewGroupItemTornEventArgs>
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="ViewGroupItemTornEvent"/> class.
                /// </summary>
                /// <param name="site">The UI element that created this object.</param>
                public ViewGroupItemTornEvent(UIElement site)
                    : base(site, RsViewGroupItemControl.TornEvent)
                {
                }

                #endregion Constructors
            }

            #endregion Classes
        }

        #endregion
    }
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives
