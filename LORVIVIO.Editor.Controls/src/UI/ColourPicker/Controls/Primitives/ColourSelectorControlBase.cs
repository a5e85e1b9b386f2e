namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using LORVIVIO.Editor.UI.Data;

    /// <summary>
    /// Represents a base control that allows the user to select a colour.
    /// </summary>
    public abstract class ColourSelectorControlBase : Control
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="IsReadOnly"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty;

        /// <summary>
        /// Identifies the <see cref="SelectedColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedColourProperty;

        /// <summary>
        /// The private field used for the <see cref="IsReadOnly"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<ColourSelectorControlBase, bool> _isReadOnly;

        /// <summary>
        /// The private field used for the <see cref="SelectedColour"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<ColourSelectorControlBase, Color> _selectedColour;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="ColourSelectorControlBase"/> class.
        /// </summary>
        static ColourSelectorControlBase()
        {
            // SelectedColour starts as opaque black. Every value passes through
            // CoerceSelectedColourInternal, so a derived control can clamp or adjust colours
            // before they are stored, whether they come from a binding or from
            // SetSelectedColourValue.
            DependencyPropertyInitialiseExtensions.Initialise<ColourSelectorControlBase, Color>(
                ref _selectedColour,
                "SelectedColour",
                Colors.Black,
                OnSelectedColourChangedInternal,
                CoerceSelectedColourInternal);
            // The public identifier is read from the wrapper after Initialise fills it through the
            // ref parameter. Reading it before that call would give null.
            SelectedColourProperty = _selectedColour.Property;

            // IsReadOnly defaults to false. Its change callback forwards to the virtual
            // OnIsReadOnlyChanged, which does nothing here; derived controls decide what read-only
            // means.
            DependencyPropertyInitialiseExtensions.Initialise<ColourSelectorControlBase, bool>(
                ref _isReadOnly,
                "IsReadOnly",
                false,
                OnIsReadOnlyChangedInternal);
            IsReadOnlyProperty = _isReadOnly.Property;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether this control is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly.GetValue(this); }
            set { _isReadOnly.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the selected colour.
        /// </summary>
        public Color SelectedColour
        {
            get { return _selectedColour.GetValue(this); }
            set { _selectedColour.SetValue(this, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears the binding that is currently set on the selected colour property.
        /// </summary>
        public virtual void ClearSelectedColourBinding()
        {
            // This removes only a binding on SelectedColour. The current value stays on the
            // control after the binding is cleared.
            BindingOperations.ClearBinding(this, SelectedColourProperty);
        }

        /// <summary>
        /// Sets the binding for the <see cref="SelectedColour"/> property.
        /// </summary>
        /// <param name="binding">
        /// The binding object that describes that two-way binding for the selected colour attribute.
        /// </param>
        public virtual void SetSelectedColourBinding(Binding binding)
        {
            // The binding is applied to the registered property, so values it supplies also go
            // through coercion and the change callback.
            SetBinding(SelectedColourProperty, binding);
        }

        /// <summary>
        /// When overridden in a derived class, coerces the specified colour before it's saved into the
        /// the <see cref="SelectedColour"/> property.
        /// </summary>
        /// <param name="baseValue">
        /// The value to coerce.
        /// </param>
        /// <returns>
        /// The coerced value.
        /// </returns>
        protected virtual Color CoerceSelectedColour(Color baseValue)
        {
            // By default the value is left unchanged. Overrides run on every set, including values
            // pushed by bindings, so they must not set SelectedColour themselves.
            return baseValue;
        }

        /// <summary>
        /// When overridden in a drived class, called after the <see cref="IsReadOnly"/> property is
        /// established.
        /// </summary>
        /// <param name="oldValue">A bool.</param>
        /// <param name="newValue">A bool.</param>
        protected virtual void OnIsReadOnlyChanged(bool oldValue, bool newValue)
        {
        }

        /// <summary>
        /// When overridden in a derived class, called after the selected colour has been changed
        /// and all the validations has been done.
        /// </summary>
        /// <param name="oldValue">
        /// The value before the colour got changed.
        /// </param>
        /// <param name="newValue">
        /// The value the colour has been changed to.
        /// </param>
        protected virtual void OnSelectedColourChanged(Color oldValue, Color newValue)
        {
        }

        /// <summary>
        /// Sets the value of the <see cref="SelectedColour"/> property without invoking the callback
        /// specified when it was registered.
        /// </summary>
        /// <param name="value">
        /// The new value for the <see cref="SelectedColour"/> property.
        /// </param>
        protected void SetSelectedColourValue(Color value)
        {
            // This uses SetCurrentValue rather than SetValue. A binding or style already on
            // SelectedColour stays in place while the control changes the value from user input.
            _selectedColour.SetCurrentValue(this, value);
        }

        /// <summary>
        /// Called when the <see cref="SelectedColour"/> property needs to be coerced.
        /// </summary>
        /// <param name="s">The object of which the coerced property belongs to.</param>
        /// <param name="baseValue">
        /// The selected colour value to coerce.
        /// </param>
        /// <returns>
        /// The coerced value of the <see cref="SelectedColour"/>.
        /// </returns>
        private static Color CoerceSelectedColourInternal(DependencyObject s, Color baseValue)
        {
            // The cast assumes the property is registered only on this type and its subclasses.
            return ((ColourSelectorControlBase)s).CoerceSelectedColour(baseValue);
        }

        /// <summary>
        /// Called when the <see cref="IsReadOnly"/> property has changed.
        /// </summary>
        /// <param name="s">The object of which the property belongs to.</param>
        /// <param name="oldValue">
        /// The previous value of the <see cref="IsReadOnly"/> property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the <see cref="IsReadOnly"/> property.
        /// </param>
        private static void OnIsReadOnlyChangedInternal(
            DependencyObject s,
            bool oldValue,
            bool newValue)
        {
            ((ColourSelectorControlBase)s).OnIsReadOnlyChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when the <see cref="SelectedColour"/> property has changed.
        /// </summary>
        /// <param name="s">The object of which the property belongs to.</param>
        /// <param name="oldValue">
        /// The previous value of the <see cref="SelectedColour"/> property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the <see cref="SelectedColour"/> property.
        /// </param>
        private static void OnSelectedColourChangedInternal(
            DependencyObject s,
            Color oldValue,
            Color newValue)
        {
            ((ColourSelectorControlBase)s).OnSelectedColourChanged(oldValue, newValue);
        }
        #endregion
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
}
