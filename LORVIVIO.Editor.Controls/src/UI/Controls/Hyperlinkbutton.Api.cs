using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a mini epoc style button with hypertext-style attributes for navigating between views.
    /// </summary>
    public partial class RsHyperlinkButton : Control
    {
        #region Routed Events
        /// <summary>
        /// Identifies the <see cref="Click"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ClickEvent;
        #endregion // Routed Events

        #region Dependency Properties
        /// <summary>
        /// Identifies the <see cref="CommandParameter"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty;

        /// <summary>
        /// Identifies the <see cref="Command"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty;

        /// <summary>
        /// Identifies the <see cref="CommandTarget"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty;

        /// <summary>
        /// Identifies the <see cref="HideUnderline"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideUnderlineProperty;

        /// <summary>
        /// Identifies the <see cref="IsPressed"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty;

        /// <summary>
        /// Identifies the <see cref="Label"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelProperty;

        /// <summary>
        /// Identifies the <see cref="NavigateUri"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NavigateUriProperty;

        /// <summary>
        /// Identifies the <see cref="VisualState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty;
        #endregion // Dependency Properties

        #region Constructors
        /// <summary>
        /// Static constructor responsible for constructing all of the dependency properties that
        /// are a part of this element.
        /// </summary>
        static RsHyperlinkButton()
        {
            // Each public identifier is copied from its private typed wrapper right after that
            // wrapper is initialised, so the wrapper must be initialised first or the identifier
            // would read a null property.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _command, "Command", null, OnCommandChanged);
            CommandProperty = _command.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _commandParameter, "CommandParameter", null, OnCommandParameterChanged);

            CommandParameterProperty = _commandParameter.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _commandTarget, "CommandTarget", null, OnCommandTargetChanged);

            CommandTargetProperty = _commandTarget.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _hideUnderline, "HideUnderline");

            HideUnderlineProperty = _hideUnderline.Property;

            // IsPressed is registered read-only; it is changed only through SetIsPressed inside
            // this class, and every change refreshes VisualState.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _isPressed, "IsPressed", OnIsPressedChanged, PropertyOptions.ReadOnly);

            IsPressedProperty = _isPressed.Property;

            DependencyPropertyInitialiseExtensions.Initialise(ref _label, "Label");

            LabelProperty = _label.Property;

            DependencyPropertyInitialiseExtensions.Initialise(ref _navigateUri, "NavigateUri");

            NavigateUriProperty = _navigateUri.Property;

            // VisualState is read-only and starts at Rest; it is recomputed from IsEnabled,
            // IsPressed and IsMouseOver whenever one of them changes.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _visualState, "VisualState", VisualStates.Rest, PropertyOptions.ReadOnly);

            VisualStateProperty = _visualState.Property;

            // Click is a bubbling routed event, so containers further up the tree can handle
            // clicks from any hyperlink button they hold.
            RoutedEventExtensions.InitialiseBubbleEvent(ref _clickEvent, "Click");
            ClickEvent = _clickEvent.Event;

            // Access key presses that carry neither a scope nor a target are claimed by this
            // element, so its access key reaches OnAccessKey and clicks it.
            EventManager.RegisterClassHandler(
                typeof(RsHyperlinkButton),
                AccessKeyManager.AccessKeyPressedEvent,
                new AccessKeyPressedEventHandler(OnAccessKeyPressed));

            // AcceptsReturn defaults to true for this control, so by default the Return key clicks
            // it unless a style or local value sets it to false.
            KeyboardNavigation.AcceptsReturnProperty.OverrideMetadata<RsHyperlinkButton, bool>(
                true);

            // The button repaints as Disabled or back when IsEnabled changes, including changes
            // coerced by CanExecute.
            System.Windows.UIElement.IsEnabledProperty.OverrideMetadata<RsHyperlinkButton>(
                new PropertyChangedDelegate(OnIsEnabledChanged));

            // The default style key is tied to this type, so the control picks up its own template
            // from the theme.
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsHyperlinkButton>();
        }
        #endregion // Constructors

        #region Events
        /// <summary>
        /// Occurs when the button is clicked.
        /// </summary>
        public event UIEventHandler<RsHyperlinkButton, HyperlinkButtonClickEventArgs> Click
        {
            add
            {
                // Handlers are stored on the routed event wrapper for this instance, not in a CLR
                // delegate field.
                _clickEvent.Add(this, value);
            }
            remove
            {
                _clickEvent.Remove(this, value);
            }
        }
        #endregion // Events
    } // LORVIVIO.Editor.UI.Controls.HyperlinkButton {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
