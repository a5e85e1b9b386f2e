/*
 * Shows selectable colours in a templated RsColourListBox and keeps its selection in step with the
 * inherited SelectedColour. Colours come from items declared in Items, from a bound ItemsSource,
 * or from a lazily built default palette. Items takes priority, and the other two reach the list
 * box only through the private ItemsSourceInternal binding. A selection in the list box writes
 * SelectedColour and raises SelectedColourChanged, while a SelectedColour set from code only moves
 * the list selection; the _ignoreSelectionChanged flag keeps these two paths from feeding back
 * into each other.
 */
namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Media;
    using LORVIVIO.Editor.UI.Data;

    /// <summary>
    /// Child elements written inside the palette in XAML are added to Items, which OnApplyTemplate
    /// copies into the list box.
    /// </summary>
    [ContentProperty("Items")]
    public class RsColourPalette : ColourSelectorControlBase
    {
        #region Fields
        public static readonly DependencyProperty ItemContainerStyleProperty;
        public static readonly DependencyProperty ItemsSourceInternalProperty;
        public static readonly DependencyProperty ItemsSourceProperty;
        public static readonly RoutedEvent SelectedColourChangedEvent;
        public static readonly DependencyProperty ShowAlphaProperty;

        private static readonly DependencyProperty<RsColourPalette, Style> _itemContainerStyle;
        private static readonly DependencyProperty<RsColourPalette, IEnumerable> _itemsSource;
        /// <summary>
        /// Holds the value actually bound to the list box's ItemsSource. Only UpdatePalette sets
        /// it, and it is left unset while Items holds entries.
        /// </summary>
        private static readonly DependencyProperty<RsColourPalette, IEnumerable> _itemsSourceInternal;
        private static readonly RoutedEvent<RsColourPalette, ColourPaletteSelectedColourChangedEventArgs> _selectedColourChangedEvent;
        private static readonly DependencyProperty<RsColourPalette, bool> _showAlpha;

        /// <summary>
        /// Built on the first use of Value, so a palette that has Items or an ItemsSource never
        /// creates the default list; each instance builds its own list.
        /// </summary>
        private readonly Lazy<IEnumerable<RsColourPaletteItem>> _defaultPalette;

        /// <summary>
        /// The PART_ColourListBox template child, which is null until a template supplying it is
        /// applied; methods that touch it check for null first.
        /// </summary>
        private RsColourListBox _colourListBox;
        /// <summary>
        /// True while this control changes the list selection or SelectedColour itself, so
        /// OnColourListBoxSelectionChanged ignores the resulting SelectionChanged events instead of
        /// raising SelectedColourChanged.
        /// </summary>
        private bool _ignoreSelectionChanged;
        #endregion Fields

        #region Constructors
        static RsColourPalette()
        {
            DependencyPropertyOverrideExtensions.OverrideDefaultValue<RsColourPalette>(FrameworkElement.DefaultStyleKeyProperty);

            // SelectedColourChanged bubbles, so an ancestor can handle selections from palettes
            // inside it.
            RoutedEventExtensions.InitialiseBubbleEvent<RsColourPalette, ColourPaletteSelectedColourChangedEventArgs>(ref _selectedColourChangedEvent, "SelectedColourChanged");
            SelectedColourChangedEvent = _selectedColourChangedEvent.Event;

            // ShowAlpha defaults to true and is registered with PropertyOptions.Inheritable; the
            // static GetShowAlpha and SetShowAlpha accessors let it be set on any
            // DependencyObject.
            DependencyPropertyInitialiseExtensions.Initialise<RsColourPalette, bool>(ref _showAlpha, "ShowAlpha", true, PropertyOptions.Inheritable);
            ShowAlphaProperty = _showAlpha.Property;
            // Only ItemsSource has a change callback. Reassigning it reruns UpdatePalette, which
            // has no effect while Items is not empty.
            DependencyPropertyInitialiseExtensions.Initialise<RsColourPalette, IEnumerable>(ref _itemsSource, "ItemsSource", OnItemsSourceChanged);
            ItemsSourceProperty = _itemsSource.Property;
            DependencyPropertyInitialiseExtensions.Initialise<RsColourPalette, IEnumerable>(ref _itemsSourceInternal, "ItemsSourceInternal");
            ItemsSourceInternalProperty = _itemsSourceInternal.Property;
            DependencyPropertyInitialiseExtensions.Initialise<RsColourPalette, Style>(ref _itemContainerStyle, "ItemContainerStyle");
            ItemContainerStyleProperty = _itemContainerStyle.Property;
        }

        public RsColourPalette()
        {
            _defaultPalette = new Lazy<IEnumerable<RsColourPaletteItem>>(() => { return CreateDefaultPalette(); });
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Raised by OnColourListBoxSelectionChanged when a list box selection changes
        /// SelectedColour; setting SelectedColour from code does not raise it here.
        /// </summary>
        public event UIEventHandler<RsColourPalette, ColourPaletteSelectedColourChangedEventArgs> SelectedColourChanged
        {
            add { _selectedColourChangedEvent.Add(this, value); }
            remove { _selectedColourChangedEvent.Remove(this, value); }
        }
        #endregion Events

        #region Properties
        /// <summary>
        /// Starts empty. While it has entries, the list box shows them and ItemsSource is ignored;
        /// OnApplyTemplate replaces it with a new list copied from the list box's items.
        /// </summary>
        public List<object> Items { get; private set; } = new List<object>();

        public Style ItemContainerStyle
        {
            get { return _itemContainerStyle.GetValue(this); }
            set { _itemContainerStyle.SetValue(this, value); }
        }

        /// <summary>
        /// Used only when Items is empty; a null or unset value falls back to the default palette.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return _itemsSource.GetValue(this); }
            set { _itemsSource.SetValue(this, value); }
        }

        public bool ShowAlpha
        {
            get { return _showAlpha.GetValue(this); }
            set { _showAlpha.SetValue(this, value); }
        }

        private IEnumerable ItemsSourceInternal
        {
            get { return _itemsSourceInternal.GetValue(this); }
            set { _itemsSourceInternal.SetValue(this, value); }
        }
        #endregion Properties

        public static bool GetShowAlpha(DependencyObject target)
        {
            return _showAlpha.GetValue(target);
        }

        public static void SetShowAlpha(DependencyObject target, bool value)
        {
            _showAlpha.SetValue(target, value);
        }

        /// <summary>
        /// Moves the palette onto a new template's list box: it detaches from the old one, fills
        /// the new one from Items, binds its ItemsSource, then refreshes the palette and the
        /// selection.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_colourListBox != null)
            {
                _colourListBox.SelectionChanged -= OnColourListBoxSelectionChanged;
                // Clearing the binding first returns the old list box to its own Items, which WPF
                // requires before Items.Clear; clearing then releases the items so they can be
                // added to the new list box.
                BindingOperations.ClearBinding(_colourListBox, ItemsControl.ItemsSourceProperty);
                _colourListBox.Items.Clear();
            }

            base.OnApplyTemplate();
            // Without a PART_ColourListBox part nothing is shown, but UpdatePalette below still
            // sets ItemsSourceInternal.
            _colourListBox = this.GetTemplateChild("PART_ColourListBox") as RsColourListBox;

            if (_colourListBox != null)
            {
                _colourListBox.SelectionChanged += OnColourListBoxSelectionChanged;

                // Items are added directly before the ItemsSource binding exists, so the list box
                // is not in ItemsSource mode while they are added.
                foreach (object item in Items)
                {
                    _colourListBox.Items.Add(item);
                }
                // Items becomes a new list of the list box's current items, which are only the
                // declared ones because the binding is not set yet; a later template application
                // repopulates from this list.
                Items = _colourListBox.Items.Cast<object>().ToList();

                _colourListBox.SetBinding(ItemsControl.ItemsSourceProperty,
                    new Binding("ItemsSourceInternal")
                    {
                        Source = this,
                        Mode = BindingMode.OneWay
                    });
            }

            // UpdatePalette runs first so the colours are in place before the current
            // SelectedColour is selected in the list.
            UpdatePalette();
            UpdateSelectedColour();
        }

        protected override void OnSelectedColourChanged(Color oldValue, Color newValue)
        {
            // Until a template provides the list box there is nothing to select; OnApplyTemplate
            // applies the current colour later.
            if (_colourListBox == null)
            {
                return;
            }

            UpdateSelectedColour();
        }

        /// <summary>
        /// Builds 96 entries: 64 opaque colours, followed by 32 that repeat the first 32 with alpha
        /// set to 127.
        /// </summary>
        private static List<RsColourPaletteItem> CreateDefaultPalette()
        {
            return new List<RsColourPaletteItem>()
            {
                new RsColourPaletteItem(Color.FromRgb(0, 0, 0)),
                new RsColourPaletteItem(Color.FromRgb(64, 64, 64)),
                new RsColourPaletteItem(Color.FromRgb(255, 0, 0)),
                new RsColourPaletteItem(Color.FromRgb(255, 106, 0)),
                new RsColourPaletteItem(Color.FromRgb(255, 216, 0)),
                new RsColourPaletteItem(Color.FromRgb(182, 255, 0)),
                new RsColourPaletteItem(Color.FromRgb(76, 255, 0)),
                new RsColourPaletteItem(Color.FromRgb(0, 255, 33)),
                new RsColourPaletteItem(Color.FromRgb(0, 255, 144)),
                new RsColourPaletteItem(Color.FromRgb(0, 255, 255)),
                new RsColourPaletteItem(Color.FromRgb(0, 148, 255)),
                new RsColourPaletteItem(Color.FromRgb(0, 38, 255)),
                new RsColourPaletteItem(Color.FromRgb(72, 0, 255)),
                new RsColourPaletteItem(Color.FromRgb(178, 0, 255)),
                new RsColourPaletteItem(Color.FromRgb(255, 0, 220)),
                new RsColourPaletteItem(Color.FromRgb(255, 0, 110)),
                new RsColourPaletteItem(Color.FromRgb(255, 255, 255)),
                new RsColourPaletteItem(Color.FromRgb(128, 128, 128)),
                new RsColourPaletteItem(Color.FromRgb(127, 0, 0)),
                new RsColourPaletteItem(Color.FromRgb(127, 51, 0)),
                new RsColourPaletteItem(Color.FromRgb(127, 106, 0)),
                new RsColourPaletteItem(Color.FromRgb(91, 127, 0)),
                new RsColourPaletteItem(Color.FromRgb(38, 127, 0)),
                new RsColourPaletteItem(Color.FromRgb(0, 127, 14)),
                new RsColourPaletteItem(Color.FromRgb(0, 127, 70)),
                new RsColourPaletteItem(Color.FromRgb(0, 127, 127)),
                new RsColourPaletteItem(Color.FromRgb(0, 74, 127)),
                new RsColourPaletteItem(Color.FromRgb(0, 19, 127)),
                new RsColourPaletteItem(Color.FromRgb(33, 0, 127)),
                new RsColourPaletteItem(Color.FromRgb(87, 0, 127)),
                new RsColourPaletteItem(Color.FromRgb(127, 0, 110)),
                new RsColourPaletteItem(Color.FromRgb(127, 0, 55)),
                new RsColourPaletteItem(Color.FromRgb(160, 160, 160)),
                new RsColourPaletteItem(Color.FromRgb(48, 48, 48)),
                new RsColourPaletteItem(Color.FromRgb(255, 127, 127)),
                new RsColourPaletteItem(Color.FromRgb(255, 178, 127)),
                new RsColourPaletteItem(Color.FromRgb(255, 233, 127)),
                new RsColourPaletteItem(Color.FromRgb(218, 255, 127)),
                new RsColourPaletteItem(Color.FromRgb(165, 255, 127)),
                new RsColourPaletteItem(Color.FromRgb(127, 255, 142)),
                new RsColourPaletteItem(Color.FromRgb(127, 255, 197)),
                new RsColourPaletteItem(Color.FromRgb(127, 255, 255)),
                new RsColourPaletteItem(Color.FromRgb(127, 201, 255)),
                new RsColourPaletteItem(Color.FromRgb(127, 146, 255)),
                new RsColourPaletteItem(Color.FromRgb(161, 127, 255)),
                new RsColourPaletteItem(Color.FromRgb(214, 127, 255)),
                new RsColourPaletteItem(Color.FromRgb(255, 127, 237)),
                new RsColourPaletteItem(Color.FromRgb(255, 127, 182)),
                new RsColourPaletteItem(Color.FromRgb(192, 192, 192)),
                new RsColourPaletteItem(Color.FromRgb(96, 96, 96)),
                new RsColourPaletteItem(Color.FromRgb(127, 63, 63)),
                new RsColourPaletteItem(Color.FromRgb(127, 89, 63)),
                new RsColourPaletteItem(Color.FromRgb(127, 116, 63)),
                new RsColourPaletteItem(Color.FromRgb(109, 127, 63)),
                new RsColourPaletteItem(Color.FromRgb(82, 127, 63)),
                new RsColourPaletteItem(Color.FromRgb(63, 127, 71)),
                new RsColourPaletteItem(Color.FromRgb(63, 127, 98)),
                new RsColourPaletteItem(Color.FromRgb(63, 127, 127)),
                new RsColourPaletteItem(Color.FromRgb(63, 100, 127)),
                new RsColourPaletteItem(Color.FromRgb(63, 73, 127)),
                new RsColourPaletteItem(Color.FromRgb(80, 63, 127)),
                new RsColourPaletteItem(Color.FromRgb(107, 63, 127)),
                new RsColourPaletteItem(Color.FromRgb(127, 63, 118)),
                new RsColourPaletteItem(Color.FromRgb(127, 63, 91)),
                new RsColourPaletteItem(Color.FromArgb(127, 0, 0, 0)),
                new RsColourPaletteItem(Color.FromArgb(127, 64, 64, 64)),
                new RsColourPaletteItem(Color.FromArgb(127, 255, 0, 0)),
                new RsColourPaletteItem(Color.FromArgb(127, 255, 106, 0)),
                new RsColourPaletteItem(Color.FromArgb(127, 255, 216, 0)),
                new RsColourPaletteItem(Color.FromArgb(127, 182, 255, 0)),
                new RsColourPaletteItem(Color.FromArgb(127, 76, 255, 0)),
                new RsColourPaletteItem(Color.FromArgb(127, 0, 255, 33)),
                new RsColourPaletteItem(Color.FromArgb(127, 0, 255, 144)),
                new RsColourPaletteItem(Color.FromArgb(127, 0, 255, 255)),
                new RsColourPaletteItem(Color.FromArgb(127, 0, 148, 255)),
                new RsColourPaletteItem(Color.FromArgb(127, 0, 38, 255)),
                new RsColourPaletteItem(Color.FromArgb(127, 72, 0, 255)),
                new RsColourPaletteItem(Color.FromArgb(127, 178, 0, 255)),
                new RsColourPaletteItem(Color.FromArgb(127, 255, 0, 220)),
                new RsColourPaletteItem(Color.FromArgb(127, 255, 0, 110)),
                new RsColourPaletteItem(Color.FromArgb(127, 255, 255, 255)),
                new RsColourPaletteItem(Color.FromArgb(127, 128, 128, 128)),
                new RsColourPaletteItem(Color.FromArgb(127, 127, 0, 0)),
                new RsColourPaletteItem(Color.FromArgb(127, 127, 51, 0)),
                new RsColourPaletteItem(Color.FromArgb(127, 127, 106, 0)),
                new RsColourPaletteItem(Color.FromArgb(127, 91, 127, 0)),
                new RsColourPaletteItem(Color.FromArgb(127, 38, 127, 0)),
                new RsColourPaletteItem(Color.FromArgb(127, 0, 127, 14)),
                new RsColourPaletteItem(Color.FromArgb(127, 0, 127, 70)),
                new RsColourPaletteItem(Color.FromArgb(127, 0, 127, 127)),
                new RsColourPaletteItem(Color.FromArgb(127, 0, 74, 127)),
                new RsColourPaletteItem(Color.FromArgb(127, 0, 19, 127)),
                new RsColourPaletteItem(Color.FromArgb(127, 33, 0, 127)),
                new RsColourPaletteItem(Color.FromArgb(127, 87, 0, 127)),
                new RsColourPaletteItem(Color.FromArgb(127, 127, 0, 110)),
                new RsColourPaletteItem(Color.FromArgb(127, 127, 0, 55))
            };
        }

        private static void OnItemsSourceChanged(DependencyObject s)
        {
            RsColourPalette rsColourPalette = (RsColourPalette)s;
            rsColourPalette.UpdatePalette();
        }

        /// <summary>
        /// Turns a list box selection into a SelectedColour change and a SelectedColourChanged
        /// event, unless this control caused the selection itself.
        /// </summary>
        private void OnColourListBoxSelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (_ignoreSelectionChanged)
            {
                return;
            }

            RsColourListBox listBox = (RsColourListBox)s;
            // The selected item is the palette item itself when the list box holds
            // RsColourPaletteItem objects, as the default palette does; with other data items, the
            // generated container is tried instead.
            RsColourPaletteItem newItem = listBox.SelectedItem as RsColourPaletteItem;
            if (newItem == null)
            {
                newItem = listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) as RsColourPaletteItem;
            }

            // A selection that resolves to no palette item changes nothing.
            if (newItem != null)
            {
                Color oldColour = SelectedColour;
                Color newColour = newItem.Colour;

                // Picking an entry whose colour already equals SelectedColour does nothing. For
                // example, with opaque black selected, the opaque 0,0,0 entry is ignored, but the
                // alpha 127 black entry differs and is applied.
                if (!oldColour.Equals(newColour))
                {
                    // The flag brackets the write so that any selection change the new colour
                    // triggers through OnSelectedColourChanged is ignored here instead of being
                    // handled again.
                    _ignoreSelectionChanged = true;
                    SetSelectedColourValue(newColour);
                    _ignoreSelectionChanged = false;

                    // Raised after the flag is cleared, carrying the colour before and after the
                    // change.
                    _selectedColourChangedEvent.Raise(
                        this, 
                        new ColourPaletteSelectedColourChangedEventArgs(this, oldColour, newColour));
                }
            }
        }

        /// <summary>
        /// Chooses what ItemsSourceInternal holds, but only while Items is empty; declared items
        /// leave it untouched.
        /// </summary>
        private void UpdatePalette()
        {
            // Falls back to the default palette when HasDefaultSource reports true for this
            // palette or ItemsSource is null. For example, setting ItemsSource to null after a
            // custom list restores the 96 default colours.
            bool useDefaultPalette = _itemsSource.HasDefaultSource(this) || ItemsSource == null;
            if (Items.Count == 0)
            {
                if (useDefaultPalette)
                {
                    ItemsSourceInternal = _defaultPalette.Value;
                }
                else
                {
                    ItemsSourceInternal = ItemsSource;
                }
            }
        }

        /// <summary>
        /// Moves the list selection to SelectedColour without raising SelectedColourChanged.
        /// </summary>
        private void UpdateSelectedColour()
        {
            // Returns early when there is no list box or the colour is already selected, so an
            // unchanged selection is not deselected and reselected.
            if (_colourListBox == null || _colourListBox.IsColourSelected(SelectedColour))
            {
                return;
            }

            // The flag makes OnColourListBoxSelectionChanged ignore the SelectionChanged events
            // from DeselectAll and SelectColour, so a colour set from code does not come back as a
            // user selection.
            _ignoreSelectionChanged = true;
            _colourListBox.DeselectAll();
            _colourListBox.SelectColour(SelectedColour);
            _ignoreSelectionChanged = false;
        }
    }
}
