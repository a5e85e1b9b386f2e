using System;
using System.Collections;
using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// The base class of the views (documents and tool windows) that a docking manager shows: it
    /// holds the content, the title and the icon of a view, and the state (active, selected,
    /// tab hidden) that the manager keeps in step with the tab that shows it.
    /// </summary>
    public abstract class RsDockingView : Freezable
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="Content"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(nameof(Content), typeof(object), typeof(RsDockingView));

        /// <summary>
        /// Identifies the <see cref="ContentTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register(nameof(ContentTemplate), typeof(DataTemplate), typeof(RsDockingView));

        /// <summary>
        /// Identifies the <see cref="ContextItems"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContextItemsProperty =
            DependencyProperty.Register(nameof(ContextItems), typeof(IList), typeof(RsDockingView));

        /// <summary>
        /// Identifies the <see cref="ContextItemTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContextItemTemplateProperty =
            DependencyProperty.Register(nameof(ContextItemTemplate), typeof(DataTemplate), typeof(RsDockingView));

        /// <summary>
        /// Identifies the <see cref="HideTab"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideTabProperty =
            DependencyProperty.Register(nameof(HideTab), typeof(bool), typeof(RsDockingView), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="Icon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(RsDockingView));

        /// <summary>
        /// Identifies the <see cref="IconTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconTemplateProperty =
            DependencyProperty.Register(nameof(IconTemplate), typeof(UI.Controls.IconTemplate), typeof(RsDockingView));

        /// <summary>
        /// Identifies the <see cref="LayoutId"/> dependency property, the identifier under which
        /// the view is saved in and restored from a layout.
        /// </summary>
        public static readonly DependencyProperty IdProperty =
            DependencyProperty.Register(nameof(LayoutId), typeof(string), typeof(RsDockingView));

        /// <summary>
        /// Identifies the <see cref="IsActive"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(RsDockingView), new PropertyMetadata(false, OnIsActiveChanged));

        /// <summary>
        /// Identifies the <see cref="IsSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(RsDockingView), new PropertyMetadata(false, OnIsSelectedChanged));

        /// <summary>
        /// Identifies the <see cref="Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(RsDockingView));

        /// <summary>
        /// Identifies the <see cref="TitleContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleContentProperty =
            DependencyProperty.Register(nameof(TitleContent), typeof(object), typeof(RsDockingView));

        /// <summary>
        /// Identifies the <see cref="TitleContentTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleContentTemplateProperty =
            DependencyProperty.Register(nameof(TitleContentTemplate), typeof(DataTemplate), typeof(RsDockingView));

        /// <summary>
        /// Identifies the <see cref="ToolTip"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ToolTipProperty =
            DependencyProperty.Register(nameof(ToolTip), typeof(object), typeof(RsDockingView));

        /// <summary>
        /// A value indicating whether a change request is being handled, so that changes the
        /// handlers make to this view are not requested again.
        /// </summary>
        private bool _resolvingValueChange;
        #endregion // Fields

        #region Events
        /// <summary>
        /// Occurs when the <see cref="IsActive"/> property is changed on the view.
        /// </summary>
        internal event EventHandler IsActiveChangeRequested;

        /// <summary>
        /// Occurs when the <see cref="IsSelected"/> property is changed on the view.
        /// </summary>
        internal event EventHandler IsSelectedChangeRequested;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Gets or sets the content of the view.
        /// </summary>
        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template used to show the content of the view.
        /// </summary>
        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)this.GetValue(ContentTemplateProperty); }
            set { this.SetValue(ContentTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the items shown in the context menu of the tab of the view.
        /// </summary>
        public IList ContextItems
        {
            get { return (IList)this.GetValue(ContextItemsProperty); }
            set { this.SetValue(ContextItemsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template used for the context menu items.
        /// </summary>
        public DataTemplate ContextItemTemplate
        {
            get { return (DataTemplate)this.GetValue(ContextItemTemplateProperty); }
            set { this.SetValue(ContextItemTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the tab of the view is hidden.
        /// </summary>
        public bool HideTab
        {
            get { return (bool)this.GetValue(HideTabProperty); }
            set { this.SetValue(HideTabProperty, value); }
        }

        /// <summary>
        /// Gets or sets the icon of the view.
        /// </summary>
        public object Icon
        {
            get { return this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template that creates the icon shown on the tab of the view.
        /// </summary>
        public UI.Controls.IconTemplate IconTemplate
        {
            get { return (UI.Controls.IconTemplate)this.GetValue(IconTemplateProperty); }
            set { this.SetValue(IconTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this view is the active view.
        /// </summary>
        public bool IsActive
        {
            get { return (bool)this.GetValue(IsActiveProperty); }
            set { this.SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this view is the selected view of its group.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the identifier under which the view is saved in a layout.
        /// </summary>
        public string LayoutId
        {
            get { return (string)this.GetValue(IdProperty); }
            set { this.SetValue(IdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title of the view.
        /// </summary>
        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content shown in the title area of the view.
        /// </summary>
        public object TitleContent
        {
            get { return this.GetValue(TitleContentProperty); }
            set { this.SetValue(TitleContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template used to show the title content of the view.
        /// </summary>
        public DataTemplate TitleContentTemplate
        {
            get { return (DataTemplate)this.GetValue(TitleContentTemplateProperty); }
            set { this.SetValue(TitleContentTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template used to show the title of the view; this is the
        /// <see cref="TitleContentTemplate"/> that the title presenter reads.
        /// </summary>
        public DataTemplate TitleTemplate
        {
            get { return this.TitleContentTemplate; }
            set { this.TitleContentTemplate = value; }
        }

        /// <summary>
        /// Gets or sets the tool tip shown for the tab of the view.
        /// </summary>
        public object ToolTip
        {
            get { return this.GetValue(ToolTipProperty); }
            set { this.SetValue(ToolTipProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the view can be hidden.
        /// </summary>
        internal abstract bool CanHide { get; }

        /// <summary>
        /// Gets the resolver that decides the group the view is placed in when opened.
        /// </summary>
        internal abstract DockingViewGroupResolver GroupResolver { get; }

        /// <summary>
        /// Gets a value indicating whether a bookmark is kept for the view when it is closed.
        /// </summary>
        internal abstract bool SupportsBookmarking { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Raises the specified change request, unless this view is already handling one; a
        /// change that a handler makes to this view is not requested again.
        /// </summary>
        /// <param name="handler">
        /// The request event to raise.
        /// </param>
        protected void ResolveValueChange(EventHandler handler)
        {
            if (handler == null || this._resolvingValueChange)
            {
                return;
            }

            this._resolvingValueChange = true;
            try
            {
                handler(this, EventArgs.Empty);
            }
            finally
            {
                this._resolvingValueChange = false;
            }
        }

        private static void OnIsActiveChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RsDockingView view = (RsDockingView)source;
            view.ResolveValueChange(view.IsActiveChangeRequested);
        }

        private static void OnIsSelectedChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RsDockingView view = (RsDockingView)source;
            view.ResolveValueChange(view.IsSelectedChangeRequested);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.RsDockingView {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
