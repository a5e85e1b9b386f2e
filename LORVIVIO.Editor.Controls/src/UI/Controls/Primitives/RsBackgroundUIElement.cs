using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents the base class for all UI elements that run on a background thread, meaning no
    /// user shared interaction can ever take place. This class must be inherited from to use.
    /// </summary>
    public abstract class RsBackgroundUIElement : FrameworkElement
    {
        #region Fields
        /// <summary>
        /// The background element/visual to manage.
        /// </summary>
        private readonly BackgroundVisual _backgroundVisual;

        /// <summary>
        /// The visual child of this element.
        /// </summary>
        private readonly HostVisual _child;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RsBackgroundUIElement"/> class.
        /// </summary>
        public RsBackgroundUIElement()
            : base()
        {
            // The HostVisual is the only visual child. Content built on the background thread
            // appears through it, by way of a VisualTarget created on that thread.
            _child = new HostVisual();
            this.AddVisualChild(_child);

            // Created after the host visual because BackgroundVisual reads _host._child when it
            // connects its presentation source.
            _backgroundVisual = new BackgroundVisual(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the number of visual child elements within this element.
        /// </summary>
        protected sealed override int VisualChildrenCount
        {
            get
            {
                // Always one, the HostVisual, whether or not the background element exists yet.
                return 1;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// When overridden in a derived class, creates the actual UI element that should be
        /// rendered.
        /// </summary>
        /// <returns>
        /// The new instance of the UI element.
        /// </returns>
        protected abstract UIElement CreateBackgroundElement();

        /// <summary>
        /// Overrides <see cref="System.Windows.FrameworkElement.ArrangeOverride"/>, and delegates
        /// the arrange operation to the background visual element.
        /// </summary>
        /// <param name="finalSize">
        /// The final area within the parent that this object should use to arrange itself and its children.
        /// </param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected sealed override Size ArrangeOverride(Size finalSize)
        {
            // Returns at once with finalSize. The real arrange runs later on the background
            // dispatcher.
            return _backgroundVisual.Arrange(finalSize);
        }

        /// <summary>
        /// Overrides <see cref="System.Windows.FrameworkElement.GetVisualChild"/>, and returns the
        /// alternative visual tree for this instance.
        /// </summary>
        /// <param name="index">
        /// The index of the child whose Visual is to be returned.
        /// </param>
        /// <returns>
        /// The requested child Visual.
        /// </returns>
        protected sealed override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                // The HostVisual at index 0 is the only child.
                throw new ArgumentOutOfRangeException("index");
            }

            return _child;
        }

        /// <summary>
        /// Overrides hit testing so that all hit tests either pass straight through or are only
        /// wrapped around the host, meaning no interaction can take place with the underlying
        /// element.
        /// </summary>
        /// <param name="hitTestParameters">
        /// The parameters for hit testing within a Visual object.
        /// </param>
        /// <returns>
        /// Information about the intersection between the visual tree and a point.
        /// </returns>
        protected sealed override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Every point hit reports the HostVisual itself, so input never reaches the element on
            // the background thread.
            return new PointHitTestResult(_child, hitTestParameters.HitPoint);
        }

        /// <summary>
        /// Overrides <see cref="System.Windows.FrameworkElement.MeasureOverride"/>, and delegates
        /// the measure operation to the background visual element.
        /// </summary>
        /// <param name="availableSize">
        /// The available size that this element can give to child elements. Infinity can be
        /// specified as a value to indicate that the element will size to whatever content is
        /// available.
        /// </param>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its calculations
        /// of child element sizes.
        /// </returns>
        protected sealed override Size MeasureOverride(Size availableSize)
        {
            // Until the background element exists, this returns Size.Empty. After that it returns
            // the desired size from the previous background measure, and a changed result
            // invalidates the host's measure.
            return _backgroundVisual.Measure(availableSize);
        }

        /// <summary>
        /// Called when a property changes value on this element. <see cref="IsAnInheritableProperty"/> 
        /// </summary>
        /// <param name="e">
        /// Event data for the event.
        /// </param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Inheritable properties such as font or data context are always forwarded, because
            // the background tree has no logical link to this element and cannot inherit them.
            if (this.ShouldForwardPropertyChanged(e))
            {
                this.ForwardPropertyChanged(e.Property, e.NewValue);
            }
        }

        /// <summary>
        /// Called when the <see cref="System.Windows.FrameworkElement.RenderSize"/> property
        /// changes. Used to forward the height and width properties to the hosted element.
        /// </summary>
        /// <param name="sizeInfo">
        /// Details of the old and new size involved in the change.
        /// </param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Width and Height are forwarded as fixed values, so the background element is pinned
            // to the host's render size.
            base.OnRenderSizeChanged(sizeInfo);

            // We think there is a general bug where dependency property changes made during an
            // arrange pass are not synched with the visual. To work around this we need to set the
            // height and width of the background element when the size changes during the arrange
            // pass.
            this.ForwardPropertyChanged(FrameworkElement.HeightProperty, sizeInfo.NewSize.Height);
            this.ForwardPropertyChanged(FrameworkElement.WidthProperty, sizeInfo.NewSize.Width);
        }

        /// <summary>
        /// When overridden in a derived class returns whether the specified property should be
        /// forwarded onto the background element.
        /// </summary>
        /// <param name="property">
        /// The property to test.
        /// </param>
        /// <returns>
        /// True if the property should be forwarded onto the background element; otherwise, false.
        /// </returns>
        protected virtual bool ShouldForwardPropertyChange(DependencyProperty property)
        {
            // Derived classes opt in to forwarding extra, non-inherited properties. By default
            // only inheritable properties cross to the background thread.
            return false;
        }

        /// <summary>
        /// Gets whether the specified property is an inheritable property
        /// </summary>
        /// <param name="property">
        /// The property to test
        /// </param>
        /// <returns>
        /// True is the property is an inheritable property; otherwise, false.
        /// </returns>
        private static bool IsAnInheritableProperty(DependencyProperty property)
        {
            // Read-only properties cannot be set on the background element, so they are never
            // forwarded.
            if (property.ReadOnly)
            {
                return false;
            }

            FrameworkPropertyMetadata metadata =
                property.GetMetadata(typeof(FrameworkElement)) as FrameworkPropertyMetadata;
            if (metadata != null)
            {
                return metadata.Inherits;
            }

            return false;
        }

        /// <summary>
        /// Forwards the specified property setting operation onto background element along with
        /// the new property value.
        /// </summary>
        /// <param name="property">
        /// The property to forward.
        /// </param>
        /// <param name="newValue">
        /// The value to use with the property forwarding.
        /// </param>
        private void ForwardPropertyChanged(DependencyProperty property, object newValue)
        {
            _backgroundVisual.ForwardPropertyChange(property, newValue);
        }

        /// <summary>
        /// Returns whether the specified event arguments should have their properties forwarded
        /// onto the background visual element.
        /// </summary>
        /// <param name="e">
        /// The event arguments to check.
        /// </param>
        /// <returns>
        /// True if the event forwarding should happen for this event args; otherwise, false.
        /// </returns>
        private bool ShouldForwardPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            return this.ShouldForwardPropertyChange(e.Property) || IsAnInheritableProperty(e.Property);
        }
        #endregion

        /// <summary>
        /// Represents the background visual that runs on a background thread.
        /// </summary>
        private class BackgroundVisual
        {
            #region Fields
            /// <summary>
            /// The owning host element.
            /// </summary>
            private readonly RsBackgroundUIElement _host;

            /// <summary>
            /// The dictionary used to store cached calls when forwarding a property changed
            /// operation that occurs before the visual has been initialised in the background
            /// thread.
            /// </summary>
            private readonly Dictionary<DependencyProperty, object> _propertyCache;

            /// <summary>
            /// The object to synchronise on when loading the background element.
            /// </summary>
            private readonly object _syncObject;

            /// <summary>
            /// The last arranged size for the background element.
            /// </summary>
            private Size _arrangedSize;

            /// <summary>
            /// The desired size from the last background measure of the background element.
            /// </summary>
            private Size _desiredSize;

            /// <summary>
            /// The dispatcher this object is currently running on.
            /// </summary>
            private Dispatcher? _dispatcher;

            /// <summary>
            /// The currently arranged background element.
            /// </summary>
            private UIElement? _element;

            /// <summary>
            /// The last measured size for the background element.
            /// </summary>
            private Size _measuredSize;

            /// <summary>
            /// The presentation source that represents this object.
            /// </summary>
            private VisualTargetPresentationSource? _presentationSource;
            #endregion

            #region Constructors
            /// <summary>
            /// Initializes a new instance of the
            /// <see cref="RsBackgroundUIElement.BackgroundVisual"/> class.
            /// </summary>
            /// <param name="host">
            /// The owning host UI element.
            /// </param>
            public BackgroundVisual(RsBackgroundUIElement host)
            {
                _syncObject = new object();
                _propertyCache = new Dictionary<DependencyProperty, object>();
                _host = host;
                this.AddSourceChangedHandler();
            }
            #endregion

            #region Methods
            /// <summary>
            /// Arranges this instance along with its children based on the specified final size.
            /// The children are arranged on the background thread.
            /// </summary>
            /// <param name="finalSize">
            /// The final size that the element should use to arrange itself and its children.
            /// </param>
            /// <returns>
            /// The actual size that is used after this instance has been arranged.
            /// </returns>
            public Size Arrange(Size finalSize)
            {
                // The lock makes the null check and the store of the pending size atomic with
                // respect to CreateHostedVisualWorker, which sets _element and replays
                // _arrangedSize under the same lock.
                lock (_syncObject)
                {
                    if (_element == null)
                    {
                        _arrangedSize = finalSize;
                        return finalSize;
                    }
                }

                // Called outside the lock. _element is never reset once set, so the queued arrange
                // always has an element to work on.
                this.BeginInvoke(InnerArrange, finalSize);
                return finalSize;
            }

            /// <summary>
            /// Forwards the specified property setting operation onto background element along
            /// with the new property value.
            /// </summary>
            /// <param name="dp">
            /// The property to forward.
            /// </param>
            /// <param name="newValue">
            /// The new value to set the specified dependency property to.
            /// </param>
            public void ForwardPropertyChange(DependencyProperty dp, object newValue)
            {
                lock (_syncObject)
                {
                    // Values that arrive before the element exists are stored, and replayed in
                    // CreateHostedVisualWorker. After that, they are posted to the background
                    // dispatcher.
                    if (_element == null)
                    {
                        this.CachePropertyChange(dp, newValue);
                        return;
                    }

                    this.ForwardValue(dp, newValue);
                }
            }

            /// <summary>
            /// Returns the desired size for the alternative visual element with the specified available size.
            /// </summary>
            /// <param name="availableSize">
            /// The available size that is given to the background element by this instance.
            /// </param>
            /// <returns>
            /// The requested size for the given available size.
            /// </returns>
            public Size Measure(Size availableSize)
            {
                Size desiredSize;
                lock (_syncObject)
                {
                    if (_element == null)
                    {
                        _measuredSize = availableSize;
                        // Before the element exists, the host asks for no space. The available
                        // size is kept so that the first measure on the background thread can use
                        // it.
                        return Size.Empty;
                    }

                    desiredSize = _desiredSize;
                }

                this.BeginInvoke(InnerMeasure, availableSize);
                // The desired size is read across threads without waiting, so it is the value from
                // the previous background measure.
                return desiredSize;
            }

            /// <summary>
            /// Creates the alternative dispatcher for this instance which by default is a dispatcher
            /// running on a background thread.
            /// </summary>
            /// <returns>
            /// A new dispatcher running on a background thread.
            /// </returns>
            private static Dispatcher CreateDispatcher()
            {
                // Gets a dispatcher running on a background thread from UIEnvironment. Every
                // element of this kind calls it the same way, with the same name.
                return UIEnvironment.Current.GetBackgroundDispatcher("BackgroundRenderer");
            }

            /// <summary>
            /// Adds the handler for the
            /// <see cref="System.Windows.PresentationSource.AddSourceChangedHandler"/> event, that
            /// gets fired when the host is hooked up to the presentation.
            /// </summary>
            private void AddSourceChangedHandler()
            {
                this.AddSourceChangedHandler(this.OnPresentationSourceChanged);
            }

            /// <summary>
            /// Adds the specified handler for the
            /// <see cref="System.Windows.PresentationSource.AddSourceChangedHandler"/> event, that
            /// gets fired when the host is hooked up to the presentation.
            /// </summary>
            /// <param name="handler">
            /// The handler to add for the source changed handler event.
            /// </param>
            private void AddSourceChangedHandler(SourceChangedEventHandler handler)
            {
                // The handler is registered on the host, so the background element is created only
                // once the host first joins a presentation source. Elements never shown are never
                // built.
                PresentationSource.AddSourceChangedHandler(_host, handler);
            }

            /// <summary>
            /// Executes the specified delegate on the background thread asynchronously.
            /// </summary>
            /// <param name="action">
            /// The delegate to execute.
            /// </param>
            private void BeginInvoke(System.Action action)
            {
                _dispatcher.BeginInvoke(action);
            }

            /// <summary>
            /// Executes the specified delegate on the background thread asynchronously with the specified
            /// argument.
            /// </summary>
            /// <param name="action">
            /// The delegate to execute.
            /// </param>
            /// <param name="argument">
            /// The argument to pass to the delegate.
            /// </param>
            private void BeginInvoke(Action<Size> action, Size argument)
            {
                object[] args = new object[] { argument };
                // Layout work runs at Render priority on the background thread. The size is boxed
                // into an argument array for the call.
                _dispatcher.BeginInvoke(action, DispatcherPriority.Render, args);
            }

            /// <summary>
            /// Executes the specified delegate on the host element asynchronously.
            /// </summary>
            /// <param name="action">
            /// The delegate to execute.
            /// </param>
            private void BeginInvokeHost(System.Action action)
            {
                // Invalidation has to happen on the host's own thread, because WPF elements are
                // bound to their dispatcher.
                _host.Dispatcher.BeginInvoke(action, DispatcherPriority.Render);
            }

            /// <summary>
            /// Caches the specified property change within a dictionary object.
            /// </summary>
            /// <param name="dp">
            /// The dependency property to cache.
            /// </param>
            /// <param name="newValue">
            /// The value to set the dependency property to.
            /// </param>
            private void CachePropertyChange(DependencyProperty dp, object newValue)
            {
                // An unset value cancels any earlier value stored for that property, so the
                // background element keeps its own default.
                if (newValue == DependencyProperty.UnsetValue)
                {
                    _propertyCache.Remove(dp);
                    return;
                }

                // Only the newest value for each property is kept. Earlier changes to the same
                // property are overwritten.
                _propertyCache[dp] = newValue;
            }

            /// <summary>
            /// Generates a presentation source to contain the newly created root visual.
            /// </summary>
            private void ConnectHostedPresentationSource()
            {
                // The VisualTarget has to be created on the background thread, because it will be
                // the root of a tree owned by that thread. It is paired with the HostVisual that
                // lives on the UI thread.
                _presentationSource = new VisualTargetPresentationSource(_host._child);
                _presentationSource.RootVisual = _element;
            }

            /// <summary>
            /// Generates a presentation source to contain the newly created root visual.
            /// </summary>
            private void ConnectHostedVisualToSourceWorker()
            {
                _dispatcher.VerifyAccess();
                this.ConnectHostedPresentationSource();
            }

            /// <summary>
            /// Generates the hosted element on the background thread and then connects it. This
            /// method is called on the background thread but sets the correct properties so that
            /// the general calls to the visual get forwarded back onto the underlying background
            /// thread.
            /// </summary>
            private void CreateHostedVisualWorker()
            {
                // Runs only on the background dispatcher, since the element has to be created on
                // the thread that will own it.
                _dispatcher.VerifyAccess();

                UIElement element = _host.CreateBackgroundElement();
                // The measure and arrange that were stored, and the cached property values, are
                // replayed under the same lock that the UI-thread calls check. This way nothing is
                // lost between the element appearing and later calls going to the dispatcher.
                lock (_syncObject)
                {
                    _element = element;
                    // Measure runs before arrange, as WPF layout requires. The stored property
                    // values are applied afterwards, so they trigger a fresh layout of their own.
                    this.SyncMeasure();
                    this.SyncArrange();
                    this.ForwardCachedPropertyChanges();
                }

                // The element becomes the root visual outside the lock. This raises Loaded and
                // other events without holding the lock.
                this.ConnectHostedPresentationSource();
            }

            /// <summary>
            /// Disconnects the hosted visual from its source (presentation source), so that the
            /// visual can have new root visual assigned.
            /// </summary>
            private void DisconnectHostedVisualFromSourceWorker()
            {
                _dispatcher?.VerifyAccess();

                if (_presentationSource != null)
                {
                    // Disposing removes the VisualTarget. A later reattach builds a new
                    // presentation source around the same element.
                    using (_presentationSource)
                    {
                        _presentationSource = null;
                    }
                }
            }

            /// <summary>
            /// Forwards all the property changes that occurred before the hosted element was
            /// created onto the now created hosted element.
            /// </summary>
            private void ForwardCachedPropertyChanges()
            {
                foreach (KeyValuePair<DependencyProperty, object> item in _propertyCache)
                {
                    // This runs directly, because it is called on the background thread that owns
                    // _element.
                    _element.SetValue(item.Key, item.Value);
                }

                _propertyCache.Clear();
            }

            /// <summary>
            /// Forwards the specified property setting operation onto background element along
            /// with the new property value.
            /// </summary>
            /// <param name="dp">
            /// The property to forward.
            /// </param>
            /// <param name="newValue">
            /// The new value to set the specified dependency property to.
            /// </param>
            private void ForwardValue(DependencyProperty dp, object newValue)
            {
                Action<DependencyProperty, object> setValue = _element.SetValue;
                // DataBind priority lets property changes run ahead of the Render-priority layout
                // calls that are already queued.
                _dispatcher.BeginInvoke(setValue, DispatcherPriority.DataBind, dp, newValue);
            }

            /// <summary>
            /// Called after the hosted element is created to arrange it with the specified size.
            /// This method is called on the alternative dispatcher.
            /// </summary>
            /// <param name="finalSize">
            /// The final size that the element should use to arrange itself and its children.
            /// </param>
            private void InnerArrange(Size finalSize)
            {
                Size origSize = _element.RenderSize;
                _element.Arrange(new Rect(finalSize));

                // The host is asked to redraw only when the render size has actually changed,
                // which avoids a loop between the two threads.
                if (origSize != _element.RenderSize)
                {
                    this.InvalidateVisual();
                }
            }

            /// <summary>
            /// Called after the hosted element is created to gauge its desired size based on the
            /// specified available size.
            /// </summary>
            /// <param name="availableSize">
            /// The available size that is given to the background element by this instance.
            /// </param>
            private void InnerMeasure(Size availableSize)
            {
                Size origDesiredSize = _element.DesiredSize;
                _element.Measure(availableSize);
                lock (_syncObject)
                {
                    _desiredSize = _element.DesiredSize;
                }

                // A changed desired size sends the host through measure again, so that it picks up
                // the new value returned by Measure.
                if (origDesiredSize != _element.DesiredSize)
                {
                    this.InvalidateMeasure();
                }
            }

            /// <summary>
            /// Invalidates the measure of the host element.
            /// </summary>
            private void InvalidateMeasure()
            {
                this.BeginInvokeHost(_host.InvalidateMeasure);
            }

            /// <summary>
            /// Invalidates the rendering of the host element.
            /// </summary>
            private void InvalidateVisual()
            {
                this.BeginInvokeHost(_host.InvalidateVisual);
            }

            /// <summary>
            /// Called by the presentation source when the source is changed. Either setups or
            /// tears down the alternative dispatcher.
            /// </summary>
            /// <param name="sender">
            /// The object that raised this event.
            /// </param>
            /// <param name="e">
            /// The event argument that contain the old and new presentation sources.
            /// </param>
            private void OnPresentationSourceChanged(object sender, SourceChangedEventArgs e)
            {
                // Moving straight from one source to another needs no action; the existing
                // background tree stays connected.
                if (e.OldSource != null && e.NewSource != null)
                {
                    return;
                }

                if (e.OldSource != null)
                {
                    if (_dispatcher != null)
                    {
                        // On detach, the element and the dispatcher are kept, and only the
                        // presentation source is dropped. This lets a reattach reconnect without
                        // rebuilding anything.
                        this.BeginInvoke(this.DisconnectHostedVisualFromSourceWorker);
                    }
                }
                else if (e.NewSource != null)
                {
                    Action action = this.ConnectHostedVisualToSourceWorker;
                    // The first attach creates the dispatcher and builds the element. Later
                    // attaches only reconnect the element that already exists.
                    if (_dispatcher == null)
                    {
                        // Create a new dispatcher to process this element
                        _dispatcher = CreateDispatcher();
                        action = this.CreateHostedVisualWorker;
                    }

                    this.BeginInvoke(action);
                }
            }

            /// <summary>
            /// Arranges this background element based on the last calculated arrange size.
            /// </summary>
            private void SyncArrange()
            {
                // IsEmpty is true only for Size.Empty, which is never stored by Arrange. Any
                // arrange that happened before creation is therefore replayed.
                if (!_arrangedSize.IsEmpty)
                {
                    this.InnerArrange(_arrangedSize);
                }
            }

            /// <summary>
            /// Measures the background element based on the last calculated measure size.
            /// </summary>
            private void SyncMeasure()
            {
                // IsEmpty is false for every size Measure stores, including an unmeasured default
                // of 0×0. A 0×0 measure is replayed as well.
                if (!_measuredSize.IsEmpty)
                {
                    this.InnerMeasure(_measuredSize);
                }
            }
            #endregion

            /// <summary>
            /// A custom presentation source class.
            /// </summary>
            private class VisualTargetPresentationSource : PresentationSource, IDisposable
            {
                #region Fields
                /// <summary>
                /// A visual target object.
                /// </summary>
                private VisualTarget? _visualTarget;
                #endregion

                #region Constructors
                /// <summary>
                /// Initializes a new instance of the
                /// <see cref="VisualTargetPresentationSource"/> class.
                /// </summary>
                /// <param name="hostVisual">
                /// The host visual this object is constructed with.
                /// </param>
                public VisualTargetPresentationSource(HostVisual hostVisual)
                    : base()
                {
                    _visualTarget = new VisualTarget(hostVisual);
                }

                /// <summary>
                /// Finalizes an instance of the <see cref="VisualTargetPresentationSource"/>
                /// class.
                /// </summary>
                ~VisualTargetPresentationSource()
                {
                    // The finalizer passes false, so the VisualTarget is never touched from the
                    // finalizer thread.
                    this.Dispose(false);
                }
                #endregion

                #region Properties
                /// <summary>
                /// Gets a value indicating whether the object associated with the
                /// <see cref="System.Windows.PresentationSource"/> is disposed.
                /// </summary>
                public override bool IsDisposed
                {
                    get
                    {
                        // Disposal is tracked only by whether _visualTarget is null. Reading
                        // RootVisual after disposal throws.
                        return _visualTarget == null;
                    }
                }

                /// <summary>
                /// Gets or sets the root visual for the <see cref="VisualTarget"/>.
                /// </summary>
                public override Visual? RootVisual
                {
                    get
                    {
                        return _visualTarget.RootVisual;
                    }

                    set
                    {
                        Visual oldRoot = _visualTarget.RootVisual;
                        // Setting the same root again is skipped, so RootChanged, and the Loaded
                        // event it triggers, fire only on a real change.
                        if (oldRoot != value)
                        {
                            // Set the root visual of the VisualTarget. This visual will now be used
                            // to visually compose the scene.
                            _visualTarget.RootVisual = value;

                            // Tell the PresentationSource that the root visual has changed. This kicks
                            // off a bunch of stuff like the Loaded event.
                            this.RootChanged(oldRoot, value);
                        }
                    }
                }
                #endregion

                #region Methods
                /// <summary>
                /// Releases all managed and unmanaged resources associated with this
                /// <see cref="VisualTargetPresentationSource"/>.
                /// </summary>
                public void Dispose()
                {
                    this.Dispose(true);
                    GC.SuppressFinalize(this);
                }

                /// <summary>
                /// Returns the <see cref="VisualTarget"/> owned by the this presentation source.
                /// </summary>
                /// <returns>
                /// The visual target owned by the this presentation source.
                /// </returns>
                protected override CompositionTarget? GetCompositionTargetCore()
                {
                    return _visualTarget;
                }

                /// <summary>
                /// Releases the unmanaged resources used by this presentation source and optionally
                /// releases the managed resources.
                /// </summary>
                /// <param name="disposeManaged">
                /// True to release both managed and unmanaged resources; False to release only
                /// unmanaged resources.
                /// </param>
                private void Dispose(bool disposeManaged)
                {
                    if (disposeManaged)
                    {
                        // The field is cleared inside the using block, so IsDisposed reports true
                        // as soon as the target has been disposed.
                        using (_visualTarget)
                        {
                            _visualTarget = null;
                        }
                    }
                }
                #endregion
            } // LORVIVIO.Editor.UI.Controls.Primitives.RsBackgroundUIElement.BackgroundVisual.VisualTargetPresentationSource {Class}
        } // LORVIVIO.Editor.UI.Controls.Primitives.RsBackgroundUIElement.BackgroundVisual {Class}
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsBackgroundUIElement {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
