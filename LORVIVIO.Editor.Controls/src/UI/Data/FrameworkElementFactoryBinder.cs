using System.Windows;
using System.Windows.Data;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Represents a generic binder which will bind the specified framework element factory
    /// object to input dependency source objects and properties.
    /// </summary>
    internal class FrameworkElementFactoryBinder : IBinder
    {
        #region Fields

        /// <summary>
        /// The framework element factory object to bind to the source property.
        /// </summary>
        private readonly FrameworkElementFactory _factory;

        /// <summary>
        /// The target property to bind to.
        /// </summary>
        private readonly DependencyProperty _target;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkElementFactoryBinder" />
        /// class.
        /// </summary>
        /// <param name="factory">
        /// The factory object this binder will bind to input sources.
        /// </param>
        /// <param name="target">
        /// The target dependency property to bind to.
        /// </param>
        public FrameworkElementFactoryBinder(
            FrameworkElementFactory factory, DependencyProperty target)
        {
            // Neither argument is checked; a null surfaces only when To is called.
            this._factory = factory;
            this._target = target;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Binds the factory object this binder is wrapped around to the specified
        /// dependency source property.
        /// </summary>
        /// <param name="source">The source dependency object.</param>
        /// <param name="property">
        /// The source dependency property to bind this factory object to.
        /// </param>
        void IBinder.To(DependencyObject source, DependencyProperty property)
        {
            // The path is the source property itself and the source is fixed, so the binding does
            // not depend on a data context.
            Binding binding = new Binding()
            {
                Path = new PropertyPath(property),
                Source = source
            };

            // The binding is stored in the factory and applied to each element it later creates.
            this._factory.SetBinding(this._target, binding);
        }

        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.FrameworkElementFactoryBinder {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
