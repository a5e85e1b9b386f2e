using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORVIVIO.Editor.Controls.Commands
{
    /// <summary>
    /// A tool bar tray filled from a collection: each item becomes a tool bar whose data
    /// context is the item and whose buttons are the item's Children.
    /// </summary>
    public class RsToolBarTray : ToolBarTray
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="ItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                "ItemsSource",
                typeof(IEnumerable),
                typeof(RsToolBarTray),
                new FrameworkPropertyMetadata(null, OnItemsSourceChanged));
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsToolBarTray"/> class.
        /// </summary>
        static RsToolBarTray()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsToolBarTray),
                new FrameworkPropertyMetadata(typeof(RsToolBarTray)));
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the items the tool bars are made from.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Follows the new collection and remakes the tool bars.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RsToolBarTray tray = (RsToolBarTray)d;
            if (e.OldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= tray.OnItemsCollectionChanged;
            }

            if (e.NewValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += tray.OnItemsCollectionChanged;
            }

            tray.RecreateToolBars();
        }

        /// <summary>
        /// Remakes the tool bars when the collection changes.
        /// </summary>
        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RecreateToolBars();
        }

        /// <summary>
        /// Makes one tool bar per item.
        /// </summary>
        private void RecreateToolBars()
        {
            this.ToolBars.Clear();
            IEnumerable items = this.ItemsSource;
            if (items == null)
            {
                return;
            }

            foreach (object item in items)
            {
                ToolBar toolBar = new ToolBar { DataContext = item };
                toolBar.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Children"));
                toolBar.SetBinding(UIElement.VisibilityProperty, new Binding("IsVisible") { Converter = new BooleanToVisibilityConverter(), FallbackValue = Visibility.Visible });
                this.ToolBars.Add(toolBar);
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Commands.RsToolBarTray {Class}
} // LORVIVIO.Editor.Controls.Commands {Namespace}
