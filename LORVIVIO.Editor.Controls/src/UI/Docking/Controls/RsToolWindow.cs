using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a docking view that is intended to be placed inside a group next to the document group space
    /// within a main docking manager.
    /// </summary>
    public class RsToolWindow : Primitives.RsDockingView
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="CanFloat"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CanFloatProperty;

        /// <summary>
        /// Identifies the <see cref="IsHidden"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsHiddenProperty;

        /// <summary>
        /// The private reference to the <see cref="CanFloat"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsToolWindow, bool> _canFloat;

        /// <summary>
        /// The private reference to the <see cref="IsHidden"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsToolWindow, bool> _isHidden;
        #endregion Fields

        #region Events

        /// <summary>
        /// Occurs when the user changes the <see cref="IsHidden"/> property.
        /// </summary>
        internal event EventHandler IsHiddenChangeRequested;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="RsToolWindow"/> class.
        /// </summary>
        static RsToolWindow()
        {
            // Tool windows can float by default.
            DependencyPropertyInitialiseExtensions.Initialise<RsToolWindow, bool>(
                ref _canFloat, nameof(CanFloat), true);
            CanFloatProperty = _canFloat.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsToolWindow, bool>(
                ref _isHidden, nameof(IsHidden), OnIsHiddenChanged);
            IsHiddenProperty = _isHidden.Property;

            // Every tool window shares this one default icon template unless a different template
            // is set.
            IconTemplate template = CreateDefaultIconTemplate();
            Primitives.RsDockingView.IconTemplateProperty.OverrideDefault<RsToolWindow, IconTemplate>(template);
        }

        public RsToolWindow()
        {
            // Each instance gets its own resolver, which puts new tool window groups at the left
            // of the root group.
            GroupResolver = new GroupResolverImpl();
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this view can be floated.
        /// </summary>
        public bool CanFloat
        {
            get { return _canFloat.GetValue(this); }
            set { _canFloat.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view is currently hidden from the user. This is a dependency
        /// property.
        /// </summary>
        public bool IsHidden
        {
            get { return _isHidden.GetValue(this); }
            set { _isHidden.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this view has the ability to be hidden in it's current state.
        /// </summary>
        internal override bool CanHide
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the delegate used to resolve the view group to be used when trying to find, or create, a group to
        /// which this view can be docked to.
        /// </summary>
        internal override DockingViewGroupResolver GroupResolver { get; }

        /// <summary>
        /// Gets a value indicating whether this view can support the creation of bookmarks.
        /// </summary>
        internal override bool SupportsBookmarking
        {
            get { return true; }
        }
        #endregion Properties

        #region Methods

        protected override Freezable CreateInstanceCore()
        {
            // The Freezable clone machinery needs a new instance of the most derived type.
            return new RsToolWindow();
        }

        /// <summary>
        /// Creates the default icon template to be used on the tool window control.
        /// </summary>
        /// <returns>The default icon template to be used on the tool window control.</returns>
        private static IconTemplate CreateDefaultIconTemplate()
        {
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(RsSymbolIcon));
            factory.SetValue(RsSymbolIcon.SymbolProperty, Symbol.ToolWindow);

            IconTemplate template = new IconTemplate();
            template.VisualTree = factory;
            return template;
        }

        /// <summary>
        /// Called when the <see cref="IsHidden"/> property changes for a specified instance of this class.
        /// </summary>
        /// <param name="source">The object whose attached dependency property has changed.</param>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        private static void OnIsHiddenChanged(DependencyObject source, bool oldValue, bool newValue)
        {
            RsToolWindow target = (RsToolWindow)source;
            target.OnIsHiddenChanged();
        }

        /// <summary>
        /// Called when the user changes the value of the dependency property <see cref="IsHidden"/>.
        /// </summary>
        private void OnIsHiddenChanged()
        {
            // Observers get a chance to act on the change through the request event, instead of
            // the view hiding itself.
            ResolveValueChange(IsHiddenChangeRequested);
        }
        #endregion Methods

        #region Classes

        /// <summary>
        /// Represents the delegate that handles finding (or creating) the view group to be used when the view needs
        /// to be docked.
        /// </summary>
        private class GroupResolverImpl : DockingViewGroupResolver
        {
            public GroupResolverImpl()
            {
            }

            /// <summary>
            /// This always creates a new tool window group, a third of the auto hide width wide, at
            /// the front of a horizontal root group. The groups passed in are not used.
            /// </summary>
            public override RsViewGroupControl GetOrCreateViewGroup(
                RsDockingManager manager, IEnumerable<RsViewGroupControl> groups)
            {
                RsViewGroupControl newGroup = manager.Factory.CreateToolWindowGroupControl();
                RsAutoHideControl autoHide = manager.VisualChild;
                RsDockGroupControl currentRoot = autoHide.Child as RsDockGroupControl;
                // A new horizontal root group is built when there is no dock group, or the
                // existing one holds more than one item, so those items are not rearranged.
                if (currentRoot == null || (currentRoot != null && currentRoot.Items.Count > 1))
                {
                    currentRoot = manager.Factory.CreateDockGroupControl();
                    currentRoot.Orientation = Orientation.Horizontal;
                    UIElement original = autoHide.Child;
                    // The child is detached before being added to the new root group, because an
                    // element cannot have two parents.
                    autoHide.Child = null;
                    if (original != null)
                    {
                        // The previous content is set to fill, so it takes whatever space the new
                        // group leaves.
                        RsSplitterStackPanel.SetLength(original, SplitterStackPanelLength.UnitFill);
                        currentRoot.Items.Add(original);
                    }

                    autoHide.Child = currentRoot;
                }
                else if (currentRoot != null && currentRoot.Items.Count == 1)
                {
                    // A single-item root can simply be turned horizontal, since with one item no
                    // existing layout is lost.
                    currentRoot.Orientation = Orientation.Horizontal;
                    RsSplitterStackPanel.SetLength(
                        (UIElement)currentRoot.Items[0], SplitterStackPanelLength.UnitFill);
                }

                // For example, an auto hide control 900 wide gives the new group a length of 297.
                RsSplitterStackPanel.SetLength(newGroup, new SplitterStackPanelLength(autoHide.ActualWidth * 0.33));
                // Inserting at index 0 puts the tool window group to the left of the existing
                // content.
                currentRoot.Items.Insert(0, newGroup);
                return newGroup;
            }
        }
        #endregion Classes
    }
}
