/*
 * Shows a list of string names as checkable rows in a WPF user control and summarises the checked
 * ones as one line of text. The string list arrives through ItemsSource, and OnSourceChanged
 * rebuilds Items with every row checked. Later collection-change events from that list rebuild
 * Items the same way. SetText is the one place that turns the rows into SelectedItems, Text and a
 * SelectionChanged event. It runs after a source change, a checkbox toggle, or a change to either
 * default text. Text falls back to DefaultEmptyText when nothing is checked and to DefaultFullText
 * when every row is checked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LORVIVIO.UniversalLog
{
    /// <summary>
    /// Interaction logic for ContextFilter.xaml
    /// </summary>
    public partial class ContextFilter : UserControl
    {
        /// <summary>
        /// One checkable row: the item's name plus whether it is currently part of the selection.
        /// </summary>
        public class ItemViewModel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private bool m_isChecked;

            private string m_name;

            /// <summary>
            /// SetText reads this flag to decide whether the row's name joins the summary and
            /// SelectedItems.
            /// </summary>
            public bool IsChecked
            {
                get { return this.m_isChecked; }
                set
                {
                    this.m_isChecked = value;
                }
            }

            public string Name
            {
                get { return this.m_name; }
                set
                {
                    this.m_name = value;
                    this.OnPropertyChange(ref this.m_name, value, "Name");
                }
            }

            /// <summary>
            /// Stores newValue and raises PropertyChanged for propertyName, but returns without
            /// raising anything when the field already equals the new value.
            /// </summary>
            private void OnPropertyChange<T>(ref T field, T newValue, string propertyName)
            {
                if (Object.Equals(field, newValue))
                {
                    return;
                }
                field = newValue;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// Registered with OnSourceChanged so that a new list rebuilds Items, whether it is set in
        /// code or by a binding.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource",
            typeof(IList<String>),
            typeof(ContextFilter),
            new UIPropertyMetadata(null, new PropertyChangedCallback(OnSourceChanged)));

        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems",
            typeof(List<String>),
            typeof(ContextFilter),
            new UIPropertyMetadata(new List<String>()));

        /// <summary>
        /// Holds the summary shown to the user; it has no callback of its own, and SetText is what
        /// writes it.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
           "Text",
           typeof(string),
           typeof(ContextFilter),
           new UIPropertyMetadata(String.Empty, null));

        /// <summary>
        /// Changing either default text reruns SetText, so the summary can switch to the new
        /// wording without a selection change.
        /// </summary>
        public static readonly DependencyProperty DefaultEmptyTextProperty = DependencyProperty.Register(
           "DefaultEmptyText",
           typeof(string),
           typeof(ContextFilter),
           new UIPropertyMetadata(String.Empty, new PropertyChangedCallback(OnDefaultEmptyTextChanged)));

        public static readonly DependencyProperty DefaultFullTextProperty = DependencyProperty.Register(
           "DefaultFullText",
           typeof(string),
           typeof(ContextFilter),
           new UIPropertyMetadata(String.Empty, new PropertyChangedCallback(OnDefaultFullTextChanged)));


        /// <summary>
        /// Raised by SetText, after SelectedItems and Text have been updated.
        /// </summary>
        public event EventHandler SelectionChanged;

        public IList<String> ItemsSource
        {
            get { return (IList<String>)GetValue(ItemsSourceProperty); }
            set
            {
                SetValue(ItemsSourceProperty, value);
                // SetValue has already run OnSourceChanged, and WPF bindings write the value
                // without passing through this setter, so every path relies on the callback rather
                // than on this call.
                SetText();
            }
        }

        public List<String> SelectedItems
        {
            get { return (List<String>)GetValue(SelectedItemsProperty); }
            set
            {
                SetValue(SelectedItemsProperty, value);
            }
        }

        /// <summary>
        /// Text placed between names in the summary, with a space on each side; the constructor
        /// sets it to "&amp;".
        /// </summary>
        public string Delimiter
        {
            get;
            set;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set 
            {
                SetValue(TextProperty, value);
            }
        }

        public string DefaultEmptyText
        {
            get { return (string)GetValue(DefaultEmptyTextProperty); }
            set
            {
                SetValue(DefaultEmptyTextProperty, value);
            }
        }

        public string DefaultFullText
        {
            get { return (string)GetValue(DefaultFullTextProperty); }
            set
            {
                SetValue(DefaultFullTextProperty, value);
            }
        }

        /// <summary>
        /// Row models rebuilt from the source list; SetText walks them in order to build the
        /// summary.
        /// </summary>
        public ObservableCollection<ItemViewModel> Items { get; set; }

        /// <summary>
        /// Each new source that raises collection changes gets a handler added; the old source
        /// has its handler removed, so its later changes no longer rebuild Items.
        /// </summary>
        private static void OnSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ContextFilter)sender).Items.Clear();
            if (e.OldValue is INotifyCollectionChanged)
            {
                (e.OldValue as INotifyCollectionChanged).CollectionChanged -=
                    new NotifyCollectionChangedEventHandler(((ContextFilter)sender).ContextFilter_CollectionChanged);
            }
            // With a null source, Items stays empty and SetText is not called, so Text keeps its
            // previous value.
            if (e.NewValue != null)
            {
                if (e.NewValue is INotifyCollectionChanged)
                {
                    (e.NewValue as INotifyCollectionChanged).CollectionChanged += 
                        new NotifyCollectionChangedEventHandler(((ContextFilter)sender).ContextFilter_CollectionChanged);
                }

                // Every row starts checked, so a fresh non-empty source reads as fully selected
                // and Text becomes DefaultFullText once SetText runs.
                foreach (String item in (e.NewValue as IEnumerable<String>))
                {
                    ItemViewModel viewModel = new ItemViewModel();
                    viewModel.IsChecked = true;
                    viewModel.Name = item;
                    ((ContextFilter)sender).Items.Add(viewModel);
                }
                ((ContextFilter)sender).SetText();
            }
        }

        /// <summary>
        /// Any add, remove or reset in the hooked list rebuilds all rows from the whole list, so
        /// every row is checked again and earlier unchecked choices are lost.
        /// </summary>
        private void ContextFilter_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Items.Clear();
            foreach (String item in (sender as IList<String>))
            {
                ItemViewModel viewModel = new ItemViewModel();
                viewModel.IsChecked = true;
                viewModel.Name = item;
                this.Items.Add(viewModel);
            }
            this.SetText();
        }

        public ContextFilter()
        {
            // Items is created before InitializeComponent so that it already exists if the XAML
            // sets ItemsSource and OnSourceChanged clears it.
            this.Items = new ObservableCollection<ItemViewModel>();
			this.Delimiter = "&";
            this.InitializeComponent();
        }

        /// <summary>
        /// Builds the summary from checked rows in order. Example: rows A (checked), B (checked)
        /// and C (unchecked) with Delimiter "&amp;" give the text "A &amp; B" and fullText false,
        /// so Text becomes "A &amp; B" and SelectedItems holds A and B.
        /// </summary>
        private void SetText()
        {
            string text = string.Empty;
            // Stays true only while no unchecked row has been seen; with no rows at all it stays
            // true, but the empty-text branch below is tested first.
            bool fullText = true;
			int itemsAdded = 0;

            List<string> selectedItems = new List<string>();

            foreach (ItemViewModel item in this.Items)
            {
                if (item.IsChecked)
                {
					if (itemsAdded != 0)
					{
						string delimiter = " " + Delimiter ?? "&";
						text += delimiter + " " + item.Name;
					}
					else
					{
						text += item.Name;
					}

					itemsAdded++;

                    selectedItems.Add(item.Name);
                }
                else
                {
                    fullText = false;
                }
            }

            // Nothing is updated or raised when the joined text equals the current Text.
            if (this.Text != text)
            {
                // A new List instance is stored, so the property's reference changes on every
                // update that gets this far.
                this.SelectedItems = new List<string>(selectedItems);
                // The order matters here: an empty join wins over fullText, so a control with no
                // rows shows DefaultEmptyText.
                if (string.IsNullOrWhiteSpace(text))
                {
                    this.Text = this.DefaultEmptyText;
                }
                else if (fullText)
                {
                    this.Text = this.DefaultFullText;
                }
                else
                {
                    this.Text = text;
                }

                if (this.SelectionChanged != null)
                {
                    this.SelectionChanged(this, EventArgs.Empty);
                }
            }
        }

        private static void OnDefaultEmptyTextChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            // Ignores senders that are not a ContextFilter; otherwise it recomputes the summary
            // with the new default text.
            ContextFilter contextFilter = s as ContextFilter;
            if (contextFilter == null)
            {
                return;
            }
            contextFilter.SetText();
        }

        private static void OnDefaultFullTextChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            ContextFilter contextFilter = s as ContextFilter;
            if (contextFilter == null)
            {
                return;
            }
            contextFilter.SetText();
        }

        /// <summary>
        /// Checking or unchecking a row's box recomputes the summary and may raise
        /// SelectionChanged.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.SetText();
        }

        private void CheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            this.SetText();
        }
    }

} // LORVIVIO.UniversalLog namespace
