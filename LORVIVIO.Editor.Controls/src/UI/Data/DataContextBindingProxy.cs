using System.Windows;
using System.Windows.Data;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Creates a two directional binding that allows the data context on a
    /// <see cref="FrameworkElement"/> to be mapped onto this object.
    /// </summary>
    public class DataContextBindingProxy : Freezable
    {
        #region Fields
        /// <summary>
        /// Represents the underlying dependency property that is used as the backing for the
        /// <see cref="DataContext"/> property.
        /// </summary>
        public static readonly DependencyProperty DataContextProperty;
        /// <summary>
        /// A typed wrapper around DataContextProperty, used for reads through GetValue.
        /// </summary>
        private static readonly DependencyProperty<DataContextBindingProxy, object> _dataContext;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="DataContextBindingProxy"/> class.
        /// </summary>
        static DataContextBindingProxy()
        {
            // Must run before the public field is assigned, since the assignment reads the
            // wrapper's Property.
            DependencyPropertyInitialiseExtensions.Initialise(ref _dataContext, nameof(DataContext));
            DataContextProperty = _dataContext.Property;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataContextBindingProxy"/> class.
        /// </summary>
        public DataContextBindingProxy()
        {
            // AncestorLevel 1 takes the nearest FrameworkElement above the proxy. This relies on
            // the proxy being a Freezable inside that element's tree, for example in its
            // Resources, for the lookup to resolve.
            this.Bind(
                DataContextProperty,
                new Binding()
                {
                    RelativeSource = new RelativeSource(
                        RelativeSourceMode.FindAncestor,
                        typeof(FrameworkElement),
                        1),
                    Path = new PropertyPath(FrameworkElement.DataContextProperty)
                });
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the value given to the <see cref="FrameworkElement"/> to which this instance is
        /// attached to.
        /// </summary>
        /// <remarks>
        /// The property is the public representation of the <see cref="DataContextProperty"/> and
        /// is read only.
        /// </remarks>
        public object DataContext => _dataContext.GetValue(this);
        #endregion Properties

        #region Methods
        /// <summary>
        /// Creates a new instance of this object.
        /// </summary>
        /// <returns>
        /// A new instance of this object.
        /// </returns>
        protected override Freezable CreateInstanceCore()
        {
            // Clones and frozen copies created by WPF call this, and the constructor sets up the
            // same ancestor binding again on each copy.
            return new DataContextBindingProxy();
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.DataContextBindingProxy {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
