using System.Windows;
using System.Windows.Data;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Creates a two directional binding that allows the first <see cref="FrameworkElement"/> to
    /// which this object is bound to in the visual tree.
    /// </summary>
    public class TemplatedParentBindingProxy : Freezable
    {
        #region Fields
        /// <summary>
        /// Represents the underlying dependency property that is used as the backing for the
        /// <see cref="TemplatedParent"/> property.
        /// </summary>
        public static readonly DependencyProperty TemplatedParentProperty;
        /// <summary>
        /// The owner type argument here is this class. The
        /// backing property is registered through that wrapper.
        /// </summary>
        private static readonly DependencyProperty<TemplatedParentBindingProxy, FrameworkElement> _templatedParent;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="TemplatedParentBindingProxy"/> class.
        /// </summary>
        static TemplatedParentBindingProxy()
        {
            // Must complete before TemplatedParentProperty is read from the wrapper on the next
            // line.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _templatedParent,
                nameof(TemplatedParent));
            TemplatedParentProperty = _templatedParent.Property;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplatedParentBindingProxy"/> class.
        /// </summary>
        public TemplatedParentBindingProxy()
        {
            // Resolves only when the proxy sits inside a control template. Elsewhere the binding
            // finds no source and the property keeps its default value.
            this.Bind(
                TemplatedParentProperty,
                new Binding()
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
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
        /// The property is the public representation of the <see cref="TemplatedParentProperty"/> and is
        /// read only.
        /// </remarks>
        public FrameworkElement TemplatedParent => _templatedParent.GetValue(this);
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
            // Each clone sets up the templated-parent binding again for its own context.
            return new TemplatedParentBindingProxy();
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.TemplatedParentBindingProxy {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
