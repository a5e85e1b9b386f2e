using System.Windows;
using System.Windows.Data;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Represents a number of extensions to the <see cref="Binding"/> class.
    /// </summary>
    public static class BindingExtensions
    {
        /// <summary>
        /// Represents the binding helper method that creates a '<see cref="IBinder"/>'
        /// object which will assist in the setting up of the actual binding.
        /// </summary>
        /// <param name="factory">
        /// The assets framework element factory object to bind this factory to.
        /// </param>
        /// <param name="target">
        /// The target dependency property to bind from.
        /// </param>
        /// <returns>
        /// An instance of the '<see cref="IBinder"/>' class that can assist in the completion
        /// of the binding setup.
        /// </returns>
        public static IBinder Bind(
            this FrameworkElementFactory factory, DependencyProperty target)
        {
            // Nothing is bound yet; the returned binder completes the binding when its To method
            // is called.
            return new FrameworkElementFactoryBinder(factory, target);
        }

        /// <summary>
        /// Represents the binding helper method that binds the specified binding object
        /// to the provided target property.
        /// </summary>
        /// <param name="target">
        /// The target property to bind to.
        /// </param>
        /// <param name="property">
        /// The property to bind to.
        /// </param>
        /// <param name="binding">
        /// The binding object to use.
        /// </param>
        public static void Bind(
            this DependencyObject target,
            DependencyProperty property,
            BindingBase binding)
        {
            // Replaces any binding or local value already present on the property.
            BindingOperations.SetBinding(target, property, binding);
        }

        /// <summary>
        /// Represents a more simple binding helper method that builds the required binding
        /// setup for the specified property and its source.
        /// </summary>
        /// <param name="property">
        /// The source property.
        /// </param>
        /// <param name="target">
        /// The target property.
        /// </param>
        /// <param name="source">
        /// The source object.
        /// </param>
        public static void Bind(
            this DependencyProperty property,
            DependencyObject target,
            DependencyObject source)
        {
            // The same property serves as both the source path and the target, so source and
            // target must both carry it.
            Binding linkBinding = new Binding()
            {
                Path = new PropertyPath(property),
                Source = source
            };

            // A one-to-one link: the target follows the source's value of the same property.
            BindingOperations.SetBinding(target, property, linkBinding);
        }

        /// <summary>
        /// Binds the specified target property to the input source object by creating a
        /// new binding operation with the provided path property.
        /// </summary>
        /// <param name="target">
        /// The target property.
        /// </param>
        /// <param name="property">
        /// The property to bind to.
        /// </param>
        /// <param name="path">
        /// The path to the source object.
        /// </param>
        /// <param name="source">
        /// The source object.
        /// </param>
        public static void Bind(
            this DependencyObject target,
            DependencyProperty property,
            string path,
            object source)
        {
            // The path is parsed by the binding, so it may name a nested property path.
            Binding binding = new Binding(path)
            {
                Source = source
            };

            // Delegates to the overload above so all such bindings go through BindingOperations.
            target.Bind(property, binding);
        }

        /// <summary>
        /// Builds the required binding setup for the specified source property.
        /// </summary>
        /// <param name="element">
        /// The framework element.
        /// </param>
        /// <param name="property">
        /// The property to bind to.
        /// </param>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="sourceProperty">
        /// The source property.
        /// </param>
        public static void BindTwoWay(
            this FrameworkElement element,
            DependencyProperty property,
            object source,
            DependencyProperty sourceProperty)
        {
            // TwoWay writes the element's changes back to the source's property, so that property
            // must be writable.
            Binding linkBinding = new Binding()
            {
                Path = new PropertyPath(sourceProperty),
                Source = source,
                Mode = BindingMode.TwoWay
            };

            // Replaces any earlier binding on this property of the element.
            element.SetBinding(property, linkBinding);
        }

        /// <summary>
        /// Sets the direct binding between the specified dependency property and the
        /// specified element.
        /// </summary>
        /// <param name="element">
        /// The framework element.
        /// </param>
        /// <param name="property">
        /// The dependency property on which to apply the direct binding.
        /// </param>
        /// <param name="source">
        /// The source object the binding is existing between.
        /// </param>
        public static void SetDirectBinding(
            this FrameworkElement element,
            DependencyProperty property,
            object source)
        {
            // With no path and BindsDirectlyToSource, the bound value is the source object itself.
            Binding directBinding = new Binding()
            {
                BindsDirectlyToSource = true,
                Source = source
            };
            // Replaces any earlier binding on this property of the element.
            element.SetBinding(property, directBinding);
        }
    } // LORVIVIO.Editor.UI.Data.BindingExtensions {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
