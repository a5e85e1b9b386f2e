using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Defines a column definition for a float based column that has the option of using
    /// a float spinner for editing the values.
    /// </summary>
    public class RsDataGridFloatSpinnerColumn : DataGridBoundColumn
    {
        #region Properties
        /// <summary>
        /// Defines the dependency property for the <see cref="Step"/> property.
        /// </summary>
        public static readonly DependencyProperty StepProperty;

        /// <summary>
        /// Defines the dependency property for the <see cref="Minimum"/> property.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty;

        /// <summary>
        /// Defines the dependency property for the <see cref="Maximum"/> property.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty;
        #endregion

        #region Fields
        /// <summary>
        /// Defines the <see cref="ResourceKey"/> for the <see cref="Style"/> property when the
        /// column is editable.
        /// </summary>
        private static ResourceKey _editableStyleKey;

        /// <summary>
        /// Defines the <see cref="ResourceKey"/> for the <see cref="Style"/> property when the
        /// column is not editable.
        /// </summary>
        private static ResourceKey _readOnlyStyleKey = null;

        /// <summary>
        /// A value indicating whether double clicking on the element will switch the column
        /// to start editing.
        /// </summary>
        private bool _doubleClickToEdit = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsDataGridFloatSpinnerColumn"/> class.
        /// </summary>
        static RsDataGridFloatSpinnerColumn()
        {
            // The column shares the spinner's Step property identity so the same name resolves on
            // both types; only the default differs, 0.1 here.
            StepProperty =
                RsSpinnerBase<float, float>.StepProperty.AddOwner(
                    typeof(RsDataGridFloatSpinnerColumn), new PropertyMetadata(0.1f));
            // Minimum and Maximum keep whatever default metadata the spinner base registered,
            // since no metadata is passed.
            MinimumProperty = 
                RsSpinnerBase<float, float>.MinimumProperty.AddOwner(
                    typeof(RsDataGridFloatSpinnerColumn));
            MaximumProperty =
                RsSpinnerBase<float, float>.MaximumProperty.AddOwner(
                    typeof(RsDataGridFloatSpinnerColumn));

            // The style keys must exist before any column instance is created, because
            // GenerateElement and GenerateFloatSpinner look them up by reference.
            _editableStyleKey = CreateStyleKey("EditableStyleKey");
            _readOnlyStyleKey = CreateStyleKey("ReadOnlyStyleKey");
            // Overriding IsReadOnly metadata lets a change of read-only state refresh the cell
            // styles, since read-only cells use a different element and style.
            IsReadOnlyProperty.OverrideMetadata(
                typeof(RsDataGridFloatSpinnerColumn),
                new FrameworkPropertyMetadata(OnReadOnlyPropertyChanged));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDataGridFloatSpinnerColumn"/> class.
        /// </summary>
        public RsDataGridFloatSpinnerColumn()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the <see cref="ResourceKey"/> for the <see cref="Style"/> property when the
        /// column is editable.
        /// </summary>
        public static ResourceKey EditableStyleKey
        {
            get { return _editableStyleKey; }
        }

        /// <summary>
        /// Gets the <see cref="ResourceKey"/> for the <see cref="Style"/> property when the
        /// column is not editable.
        /// </summary>
        public static ResourceKey ReadOnlyStyleKey
        {
            get { return _readOnlyStyleKey; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether double clicking on the element will switch
        /// the column to start editing.
        /// </summary>
        public bool DoubleClickToEdit
        {
            get { return this._doubleClickToEdit; }
            set { this._doubleClickToEdit = value; }
        }

        /// <summary>
        /// Gets or sets the value used to added/subtract form the current value of the editting
        /// element when using the arrow keys or the up/down spin buttons.
        /// </summary>
        public float Step
        {
            get { return (float)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        /// <summary>
        /// Gets or sets the lowest value that is allowed as a valid value for the value of the
        /// edited element.
        /// </summary>
        public float Minimum
        {
            get { return (float)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Gets or sets the heighest value that is allowed as a valid value for the value of the
        /// edited element.
        /// </summary>
        public float Maximum
        {
            get { return (float)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// When overridden in a derived class, gets an editing element for the
        /// <see cref="DataGridCell"/> that is bound to <see cref="Binding"/>.
        /// </summary>
        /// <param name="cell">
        /// The cell that will contain the generated element.
        /// </param>
        /// <param name="dataItem">
        /// The data item used to generate the element.
        /// </param>
        /// <returns>
        /// A new editing element bound to <see cref="Binding"/>.
        /// </returns>
        protected override FrameworkElement GenerateEditingElement(
            DataGridCell cell,
            object dataItem)
        {
            return this.GenerateFloatSpinner(cell);
        }

        /// <summary>
        /// When overridden in a derived class, gets an element for the
        /// <see cref="DataGridCell"/> that is bound to <see cref="Binding"/>.
        /// </summary>
        /// <param name="cell">
        /// The cell that will contain the generated element.
        /// </param>
        /// <param name="dataItem">
        /// The data item used to generate the element.
        /// </param>
        /// <returns>
        /// A new element bound to <see cref="Binding"/>.
        /// </returns>
        protected override FrameworkElement GenerateElement(
            DataGridCell cell,
            object dataItem)
        {
            // An editable column without double-click editing shows the spinner at all times, so
            // the user can spin values without entering edit mode first.
            if (!this.IsReadOnly && !this.DoubleClickToEdit)
            {
                return this.GenerateEditingElement(cell, dataItem);
            }

            // Read-only columns, or columns that wait for a double click, show plain text until
            // editing starts.
            TextBlock textBlock = new TextBlock();
            this.ApplyProperties(textBlock);
            // A resource reference rather than a fixed style lets the theme replace the read-only
            // style at run time.
            textBlock.SetResourceReference(FrameworkElement.StyleProperty, ReadOnlyStyleKey);
            BindingBase binding = this.Binding;
            if (binding != null)
            {
                // The column's own binding drives the text, so display and edit read the same
                // source value.
                BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, binding);
            }
            else
            {
                // With no binding, any earlier binding on the element is removed so a reused
                // element shows no stale value.
                BindingOperations.ClearBinding(textBlock, TextBlock.TextProperty);
            }

            return textBlock;
        }

        /// <summary>
        /// Creates the resource key for this type that will be used under the given name.
        /// </summary>
        /// <param name="styleName">
        /// The name of the style we we want to reference.
        /// </param>
        /// <returns>
        /// A new style key instance that the specified style name.
        /// </returns>
        private static ResourceKey CreateStyleKey(string styleName)
        {
            // Keys are typed to this column so they never clash with keys of the same name on
            // other column types.
            return new StyleKey<RsDataGridFloatSpinnerColumn>(styleName);
        }

        /// <summary>
        /// Called when the read only property value changes.
        /// </summary>
        /// <param name="d">
        /// The dependency object that has received a value changed.
        /// </param>
        /// <param name="e">
        /// The event args that contain information about the event.
        /// </param>
        private static void OnReadOnlyPropertyChanged(
            DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
            // The metadata override is registered for this type, but derived or unrelated owners
            // are ignored rather than cast blindly.
            RsDataGridFloatSpinnerColumn column = d as RsDataGridFloatSpinnerColumn;
            if (column == null)
            {
                return;
            }

            // Both element styles are re-announced because either one may now resolve differently
            // after the read-only change.
            column.NotifyPropertyChanged("ElementStyle");
            column.NotifyPropertyChanged("EditingElementStyle");
        }

        /// <summary>
        /// Applies this columns own font family, font size, font style, font weight and foreground
        /// properties to the specified element.
        /// </summary>
        /// <param name="element">
        /// The element the properties should be applied to.
        /// </param>
        private void ApplyProperties(FrameworkElement element)
        {
            // Font and foreground are read from the DataGridTextColumn property identities, so
            // they are set on this column through those owners.
            this.ApplyProperty(element, TextElement.FontFamilyProperty, DataGridTextColumn.FontFamilyProperty);
            this.ApplyProperty(element, TextElement.FontSizeProperty, DataGridTextColumn.FontSizeProperty);
            this.ApplyProperty(element, TextElement.FontStyleProperty, DataGridTextColumn.FontStyleProperty);
            this.ApplyProperty(element, TextElement.FontWeightProperty, DataGridTextColumn.FontWeightProperty);
            this.ApplyProperty(element, TextElement.ForegroundProperty, DataGridTextColumn.ForegroundProperty);
        }

        /// <summary>
        /// Applies a font property set on this column to a property on the specified element.
        /// </summary>
        /// <param name="element">
        /// The element the property should be applied to.
        /// </param>
        /// <param name="spinnerProperty">
        /// The property reference on the specified element to change.
        /// </param>
        /// <param name="columnProperty">
        /// The property reference on this class to take the value from.
        /// </param>
        private void ApplyProperty(
            FrameworkElement element, 
            DependencyProperty spinnerProperty, 
            DependencyProperty columnProperty)
        {
            ValueSource value =
                DependencyPropertyHelper.GetValueSource(this, columnProperty);
            // A column value still at its default is cleared on the element so the element
            // inherits from the grid instead of pinning the default.
            if (value.BaseValueSource == BaseValueSource.Default)
            {
                element.ClearValue(spinnerProperty);
            }
            else
            {
                // Any non-default source, such as a local value or a style setter, is copied as a
                // local value onto the element.
                element.SetValue(spinnerProperty, this.GetValue(columnProperty));
            }
        }

        /// <summary>
        /// Generates a new float spinner control instance for this column, or reuses the one
        /// already inside the specified cell.
        /// </summary>
        /// <param name="cell">
        /// The cell that the float spinner should be put into.
        /// </param>
        /// <returns>
        /// The float spinner instance.
        /// </returns>
        private RsFloatSpinner GenerateFloatSpinner(DataGridCell cell)
        {
            // A spinner already in the cell is reused so editing keeps its state and the limit
            // bindings are not created twice.
            RsFloatSpinner spinner = cell == null ? null : cell.Content as RsFloatSpinner;
            if (spinner == null)
            {
                spinner = new RsFloatSpinner();
                spinner.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                spinner.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // Step, Minimum and Maximum are bound to the column, so later changes on the
                // column reach spinners already generated.
                BindingOperations.SetBinding(
                    spinner,
                    RsSpinnerBase<float, float>.StepProperty,
                    new Binding("Step") { Source = this });
                BindingOperations.SetBinding(
                    spinner,
                    RsSpinnerBase<float, float>.MinimumProperty,
                    new Binding("Minimum") { Source = this });
                BindingOperations.SetBinding(
                    spinner,
                    RsSpinnerBase<float, float>.MaximumProperty,
                    new Binding("Maximum") { Source = this });
                // Fonts are applied only on creation; a reused spinner keeps the values copied
                // when it was first built.
                this.ApplyProperties(spinner);
            }

            BindingBase binding = this.Binding;
            if (binding != null)
            {
                // The value binding is re-applied on every call, even for a reused spinner,
                // because the column's binding may have changed.
                BindingOperations.SetBinding(spinner, RsSpinnerBase<float, float>.ValueProperty, binding);
            }
            else
            {
                BindingOperations.ClearBinding(spinner, RsSpinnerBase<float, float>.ValueProperty);
            }

            // The editable style is applied on every call so a reused spinner picks up the current
            // theme resource.
            spinner.SetResourceReference(Control.StyleProperty, EditableStyleKey);
            spinner.IsHitTestVisible = true;
            spinner.Focusable = true;
            if (cell != null)
            {
                // The cell itself is taken out of tab order so Tab lands on the spinner inside it
                // rather than stopping on the cell first.
                cell.IsTabStop = false;
            }

            return spinner;
        }
        #endregion
    }
} // LORVIVIO.Editor.Controls
