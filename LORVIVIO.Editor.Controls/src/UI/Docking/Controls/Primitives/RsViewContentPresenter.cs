using System;
using LORVIVIO.Editor;
using LORVIVIO.Editor.UI.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents the control that implements the presenter for docking views.
    /// </summary>
    internal class RsViewContentPresenter : Border
    {
        private readonly Internal _internal;
        private RsDockingView _boundView;

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsViewContentPresenter"/> class.
        /// </summary>
        protected RsViewContentPresenter()
        {
            Focusable = false;
            Child = _internal = new Internal();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets up the presenter to bind to the specified view.
        /// </summary>
        /// <param name="view">
        /// The view that the presenter should bind to.
        /// </param>
        public void BindToView(RsDockingView view)
        {
            _boundView = view;
            _internal.BindToView(view);
        }

        /// <summary>
        /// Removes all binding currently setup to the bound view.
        /// </summary>
        public void RemoveBindingsToView()
        {
            _boundView = null;
            _internal.RemoveBindingToView();
        }

        /// <summary>
        /// Called when the focused state of the control changes to notify this instance.
        /// </summary>
        /// <param name="e">
        /// A <see cref="DependencyPropertyChangedEventArgs"/> instance that contains the event
        /// data.
        /// </param>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if ((bool)e.NewValue && _boundView != null)
            {
                // Raised only when focus comes into the presenter while a view is bound, so other
                // views are not reported.
                DockingEvents.RaiseViewContentFocusedEvent(this, _boundView);
            }
        }

        /// <summary>
        /// Called when the left mouse button gets pressed.
        /// </summary>
        /// <param name="e">
        /// A <see cref="MouseButtonEventArgs"/> instance that contains the event
        /// data.
        /// </param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // A click in the content that leaves it without focus moves focus inside it, so the
            // view becomes active.
            if (!_internal.IsKeyboardFocusWithin)
            {
                _internal.SetFocus();
            }
        }
        #endregion Methods

        /// <summary>
        /// The actual content presenter implementation used.
        /// </summary>
        private class Internal : ContentPresenter
        {
            #region Fields
            /// <summary>
            /// Held weakly so that a child that has been removed can still be collected while the
            /// presenter lives on.
            /// </summary>
            private System.WeakReference<UIElement> _focusedElement;
            #endregion // Fields

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="Internal"/> class.
            /// </summary>
            public Internal()
            {
                Focusable = true;
            }
            #endregion // Constructors

            #region Methods
            /// <summary>
            /// Sets up the presenter to bind to the specified view.
            /// </summary>
            /// <param name="view">
            /// The view that the presenter should bind to.
            /// </param>
            public void BindToView(RsDockingView view)
            {
                Binding contentBinding = new Binding("Content")
                {
                    Source = view,
                    Mode = BindingMode.OneWay
                };

                Binding templateBinding = new Binding("ContentTemplate")
                {
                    Source = view,
                    Mode = BindingMode.OneWay
                };

                SetBinding(ContentProperty, contentBinding);
                SetBinding(ContentTemplateProperty, templateBinding);
            }

            /// <summary>
            /// Removes the bindings from the presenter.
            /// </summary>
            public void RemoveBindingToView()
            {
                BindingOperations.ClearBinding(this, ContentProperty);
                BindingOperations.ClearBinding(this, ContentTemplateProperty);
            }

            public void SetFocus()
            {
                UIElement element = null;
                // The target may have been collected; in that case focus moves to the first child
                // instead.
                _focusedElement?.TryGetTarget(out element);

                if (element != null)
                {
                    element?.Focus();
                }
                else
                {
                    KeyboardInput.FocusFirstChild(this);
                }
            }

            /// <summary>
            /// Called when this presenter receives keyboard focus to move the focus to the one
            /// its must recently focused child.
            /// </summary>
            /// <param name="e">
            /// A <see cref="KeyboardFocusChangedEventArgs"/> instance containing the event
            /// data.
            /// </param>
            protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
            {
                base.OnGotKeyboardFocus(e);
                // When the presenter itself gets focus, the focus is passed on at once to the
                // child that had it before, or to the first child.
                if (e.NewFocus == this)
                {
                    SetFocus();
                    return;
                }

                // Any other element that gets focus here is remembered, so it can be focused again
                // later.
                if (e.NewFocus is UIElement element)
                {
                    _focusedElement = new System.WeakReference<UIElement>(element);
                }
            }
            #endregion Methods
        }
    }
}
