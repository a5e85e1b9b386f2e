using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// The base class of the controls that the user clicks: it tracks the pressed state through
    /// the mouse (with capture) and the space key, clicks on release over the control, on the
    /// enter key and on its access key, and tells the derived class when the enabled, mouse over
    /// and pressed states change.
    /// </summary>
    public abstract class RsClickableElement : Control
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="IsPressed"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty;

        /// <summary>
        /// The key for the read-only <see cref="IsPressed"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey _isPressedKey;

        /// <summary>
        /// A value indicating whether the space key is held down on this control.
        /// </summary>
        private bool _isSpaceKeyDown;

        /// <summary>
        /// The private field for the <see cref="CanExecute"/> property.
        /// </summary>
        private bool _canExecute = true;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsClickableElement"/> class.
        /// </summary>
        static RsClickableElement()
        {
            _isPressedKey = DependencyProperty.RegisterReadOnly(
                nameof(IsPressed),
                typeof(bool),
                typeof(RsClickableElement),
                new FrameworkPropertyMetadata(false, OnIsPressedChanged));
            IsPressedProperty = _isPressedKey.DependencyProperty;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsClickableElement"/> class.
        /// </summary>
        protected RsClickableElement()
        {
            this.IsEnabledChanged += (sender, e) => this.OnIsEnabledChanged();
            this.MouseEnter += (sender, e) => this.OnIsMouseOverChanged();
            this.MouseLeave += (sender, e) => this.OnIsMouseOverChanged();
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the command of the control can run; while it
        /// cannot, the control is disabled.
        /// </summary>
        protected bool CanExecute
        {
            get { return this._canExecute; }
            set
            {
                if (this._canExecute != value)
                {
                    this._canExecute = value;
                    this.CoerceValue(IsEnabledProperty);
                }
            }
        }

        /// <inheritdoc />
        protected override bool IsEnabledCore => base.IsEnabledCore && this._canExecute;

        /// <summary>
        /// Gets a value indicating whether the control is pressed.
        /// </summary>
        public bool IsPressed
        {
            get { return (bool)this.GetValue(IsPressedProperty); }
            private set { this.SetValue(_isPressedKey, value); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// When overridden in a derived class responds to a click.
        /// </summary>
        protected abstract void OnClick();

        /// <summary>
        /// Called when the enabled state of the control changes.
        /// </summary>
        protected virtual void OnIsEnabledChanged()
        {
        }

        /// <summary>
        /// Called when the mouse enters or leaves the control.
        /// </summary>
        protected virtual void OnIsMouseOverChanged()
        {
        }

        /// <summary>
        /// Called when the pressed state of the control changes.
        /// </summary>
        protected virtual void OnIsPressedChanged()
        {
        }

        /// <inheritdoc />
        protected override void OnAccessKey(AccessKeyEventArgs e)
        {
            this.OnClick();
        }

        /// <inheritdoc />
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }

            if (e.Key == Key.Space && !this._isSpaceKeyDown && !this.IsMouseCaptured)
            {
                this._isSpaceKeyDown = true;
                this.IsPressed = true;
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                e.Handled = true;
                this.OnClick();
            }
        }

        /// <inheritdoc />
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Handled || e.Key != Key.Space || !this._isSpaceKeyDown)
            {
                return;
            }

            this._isSpaceKeyDown = false;
            bool wasPressed = this.IsPressed;
            this.IsPressed = false;
            e.Handled = true;
            if (wasPressed)
            {
                this.OnClick();
            }
        }

        /// <inheritdoc />
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (this._isSpaceKeyDown)
            {
                this._isSpaceKeyDown = false;
                this.IsPressed = false;
            }
        }

        /// <inheritdoc />
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (!this._isSpaceKeyDown)
            {
                this.IsPressed = false;
            }
        }

        /// <inheritdoc />
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled)
            {
                return;
            }

            e.Handled = true;
            if (this.Focusable)
            {
                this.Focus();
            }

            if (this.CaptureMouse())
            {
                this.IsPressed = true;
            }
        }

        /// <inheritdoc />
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!this.IsMouseCaptured)
            {
                return;
            }

            // The click happens only when the button is released over the control.
            bool click = this.IsPressed && this.IsOver(e);
            e.Handled = true;
            this.ReleaseMouseCapture();
            this.IsPressed = false;
            if (click)
            {
                this.OnClick();
            }
        }

        /// <inheritdoc />
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed && !this._isSpaceKeyDown)
            {
                this.IsPressed = this.IsOver(e);
            }
        }

        private static void OnIsPressedChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((RsClickableElement)source).OnIsPressedChanged();
        }

        private bool IsOver(MouseEventArgs e)
        {
            Point position = e.GetPosition(this);
            return position.X >= 0 && position.Y >= 0 && position.X <= this.ActualWidth && position.Y <= this.ActualHeight;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsClickableElement {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
