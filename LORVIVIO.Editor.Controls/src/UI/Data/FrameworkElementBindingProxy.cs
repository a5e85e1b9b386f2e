using System.Windows;
using System.Windows.Data;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Creates a two directional binding that allows the first <see cref="FrameworkElement"/> to
    /// which this object is bound to in the visual tree.
    /// </summary>
    public class FrameworkElementBindingProxy : Freezable
    {
        #region Fields
        /// <summary>
        /// Represents the underlying dependency property that is used as the backing for the
        /// <see cref="Element"/> property.
        /// </summary>
        public static readonly DependencyProperty ElementProperty;
        /// <summary>
        /// A typed wrapper around ElementProperty, used for reads through GetValue.
        /// </summary>
        private static readonly DependencyProperty<FrameworkElementBindingProxy, FrameworkElement> _element;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="FrameworkElementBindingProxy"/> class.
        /// </summary>
        static FrameworkElementBindingProxy()
        {
            // Runs first, because ElementProperty is read from the wrapper just after.
            DependencyPropertyInitialiseExtensions.Initialise(ref _element, nameof(Element));
            ElementProperty = _element.Property;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkElementBindingProxy"/> class.
        /// </summary>
        public FrameworkElementBindingProxy()
        {
            // With no Path and BindsDirectlyToSource set, the value is the nearest
            // FrameworkElement ancestor itself rather than one of its properties.
            this.Bind(
                ElementProperty,
                new Binding()
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(FrameworkElement), 1),
                    BindsDirectlyToSource = true
                });
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the value given to the <see cref="FrameworkElement"/> to which this instance is
        /// attached to.
        /// </summary>
        /// <remarks>
        /// The property is the public representation of the <see cref="ElementProperty"/> and is
        /// read only.
        /// </remarks>
        public FrameworkElement Element => _element.GetValue(this);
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
            // WPF calls this for clones, and each clone rebinds to its own nearest ancestor.
            return new FrameworkElementBindingProxy();
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.FrameworkElementBindingProxy {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
