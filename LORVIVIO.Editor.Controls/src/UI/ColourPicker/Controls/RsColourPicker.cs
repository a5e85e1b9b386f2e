using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.ColourPicker.Controls
{
    /// <summary>
    /// Represents a control that allows the user to select a colour using a number of different
    /// input controls for entering the corresponding channel values.
    /// </summary>
    public class RsColourPicker : ColourSelectorControlBase, ICommandSource
    {
        #region Constants

        /// <summary>
        /// Identifies the <see cref="BatchOperationFinished"/> event.
        /// </summary>
        public static readonly System.Windows.RoutedEvent BatchOperationFinishedEvent;

        /// <summary>
        /// Identifies the <see cref="BatchOperationStarted"/> event.
        /// </summary>
        public static readonly System.Windows.RoutedEvent BatchOperationStartedEvent;

        /// <summary>
        /// Identifies the <see cref="ChannelPlacement"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChannelPlacementProperty;

        /// <summary>
        /// Identifies the <see cref="Channels"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChannelsProperty;

        /// <summary>
        /// Identifies the <see cref="ColourUpdateMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColourUpdateModeProperty;

        /// <summary>
        /// Identifies the <see cref="Command"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty;

        /// <summary>
        /// Identifies the <see cref="CommandParameter"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty;

        /// <summary>
        /// Identifies the <see cref="CommandTarget"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty;

        /// <summary>
        /// Identifies the <see cref="IsGreyscale"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsGreyscaleProperty;

        /// <summary>
        /// Identifies the <see cref="MainSelectorType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MainSelectorTypeProperty;

        /// <summary>
        /// Identifies the <see cref="PaletteItemContainerStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteItemContainerStyleProperty;

        /// <summary>
        /// Identifies the <see cref="PaletteItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteItemsSourceProperty;

        /// <summary>
        /// Identifies the <see cref="PaletteSelectedColourChanged"/> event.
        /// </summary>
        public static readonly System.Windows.RoutedEvent PaletteSelectedColourChangedEvent;

        /// <summary>
        /// Identifies the <see cref="ReadOnly"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty;

        /// <summary>
        /// Identifies the <see cref="ReferenceColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ReferenceColourProperty;

        /// <summary>
        /// Identifies the <see cref="ReferenceColourUpdateMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ReferenceColourUpdateModeProperty;

        /// <summary>
        /// Identifies the <see cref="SelectedColourChanged"/> event.
        /// </summary>
        public static readonly System.Windows.RoutedEvent SelectedColourChangedEvent;

        /// <summary>
        /// Identifies the <see cref="ShowAlpha"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowAlphaProperty;

        /// <summary>
        /// Identifies the <see cref="ShowHex"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowHexProperty;

        /// <summary>
        /// Identifies the <see cref="ShowHueSat"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowHueSatProperty;

        /// <summary>
        /// Identifies the <see cref="ShowPalette"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowPaletteProperty;

        /// <summary>
        /// Identifies the <see cref="ShowRgb"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowRgbProperty;

        /// <summary>
        /// Identifies the <see cref="ShowValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowValueProperty;

        private static readonly RoutedEvent<RsColourPicker, ColourPickerBatchOperationFinishedEventArgs>
            _batchOperationFinishedEvent;
        private static readonly RoutedEvent<RsColourPicker, ColourPickerBatchOperationStartedEventArgs>
            _batchOperationStartedEvent;
        private static readonly DependencyProperty<RsColourPicker, ColourPickerChannelPlacement>
            _channelPlacement;
        private static readonly DependencyProperty<RsColourPicker, ColourPickerChannels>
            _channels;
        private static readonly DependencyProperty<RsColourPicker, ColourPickerUpdateMode>
            _colourUpdateMode;
        private static readonly DependencyProperty<RsColourPicker, ICommand>
            _command;
        private static readonly DependencyProperty<RsColourPicker, object>
            _commandParameter;
        private static readonly DependencyProperty<RsColourPicker, IInputElement>
            _commandTarget;
        private static readonly DependencyProperty<RsColourPicker, Color>
            _internalColour;
        private static readonly DependencyProperty<RsColourPicker, HsvColour>
            _internalHsvColour;
        private static readonly DependencyProperty<RsColourPicker, bool>
            _isGreyscale;
        private static readonly DependencyProperty<RsColourPicker, ColourPickerSelectorType>
            _mainSelectorType;
        private static readonly DependencyProperty<RsColourPicker, Style>
            _paletteItemContainerStyle;
        private static readonly DependencyProperty<RsColourPicker, System.Collections.IEnumerable>
            _paletteItemsSource;
        private static readonly RoutedEvent<RsColourPicker, ColourPickerPaletteSelectedColourChangedEventArgs>
            _paletteSelectedColourChangedEvent;
        private static readonly DependencyProperty<RsColourPicker, bool>
            _readOnly;
        private static readonly DependencyProperty<RsColourPicker, Color>
            _referenceColour;
        private static readonly DependencyProperty<RsColourPicker, ColourPickerReferenceUpdateMode>
            _referenceColourUpdateMode;
        private static readonly RoutedEvent<RsColourPicker, ColourPickerSelectedColourChangedEventArgs>
            _selectedColourChangedEvent;
        private static readonly DependencyProperty<RsColourPicker, bool>
            _showAlpha;
        private static readonly DependencyProperty<RsColourPicker, bool>
            _showHex;
        private static readonly DependencyProperty<RsColourPicker, bool>
            _showHueSat;
        private static readonly DependencyProperty<RsColourPicker, bool>
            _showPalette;
        private static readonly DependencyProperty<RsColourPicker, bool>
            _showRgb;
        private static readonly DependencyProperty<RsColourPicker, bool>
            _showValue;
        #endregion Constants

        #region Fields
        /// <summary>
        /// Identifies the <see cref="InternalColour"/> dependency property.
        /// </summary>
        private static readonly System.Windows.DependencyProperty InternalColourProperty;

        /// <summary>
        /// Identifies the <see cref="InternalHsvColour"/> dependency property.
        /// </summary>
        private static readonly System.Windows.DependencyProperty InternalHsvColourProperty;

        /// <summary>
        /// The lazily created greyscale palette that is to be used when the value of the
        /// <see cref="RsColourPicker"/>'s <see cref="IsGreyscale"/> property is <c>true</c>.
        /// </summary>
        private readonly Lazy<IEnumerable<RsColourPaletteItem>>
            _defaultGreyscalePalette;

        /// <summary>
        /// The colour cube control that is part of this control's template.
        /// </summary>
        private RsColourCube _cube;

        /// <summary>
        /// A value indicating whether the system should not sync the RGBA and HSV values of the
        /// internal colour.
        /// </summary>
        private bool _dontSyncColours;

        /// <summary>
        /// The hexadecimal textbox control that is part of this control's template.
        /// </summary>
        private RsColourHexTextBox _hexTextbox;

        /// <summary>
        /// The control that is used to display the colour that is internally selected by the
        /// colour wheel/cube/slider controls.
        /// </summary>
        private Shape _internalColourTile;

        /// <summary>
        /// The palette control that is part of this control's template.
        /// </summary>
        private RsColourPalette _palette;

        /// <summary>
        /// The control that is used to display the reference colour.
        /// </summary>
        private Shape _referenceColourTile;

        /// <summary>
        /// A list containing the slider controls that are part of this control's template.
        /// </summary>
       private List<RsColourChannelSlider> _sliders;

        /// <summary>
        /// This timer is only active if the <see cref="ColourUpdateMode"/> property is set to the
        /// <see cref="ColourPickerUpdateMode.Delay"/> value,
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// The colour wheel control that is part of this control's template.
        /// </summary>
        private RsColourWheel _wheel;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsColourPicker" /> class.
        /// </summary>
        static RsColourPicker()
        {
            // This registers RsColourPicker as the default style key, so the control picks up the
            // theme style that supplies its PART_ template parts.
            DependencyPropertyOverrideExtensions.OverrideDefaultValue<RsColourPicker>(FrameworkElement.DefaultStyleKeyProperty);
            _selectedColourChangedEvent.InitialiseBubbleEvent("SelectedColourChanged");
            SelectedColourChangedEvent = _selectedColourChangedEvent.Event;

            _paletteSelectedColourChangedEvent.InitialiseBubbleEvent("PaletteSelectedColourChanged");
            PaletteSelectedColourChangedEvent = _paletteSelectedColourChangedEvent.Event;

            _batchOperationStartedEvent.InitialiseBubbleEvent("BatchOperationStarted");
            BatchOperationStartedEvent = _batchOperationStartedEvent.Event;

            _batchOperationFinishedEvent.InitialiseBubbleEvent("BatchOperationFinished");
            BatchOperationFinishedEvent = _batchOperationFinishedEvent.Event;

            // Command, CommandParameter and CommandTarget reuse the ButtonBase properties as an
            // added owner, so they share their names and metadata with button commands.
            _command.InitialiseAsOwner(ButtonBase.CommandProperty);
            CommandProperty = _command.Property;

            _commandParameter.InitialiseAsOwner(ButtonBase.CommandParameterProperty);
            CommandParameterProperty = _commandParameter.Property;

            _commandTarget.InitialiseAsOwner(ButtonBase.CommandTargetProperty);
            CommandTargetProperty = _commandTarget.Property;

            _readOnly.Initialise(nameof(ReadOnly), false);
            ReadOnlyProperty = _readOnly.Property;

            _showHex.Initialise(nameof(ShowHex), false);
            ShowHexProperty = _showHex.Property;

            _showAlpha.Initialise(nameof(ShowAlpha), true);
            ShowAlphaProperty = _showAlpha.Property;

            _showPalette.Initialise(nameof(ShowPalette), true);
            ShowPaletteProperty = _showPalette.Property;

            // These properties are read-only dependency properties, set only internally by
            // UpdateChannels.
            _showRgb.Initialise(nameof(ShowRgb), true, PropertyOptions.ReadOnly);
            ShowRgbProperty = _showRgb.Property;

            _showHueSat.Initialise(nameof(ShowHueSat), true, PropertyOptions.ReadOnly);
            ShowHueSatProperty = _showHueSat.Property;

            _showValue.Initialise(nameof(ShowValue), true, PropertyOptions.ReadOnly);
            ShowValueProperty = _showValue.Property;

            _isGreyscale.Initialise(nameof(IsGreyscale), false, OnGreyscaleChanged);
            IsGreyscaleProperty = _isGreyscale.Property;

            // The coercion callback keeps InternalColour greyscale in greyscale mode, and the
            // change callback syncs the HSV value and propagates the colour to SelectedColour.
            _internalColour.Initialise(
                nameof(InternalColour),
                Colors.Black,
                OnInternalColourChanged,
                CoerceInternalColour);
            InternalColourProperty = _internalColour.Property;

            // The HSV value starts at zero to match the black default of InternalColour, so both
            // start in sync.
            _internalHsvColour.Initialise(nameof(InternalHsvColour), new HsvColour(0.0, 0.0, 0.0), OnInternalHsvColourChanged);
            InternalHsvColourProperty = _internalHsvColour.Property;

            _colourUpdateMode.Initialise(nameof(ColourUpdateMode), ColourPickerUpdateMode.Realtime);
            ColourUpdateModeProperty = _colourUpdateMode.Property;

            _mainSelectorType.Initialise(
                nameof(MainSelectorType),
                ColourPickerSelectorType.Wheel,
                CoerceMainSelectorType);
            MainSelectorTypeProperty = _mainSelectorType.Property;

            _channels.Initialise(
                nameof(Channels),
                ColourPickerChannels.All,
                OnChannelsChanged);
            ChannelsProperty = _channels.Property;

            _channelPlacement.Initialise(nameof(ChannelPlacement), ColourPickerChannelPlacement.Right);
            ChannelPlacementProperty = _channelPlacement.Property;

            _paletteItemsSource.Initialise(nameof(PaletteItemsSource));
            PaletteItemsSourceProperty = _paletteItemsSource.Property;

            _paletteItemContainerStyle.Initialise(nameof(PaletteItemContainerStyle));
            PaletteItemContainerStyleProperty = _paletteItemContainerStyle.Property;

            _referenceColour.Initialise(nameof(ReferenceColour), Colors.Black);
            ReferenceColourProperty = _referenceColour.Property;

            _referenceColourUpdateMode.Initialise(
                nameof(ReferenceColourUpdateMode),
                ColourPickerReferenceUpdateMode.OnSelectedColourChanged);
            ReferenceColourUpdateModeProperty = _referenceColourUpdateMode.Property;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsColourPicker"/> class.
        /// </summary>
        public RsColourPicker() : base()
        {
            // The palette is built lazily, per instance, on the first switch into greyscale mode.
            _defaultGreyscalePalette =
                new Lazy<IEnumerable<RsColourPaletteItem>>(() => CreateDefaultGreyscalePalette());
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when all the batch operations (e.g. a change to a single component colour) have finished.
        /// </summary>
        public event UIEventHandler<RsColourPicker, ColourPickerBatchOperationFinishedEventArgs> BatchOperationFinished
        {
            add { _batchOperationFinishedEvent.Add(this, value); }
            remove { _batchOperationFinishedEvent.Remove(this, value); }
        }

        /// <summary>
        /// Raised when the first batch operation (e.g. a change to a single component colour) starts.
        /// </summary>
        public event UIEventHandler<RsColourPicker, ColourPickerBatchOperationStartedEventArgs> BatchOperationStarted
        {
            add { _batchOperationStartedEvent.Add(this, value); }
            remove { _batchOperationStartedEvent.Remove(this, value); }
        }

        /// <summary>
        /// Raised whenever the selected colour from one of the colour palette changes.
        /// </summary>
        public event UIEventHandler<RsColourPicker, ColourPickerPaletteSelectedColourChangedEventArgs> PaletteSelectedColourChanged
        {
            add { _paletteSelectedColourChangedEvent.Add(this, value); }
            remove { _paletteSelectedColourChangedEvent.Remove(this, value); }
        }

        /// <summary>
        /// Raised whenever the selected colour changes.
        /// </summary>
        public new event UIEventHandler<RsColourPicker, ColourPickerSelectedColourChangedEventArgs> SelectedColourChanged
        {
            add { _selectedColourChangedEvent.Add(this, value); }
            remove { _selectedColourChangedEvent.Remove(this, value); }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating where the channel controls should be placed.
        /// </summary>
        public ColourPickerChannelPlacement ChannelPlacement
        {
            get { return _channelPlacement.GetValue(this); }
            set { _channelPlacement.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the channels that should be displayed within this control.
        /// </summary>
        public ColourPickerChannels Channels
        {
            get { return _channels.GetValue(this); }
            set { _channels.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating when the internal colour should propagate to the
        /// selected colour.
        /// </summary>
        public ColourPickerUpdateMode ColourUpdateMode
        {
            get { return _colourUpdateMode.GetValue(this); }
            set { _colourUpdateMode.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the command that is invoked whenever the <see cref="SelectedColour" />
        /// property changes.
        /// </summary>
        public ICommand Command
        {
            get { return _command.GetValue(this); }
            set { _command.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the parameter that is send as argument with the command. This is a
        /// dependency property.
        /// </summary>
        public object CommandParameter
        {
            get { return _commandParameter.GetValue(this); }
            set { _commandParameter.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the element that will be the target of the command. If this value hasn't
        /// been set then the target will be this control.
        /// </summary>
        public IInputElement CommandTarget
        {
            get { return _commandTarget.GetValue(this); }
            set { _commandTarget.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the allowed selections are limited to
        /// greyscale values only. This is a dependency property.
        /// </summary>
        /// <value>
        /// <c>true</c> if the allowed selections are limited to greyscale values only; otherwise,
        /// <c>false</c>.
        /// </value>
        public bool IsGreyscale
        {
            get { return _isGreyscale.GetValue(this); }
            set { _isGreyscale.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the selector type the main selector should be showing.
        /// </summary>
        public ColourPickerSelectorType MainSelectorType
        {
            get { return _mainSelectorType.GetValue(this); }
            set { _mainSelectorType.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the item container style the the palette should use.
        /// </summary>
        public Style PaletteItemContainerStyle
        {
            get { return _paletteItemContainerStyle.GetValue(this); }
            set { _paletteItemContainerStyle.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a collection used to generate the content of the palette.
        /// </summary>
        public System.Collections.IEnumerable PaletteItemsSource
        {
            get { return _paletteItemsSource.GetValue(this); }
            set { _paletteItemsSource.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only.
        /// </summary>
        public bool ReadOnly
        {
            get { return _readOnly.GetValue(this); }
            set { _readOnly.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the reference colour.
        /// </summary>
        /// <value>
        /// The reference colour.
        /// </value>
        public Color ReferenceColour
        {
            get { return _referenceColour.GetValue(this); }
            set { _referenceColour.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating when the reference colour should be updated.
        /// </summary>
        public ColourPickerReferenceUpdateMode ReferenceColourUpdateMode
        {
            get { return _referenceColourUpdateMode.GetValue(this); }
            set { _referenceColourUpdateMode.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the alpha channel should be shown within this
        /// control.
        /// </summary>
        public bool ShowAlpha
        {
            get { return _showAlpha.GetValue(this); }
            set { _showAlpha.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the hexadecimal channel controls should be
        /// shown within this control.
        /// </summary>
        public bool ShowHex
        {
            get { return _showHex.GetValue(this); }
            set { _showHex.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether or not the hue/sat channel controls should be shown
        /// within this control.
        /// </summary>
        public bool ShowHueSat
        {
            get { return _showHueSat.GetValue(this); }
            private set { _showHueSat.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the palette should be shown.
        /// </summary>
        public bool ShowPalette
        {
            get { return _showPalette.GetValue(this); }
            set { _showPalette.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the RGB channel controls should be shown within this
        /// control.
        /// </summary>
        public bool ShowRgb
        {
            get { return _showRgb.GetValue(this); }
            private set { _showRgb.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the value channel controls should be shown within this
        /// control.
        /// </summary>
        public bool ShowValue
        {
            get { return _showValue.GetValue(this); }
            private set { _showValue.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the value that is selected internally by the colour wheel/cube/sliders.
        /// </summary>
        private Color InternalColour
        {
            get { return _internalColour.GetValue(this); }
            set { _internalColour.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the HSVA value that is selected internally by the controls.
        /// </summary>
        private HsvColour InternalHsvColour
        {
            get { return _internalHsvColour.GetValue(this); }
            set { _internalHsvColour.SetValue(this, value); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal
        /// processes (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms,
        /// this means the method is called just before a UI element displays in an application.
        /// For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Handlers and bindings are removed from the parts of the previous template before it
            // is replaced. Otherwise a re-applied template would leave old parts still writing
            // into InternalColour and raising events twice.
            if (_palette != null)
            {
                _palette.SelectedColourChanged -= OnPaletteSelectionChanged;
                _palette.ClearSelectedColourBinding();
            }

            if (_wheel != null)
            {
                _wheel.SelectedColourChanged -= OnWheelSelectedColourChanged;
                _wheel.DragFinished -= OnComponentDragFinished;
                _wheel.DragStarted -= OnComponentDragStarted;
                _wheel.ClearSelectedColourBinding();
            }

            if (_cube != null)
            {
                _cube.SelectedColourChanged -= OnCubeSelectedColourChanged;
                _cube.DragFinished -= OnComponentDragFinished;
                _cube.DragStarted -= OnComponentDragStarted;
                _cube.ClearSelectedColourBinding();
            }

            if (_referenceColourTile != null)
            {
                BindingOperations.ClearBinding(_referenceColourTile, Shape.FillProperty);
            }

            if (_internalColourTile != null)
            {
                BindingOperations.ClearBinding(_internalColourTile, Shape.FillProperty);
            }

            if (_hexTextbox != null)
            {
                _hexTextbox.SelectedColourChanged -= OnHexTextboxColourChanged;
                _hexTextbox.ClearSelectedColourBinding();
            }

            if (_sliders != null)
            {
                foreach (RsColourChannelSlider slider in _sliders)
                {
                    if (slider != null)
                    {
                        slider.DragFinished -= OnComponentDragFinished;
                        slider.DragStarted -= OnComponentDragStarted;
                        slider.SelectedColourChanged -= OnSliderSelectedColourChanged;
                        slider.ClearSelectedColourBinding();
                    }
                }

                // The list is rebuilt after base.OnApplyTemplate, so it is cleared and dropped
                // here to keep parts of the old template out of it.
                _sliders.Clear();
                _sliders = null;
            }

            base.OnApplyTemplate();

            _palette = GetTemplateChild("PART_Palette") as RsColourPalette;
            if (_palette != null)
            {
                _palette.SelectedColourChanged += OnPaletteSelectionChanged;
                // Each part binds two-way to InternalColour, not to SelectedColour. Its edits
                // therefore pass through the update mode logic in OnInternalColourChanged before
                // they become the selected colour.
                _palette.SetSelectedColourBinding(
                    new Binding(nameof(InternalColour)) { Source = this, Mode = BindingMode.TwoWay });
                // The greyscale palette can only be assigned once the palette part exists, so it
                // is re-evaluated after each template application.
                UpdateGreyscalePalette();
            }

            _wheel = GetTemplateChild("PART_Wheel") as RsColourWheel;
            if (_wheel != null)
            {
                _wheel.SelectedColourChanged += OnWheelSelectedColourChanged;
                _wheel.DragFinished += OnComponentDragFinished;
                _wheel.DragStarted += OnComponentDragStarted;
                _wheel.SetSelectedColourBinding(
                    new Binding(nameof(InternalColour)) { Source = this, Mode = BindingMode.TwoWay });
            }

            _cube = GetTemplateChild("PART_Cube") as RsColourCube;
            if (_cube != null)
            {
                _cube.SelectedColourChanged += OnCubeSelectedColourChanged;
                _cube.DragFinished += OnComponentDragFinished;
                _cube.DragStarted += OnComponentDragStarted;
                _cube.SetSelectedColourBinding(
                    new Binding(nameof(InternalColour)) { Source = this, Mode = BindingMode.TwoWay });
            }

            _hexTextbox = GetTemplateChild("PART_HexTextBox") as RsColourHexTextBox;
            if (_hexTextbox != null)
            {
                _hexTextbox.SelectedColourChanged += OnHexTextboxColourChanged;
                _hexTextbox.SetSelectedColourBinding(
                    new Binding(nameof(InternalColour)) { Source = this, Mode = BindingMode.TwoWay });
            }

            _referenceColourTile = GetTemplateChild("PART_ReferenceColourTile") as Shape;
            if (_referenceColourTile != null)
            {
                // The reference tile binds one-way, so it only displays ReferenceColour and never
                // writes to it.
                _referenceColourTile.SetBinding(
                    Shape.FillProperty,
                    new Binding(nameof(ReferenceColour))
                    {
                        Source = this,
                        Mode = BindingMode.OneWay,
                        Converter = new Data.ColourToSolidBrushConverter()
                    });
            }

            _internalColourTile = GetTemplateChild("PART_InternalColourTile") as Shape;
            if (_internalColourTile != null)
            {
                _internalColourTile.SetBinding(
                    Shape.FillProperty,
                    new Binding(nameof(InternalColour))
                    {
                        Source = this,
                        Mode = BindingMode.OneWay,
                        Converter = new Data.ColourToSolidBrushConverter()
                    });
            }

            // Missing parts are stored as null rather than left out, so the fixed indices used
            // below stay valid whatever the template supplies.
            _sliders =
                new List<RsColourChannelSlider>
                {
                    GetTemplateChild("PART_RedComponent") as RsColourChannelSlider,
                    GetTemplateChild("PART_GreenComponent") as RsColourChannelSlider,
                    GetTemplateChild("PART_BlueComponent") as RsColourChannelSlider,
                    GetTemplateChild("PART_AlphaComponent") as RsColourChannelSlider,
                    GetTemplateChild("PART_HueComponent") as RsHsvColourChannelSlider,
                    GetTemplateChild("PART_SatComponent") as RsHsvColourChannelSlider,
                    GetTemplateChild("PART_ValueComponent") as RsHsvColourChannelSlider
                };

            // A single binding object is shared by the four RGBA sliders, because each SetBinding
            // call creates its own binding expression from it.
            var bindingColour = new Binding(nameof(InternalColour))
            {
                Source = this,
                Mode = BindingMode.TwoWay
            };

            // Indices 0 to 3 must be the red, green, blue and alpha parts in the order built
            // above. These sliders bind to the RGBA InternalColour.
            for (int i = 0; i < 4; i++)
            {
                RsColourChannelSlider component = _sliders[i];
                if (component != null)
                {
                    component.SetSelectedColourBinding(bindingColour);
                    component.DragFinished += OnComponentDragFinished;
                    component.DragStarted += OnComponentDragStarted;
                    component.SelectedColourChanged += OnSliderSelectedColourChanged;
                }
            }

            var bindingHsvColour = new Binding(nameof(InternalHsvColour))
            {
                Source = this,
                Mode = BindingMode.TwoWay
            };

            // Indices 4 to 6 must be the hue, saturation and value parts. They bind to
            // InternalHsvColour so that edits are made in HSV, for example keeping a hue while
            // saturation is zero. A missing part, or one that is not an RsHsvColourChannelSlider,
            // is null here and is skipped.
            for (int i = 4; i < 7; i++)
            {
                RsHsvColourChannelSlider component = _sliders[i] as RsHsvColourChannelSlider;
                if (component != null)
                {
                    component.SetSelectedColourBinding(bindingHsvColour);
                    component.DragFinished += OnComponentDragFinished;
                    component.DragStarted += OnComponentDragStarted;
                    component.SelectedColourChanged += OnSliderSelectedColourChanged;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Coerces the current value of the <see cref="SelectedColour"/> property when a change
        /// is made.
        /// </summary>
        /// <param name="baseValue">
        /// The value to coerce.
        /// </param>
        /// <returns>
        /// The value to coerce so that is meets the desired type.
        /// </returns>
        protected override Color CoerceSelectedColour(Color baseValue)
        {
            //Ensure that the value of the SelectedColour property is greyscale value
            if (this.IsGreyscale)
            {
                // In greyscale mode every colour set on SelectedColour is reduced to grey,
                // whatever its source, so the public value is greyscale too.
                return ColourUtilities.RgbaToGreyscale(baseValue);
            }

            return base.CoerceSelectedColour(baseValue);
        }

        /// <summary>
        /// Called whenever the value of the <see cref="ColourSelectorControlBase.SelectedColour"/>
        /// property changes.
        /// </summary>
        /// <param name="oldValue">
        /// The old value.
        /// </param>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        protected override void OnSelectedColourChanged(Color oldValue, Color newValue)
        {
            // Guards against a loop: setting InternalColour in Realtime mode sets SelectedColour,
            // which calls back here. Once both hold the same value, the chain stops at this check.
            if (this.InternalColour != newValue)
            {
                // Make sure that the internal colour is equal to the new colour that the
                // SelectedColour property was set with. This way, we don't force the internal
                // component controls to also be updated.
                this.InternalColour = newValue;
            }

            // In OnSelectedColourChanged mode the reference tile always follows the committed
            // colour. SetCurrentValue keeps any binding on ReferenceColour in place.
            if (this.ReferenceColourUpdateMode == ColourPickerReferenceUpdateMode.OnSelectedColourChanged)
            {
                _referenceColour.SetCurrentValue(this, newValue);
            }

            // The event is raised before the command runs, so handlers see the change first. Both
            // happen on every SelectedColour change, whatever its source.
            _selectedColourChangedEvent.Raise(
                this,
                new ColourPickerSelectedColourChangedEventArgs(this, oldValue, newValue));

            IInputElement commandTarget = this.CommandTarget;

            // For a routed command with no CommandTarget set, the picker itself is used as the
            // target, so routing starts from this element. Other ICommand implementations are
            // called with only the parameter, and CommandTarget is ignored.
            RoutedCommand routedCommand = this.Command as RoutedCommand;
            if (routedCommand != null)
            {
                if (commandTarget == null)
                {
                    commandTarget = this;
                }

                // Execute is only called when CanExecute returns true. A command that cannot run
                // is skipped silently, with no error raised.
                if (routedCommand.CanExecute(this.CommandParameter, commandTarget))
                {
                    routedCommand.Execute(this.CommandParameter, commandTarget);
                }
            }
            else if (this.Command != null && this.Command.CanExecute(this.CommandParameter))
            {
                this.Command.Execute(this.CommandParameter);
            }
        }

        /// <summary>
        /// Coerces the value of the <see cref="InternalColour"/> dependency property when it is
        /// being set.
        /// </summary>
        /// <param name="s">
        /// The dependency object whose value is being coerced.
        /// </param>
        /// <param name="baseValue">
        /// The value being coerced.
        /// </param>
        /// <returns>
        /// The coerced value.
        /// </returns>
        private static Color CoerceInternalColour(DependencyObject s, Color baseValue)
        {
            RsColourPicker source = s as RsColourPicker;
            if (source == null)
            {
                return baseValue;
            }

            // InternalColour is coerced the same way as SelectedColour, so the wheel, cube,
            // sliders and palette can only hold greyscale values while IsGreyscale is true.
            if (source.IsGreyscale)
            {
                return ColourUtilities.RgbaToGreyscale(baseValue);
            }

            return baseValue;
        }

        /// <summary>
        /// Coerces the value of the <see cref="MainSelectorType"/> dependency property when it is
        /// being set.
        /// </summary>
        /// <param name="source">The dependency source whose types should be coerced.</param>
        /// <param name="baseValue">The base value for that is being set.</param>
        /// <returns>The coerced value.</returns>
        private static ColourPickerSelectorType CoerceMainSelectorType(
            DependencyObject source, ColourPickerSelectorType baseValue)
        {
            RsColourPicker picker = source as RsColourPicker;
            if (picker == null)
            {
                return baseValue;
            }

            // In greyscale mode the main selector is forced to None, since a wheel or cube would
            // offer colours that coercion would then discard.
            if (picker.IsGreyscale)
            {
                return ColourPickerSelectorType.None;
            }

            return baseValue;
        }

        /// <summary>
        /// Creates the default greyscale palette.
        /// </summary>
        /// <returns>The items that make up the greyscale palette.</returns>
        private static List<RsColourPaletteItem> CreateDefaultGreyscalePalette()
        {
            List<RsColourPaletteItem> colours = new List<RsColourPaletteItem>();
            const int steps = 64;
            for (int i = 0; i < steps; i++)
            {
                // The value runs from 0 up to 63/64 in steps of 1/64, with hue and saturation zero
                // and alpha fully opaque. Example: i = 32 gives value 0.5, a mid grey.
                var colour = new HsvColour(0.0, 0.0, (double)i / steps).ToRgbaColour(255);
                colours.Add(new RsColourPaletteItem(colour));
            }

            return colours;
        }

        /// <summary>
        /// Called when the value of the <see cref="Channels"/> dependency property changes.
        /// </summary>
        /// <param name="s">The dependency object whose property has changed.</param>
        /// <param name="oldValue">The old value of that property.</param>
        /// <param name="newValue">The new value of that property.</param>
        private static void OnChannelsChanged(
            DependencyObject s, ColourPickerChannels oldValue, ColourPickerChannels newValue)
        {
            RsColourPicker source = s as RsColourPicker;
            if (source == null)
            {
                return;
            }

            source.UpdateChannels();
        }

        /// <summary>
        /// Called when the value of the <see cref="IsGreyscale"/> dependency property changes.
        /// </summary>
        /// <param name="s">The dependency object whose property has changed.</param>
        /// <param name="oldValue">The old value of that property.</param>
        /// <param name="newValue">The new value of that property.</param>
        private static void OnGreyscaleChanged(DependencyObject s, bool oldValue, bool newValue)
        {
            RsColourPicker source = s as RsColourPicker;
            if (source == null)
            {
                return;
            }

            // Both the channel visibility and the palette depend on IsGreyscale, so both are
            // refreshed whenever it changes.
            source.UpdateChannels();
            source.UpdateGreyscalePalette();
            // The colours and the main selector type are coerced by IsGreyscale as well.
            source.CoerceValue(InternalColourProperty);
            source.CoerceValue(SelectedColourProperty);
            source.CoerceValue(MainSelectorTypeProperty);
        }

        /// <summary>
        /// Called when the value of the <see cref="InternalColour"/> dependency property
        /// changes.
        /// </summary>
        /// <param name="s">The dependency object whose property has changed.</param>
        /// <param name="oldValue">The old value of that property.</param>
        /// <param name="newValue">The new value of that property.</param>
        private static void OnInternalColourChanged(DependencyObject s, Color oldValue, Color newValue)
        {
            RsColourPicker source = s as RsColourPicker;
            if (source == null)
            {
                return;
            }

            // The flag is set only while the HSV handler pushes a converted value into
            // InternalColour. In that case the HSV side is already the source of truth and must
            // not be overwritten by a round-tripped conversion.
            if (!source._dontSyncColours)
            {
                HsvColour newHsv = source.InternalColour.ToHsvColour();
                if (source.InternalHsvColour != newHsv)
                {
                    // Make sure the HSV colour instance is synced with the RGB colour one so
                    // that any changes to this value is only propagated once to the
                    // SelectedColour property
                    source._dontSyncColours = true;
                    source.InternalHsvColour = newHsv;
                    source._dontSyncColours = false;
                }
            }

            // Any pending delayed update is cancelled on every change. In Delay mode a new timer
            // is then started, so SelectedColour is only updated once changes have stopped for 500
            // ms; in the other modes a stale tick can no longer overwrite the colour.
            if (source._timer != null)
            {
                source._timer.Stop();
                source._timer = null;
            }

            // Check if this change should be immediately propagated to the SelectedColour
            // dependency property and do that is so
            if (source.ColourUpdateMode == ColourPickerUpdateMode.Realtime)
            {
                // The equality check keeps SelectedColour from being set to the value it already
                // holds. That avoids a redundant change notification, command execution and
                // reference colour update.
                if (!source.SelectedColour.Equals(newValue))
                {
                    // SetCurrentValue is used so that a binding or local value set on
                    // SelectedColour by the consumer is kept rather than replaced.
                    source.SetCurrentValue(SelectedColourProperty, newValue);
                }
            }
            else if (source.ColourUpdateMode == ColourPickerUpdateMode.Delay)
            {
                // A new timer is created for each change instead of reusing one. OnTimerTick stops
                // and drops it, so each timer fires at most once. Example: three changes 100 ms
                // apart produce a single update 500 ms after the third.
                source._timer = new DispatcherTimer();
                source._timer.Interval = TimeSpan.FromMilliseconds(500);
                source._timer.Tick += source.OnTimerTick;
                source._timer.Start();
            }
        }

        /// <summary>
        /// Called when the value of the <see cref="InternalHsvColour"/> dependency property
        /// changes.
        /// </summary>
        /// <param name="s">The dependency object whose property has changed.</param>
        /// <param name="oldValue">The old value of that property.</param>
        /// <param name="newValue">The new value of that property.</param>
        private static void OnInternalHsvColourChanged(DependencyObject s, HsvColour oldValue, HsvColour newValue)
        {
            RsColourPicker source = s as RsColourPicker;
            if (source == null)
            {
                return;
            }

            // This change came from OnInternalColourChanged syncing the HSV value. Converting it
            // back to RGBA here would feed a rounded value into InternalColour again and trigger a
            // second propagation to SelectedColour.
            if (source._dontSyncColours)
            {
                return;
            }

            // The HSV value carries no alpha, so the current alpha of InternalColour is passed in.
            // Without it, a hue, saturation or value slider change would reset the alpha channel.
            Color newRgba = source.InternalHsvColour.ToRgbaColour(source.InternalColour.A);
            if (source.InternalColour != newRgba)
            {
                // Make sure the RGB colour instance is synced with the HSV colour one so
                // that any changes to this value is only propagated once to the SelectedColour
                // property
                source._dontSyncColours = true;
                source.InternalColour = newRgba;
                source._dontSyncColours = false;
            }
        }

        /// <summary>
        /// Called when one of the component colour controls (e.g. colour wheel, cube or slider)
        /// stops being dragged.
        /// </summary>
        /// <param name="sender">
        /// The object that raise this event.
        /// </param>
        /// <param name="e">
        /// Additional information about this event.
        /// </param>
        private void OnComponentDragFinished(
            DependencyObject sender, ColourSelectorDragControlDragFinishedEventArgs e)
        {
            // Pushing the colour only when it differs avoids redundant SelectedColour
            // notifications and command runs when a drag ended without changing anything.
            if (this.ColourUpdateMode == ColourPickerUpdateMode.OnDragFinished)
            {
                // Push the current internal colour of the wheel/cube/sliders to the selected
                // colour.
                if (!this.SelectedColour.Equals(this.InternalColour))
                {
                    this.SetSelectedColourValue(this.InternalColour);
                }
            }

            // The finished event is raised for every drag end in every mode, so each
            // BatchOperationStarted is matched by one finish.
            _batchOperationFinishedEvent.Raise(this, new ColourPickerBatchOperationFinishedEventArgs(this));
        }

        /// <summary>
        /// Called when one of the component colour controls (e.g. colour wheel, cube or slider)
        /// starts being dragged.
        /// </summary>
        /// <param name="sender">
        /// The object that raise this event.
        /// </param>
        /// <param name="e">
        /// Additional information about this event.
        /// </param>
        private void OnComponentDragStarted(
            DependencyObject sender, ColourSelectorDragControlDragStartedEventArgs e)
        {
            // Started and finished events are raised for every drag of the wheel, cube or any
            // slider, so a consumer can group the changes made during one drag.
            _batchOperationStartedEvent.Raise(this, new ColourPickerBatchOperationStartedEventArgs(this));
        }

        /// <summary>
        /// Called when the <see cref="RsColourCube"/> selected colour changes.
        /// </summary>
        /// <param name="sender">
        /// The object that raise this event.
        /// </param>
        /// <param name="e">
        /// Additional information about this event.
        /// </param>
        private void OnCubeSelectedColourChanged(
            RsColourCube sender, ColourCubeSelectedColourChangedEventArgs e)
        {
            this.TryUpdateInternalColour(e.NewColour);
        }

        /// <summary>
        /// Called when the <see cref="RsColourHexTextBox"/> selected colour changes.
        /// </summary>
        /// <param name="sender">
        /// The object that raise this event.
        /// </param>
        /// <param name="e">
        /// Additional information about this event.
        /// </param>
        private void OnHexTextboxColourChanged(
            ColourSelectorControlBase sender, ColourHexTextBoxColourChangedEventArgs e)
        {
            // There is nothing to call TryUpdateInternalColour as we need the value put directly
            // into the selected colour dependency property as it is validated. This original
            // new value could be different from the new colour
            if (this.ColourUpdateMode == ColourPickerUpdateMode.OnDragFinished &&
                !this.SelectedColour.Equals(e.NewColour))
            {
                // The hex text box has no drag either, so in OnDragFinished mode its validated
                // value is committed directly. In the other modes the value reaches SelectedColour
                // through the two-way InternalColour binding.
                SetSelectedColourValue(e.NewColour);
            }
        }

        /// <summary>
        /// Called whenever the selected colour from the <see cref="RsColourPalette" /> changes.
        /// </summary>
        /// <param name="sender">
        /// The object that raise this event.
        /// </param>
        /// <param name="e">
        /// Additional information about this event.
        /// </param>
        private void OnPaletteSelectionChanged(
            DependencyObject sender, ColourPaletteSelectedColourChangedEventArgs e)
        {
            // Picking a palette entry is not a drag. In OnDragFinished mode the colour the palette
            // wrote into InternalColour through its binding is committed here.
            if (this.ColourUpdateMode == ColourPickerUpdateMode.OnDragFinished)
            {
                // Push the current internal colour of the wheel/cube/sliders to the selected
                // colour.
                if (!this.SelectedColour.Equals(this.InternalColour))
                {
                    this.SetSelectedColourValue(this.InternalColour);
                }
            }

            // The palette's own old and new colours are forwarded, not the picker's SelectedColour
            // values. In greyscale mode they may differ from the coerced colour.
            _paletteSelectedColourChangedEvent.Raise(
                this,
                new ColourPickerPaletteSelectedColourChangedEventArgs(this, e.OldColour, e.NewColour));
        }

        /// <summary>
        /// Called when the <see cref="RsColourChannelSlider"/> selected colour changes.
        /// </summary>
        /// <param name="sender">
        /// The object that raise this event.
        /// </param>
        /// <param name="e">
        /// Additional information about this event.
        /// </param>
        private void OnSliderSelectedColourChanged(
        RsColourChannelSlider sender, ColourChannelSliderSelectedColourChangedEventArgs e)
        {
            // Typing into a slider's text box involves no drag, so no DragFinished event follows.
            // In OnDragFinished mode the typed value is therefore committed to SelectedColour
            // straight away.
            if (e.ChangeSource == ColourChannelSliderPart.TextBox &&
                this.ColourUpdateMode == ColourPickerUpdateMode.OnDragFinished &&
                !this.SelectedColour.Equals(e.NewColour))
            {
                SetSelectedColourValue(e.NewColour);
            }

            // Don't need to call TryUpdateInternalColour as this will be handled when the
            // colours are synced up. This is to make sure the HsvColour instance isn't replaced
            // but just copied.
        }
        
        /// <summary>
        /// Called whenever the <see cref="_timer"/> ticks.
        /// </summary>
        /// <param name="sender">
        /// The object that raise this event.
        /// </param>
        /// <param name="e">
        /// Additional information about this event.
        /// </param>
        private void OnTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped on its first tick, which makes it one-shot. If it kept running,
            // the internal colour would be pushed again every 500 ms.
            if (this._timer != null)
            {
                this._timer.Stop();
                this._timer = null;
            }

            // When the tick fires, SelectedColour receives whatever InternalColour holds at that
            // moment, which is the last value set before the pause.
            if (!this.SelectedColour.Equals(this.InternalColour))
            {
                this.SetSelectedColourValue(this.InternalColour);
            }
        }

        /// <summary>
        /// Called when the <see cref="RsColourWheel"/> selected colour changes.
        /// </summary>
        /// <param name="sender">
        /// The object that raise this event.
        /// </param>
        /// <param name="e">
        /// Additional information about this event.
        /// </param>
        private void OnWheelSelectedColourChanged(
            RsColourWheel sender, ColourWheelSelectedColourChangedEventArgs e)
        {
            this.TryUpdateInternalColour(e.NewColour);
        }

        /// <summary>
        /// Updates the value that is currently selected internally by the colour
        /// wheel/cube/slider to the new colour value.
        /// </summary>
        /// <param name="newColour">
        /// New colour value.
        /// </param>
        private void TryUpdateInternalColour(Color newColour)
        {
            // In OnDragFinished mode the wheel and cube events do not write InternalColour here.
            // The colour is committed to SelectedColour by OnComponentDragFinished from whatever
            // InternalColour holds when the drag ends.
            if (this.ColourUpdateMode != ColourPickerUpdateMode.OnDragFinished)
            {
                // The equality check avoids re-setting InternalColour to the same value. That
                // would needlessly restart the delay timer or re-run the sync.
                if (!this.InternalColour.Equals(newColour))
                {
                    this.InternalColour = newColour;
                }
            }
        }

        /// <summary>
        /// Updates the visibility of the RGB, hue/saturation and value channel controls based
        /// off the current values of the <see cref="Channels"/> and <see cref="IsGreyscale"/>
        /// dependency properties.
        /// </summary>
        private void UpdateChannels()
        {
            // Hue and saturation can't exist without value and value can't exist without hue
            // and saturation so if one of them is disabled then disable both
            this.ShowRgb = !IsGreyscale && this.Channels.HasFlag(ColourPickerChannels.Rgb);
            // In greyscale mode hue and saturation sliders are hidden, and the value slider is
            // shown even if Channels leaves out Hsv. Value alone is enough to pick a grey.
            this.ShowHueSat = !IsGreyscale && this.Channels.HasFlag(ColourPickerChannels.Hsv);
            this.ShowValue = IsGreyscale || this.Channels.HasFlag(ColourPickerChannels.Hsv);
        }

        private void UpdateGreyscalePalette()
        {
            if (_palette != null)
            {
                // The default greyscale palette is only used when no items source has been set. A
                // palette supplied by the consumer is never replaced.
                if (this.IsGreyscale &&
                    _palette.ItemsSource == null)
                {
                    // Reading Value creates the palette on first use only, so pickers that never
                    // enter greyscale mode never build it.
                    _palette.ItemsSource = _defaultGreyscalePalette.Value;
                }
                else if (!this.IsGreyscale &&
                         _palette.ItemsSource != null &&
                         _palette.ItemsSource.Equals(_defaultGreyscalePalette.Value))
                {
                    _palette.ItemsSource = null;
                }
            }
        }
        #endregion
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.RsColourPicker class
} // LORVIVIO.Editor.UI.ColourPicker.Controls
