using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Menus;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;
using LORVIVIO.Editor.UI.Docking.Input;
using LORVIVIO.Editor.UI.Shell;
using DependencyPropertyInitialiseExtensions = LORVIVIO.Editor.UI.Data.DependencyPropertyInitialiseExtensions;
using DependencyPropertyOverrideExtensions = LORVIVIO.Editor.UI.Data.DependencyPropertyOverrideExtensions;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a collection of individual <see cref="RsToolWindow"/> controls that share
    /// the same tabbed space.
    /// </summary>
    public class RsToolWindowGroupItemControl : RsViewGroupItemControl
    {
        /// <summary>
        /// Identifies the <see cref="VisualState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty;

        /// <summary>
        /// The name of the template part that is used to position embedded icons in the correct
        /// position.
        /// </summary>
        private const string IconPlacementPartName = "PART_IconPlacement";

        /// <summary>
        /// The backing field for the <see cref="VisualState"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsToolWindowGroupItemControl, VisualStates> _visualState;

        /// <summary>
        /// Initialises static members of the <see cref="RsToolWindowGroupItemControl"/> class.
        /// </summary>
        static RsToolWindowGroupItemControl()
        {
            // The state key is registered read-only, so only this class can change it; it starts
            // at Rest until one of the input overrides recomputes it.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _visualState,
                nameof(VisualState),
                VisualStates.Rest,
                PropertyOptions.ReadOnly);
            // The public identifier is taken from the backing field only after it has been
            // initialised; reading it earlier would give null.
            VisualStateProperty = _visualState.Property;
            // Points the default style key at this type so the theme style for this control is
            // picked up instead of the base class style.
            DependencyPropertyOverrideExtensions.OverrideDefaultValue<RsToolWindowGroupItemControl>(FrameworkElement.DefaultStyleKeyProperty);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsToolWindowGroupItemControl"/>
        /// class.
        /// </summary>
        internal RsToolWindowGroupItemControl()
        {
        }

        /// <summary>
        /// Gets a value that is used to represent the current state of this control within the
        /// visual tree.
        /// </summary>
        public VisualStates VisualState
        {
            get { return _visualState.GetValue(this); }
            private set { _visualState.SetValue(this, value); }
        }

        /// <summary>
        /// Called after the <see cref="System.Windows.Controls.Control.Template"/>contains been
        /// applied. This makes in possible to manipulate custom properties and template parts
        /// added as part of the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The part may be absent from a custom template, so the result is passed on as an
            // object and may be null.
            object placement = GetTemplateChild(IconPlacementPartName);
            RsIconElement.ResolvePlacementForEmbeddedIcon(this, placement);
        }

        /// <summary>
        /// Called before the <see cref="System.Windows.Controls.ContextMenu"/>
        /// that is associated with this element opens.
        /// </summary>
        /// <param name="e">
        /// Information about the event and event handler.
        /// </param>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            // A menu already handled upstream, or one set explicitly on this element, takes
            // precedence over the generated flyout.
            if (e.Handled || this.HasSetContextMenu(e))
            {
                return;
            }

            // Only requests that originate on this control itself get the generated menu; requests
            // bubbling up from children are left alone.
            if (e.Source == this)
            {
                ShowContextMenu();
                // Marking the event handled stops the standard context menu from opening as well
                // as the flyout.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when the value of the <see cref="RsViewGroupItemControl.IsActive"/> property
        /// changes.
        /// </summary>
        protected override void OnIsActiveChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Called when the <see cref="System.Windows.UIElement.IsEnabled"/> property value
        /// changes.
        /// </summary>
        protected override void OnIsEnabledChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Called when the value of the <see cref="System.Windows.UIElement.IsMouseOver"/>
        /// property changes.
        /// </summary>
        protected override void OnIsMouseOverChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Called when the value of the <see cref="RsViewGroupItemControl.IsSelected"/> property
        /// changes.
        /// </summary>
        protected override void OnIsSelectedChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Called when the value of the <see cref="RsViewGroupItemControl.View"/> property
        /// changes.
        /// </summary>
        /// <param name="oldValue">
        /// The value of the <see cref="RsViewGroupItemControl.View"/> property before the
        /// change.
        /// </param>
        /// <param name="newValue">
        /// The value of the <see cref="RsViewGroupItemControl.View"/> property after the
        /// change.
        /// </param>
        protected override void OnViewChanged(RsDockingView oldValue, RsDockingView newValue)
        {
            base.OnViewChanged(oldValue, newValue);

            // Only tool windows carry a hidden flag; other view types are ignored here.
            RsToolWindow window = newValue as RsToolWindow;
            if (window != null)
            {
                // The new window inherits the hidden state from this container's current
                // visibility, so a view assigned to a collapsed tab starts hidden. SetCurrentValue
                // keeps any binding on the property intact.
                window.SetCurrentValue(
                    RsToolWindow.IsHiddenProperty,
                    this.Visibility == Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Called when the value of the <see cref="System.Windows.UIElement.Visibility"/>
        /// property changes.
        /// </summary>
        /// <param name="newvalue">
        /// The new value of the <see cref="System.Windows.UIElement.Visibility"/> property.
        /// </param>
        protected override void OnVisibilityChanged(Visibility newvalue)
        {
            RsToolWindow window = this.View as RsToolWindow;
            if (window != null)
            {
                // Hidden also counts as visible here; only Collapsed marks the tool window as
                // hidden.
                bool isVisible = newvalue != Visibility.Collapsed;
                window.SetCurrentValue(RsToolWindow.IsHiddenProperty, !isVisible);
            }
        }

        /// <summary>
        /// Calculates the current visual state of this element based on the current input.
        /// </summary>
        /// <returns>
        /// One of the <see cref="VisualStates"/> values.
        /// </returns>
        private VisualStates CalculateVisualState()
        {
            // Disabled overrides every other input, so a disabled item never shows hover or
            // selection.
            if (!this.IsEnabled)
            {
                return VisualStates.Disabled;
            }

            VisualStateFlags flags = VisualStateFlags.Rest;
            // Mouse position is tested against the bounds directly rather than relying on
            // IsMouseOver alone.
            if (this.IsMouseInsideBounds())
            {
                flags |= VisualStateFlags.Hover;
            }

            // Active wins over selected, so the flags never combine Active with Selected. For
            // example, active plus hover gives 1 | 4 = 5, which is ActiveHover.
            if (this.IsActive)
            {
                flags |= VisualStateFlags.Active;
            }
            else if (this.IsSelected)
            {
                flags |= VisualStateFlags.Selected;
            }

            // The cast relies on the numeric values of VisualStates matching the flag combinations
            // exactly: Rest 0, Active 1, Selected 2, Hover 4, ActiveHover 5, SelectedHover 6.
            // Changing one enum without the other breaks this mapping.
            return (VisualStates)flags;
        }

        /// <summary>
        /// Shows the context menu for this control.
        /// </summary>
        private void ShowContextMenu()
        {
            RsMenuFlyout menu = new RsMenuFlyout();
            // A view that supplies its own non-empty context items replaces the default float,
            // dock and hide menu entirely.
            if (this.View?.ContextItems != null && this.View.ContextItems.Count > 0)
            {
                // The items are bound rather than copied, so later changes to the view's context
                // items reach the open menu.
                menu.ItemsSource = new Binding(nameof(this.View.ContextItems)) { Source = this.View };
            }
            else
            {
                menu.Items.Add(new RsFloatViewCommandMenuItem(this));
                menu.Items.Add(new RsDockViewCommandMenuItem(this));
                menu.Items.Add(new RsHideViewCommandMenuItem());
                menu.Items.Add(new RsMenuFlyoutSeparator());
                menu.Items.Add(
                    new RsMenuFlyoutCommandItem
                    {
                        Text = "Hide Tab",
                        Command = DockingCommands.HideTabCmd,
                        CommandParameter = this
                    });
            }

            // A new flyout is built on every request, so the menu always reflects the current
            // view.
            UIContext.ShowContextFlyout(this, menu);
        }

        /// <summary>
        /// Updates the <see cref="VisualState"/> property value to the value based one the
        /// current input.
        /// </summary>
        private void UpdateVisualState()
        {
            // Every input change funnels through here, so the state is always recomputed from all
            // inputs rather than patched incrementally.
            this.VisualState = CalculateVisualState();
        }

        #region VisualStateFlags Enum

        /// <summary>
        /// Defines the flags used to represent the different visual states the selector item can
        /// be under.
        /// </summary>
        [Flags]
        private enum VisualStateFlags
        {
            /// <summary>
            /// No flags have been set.
            /// </summary>
            Rest = 0,

            /// <summary>
            /// The selector item is currently active.
            /// </summary>
            Active = 1,

            /// <summary>
            /// The selector item is currently selected.
            /// </summary>
            Selected = 2,

            /// <summary>
            /// The user is currently hovering over the selector item.
            /// </summary>
            Hover = 4,

            /// <summary>
            /// The selector item is currently disabled.
            /// </summary>
            Disabled = 8,

            /// <summary>
            /// The selector item is selected and has the user is hovering over it.
            /// </summary>
            SelectedHover = Selected | Hover,

            /// <summary>
            /// The selector item is active and has the user is hovering over it.
            /// </summary>
            ActiveHover = Active | Hover
        }

        #endregion VisualStateFlags Enum

        #region VisualStates Enum

        /// <summary>
        /// Defines an enumeration of the different visual states the tool window group selector
        /// item can be under.
        /// </summary>
        public enum VisualStates
        {
            /// <summary>
            /// The selector item is currently resting.
            /// </summary>
            Rest = 0,

            /// <summary>
            /// The selector item is currently selected.
            /// </summary>
            Selected = 2,

            /// <summary>
            /// The selector item is currently active.
            /// </summary>
            Active = 1,

            /// <summary>
            /// The user is currently hovering over the selector item.
            /// </summary>
            Hover = 4,

            /// <summary>
            /// The selector item is selected and has the user is hovering over it.
            /// </summary>
            SelectedHover = 6,

            /// <summary>
            /// The selector item is active and has the user is hovering over it.
            /// </summary>
            ActiveHover = 5,

            /// <summary>
            /// The selector item is currently disabled.
            /// </summary>
            Disabled = 8
        }

        #endregion VisualStates Enum
    } // LORVIVIO.Editor.UI.Docking.Controls.RsToolWindowGroupItemControl {Class}
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
