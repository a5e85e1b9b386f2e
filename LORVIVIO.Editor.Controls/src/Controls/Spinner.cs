using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.Controls.Resources;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a control that allows the user to select from ranges of values by clicking
    /// a spinner control, or manually typing in a value.
    /// </summary>
    /// <typeparam name="TValue">
    /// The data type that this spinner object will allow the user to enter.
    /// </typeparam>
    /// <typeparam name="TRange">
    /// The data type that this spinner object will use for the range values.
    /// </typeparam>
    public abstract class RsSpinnerBase<TValue, TRange> : Control
        where TRange : IFormattable, IComparable<TRange>, IEquatable<TRange>
    {
        #region Fields
        /// <summary>
        /// Identifies the
        /// <see cref="CycleValueOnRangeBreach"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty CycleValueOnRangeBreachProperty =
             DependencyProperty.Register(
                "CycleValueOnRangeBreach",
                typeof(bool),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="DecrementCommand"/> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey _decrementCommandPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "DecrementCommand",
                typeof(System.Windows.Input.ICommand),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="DecrementCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DecrementCommandProperty =
            _decrementCommandPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="IncrementCommand"/> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey _incrementCommandPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "IncrementCommand",
                typeof(System.Windows.Input.ICommand),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="IncrementCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IncrementCommandProperty =
           _incrementCommandPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="IsReadOnly"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(
                "IsReadOnly",
                typeof(bool),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsEditable"/> dependency property.
        /// </summary>
        public static DependencyProperty IsEditableProperty =
            DependencyProperty.Register(
                "IsEditable",
                typeof(bool),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="Maximum"/> dependency property.
        /// </summary>
        public static DependencyProperty MaximumProperty =
            DependencyProperty.Register(
                "Maximum",
                typeof(TRange),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(default(TRange), OnRangeChanged));

        /// <summary>
        /// Identifies the <see cref="Minimum"/> dependency property.
        /// </summary>
        public static DependencyProperty MinimumProperty =
            DependencyProperty.Register(
                "Minimum",
                typeof(TRange),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(default(TRange), OnRangeChanged));

        /// <summary>
        /// Identifies the <see cref="EnforceRange"/> dependency property.
        /// </summary>
        public static DependencyProperty EnforceRangeProperty =
            DependencyProperty.Register(
                "EnforceRange",
                typeof(bool),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="SelectAllOnGotFocus"/> dependency property.
        /// </summary>
        public static DependencyProperty SelectAllOnGotFocusProperty =
            DependencyProperty.Register(
                "SelectAllOnGotFocus",
                typeof(bool),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="Step"/> dependency property.
        /// </summary>
        public static DependencyProperty StepProperty =
            DependencyProperty.Register(
                "Step",
                typeof(TRange),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(default(TRange)));

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey _textPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Text",
                typeof(string),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(default(TRange).ToString()));

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = _textPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="TextAlignment"/> dependency property.
        /// </summary>
        public static DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register(
                "TextAlignment",
                typeof(TextAlignment),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(TextAlignment.Left));

        /// <summary>
        /// Identifies the <see cref="TextFormat"/> dependency property.
        /// </summary>
        public static DependencyProperty TextFormatProperty =
            DependencyProperty.Register(
                "TextFormat",
                typeof(string),
                typeof(RsSpinnerBase<TValue, TRange>));

        /// <summary>
        /// True when the text box holds typed text that has not yet been committed to Value. This
        /// only happens when the update mode is not RealTime.
        /// </summary>
        protected bool _delayedTextChanges;
        /// <summary>
        /// While true, TextChanged events from the text box are ignored. It is raised around
        /// programmatic writes to the text box so that reformatting a new Value is not parsed back
        /// as user input.
        /// </summary>
        private bool _dontResponsedToTextChange;
        /// <summary>
        /// While true, OnValueChanged does nothing. It is raised while typed text is committed, so
        /// the user's text and caret are left alone and the event is raised once, by hand.
        /// </summary>
        protected bool _dontResponsedToValueChange;
        protected TextBox _textBox;
        private UpdateValueFromTextChangeMode _updateValueFromTextMode;
        /// <summary>
        /// Tells ValueChanged subscribers what caused the change. It is set just before Value is
        /// assigned and reset to External after the event is raised.
        /// </summary>
        protected SpinnerValueChangedReason _valueChangeReason;

        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(TValue),
                typeof(RsSpinnerBase<TValue, TRange>),
                new FrameworkPropertyMetadata(
                    default(TValue),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnValueChanged,
                    CoerceValue));

        /// <summary>
        /// Identifies the <see cref="IsValueUnset"/> dependency property.
        /// </summary>
        public static DependencyProperty IsValueUnsetProperty =
            DependencyProperty.Register(
                "IsValueUnset",
                typeof(bool),
                typeof(RsSpinnerBase<TValue, TRange>),
                new PropertyMetadata(false, (d, e) => ((RsSpinnerBase<TValue, TRange>)d).OnIsValueUnsetChanged()));

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the value has changed.
        /// </summary>
        public event EventHandler<SpinnerValueChangedEventArgs<TValue>> ValueChanged;
        #endregion
        #region Constants

        /// <summary>
        /// Shown in place of a number while IsValueUnset is true.
        /// </summary>
        protected const string UnsetValueText = "-";
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the
        /// <see cref="RsSpinnerBase{TValue,TRange}"/> class.
        /// </summary>
        static RsSpinnerBase()
        {
            // Without this default style key, a derived spinner that sets no key of its own is
            // looked up under this base type's theme style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsSpinnerBase<TValue, TRange>),
                new FrameworkPropertyMetadata(typeof(RsSpinnerBase<TValue, TRange>)));
            // The control itself is not a tab stop, so tabbing lands on the templated text box
            // rather than on the outer control.
            Control.IsTabStopProperty.OverrideMetadata(
                typeof(RsSpinnerBase<TValue, TRange>),
                new FrameworkPropertyMetadata(false));
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="RsSpinnerBase{TValue,TRange}"/> class.
        /// </summary>
        public RsSpinnerBase()
        {
            // By default every keystroke in the text box is parsed and pushed into Value at once.
            this._updateValueFromTextMode = UpdateValueFromTextChangeMode.RealTime;
            this.SetValue(
                _incrementCommandPropertyKey,
                new RelayCommand(this.Increment, this.CanIncrement));
            this.SetValue(
                _decrementCommandPropertyKey,
                new RelayCommand(this.Decrement, this.CanDecrement));
        }
        #endregion

        #region Properties


        /// <summary>
        /// Gets or sets a value indicating whether the values on the spinner will cycle around
        /// once the maximum and minimum value has been reached.
        /// </summary>
        public bool CycleValueOnRangeBreach
        {
            get { return (bool)this.GetValue(CycleValueOnRangeBreachProperty); }
            set { this.SetValue(CycleValueOnRangeBreachProperty, value); }
        }

        /// <summary>
        /// Gets the command that will be used to decrement the value.
        /// </summary>
        public System.Windows.Input.ICommand DecrementCommand
        {
            get { return (System.Windows.Input.ICommand)this.GetValue(DecrementCommandProperty); }
            private set { this.SetValue(_decrementCommandPropertyKey, value); }
        }

        /// <summary>
        /// Gets the command that will be used to increment the value.
        /// </summary>
        public System.Windows.Input.ICommand IncrementCommand
        {
            get { return (System.Windows.Input.ICommand)this.GetValue(IncrementCommandProperty); }
            private set { this.SetValue(_incrementCommandPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user can edit the text inside the spinner
        /// control.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)this.GetValue(IsEditableProperty); }
            set { this.SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether editing is turned off or not.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)this.GetValue(IsReadOnlyProperty); }
            set { this.SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum value that this spinner object can be set.
        /// </summary>
        public TRange Maximum
        {
            get { return (TRange)this.GetValue(MaximumProperty); }
            set { this.SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum value that this spinner object can be set.
        /// </summary>
        public TRange Minimum
        {
            get { return (TRange)this.GetValue(MinimumProperty); }
            set { this.SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current value is moved back into range
        /// when the minimum or maximum changes.
        /// </summary>
        public bool EnforceRange
        {
            get { return (bool)this.GetValue(EnforceRangeProperty); }
            set { this.SetValue(EnforceRangeProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the text box should select all when it gets
        /// keyboard focus.
        /// </summary>
        public bool SelectAllOnGotFocus
        {
            get { return (bool)this.GetValue(SelectAllOnGotFocusProperty); }

            set { this.SetValue(SelectAllOnGotFocusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the number to add or subtract from the <see cref="Value"/> property when
        /// the up or down spinner buttons are clicked.
        /// </summary>
        public TRange Step
        {
            get { return (TRange)this.GetValue(StepProperty); }
            set { this.SetValue(StepProperty, value); }
        }

        /// <summary>
        /// Gets the text to use when displaying the value.
        /// </summary>
        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            protected set { this.SetValue(_textPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the alignment of the text in the text box.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)this.GetValue(TextAlignmentProperty); }
            set { this.SetValue(TextAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating how the value in the text box (<see cref="Text"/>) is
        /// formatted.
        /// </summary>
        public string TextFormat
        {
            get { return (string)this.GetValue(TextFormatProperty); }
            set { this.SetValue(TextFormatProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether when the persistent text is entered into the
        /// spinner control determines whether to update the value.
        /// </summary>
        public UpdateValueFromTextChangeMode UpdateValueFromTextMode
        {
            get { return this._updateValueFromTextMode; }
            set { this._updateValueFromTextMode = value; }
        }

        /// <summary>
        /// Gets or sets the type of value this property is encapsulating.
        /// </summary>
        public TValue Value
        {
            get { return (TValue)this.GetValue(ValueProperty); }
            set
            {
                this.SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the bound property has an unset value.
        /// When <c>true</c>, the text shows <see cref="UnsetValueText"/>.
        /// </summary>
        /// <remarks>
        /// Backs onto a dependency property to allow it to be bound.
        /// </remarks>
        public bool IsValueUnset
        {
            get
            {
                return (bool)this.GetValue(IsValueUnsetProperty);
            }

            set
            {
                this.SetValue(IsValueUnsetProperty, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the value should be updated when the enter key is
        /// pressed.
        /// </summary>
        private bool UpdateValueOnEnter
        {
            get
            {
                // With nothing pending there is nothing to commit, whatever the mode says.
                if (!this._delayedTextChanges)
                {
                    return false;
                }

                if (this.UpdateValueFromTextMode.HasFlag(UpdateValueFromTextChangeMode.OnEnterPressed))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the value should be updated when the control loses its
        /// focus.
        /// </summary>
        private bool UpdateValueOnLostFocus
        {
            get
            {
                if (!this._delayedTextChanges)
                {
                    return false;
                }

                // OnEnterPressed also commits on focus loss, so text typed but never confirmed
                // with Enter still reaches Value when the user leaves.
                if (this.UpdateValueFromTextMode.HasFlag(UpdateValueFromTextChangeMode.OnLostFocus))
                {
                    return true;
                }

                if (this.UpdateValueFromTextMode.HasFlag(UpdateValueFromTextChangeMode.OnEnterPressed))
                {
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region Override
        /// <summary>
        /// Is called when this control has been templated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this._textBox != null)
            {
                // Unhook the previous text box so that a re-applied template does not leave the
                // old part still feeding text changes into this control.
                this._textBox.TextChanged -= this.OnTextChanged;
            }

            this._textBox = this.GetTemplateChild("PART_EditableTextBox") as TextBox;
            if (this._textBox != null)
            {
                // Seed the new text box before hooking TextChanged, so this initial text is not
                // parsed back into Value.
                this._textBox.Text = IsValueUnset ? UnsetValueText : this.ConvertValueToString(this.Value);
                this._textBox.TextChanged += this.OnTextChanged;
            }
        }

        /// <summary>
        /// Is called before the <see cref="Control.PreviewGotKeyboardFocus"/> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="KeyboardFocusChangedEventArgs"/> instance containing the event data.
        /// </param>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Focus that arrives on the outer control is handed on to the text box. It is posted
            // through the dispatcher rather than done inline, because moving focus inside a
            // focus-change notification would re-enter the focus machinery.
            if (this._textBox != null && e.NewFocus == this)
            {
                e.Handled = true;
                this.Dispatcher.BeginInvoke(
                    new Action(() => e.KeyboardDevice.Focus(this._textBox)),
                    DispatcherPriority.Send,
                    new object[] { });
            }
        }

        /// <summary>
        /// Is called before the <see cref="Control.GotKeyboardFocus"/> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="KeyboardFocusChangedEventArgs"/> instance containing the event data.
        /// </param>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            e.VerifyNotNull(nameof(e));

            if (this._textBox != null)
            {
                // When the value is unset, the "-" placeholder is selected so the first keystroke
                // replaces it.
                if (SelectAllOnGotFocus || IsValueUnset)
                {
                    this._textBox.SelectAll();
                }
            }
        }

        /// <summary>
        /// Is called when the <see cref="Mouse.MouseWheelEvent"/> attached event reaches an
        /// element in its route that is derived from this class. Implement this method to add
        /// class handling for this event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="MouseWheelEventArgs"/> instance containing the event data.
        /// </param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            if (IsReadOnly)
            {
                return;
            }

            // Wheel input is only taken while focus is inside the control, so scrolling over an
            // unfocused spinner on a page still scrolls the page.
            if (e.Handled || e.Delta == 0 || IsKeyboardFocusWithin == false)
            {
                return;
            }

            int delta = e.Delta;
            int divisor = Mouse.MouseWheelDeltaForOneLine;

            if (divisor == 0)
            {
                return;
            }

            // The delta is counted in whole notches. For example, 240 / 120 gives 2 increments and
            // -120 / 120 gives 1 decrement. A partial delta such as 60 gives 0, so nothing
            // changes, but the event is still marked handled.
            int clickCount = delta / divisor;

            if (clickCount > 0)
            {
                for (int i = 0; i < clickCount; ++i)
                {
                    // CanExecute is checked before every step, so repeated steps stop at the range
                    // ends unless cycling is on.
                    if (this.IncrementCommand.CanExecute(this.Value))
                    {
                        this.IncrementCommand.Execute(this.Value);
                    }
                }
            }
            else if (clickCount < 0)
            {
                for (int i = 0; i > clickCount; --i)
                {
                    if (this.DecrementCommand.CanExecute(this.Value))
                    {
                        this.DecrementCommand.Execute(this.Value);
                    }
                }
            }

            // Asks WPF to re-query command states, so the up/down buttons enable and disable
            // correctly at the new value.
            CommandManager.InvalidateRequerySuggested();
            e.Handled = true;
        }

        /// <summary>
        /// Is called before the <see cref="Control.PreviewKeyDown"/> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="KeyEventArgs"/> instance containing the event data.
        /// </param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Up and Down are marked handled so the text box does not also move its caret. They
            // are handled in the preview pass so they win over the text box.
            if (e.Key == Key.Up && !this.IsReadOnly)
            {
                if (this.IncrementCommand.CanExecute(this.Value))
                {
                    this.IncrementCommand.Execute(this.Value);
                }

                e.Handled = true;
            }
            else if (e.Key == Key.Down && !this.IsReadOnly)
            {
                if (this.DecrementCommand.CanExecute(this.Value))
                {
                    this.DecrementCommand.Execute(this.Value);
                }

                e.Handled = true;
            }
            else if (e.Key == Key.Return && !this.IsReadOnly && this.UpdateValueOnEnter)
            {
                // Enter commits pending text but is not marked handled, so it keeps routing to the
                // text box and its ancestors.
                this.UpdateValueOnTextChange();
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Is called before the <see cref="Control.KeyDown"/> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="KeyEventArgs"/> instance containing the event data.
        /// </param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Key.Subtract is the numeric keypad minus, which a text box may not insert as "-". It
            // is typed into the text box by hand here.
            if (e.Key == Key.Subtract)
            {
                e.Handled = this.OnSubtractKeyDown();
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Inserts a minus sign at the caret of the focused text box, replacing the current
        /// selection if there is one.
        /// </summary>
        /// <returns>True if the key press has been handled; otherwise, false.</returns>
        private bool OnSubtractKeyDown()
        {
            if (this._textBox == null || !this._textBox.IsKeyboardFocused)
            {
                return false;
            }

            // The caret index is taken as the start of the selection. The minus replaces the
            // selection, and the caret ends up just after the minus. For example, with text "5"
            // and the caret at 0, the text becomes "-5" and the caret moves to 1.
            int caretIndex = this._textBox.CaretIndex;
            if (this._textBox.SelectionLength > 0)
            {
                string text = this._textBox.Text;
                text = text.Remove(caretIndex, this._textBox.SelectionLength);
                text = text.Insert(caretIndex, "-");
                this._textBox.Text = text;
            }
            else if (this._textBox.Text == null)
            {
                this._textBox.Text = "-";
            }
            else
            {
                this._textBox.Text = this._textBox.Text.Insert(caretIndex, "-");
            }

            this._textBox.CaretIndex = caretIndex + 1;
            return true;
        }

        /// <summary>
        /// Is called before the <see cref="Control.PreviewLostKeyboardFocus"/> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="KeyboardFocusChangedEventArgs"/> instance containing the event data.
        /// </param>
        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewLostKeyboardFocus(e);

            // Pending text is committed first. Then the text is reset to the formatted Value, so
            // text that could not be parsed or was out of range is discarded, and its message is
            // hidden.
            if (UpdateValueOnLostFocus)
            {
                this.UpdateValueOnTextChange();
            }

            if (this._textBox != null)
            {
                this._dontResponsedToTextChange = true;
                this._textBox.Text = IsValueUnset ? UnsetValueText : this.ConvertValueToString(Value);
                this._dontResponsedToTextChange = false;
            }

            ManualValidation.HideManualValidationAdorner(this);
        }

        #endregion

        #region Override Defaults

        /// <summary>
        /// Overrides the default maximum and minimum property metadata with the information specified.
        /// </summary>
        /// <param name="type"> Type describing the range to override. </param>
        /// <param name="minimum"> The default value for the <seealso cref="MinimumProperty"/>. </param>
        /// <param name="maximum"> The default value for the <seealso cref="MaximumProperty"/>. </param>
        /// <param name="step"> The default value for the <seealso cref="StepProperty"/>. </param>
        protected static void OverrideDefaultMetadata(Type type, TRange minimum, TRange maximum, TRange step)
        {
            // Lets a derived spinner give its own range and step defaults for its type. WPF only
            // accepts this before the property is used on that type, so it belongs in the derived
            // type's static constructor.
            MaximumProperty.OverrideMetadata(type, new PropertyMetadata(maximum));
            MinimumProperty.OverrideMetadata(type, new PropertyMetadata(minimum));
            StepProperty.OverrideMetadata(type, new PropertyMetadata(step));
        }

        #endregion

        #region Static Event Handlers

        /// <summary>
        /// Is called when the value of a bound dependency property changes. This will coerce the
        /// value to be between the <see cref="MinimumProperty"/> and the
        /// <see cref="MaximumProperty"/>.
        /// </summary>
        /// <param name="s">The object that the value has coerced on.</param>
        /// <param name="value">The new value.</param>
        /// <returns>The coerced value based on the internal logic.</returns>
        private static object CoerceValue(DependencyObject s, object value)
        {
            // This is the WPF coerce callback. Every assignment to Value, including bound and
            // SetCurrentValue writes, passes through GetCoercedValue, so the stored value always
            // lies within Minimum..Maximum, or wraps to the opposite end when cycling.
            RsSpinnerBase<TValue, TRange> ctrl = s as RsSpinnerBase<TValue, TRange>;
            if (ctrl == null)
            {
                return value;
            }

            return ctrl.GetCoercedValue((TValue)value);
        }

        /// <summary>
        /// Is called when the range of the spinner changes to invoke a revalidation of the
        /// current value.
        /// </summary>
        /// <param name="s">The object that the value has coerced on.</param>
        /// <param name="e">Contains the data necessary for this event.</param>
        private static void OnRangeChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            RsSpinnerBase<TValue, TRange> ctrl = s as RsSpinnerBase<TValue, TRange>;
            // Range changes made before the template is applied do not move Value here.
            if (ctrl == null || ctrl._textBox == null)
            {
                return;
            }

            if (!ctrl.EnforceRange)
            {
                return;
            }

            // Minimum is checked before Maximum. If Minimum is greater than Maximum, the value
            // ends at Maximum.
            if (ctrl.IsLessThan(ctrl.Value, ctrl.Minimum))
            {
                ctrl.Value = ctrl.ConvertRangeToValue(ctrl.Minimum);
            }

            if (ctrl.IsGreaterThan(ctrl.Value, ctrl.Maximum))
            {
                ctrl.Value = ctrl.ConvertRangeToValue(ctrl.Maximum);
            }
        }

        /// <summary>
        /// Is called after the value has changed.
        /// </summary>
        /// <param name="s">The object that the value has coerced on.</param>
        /// <param name="e">Contains the data necessary for this event.</param>
        private static void OnValueChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            RsSpinnerBase<TValue, TRange> ctrl = s as RsSpinnerBase<TValue, TRange>;
            // Before a template is applied there is no text box, so the text is not synced and
            // ValueChanged is not raised for such changes.
            if (ctrl == null || ctrl._textBox == null)
            {
                return;
            }

            ctrl.OnValueChanged(e);
        }
        #endregion

        #region Spinner
        protected int _componentIndex;

        /// <summary>
        /// Is called after the <see cref="IsValueUnsetProperty"/> has changed.
        /// </summary>
        protected virtual void OnIsValueUnsetChanged()
        {
            // Only the transition to unset updates Text. Clearing the flag leaves Text to be set
            // by the next value or text update.
            if (IsValueUnset)
            {
                this.Text = UnsetValueText;
            }
        }

        protected virtual bool CanDecrement(object value)
        {
            if (IsReadOnly)
            {
                return false;
            }

            // Returns true when the value is above the minimum, when cycling is on, or when an
            // unset value with a null parameter can still be spun to a starting value.
            return this.IsGreaterThan(Value, Minimum) || CycleValueOnRangeBreach || (value == null && IsValueUnset);
        }

        protected virtual bool CanIncrement(object value)
        {
            if (IsReadOnly)
            {
                return false;
            }

            // The mirror of CanDecrement: returns true when the value is below the maximum, when
            // cycling is on, or when an unset null value can be spun.
            return this.IsLessThan(Value, Maximum) || CycleValueOnRangeBreach || (value == null && IsValueUnset);
        }

        /// <summary>
        /// Decrements the <see cref="Value"/> property by the specified <see cref="Step"/> property
        /// value.
        /// </summary>
        protected virtual void Decrement(object value)
        {
            try
            {
                // The command is executed with Value as its parameter, so null here means the
                // current value is null. That case starts from the type's smallest value, coerced
                // into range.
                if (value != null)
                {
                    TValue decrementedValue = this.GetDecrementedValue(Value, Step);

                    // The reason is set before assigning Value, because the assignment raises
                    // ValueChanged synchronously through OnValueChanged.
                    this._valueChangeReason = SpinnerValueChangedReason.Button;
                    // Cleared before the assignment, so the new value's text replaces the "-"
                    // placeholder.
                    IsValueUnset = false;
                    this.Value = this.GetCoercedValue(decrementedValue);
                }
                else
                {
                    this.Value = this.GetCoercedValue(this.GetTypeMinValue());
                }
            }
            catch (OverflowException)
            {
                // If stepping overflows the type, the value wraps to Maximum when cycling;
                // otherwise it settles at the lowest in-range value.
                if (this.CycleValueOnRangeBreach)
                {
                    Value = this.ConvertRangeToValue(Maximum);
                }
                else
                {
                    Value = this.GetCoercedValue(GetTypeMinValue());
                }
            }
        }

        /// <summary>
        /// Gets the given value coerced to be between the maximum and minimum of this control.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The coerced value based on the internal logic.</returns>
        private TValue GetCoercedValue(TValue value)
        {
            // Out-of-range values go to the opposite end when cycling; they are not carried around
            // by the excess. For example, with range 0..10 and cycling on, 11 becomes 0 and -1
            // becomes 10. Likewise, a step of 3 from 9 gives 12, which also becomes 0 rather than
            // 1.
            if (this.IsGreaterThan(value, Maximum))
            {
                if (CycleValueOnRangeBreach)
                {
                    return this.ConvertRangeToValue(Minimum);
                }
                else
                {
                    return this.ConvertRangeToValue(Maximum);
                }
            }

            if (this.IsLessThan(value, Minimum))
            {
                if (CycleValueOnRangeBreach)
                {
                    return this.ConvertRangeToValue(Maximum);
                }
                else
                {
                    return this.ConvertRangeToValue(Minimum);
                }
            }

            return value;
        }

        /// <summary>
        /// Invokes the the <see cref="ValueChanged"/> event.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected void FireValueChangedEvent(TValue oldValue, TValue newValue)
        {
            if (this.ValueChanged == null)
            {
                return;
            }

            // The reason is read here and then reset, so a change made next without setting a
            // reason is reported as External.
            this.ValueChanged(
                this,
                new SpinnerValueChangedEventArgs<TValue>(
                oldValue,
                newValue,
                this._valueChangeReason));
            this._valueChangeReason = SpinnerValueChangedReason.External;
        }

        /// <summary>
        /// Increments the <see cref="Value"/> property by the specified <see cref="Step"/> property
        /// value.
        /// </summary>
        protected virtual void Increment(object value)
        {
            try
            {
                if (value != null)
                {
                    TValue incrementedValue = this.GetIncrementedValue(Value, Step);

                    this._valueChangeReason = SpinnerValueChangedReason.Button;
                    IsValueUnset = false;
                    this.Value = this.GetCoercedValue(incrementedValue);
                }
                else
                {
                    // The null case mirrors Decrement: it starts from the type's largest value,
                    // coerced into range.
                    this.Value = this.GetCoercedValue(this.GetTypeMaxValue());
                }
            }
            catch (OverflowException)
            {
                // If stepping overflows the type, the value wraps to Minimum when cycling;
                // otherwise it settles at the highest in-range value.
                if (CycleValueOnRangeBreach)
                {
                    Value = ConvertRangeToValue(Minimum);
                }
                else
                {
                    Value = GetCoercedValue(GetTypeMaxValue());
                }
            }
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // Right-clicking an up/down button resets the value to the type default, raised to
            // Minimum if the default lies below it. SetCurrentValue keeps any binding on Value in
            // place, and the coerce callback still applies Maximum.
            if (e.Source is RepeatButton)
            {
                TValue minVal = default(TValue);
                if (IsLessThan(minVal, Minimum))
                {
                    minVal = ConvertRangeToValue(Minimum);
                }

                SetCurrentValue(ValueProperty, minVal);
                e.Handled = true;
            }
            else
            {
                base.OnMouseRightButtonUp(e);
            }
        }

        /// <summary>
        /// Is called when the value within the text box has changed.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">Contains the data for this event.</param>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores text that this control wrote itself.
            if (this._dontResponsedToTextChange)
            {
                return;
            }

            this._valueChangeReason = SpinnerValueChangedReason.Text;
            // Outside RealTime mode, typing only marks text as pending. Enter or focus loss
            // commits it later, depending on the mode flags.
            if (!this.UpdateValueFromTextMode.HasFlag(UpdateValueFromTextChangeMode.RealTime))
            {
                this._delayedTextChanges = true;
                return;
            }

            this.UpdateValueOnTextChange();
        }

        /// <summary>
        /// Is called after the <see cref="ValueProperty"/> has changed.
        /// </summary>
        /// <param name="e">Contains the data for this event.</param>
        protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this._dontResponsedToValueChange)
            {
                return;
            }

            if (this._textBox != null)
            {
                // Rewrite the text without re-parsing it. The caret position is kept, clamped to
                // the new length; for example, a caret at 5 over new text "12" moves to 2.
                this._dontResponsedToTextChange = true;
                int index = this._textBox.CaretIndex;
                this._textBox.Text = this.ConvertValueToString((TValue)e.NewValue);
                this._textBox.CaretIndex = Math.Min(index, this._textBox.Text.Length);
                this._dontResponsedToTextChange = false;
            }

            // A valid new value replaces the text, so any earlier validation message no longer
            // applies.
            ManualValidation.HideManualValidationAdorner(this);
            FireValueChangedEvent((TValue)e.OldValue, (TValue)e.NewValue);
        }

        protected virtual void UpdateValueOnTextChange()
        {
            this._delayedTextChanges = false;
            // Empty text leaves Value unchanged and shows the conversion message.
            if (string.IsNullOrEmpty(this._textBox.Text))
            {
                this.OnError();
                return;
            }

            try
            {
                TValue newValue = this.ConvertStringToValue(this._textBox.Text);
                TValue oldValue = this.Value;

                // Typed values outside the range are never clamped or cycled, unlike button steps.
                // Value stays as it was, and a message shows the range and the current value.
                if (this.IsGreaterThan(newValue, Maximum) || this.IsLessThan(newValue, Minimum))
                {
                    string errorMessageText = StringTable.SpinnerRangeErrMsg.FormatInvariant(
                        Minimum.ToString(TextFormat, CultureInfo.InvariantCulture),
                        Maximum.ToString(TextFormat, CultureInfo.InvariantCulture),
                        Value.ToString());
                    ManualValidation.ShowManualValidationAdorner(this, errorMessageText);
                }
                else
                {
                    // Value is set with change handling suppressed, so the user's text and caret
                    // stay as typed. The event is raised explicitly below instead, with the Text
                    // reason set in OnTextChanged.
                    this._dontResponsedToValueChange = true;
                    IsValueUnset = false;
                    this.Value = newValue;
                    this._dontResponsedToValueChange = false;
                    // Text takes the raw typed string, not the formatted form, until the next
                    // change reformats it.
                    this.Text = this._textBox.Text;
                    ManualValidation.HideManualValidationAdorner(this);
                    FireValueChangedEvent(oldValue, newValue);
                }
            }
            catch (Exception)
            {
                // Any failure while parsing the text is shown as a message, and Value is kept.
                this.OnError();
            }
        }
        private void OnError()
        {
            // The message is filled with the entered text first and the current value second.
            string errorMessageText = this.ValueConversionErrorMessage.FormatInvariant(this._textBox.Text, Value.ToString());
            ManualValidation.ShowManualValidationAdorner(this, errorMessageText);
        }
        /// <summary>
        /// Used wherever Minimum or Maximum becomes the actual value, as in clamping, cycling and
        /// resets.
        /// </summary>
        protected abstract TValue ConvertRangeToValue(TRange range);

        /// <summary>
        /// Converts the value of the given object to its equivalent string representation.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The string representation.</returns>
        protected abstract string ConvertValueToString(TValue value);

        /// <summary>
        /// Gets a value indicating whether the specified value is less than the specified range
        /// instance.
        /// </summary>
        /// <param name="value">The first value to compare.</param>
        /// <param name="range">The second value to compare.</param>
        /// <returns>True if the first value is less than the second value.</returns>
        protected abstract bool IsLessThan(TValue value, TRange range);

        /// <summary>
        /// Gets a value indicating whether the specified value is greater than the specified range
        /// instance.
        /// </summary>
        /// <param name="value">The first value to compare.</param>
        /// <param name="range">The second value to compare.</param>
        /// <returns>True if the first value is greater than the second value.</returns>
        protected abstract bool IsGreaterThan(TValue value, TRange range);

        /// <summary>
        /// Gets the type maximum value for the current spinner object.
        /// </summary>
        /// <returns>
        /// The maximum value that the spinner object could possible inherit from its type.
        /// </returns>
        protected abstract TValue GetTypeMaxValue();

        /// <summary>
        /// Gets the type minimum value for the current spinner object.
        /// </summary>
        /// <returns>
        /// The minimum value that the spinner object could possible inherit from its type.
        /// </returns>
        protected abstract TValue GetTypeMinValue();

        /// <summary>
        /// Decrements the input value with the specified step.
        /// </summary>
        /// <param name="inputValue">The value to decrement.</param>
        /// <param name="stepValue">The value to decrement with.</param>
        /// <returns>The new value.</returns>
        protected abstract TValue GetDecrementedValue(TValue inputValue, TRange stepValue);

        /// <summary>
        /// Increments the input value with the specified step.
        /// </summary>
        /// <param name="inputValue">The value to increment.</param>
        /// <param name="stepValue">The value to increment with.</param>
        /// <returns>The new value.</returns>
        protected abstract TValue GetIncrementedValue(TValue inputValue, TRange stepValue);

        /// <summary>
        /// Converts a string into a value object.
        /// </summary>
        /// <param name="text">The text to convert to a value.</param>
        /// <returns>The converted string value.</returns>
        protected abstract TValue ConvertStringToValue(string text);
        /// <summary>
        /// A format string that receives the entered text as the first argument and the current
        /// value as the second.
        /// </summary>
        protected abstract string ValueConversionErrorMessage { get; }
        #endregion
    }

    /// <summary>
    /// <para>Represents a thumb control to use in the custom splitter.</para>
    /// </summary>
    public class RsSplitterGrip : Thumb
    {
        #region Fields

        /// <summary>
        /// The direction in which the grip shows its handle. It defaults to Vertical.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(
                "Orientation",
                typeof(System.Windows.Controls.Orientation),
                typeof(RsSplitterGrip),
                new FrameworkPropertyMetadata(System.Windows.Controls.Orientation.Vertical));

        /// <summary>
        /// How the grip resizes the grid. It defaults to CurrentAndNext, the same value
        /// GridSplitter uses.
        /// </summary>
        public static readonly DependencyProperty ResizeBehaviourProperty =
           DependencyProperty.Register(
               "ResizeBehaviour",
               typeof(System.Windows.Controls.GridResizeBehavior),
               typeof(RsSplitterGrip),
               new FrameworkPropertyMetadata(GridResizeBehavior.CurrentAndNext));
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="RsSplitterGrip" /> class.
        /// </summary>
        static RsSplitterGrip()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsSplitterGrip),
                new FrameworkPropertyMetadata(typeof(RsSplitterGrip)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsSplitterGrip" /> class.
        /// </summary>
        public RsSplitterGrip()
        {
            // Every grip instance gets this same automation id, so UI automation cannot tell
            // several grips apart by id alone.
            this.SetValue(
                System.Windows.Automation.AutomationProperties.AutomationIdProperty,
                "RsSplitterGrip");
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the orientation that the grip should show its splitter handle.
        /// </summary>
        public System.Windows.Controls.Orientation Orientation
        {
            get { return (System.Windows.Controls.Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Gets or sets which grid rows or columns the grip resizes.
        /// </summary>
        public GridResizeBehavior ResizeBehaviour
        {
            get { return (GridResizeBehavior)this.GetValue(ResizeBehaviourProperty); }
            set { this.SetValue(ResizeBehaviourProperty, value); }
        }
        #endregion
    }
}
