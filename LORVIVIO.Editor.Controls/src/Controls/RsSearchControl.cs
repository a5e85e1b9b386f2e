using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A search box. Typing text starts a search and clearing the text (or pressing Escape)
    /// stops it; the template shows a text box bound to <see cref="SearchText"/>.
    /// </summary>
    public class RsSearchControl : Control
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="SearchText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty;

        /// <summary>
        /// Identifies the <see cref="SearchStarted"/> routed event.
        /// </summary>
        public static readonly RoutedEvent SearchStartedEvent;

        /// <summary>
        /// Identifies the <see cref="SearchStopped"/> routed event.
        /// </summary>
        public static readonly RoutedEvent SearchStoppedEvent;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsSearchControl"/> class.
        /// </summary>
        static RsSearchControl()
        {
            SearchTextProperty =
                DependencyProperty.Register(
                    "SearchText",
                    typeof(string),
                    typeof(RsSearchControl),
                    new FrameworkPropertyMetadata(
                        String.Empty,
                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                        OnSearchTextChanged));
            SearchStartedEvent =
                EventManager.RegisterRoutedEvent(
                    "SearchStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RsSearchControl));
            SearchStoppedEvent =
                EventManager.RegisterRoutedEvent(
                    "SearchStopped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RsSearchControl));
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsSearchControl),
                new FrameworkPropertyMetadata(typeof(RsSearchControl)));
        }
        #endregion // Constructors

        #region Events
        /// <summary>
        /// Occurs when the search text changes to a non-empty text.
        /// </summary>
        public event RoutedEventHandler SearchStarted
        {
            add { this.AddHandler(SearchStartedEvent, value); }
            remove { this.RemoveHandler(SearchStartedEvent, value); }
        }

        /// <summary>
        /// Occurs when the search text is cleared.
        /// </summary>
        public event RoutedEventHandler SearchStopped
        {
            add { this.AddHandler(SearchStoppedEvent, value); }
            remove { this.RemoveHandler(SearchStoppedEvent, value); }
        }
        #endregion // Events

        #region Properties
        /// <summary>
        /// Gets or sets the text being searched for.
        /// </summary>
        public string SearchText
        {
            get { return (string)this.GetValue(SearchTextProperty); }
            set { this.SetValue(SearchTextProperty, value); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Clears the search when Escape is pressed.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && !String.IsNullOrEmpty(this.SearchText))
            {
                this.SetCurrentValue(SearchTextProperty, String.Empty);
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Raises <see cref="SearchStarted"/> for a non-empty text and
        /// <see cref="SearchStopped"/> for an empty one.
        /// </summary>
        private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RsSearchControl control = (RsSearchControl)d;
            RoutedEvent routedEvent = String.IsNullOrEmpty((string)e.NewValue) ? SearchStoppedEvent : SearchStartedEvent;
            control.RaiseEvent(new RoutedEventArgs(routedEvent, control));
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsSearchControl {Class}
} // LORVIVIO.Editor.Controls {Namespace}
