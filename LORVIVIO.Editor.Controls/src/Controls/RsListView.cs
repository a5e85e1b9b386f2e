using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A list view that uses the theme style keyed by its own type and lets derived classes
    /// move the anchor of extended selection.
    /// </summary>
    public class RsListView : ListView
    {
        #region Fields
        /// <summary>
        /// The list box's own anchor of extended selection, which it does not make public.
        /// </summary>
        private static readonly PropertyInfo _anchorItemProperty =
            typeof(ListBox).GetProperty("AnchorItem", BindingFlags.Instance | BindingFlags.NonPublic);
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsListView"/> class.
        /// </summary>
        static RsListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsListView),
                new FrameworkPropertyMetadata(typeof(RsListView)));
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsListView"/> class.
        /// </summary>
        public RsListView()
        {
            this.Loaded += this.OnLoaded;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the item that extended (shift) selection starts from.
        /// </summary>
        protected object AnchorItem
        {
            get { return _anchorItemProperty?.GetValue(this); }
            set { _anchorItemProperty?.SetValue(this, value); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Called once the control is loaded; makes sure the style keyed by this type is used.
        /// </summary>
        /// <param name="sender">
        /// The control that was loaded.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.DefaultStyleKey = typeof(RsListView);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsListView {Class}
} // LORVIVIO.Editor.Controls {Namespace}
