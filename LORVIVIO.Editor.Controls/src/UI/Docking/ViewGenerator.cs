/*
 * Keeps one ViewInfo per item of the owning docking manager's tool-window and document
 * collections, pairing each item with an RsDockingView, a content presenter and a title presenter
 * bound to that view. Collection change notifications drive the list: added items get infos
 * through EnsureInfoExists and are reported with OnViewAdded, and removed items are dropped and
 * reported in a single OnViewsRemoved call per notification. An item gets its view in one of three
 * ways: it already is one, its source supplies a template that loads one, or, later in
 * EnsureGeneration, the source creates a default view whose Content is the item. PartialClose
 * releases views but keeps their infos so EnsureGeneration can rebuild them, while Close detaches
 * from both collections and releases everything.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Docking.Controls;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking
{
    public class ViewGenerator
    {
        #region Constructors & Destructors
        /// <summary>
        /// Only subscribes, so items already in ToolWindows or Documents get no info here; infos
        /// appear only as later change notifications arrive. Both collections must be
        /// DockingItemsSourceCollection instances, because OnCollectionChanged casts its sender to
        /// that type. Close removes these handlers.
        /// </summary>
        internal ViewGenerator(RsDockingManager owner)
        {
            _infos = new List<ViewInfo>();
            _owner = owner;
            _owner.ToolWindows.CollectionChanged += OnCollectionChanged;
            _owner.Documents.CollectionChanged += OnCollectionChanged;
        }
        #endregion

        /// <summary>
        /// Builds a new array on every read, so callers get a snapshot that later changes to the
        /// list do not alter.
        /// </summary>
        internal RsDockingView[] AllGenerated => Generated();

        #region Methods
        /// <summary>
        /// Linear search that returns the item of the first info whose View equals the given view,
        /// or null when none does, which includes a view whose info was partly closed.
        /// </summary>
        public object GetItemFromView(RsDockingView view)
        {
            foreach (ViewInfo info in _infos)
            {
                if (view == info.View)
                {
                    return info.Item;
                }
            }
            return null;
        }

        /// <summary>
        /// Both sides are typed object, so items are matched by reference. Returns null when the
        /// item has no info or when its info currently has no view.
        /// </summary>
        public RsDockingView GetViewFromItem(object item)
        {
            for (int i = 0; i < _infos.Count; i++)
            {
                if (_infos[i].Item == item)
                {
                    return _infos[i].View;
                }
            }
            return null;
        }

        /// <summary>
        /// Unsubscribes from both collections, closes every info and empties the list. No
        /// OnViewsRemoved call is made for the views released here.
        /// </summary>
        internal void Close()
        {
            _owner.ToolWindows.CollectionChanged -= OnCollectionChanged;
            _owner.Documents.CollectionChanged -= OnCollectionChanged;
            foreach (ViewInfo info in _infos)
            {
                info.Close();
            }
            _infos.Clear();
        }

        /// <summary>
        /// Rebuilds views for infos that have none: those created for a non-view item without a
        /// template, and those released by PartialClose. Each view that comes back is reported to
        /// the owner with OnViewAdded, in list order.
        /// </summary>
        internal void EnsureGeneration()
        {
            foreach (ViewInfo info in _infos)
            {
                if (info.View == null)
                {
                    info.Refresh();
                    if (info.View != null)
                    {
                        _owner.OnViewAdded(info.View);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the views of infos that currently have one, in insertion order; infos that are
        /// partly closed or not yet generated are skipped.
        /// </summary>
        internal RsDockingView[] Generated()
        {
            List<RsDockingView> views = new List<RsDockingView>();
            foreach (ViewInfo info in _infos)
            {
                if (info.View != null)
                {
                    views.Add(info.View);
                }
            }
            return views.ToArray();
        }

        /// <summary>
        /// When no info holds the view, a placeholder is returned instead. Its LayoutId is the
        /// view's LayoutId, or view.ToString() when that is null, and stays null when view itself
        /// is null.
        /// </summary>
        internal FrameworkElement GetContentContainerFromView(RsDockingView view)
        {
            foreach (ViewInfo info in _infos)
            {
                if (info.View == view)
                {
                    return info.ContentContainer;
                }
            }
            RsNotFoundToolWindowContentControl control = new RsNotFoundToolWindowContentControl()
            {
                LayoutId = (view == null ? null : view.LayoutId) ?? view?.ToString()
            };
            DockingResourceKey.UpdateDefaultStyleKey(control);
            return control;
        }

        /// <summary>
        /// Same lookup as GetContentContainerFromView, but it returns the title presenter and falls
        /// back to a title placeholder.
        /// </summary>
        internal FrameworkElement GetTitleContentContainerFromView(RsDockingView view)
        {
            foreach (ViewInfo info in _infos)
            {
                if (info.View == view)
                {
                    return info.TitleContentContainer;
                }
            }
            RsNotFoundToolWindowTitleControl control = new RsNotFoundToolWindowTitleControl();
            DockingResourceKey.UpdateDefaultStyleKey(control);
            return control;
        }

        /// <summary>
        /// Released views disappear from Generated and from the view lookups until EnsureGeneration
        /// rebuilds them. Views that no info holds are ignored.
        /// </summary>
        internal void PartialClose(List<RsDockingView> views)
        {
            foreach (RsDockingView view in views)
            {
                // Only the first info holding each view is closed. The info stays in the list so
                // EnsureGeneration can regenerate its view.
                for (int i = 0; i < _infos.Count; i++)
                {
                    ViewInfo info = _infos[i];
                    if (info.View == view)
                    {
                        info.Close();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the existing info when any info, from whichever source, holds the item by
        /// reference, and sets isNew to false. Otherwise it builds a new info according to what
        /// kind of item it is and appends it.
        /// </summary>
        private ViewInfo EnsureInfoExists(DockingItemsSourceCollection source, object item, out bool isNew)
        {
            foreach (ViewInfo candidate in _infos)
            {
                if (candidate.Item == item)
                {
                    isNew = false;
                    return candidate;
                }
            }

            isNew = true;
            RsDockingView view = item as RsDockingView;
            ViewInfo info = null;
            if (view != null)
            {
                // The item is already a view, so it is used as is and both presenters are bound to
                // it at once.
                info = new ViewInfo(source, item, view)
                {
                    TitleContentContainer = new RsViewTitleContentPresenter(),
                    ContentContainer = source.CreateContentPresenterForItem()
                };
                info.ContentContainer.BindToView(info.View);
                info.TitleContentContainer.BindToView(info.View);
            }
            else
            {
                IDockingViewTemplate template = source.GetTemplate(item);
                if (template != null)
                {
                    // The template's view is loaded now, and both presenters are bound to it
                    // straight away.
                    info = new ViewInfo(source, item, template)
                    {
                        TitleContentContainer = new RsViewTitleContentPresenter(),
                        ContentContainer = source.CreateContentPresenterForItem()
                    };
                    info.ContentContainer.BindToView(info.View);
                    info.TitleContentContainer.BindToView(info.View);
                }
                else
                {
                    // No view exists yet. Both presenters get the item as DataContext, and View
                    // stays null until EnsureGeneration calls Refresh, which binds them to a view
                    // the source creates.
                    info = new ViewInfo(source, item)
                    {
                        TitleContentContainer = new RsViewTitleContentPresenter() { DataContext = item },
                        ContentContainer = source.CreateContentPresenterForItem()
                    };
                    info.ContentContainer.DataContext = item;
                }
            }

            _infos.Add(info);
            return info;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DockingItemsSourceCollection source = (DockingItemsSourceCollection)sender;
            // Reset discards every info of this source without closing it, reports their views as
            // removed, then rebuilds infos from the source's current contents. Example: with infos
            // for A and B and a source that now holds B and C, the views of A and B are reported
            // removed, then fresh infos for B and C are created and both are reported added.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RsDockingView[] removed = RemoveViewsWithSource(source);
                if (removed.Length > 0)
                {
                    _owner.OnViewsRemoved(removed);
                }

                // An item already held by an info of another source reuses that info, so isNew is
                // false and nothing is reported for it.
                foreach (object item in source)
                {
                    bool isNew;
                    ViewInfo info = EnsureInfoExists(source, item, out isNew);
                    if (isNew && info.View != null)
                    {
                        _owner.OnViewAdded(info.View);
                    }
                }
            }
            else
            {
                // New items are handled before old ones so that an item listed in both keeps its
                // info. Example: a Move of X lists X in both; EnsureInfoExists finds X's info
                // (isNew false) and the OldItems loop skips X, so nothing is reported. Replacing A
                // with B reports B's view added, then A's view removed.
                if (e.NewItems != null)
                {
                    foreach (object item in e.NewItems)
                    {
                        bool isNew;
                        ViewInfo info = EnsureInfoExists(source, item, out isNew);
                        // Infos that have no view yet are not reported here; EnsureGeneration
                        // reports them once their views are generated.
                        if (isNew && info.View != null)
                        {
                            _owner.OnViewAdded(info.View);
                        }
                    }
                }

                if (e.OldItems != null)
                {
                    List<RsDockingView> removed = new List<RsDockingView>();
                    foreach (object item in e.OldItems)
                    {
                        if (e.NewItems != null && e.NewItems.Cast<object>().Any(n => n == item))
                        {
                            continue;
                        }

                        // A partly closed info has no view left to report.
                        RsDockingView removedView;
                        if (RemoveInfo(item, out removedView) && removedView != null)
                        {
                            removed.Add(removedView);
                        }
                    }

                    // All removals from one notification go to the owner in a single call.
                    if (removed.Count > 0)
                    {
                        _owner.OnViewsRemoved(removed.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Searches from the end and removes only the last matching info. It is closed first, which
        /// unbinds its presenters when it still has a view. Returns false with a null view when the
        /// item has no info.
        /// </summary>
        private bool RemoveInfo(object item, out RsDockingView view)
        {
            for (int i = _infos.Count - 1; i >= 0; i--)
            {
                ViewInfo info = _infos[i];
                if (info.Item == item)
                {
                    view = info.View;
                    info.Close();
                    _infos.RemoveAt(i);
                    return true;
                }
            }
            view = null;
            return false;
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift the indices still to be visited; the
        /// returned views therefore come in reverse insertion order.
        /// </summary>
        private RsDockingView[] RemoveViewsWithSource(ItemsSourceCollection source)
        {
            List<RsDockingView> removed = new List<RsDockingView>(_infos.Count);
            for (int i = _infos.Count - 1; i >= 0; i--)
            {
                ViewInfo info = _infos[i];
                if (info.Source == source)
                {
                    // Infos removed on Reset are not closed here. Infos without a view, such as
                    // partly closed ones, add nothing to the returned array.
                    if (info.View != null)
                    {
                        removed.Add(info.View);
                    }
                    _infos.RemoveAt(i);
                }
            }
            return removed.ToArray();
        }
        #endregion

        /// <summary>
        /// Links one collection item to its source, its two presenters and, through a ViewProvider,
        /// its current view. View is null while no provider is set.
        /// </summary>
        private class ViewInfo
        {
            public ViewInfo(DockingItemsSourceCollection source, object item)
            {
                this.Source = source;
                this.Item = item;
            }

            public ViewInfo(DockingItemsSourceCollection source, object item, RsDockingView view)
            {
                this.Source = source;
                this.Item = item;
                this._viewProvider = ViewProvider.Direct(view);
            }

            public ViewInfo(DockingItemsSourceCollection source, object item, IDockingViewTemplate template)
            {
                this.Source = source;
                this.Item = item;
                RsDockingView view = template.Load();
                // The loaded view is stored under a fresh object key in a container element's
                // resources, with the item as the container's DataContext. The new key cannot
                // collide with any other entry, and WrappedProvider reads the view back from it.
                FrameworkElement container = new FrameworkElement() { DataContext = this.Item };
                object key = new object();
                container.Resources.Add(key, view);
                this._viewProvider = ViewProvider.Wrapped(container, key);
            }

            public RsViewContentPresenter ContentContainer { get; set; }

            public object Item { get; }

            public DockingItemsSourceCollection Source { get; }

            public RsViewTitleContentPresenter TitleContentContainer { get; set; }

            public RsDockingView View
            {
                get
                {
                    return this._viewProvider?.View;
                }
            }

            private ViewProvider _viewProvider;

            /// <summary>
            /// Returns at once when there is no view, so a second Close, or a Close on an info that
            /// never got a view, does nothing. Afterwards View is null, which lets Refresh build a
            /// new view.
            /// </summary>
            public void Close()
            {
                if (this._viewProvider?.View == null)
                {
                    return;
                }
                this._viewProvider.Close();
                this._viewProvider = null;
                this.ContentContainer.RemoveBindingsToView();
                this.TitleContentContainer.RemoveBindingsToView();
            }

            /// <summary>
            /// Acts only when no provider is set, that is after Close or for an info created
            /// without a view; an existing view is kept as it is.
            /// </summary>
            public void Refresh()
            {
                if (this._viewProvider != null)
                {
                    return;
                }

                this._viewProvider = CreateAndPrepareView();
                this.ContentContainer.BindToView(this.View);
                this.TitleContentContainer.BindToView(this.View);
            }

            private ViewProvider CreateAndPrepareView()
            {
                // An item that is itself a view, closed by a partial close, is used again as it
                // was when its info was created.
                if (Item is RsDockingView itemView)
                {
                    return ViewProvider.Direct(itemView);
                }

                // The source is asked again, so a template that has become available since the
                // info was created is used now. With no template, the source supplies a default
                // view whose Content is set to the item.
                IDockingViewTemplate template = Source.GetTemplate(Item);
                if (template != null)
                {
                    RsDockingView loaded = template.Load();
                    FrameworkElement container = new FrameworkElement() { DataContext = Item };
                    object key = new object();
                    container.Resources.Add(key, loaded);
                    return ViewProvider.Wrapped(container, key);
                }
                else
                {
                    RsDockingView view = Source.GetDockingViewForItem();
                    view.Content = Item;
                    return ViewProvider.Direct(view);
                }
            }

        }

        /// <summary>
        /// Hides how a view is held: DirectProvider keeps a plain reference, while WrappedProvider
        /// keeps it in a container's resources. Only WrappedProvider does any work on Close.
        /// </summary>
        private abstract class ViewProvider
        {
            public abstract RsDockingView View { get; }

            public static ViewProvider Direct(RsDockingView view)
            {
                return new DirectProvider(view);
            }

            public static ViewProvider Wrapped(FrameworkElement element, object key)
            {
                return new WrappedProvider(element, key);
            }

            public virtual void Close()
            {
            }

            private class DirectProvider : ViewProvider
            {
                public DirectProvider(RsDockingView view)
                {
                    this.View = view;
                }

                public override RsDockingView View { get; }
            }

            private class WrappedProvider : ViewProvider
            {
                public WrappedProvider(FrameworkElement element, object key)
                {
                    this._element = element;
                    this._key = key;
                    // The view is read once, at construction, and the cast requires the entry
                    // under the key to be an RsDockingView.
                    this.View = (RsDockingView)this._element.Resources[key];
                }

                public override RsDockingView View { get; }

                /// <summary>
                /// Nulls the entry, clears the DataContext, then empties the dictionary, so the
                /// container no longer holds the view or the item.
                /// </summary>
                public override void Close()
                {
                    this._element.Resources[this._key] = null;
                    this._element.DataContext = null;
                    this._element.Resources.Clear();
                }

                private readonly FrameworkElement _element;

                private readonly object _key;
            }
        }

        /// <summary>
        /// Kept in insertion order, which is the order Generated returns. RemoveInfo and
        /// RemoveViewsWithSource both search it from the end.
        /// </summary>
        private readonly List<ViewInfo> _infos;

        private readonly RsDockingManager _owner;
    }
}
