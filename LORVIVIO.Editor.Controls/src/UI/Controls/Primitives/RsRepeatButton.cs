using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// An extended <see cref="RepeatButton"/> that has additional visual properties.
    /// </summary>
    public class RsRepeatButton : RepeatButton
    {
        #region Fields
        /// <summary>
        /// Identifies the
        /// <see cref="CornerRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="IconSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="IconSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="SizeMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SizeModeProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="VisualState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty;

        /// <summary>
        /// Provides access to the <see cref="System.Windows.DependencyProperty"/> for the
        /// <see cref="CornerRadius"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsRepeatButton, CornerRadius> _cornerRadius;

        /// <summary>
        /// Provides access to the <see cref="System.Windows.DependencyProperty"/> for the
        /// <see cref="IconSize"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsRepeatButton, int> _iconSize;

        /// <summary>
        /// Provides access to the <see cref="System.Windows.DependencyProperty"/> for the
        /// <see cref="IconSource"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsRepeatButton, IconSource> _iconSource;

        /// <summary>
        /// Provides access to the <see cref="System.Windows.DependencyProperty"/> for the
        /// <see cref="SizeMode"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsRepeatButton, SizeMode> _sizeMode;

        /// <summary>
        /// Provides access to the <see cref="System.Windows.DependencyProperty"/> for the
        /// <see cref="VisualState"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsRepeatButton, VisualStates> _visualState;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsRepeatButton"/> class.
        /// </summary>
        static RsRepeatButton()
        {
            // Each wrapper is initialised before its public identifier is read from it, so the
            // public field is never assigned a property that has not yet been registered.
            _cornerRadius.Initialise(nameof(CornerRadius));
            CornerRadiusProperty = _cornerRadius.Property;

            _iconSize.Initialise(nameof(IconSize));
            IconSizeProperty = _iconSize.Property;

            _iconSource.Initialise(nameof(IconSource));
            IconSourceProperty = _iconSource.Property;

            // Normal is the starting size mode until a style or caller sets another.
            _sizeMode.Initialise(nameof(SizeMode), SizeMode.Normal);
            SizeModeProperty = _sizeMode.Property;

            // VisualState is registered read-only so only this class can set it, through the
            // private setter, from the state checks below.
            _visualState.Initialise(nameof(VisualState), VisualStates.Rest, PropertyOptions.ReadOnly);
            VisualStateProperty = _visualState.Property;

            // IsEnabled changes arrive through metadata for every instance, while hover and press
            // changes are hooked per instance only while the button is loaded.
            IsEnabledProperty.OverrideMetadata<RsRepeatButton>(new PropertyChangedDelegate(OnIsEnabledChanged));
            // Points the default style key at this type so the theme style for RsRepeatButton is
            // used instead of the RepeatButton style.
            DefaultStyleKeyProperty.OverrideDefaultValue<RsRepeatButton>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsRepeatButton"/> class.
        /// </summary>
        public RsRepeatButton()
        {
            // The handlers are attached in the constructor, but the property listeners themselves
            // are only added on Loaded and removed on Unloaded, so an unloaded button holds no
            // value-changed subscriptions.
            this.Unloaded += this.OnUnloaded;
            this.Loaded += this.OnLoaded;
        }
        #endregion Constructors

        #region Enums
        /// <summary>
        /// Defines the visual states that a <see cref="RsRepeatButton"/> can be in.
        /// </summary>
        public enum VisualStates
        {
            /// <summary>
            /// The control's default state.
            /// </summary>
            Rest = 0,

            /// <summary>
            /// The control has the cursor hovering over it.
            /// </summary>
            Hover = 1,

            /// <summary>
            /// The control is pressed.
            /// </summary>
            Pressed = 2,

            /// <summary>
            /// The control was disabled.
            /// </summary>
            Disabled = 3
        }
        #endregion Enums

        #region Properties
        /// <summary>
        /// Gets or sets the radius for the corners of the button.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return _cornerRadius.GetValue(this); }
            set { _cornerRadius.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the width and height of the icon that is displayed by this instance.
        /// </summary>
        public int IconSize
        {
            get { return _iconSize.GetValue(this); }
            set { _iconSize.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the source for the icon that this instance will display that has an
        /// embedded-style icon set.
        /// </summary>
        public IconSource IconSource
        {
            get { return _iconSource.GetValue(this); }
            set { _iconSource.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the size mode for the visual elements when displayed by this instance.
        /// </summary>
        public SizeMode SizeMode
        {
            get { return _sizeMode.GetValue(this); }
            set { _sizeMode.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the current visual state the button is in.
        /// </summary>
        public VisualStates VisualState
        {
            get { return _visualState.GetValue(this); }
            private set { _visualState.SetValue(this, value); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Called when the <see cref="IsEnabled"/> property gets changed.
        /// </summary>
        /// <param name="source">
        /// The source <see cref="DependencyObject"/> whose <see cref="IsEnabled"/>
        /// property changed.
        /// </param>
        private static void OnIsEnabledChanged(DependencyObject source)
        {
            ((RsRepeatButton)source).OnIsEnabledChanged();
        }

        /// <summary>
        /// Changes the visual state of this button.
        /// </summary>
        private void ChangeVisualState()
        {
            // Every input change recomputes the whole state from scratch, so the order of incoming
            // notifications does not matter.
            this.VisualState = this.GetVisualState();
        }

        /// <summary>
        /// Gets the current needed visual state to display in this button.
        /// </summary>
        /// <returns>
        /// The current needed visual state to display in this button.
        /// </returns>
        private VisualStates GetVisualState()
        {
            // The checks run in priority order: disabled beats pressed, pressed beats hover, and
            // Rest is returned only when none apply. For example, a disabled button under the
            // mouse reports Disabled.
            if (!this.IsEnabled)
            {
                return VisualStates.Disabled;
            }

            if (this.IsPressed)
            {
                return VisualStates.Pressed;
            }

            if (this.IsMouseOver)
            {
                return VisualStates.Hover;
            }

            return VisualStates.Rest;
        }

        /// <summary>
        /// Called when the <see cref="IsEnabled"/> property gets changed.
        /// </summary>
        private void OnIsEnabledChanged()
        {
            this.ChangeVisualState();
        }

        /// <summary>
        /// Called when the <see cref="IsMouseOver"/> property gets changed.
        /// </summary>
        private void OnIsMouseOverChanged()
        {
            this.ChangeVisualState();
        }

        /// <summary>
        /// Called when the <see cref="IsMouseOver"/> property gets changed.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void OnIsMouseOverChanged(object sender, EventArgs e)
        {
            this.OnIsMouseOverChanged();
        }

        /// <summary>
        /// Called when the <see cref="IsPressed"/> property gets changed.
        /// </summary>
        private void OnIsPressedChanged()
        {
            this.ChangeVisualState();
        }

        /// <summary>
        /// Called when the <see cref="IsPressed"/> property gets changed.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void OnIsPressedChanged(object sender, EventArgs e)
        {
            this.OnIsPressedChanged();
        }

        /// <summary>
        /// Called when this <see cref="FrameworkElement"/> is loaded.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Value-changed listeners on IsMouseOver and IsPressed keep the control alive through
            // the descriptor, which is why they are paired with removal in OnUnloaded.
            IsMouseOverProperty.AddValueChanged(this, this.OnIsMouseOverChanged);
            IsPressedProperty.AddValueChanged(this, this.OnIsPressedChanged);
        }

        /// <summary>
        /// Called when this <see cref="FrameworkElement"/> is unloaded again.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // The same handlers must be removed as were added; if Loaded fires again after
            // Unloaded, they are added again, so the subscriptions stay balanced.
            IsMouseOverProperty.RemoveValueChanged(this, this.OnIsMouseOverChanged);
            IsPressedProperty.RemoveValueChanged(this, this.OnIsPressedChanged);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsRepeatButton {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
