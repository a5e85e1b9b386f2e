using System.Windows;
using System.Windows.Input;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents the button with the document group control that is to be used to represent a document.
    /// </summary>
    public class RsDocumentGroupItemControl : RsViewGroupItemControl
    {
        #region Dependency Properties

        /// <summary>
        /// The dependency property representation of the <see cref="VisualState"/> property.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty;
        private static readonly DependencyProperty<RsDocumentGroupItemControl, VisualStates> _visualState;

        #endregion Dependency Properties

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="RsDocumentGroupItemControl"/> class.
        /// </summary>
        static RsDocumentGroupItemControl()
        {
            // The state starts at Rest and is recomputed whenever enabled, hover, active, selected
            // or the view changes.
            _visualState.Initialise(nameof(VisualState), VisualStates.Rest, PropertyOptions.ReadOnly);
            VisualStateProperty = _visualState.Property;
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsDocumentGroupItemControl>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocumentGroupItemControl"/> class to be
        /// internal. This stops sub classing.
        /// </summary>
        internal RsDocumentGroupItemControl()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the state that represents how this control should determine its visuals.
        /// </summary>
        public VisualStates VisualState
        {
            get { return _visualState.GetValue(this); }
            private set { _visualState.SetValue(this, value); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Called when the value of the <see cref="IsActive"/> property changes.
        /// </summary>
        protected override void OnIsActiveChanged()
        {
            this.UpdateVisualState();
        }

        /// <summary>
        /// Called when the value of the <see cref="IsEnabled"/> property changes.
        /// </summary>
        protected override void OnIsEnabledChanged()
        {
            this.UpdateVisualState();
        }

        /// <summary>
        /// Called when the value of the <see cref="IsMouseOver"/> property changes.
        /// </summary>
        protected override void OnIsMouseOverChanged()
        {
            this.UpdateVisualState();
        }

        /// <summary>
        /// Called when the value of the <see cref="IsSelected"/> property changes.
        /// </summary>
        protected override void OnIsSelectedChanged()
        {
            this.UpdateVisualState();
        }

        /// <summary>
        /// Called whenever the value of the <see cref="RsViewGroupItemControl.View"/> property
        /// has changed.
        /// </summary>
        /// <param name="oldValue">
        /// The old value that has been replaced on the view property.
        /// </param>
        /// <param name="newValue">
        /// The new value this property now has.
        /// </param>
        protected override void OnViewChanged(RsDockingView oldValue, RsDockingView newValue)
        {
            base.OnViewChanged(oldValue, newValue);
            this.UpdateVisualState();
        }

        /// <summary>
        /// Calculates the state the control should be in giving the current values of the properties.
        /// </summary>
        /// <returns>
        /// The state that matches the current state of the properties.
        /// </returns>
        private VisualStates CalculateVisualState()
        {
            // Disabled takes priority and is never combined with the other flags.
            if (!this.IsEnabled)
            {
                return VisualStates.Disabled;
            }
            else
            {
                VisualStates state = VisualStates.Rest;
                // Uses the actual pointer bounds instead of IsMouseOver, so hover can be known
                // while the mouse is captured elsewhere.
                if (this.IsMouseInsideBounds())
                {
                    state |= VisualStates.Hover;
                }

                // Active and Selected are exclusive: an active tab never also reports Selected, so
                // the only pairs are ActiveHover and SelectedHover.
                if (this.IsActive)
                {
                    state |= VisualStates.Active;
                }
                else if (this.IsSelected)
                {
                    state |= VisualStates.Selected;
                }

                return state;
            }
        }

        /// <summary>
        /// Updates the value of the <see cref="VisualState"/> property using the current state
        /// of the underlying properties.
        /// </summary>
        private void UpdateVisualState()
        {
            this.VisualState = this.CalculateVisualState();
        }
        #endregion Methods

        #region Nested Types

        /// <summary>
        /// An enumeration that defines the visual states that the control can be in.
        /// </summary>
        public enum VisualStates
        {
            /// <summary>
            /// Rest state.
            /// </summary>
            Rest = 0,

            /// <summary>
            /// Within the active view.
            /// </summary>
            Active = 1,

            /// <summary>
            /// Selected state.
            /// </summary>
            Selected = 2,

            /// <summary>
            /// Mouse-over state.
            /// </summary>
            Hover = 4,

            /// <summary>
            /// Disabled state.
            /// </summary>
            Disabled = 8,

            /// <summary>
            /// Represents a selected that is also hovered over.
            /// </summary>
            SelectedHover = Selected | Hover,

            /// <summary>
            /// Represents a active that is also hovered over.
            /// </summary>
            ActiveHover = Active | Hover
        } // VisualStates
        #endregion Nested Types
    } // LORVIVIO.Editor.UI.Docking.Controls.RsDocumentGroupItemControl {Class}
}
