using System.Windows.Input;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a mini epoc style button with hypertext-style attributes for navigating between views.
    /// </summary>
    public partial class RsHyperlinkButton
    {
        #region Private Data Members
        /// <summary>
        /// Private field for the <see cref="Click"/> routed event.
        /// </summary>
        private static readonly RoutedEvent<RsHyperlinkButton, HyperlinkButtonClickEventArgs>
            _clickEvent;

        /// <summary>
        /// Private field for the <see cref="Command"/> dependency property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsHyperlinkButton, ICommand>
            _command;

        /// <summary>
        /// Private field for the <see cref="CommandParameter"/> dependency property.
        /// </summary>
        private static readonly
            LORVIVIO.Editor.UI.Data.DependencyProperty<RsHyperlinkButton, object> _commandParameter;

        /// <summary>
        /// Private field for the <see cref="CommandTarget"/> dependency property.
        /// </summary>
        private static readonly
            LORVIVIO.Editor.UI.Data.DependencyProperty
            <RsHyperlinkButton, System.Windows.IInputElement> _commandTarget;

        /// <summary>
        /// Private field for the <see cref="HideUnderline"/> dependency property.
        /// </summary>
        private static readonly
            LORVIVIO.Editor.UI.Data.DependencyProperty<RsHyperlinkButton, bool> _hideUnderline;

        /// <summary>
        /// Private field for the <see cref="IsPressed"/> dependency property.
        /// </summary>
        private static readonly
            LORVIVIO.Editor.UI.Data.DependencyProperty<RsHyperlinkButton, bool> _isPressed;

        /// <summary>
        /// Private field for the <see cref="Label"/> dependency property.
        /// </summary>
        private static readonly
            LORVIVIO.Editor.UI.Data.DependencyProperty<RsHyperlinkButton, string> _label;

        /// <summary>
        /// Private field for the <see cref="NavigateUri"/> dependency property.
        /// </summary>
        private static readonly
            LORVIVIO.Editor.UI.Data.DependencyProperty<RsHyperlinkButton, System.Uri> _navigateUri;

        /// <summary>
        /// Private field for the <see cref="VisualState"/> dependency property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsHyperlinkButton, VisualStates>
            _visualState;
        #endregion // Private Data Members

        #region Properties
        /// <summary>
        /// Gets or sets the command to invoke when this button is pressed.
        /// </summary>
        public System.Windows.Input.ICommand Command
        {
            // The change callback moves the CanExecuteChanged subscription from the old command to
            // the new one.
            get { return _command.GetValue(this); }
            set { _command.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the command parameter to pass to the <see cref="Command"/> property.
        /// </summary>
        public object CommandParameter
        {
            // A change re-evaluates whether the command can execute, which can enable or disable
            // the button.
            get { return _commandParameter.GetValue(this); }
            set { _commandParameter.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the element on which to raise the specified command.
        /// </summary>
        public System.Windows.IInputElement CommandTarget
        {
            // When this is null, commands are routed with this button as their target.
            get { return _commandTarget.GetValue(this); }
            set { _commandTarget.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the underline should be hidden.
        /// </summary>
        public bool HideUnderline
        {
            // Has no change callback. Only the control template can react to it.
            get { return _hideUnderline.GetValue(this); }
            set { _hideUnderline.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is in pressed state.
        /// </summary>
        public bool IsPressed
        {
            // Has no setter, because the property is read-only. Only SetIsPressed inside this
            // class changes it.
            get { return _isPressed.GetValue(this); }
        }

        /// <summary>
        /// Gets or sets the text to display in this button.
        /// </summary>
        public string Label
        {
            get { return _label.GetValue(this); }
            set { _label.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the uniform resource indicator (URI) navigation target.
        /// </summary>
        /// <remarks>
        /// This property is used to determine the target that the
        /// associated hyperlink navigates to when clicked.
        /// </remarks>
        public System.Uri NavigateUri
        {
            get { return _navigateUri.GetValue(this); }
            // Null means a click does no navigation. The Click event and the command still run.
            set { _navigateUri.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating which visual state this control is in.
        /// </summary>
        public VisualStates VisualState
        {
            get { return _visualState.GetValue(this); }
            // The setter is private. ChangeVisualState is the only caller.
            private set { _visualState.SetValue(this, value); }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.UI.Controls.HyperlinkButton {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
