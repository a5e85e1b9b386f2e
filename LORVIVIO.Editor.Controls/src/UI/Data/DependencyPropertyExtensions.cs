using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Represents a group of extension methods for the <see cref="DependencyProperty" />
    /// class.
    /// </summary>
    public static class DependencyPropertyExtensions
    {
        /// <summary>
        /// Adds a value-changed handler for the specified dependency property to the
        /// specified component.
        /// </summary>
        /// <typeparam name="T">
        /// The type of component to which the event handler is being added.
        /// </typeparam>
        /// <param name="property">The property to extend.</param>
        /// <param name="component">The component to add the event handler to.</param>
        /// <param name="handler">The value changed event handler to be set.</param>
        /// <exception cref="ArgumentNullException">
        /// If the specified property or the handler is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If the specified component is null or the component is not in the design mode and
        /// the component has been disposed.
        /// </exception>
        public static void AddValueChanged<T>(
            this DependencyProperty property, T component, EventHandler handler) where T : UIElement
        {
            // The descriptor is found for T, the static type, not the component's runtime type.
            property.Descriptor<T>().AddValueChanged(component, handler);
        }

        /// <summary>
        /// Adds a value-changed handler for the specified dependency property to the
        /// specified component.
        /// </summary>
        /// <param name="target">The target to add the event handler to.</param>
        /// <param name="property">The property to extend.</param>
        /// <param name="handle">The value changed event handler to be set.</param>
        /// <exception cref="ArgumentException">
        /// If the specified target is null or the target is not in the design mode and
        /// the target has been disposed.
        /// </exception>
        public static void AddValueChanged(
            this DependencyObject target, DependencyProperty property, EventHandler handle)
        {
            // The descriptor is looked up by the target's runtime type, unlike the generic
            // overload.
            DependencyPropertyDescriptor.FromProperty(property, target.GetType())
                                        .AddValueChanged(target, handle);
        }

        /// <summary>
        /// Caches a property descriptor for the input dependency property.
        /// </summary>
        /// <typeparam name="T">The type of the component itself.</typeparam>
        /// <param name="property">The property to extend.</param>
        /// <returns>
        /// A property descriptor for the input dependency property.
        /// </returns>
        public static PropertyDescriptor Descriptor<T>(this DependencyProperty property)
            where T : UIElement
        {
            // FromProperty returns a descriptor shared across calls for the same property and
            // type.
            return DependencyPropertyDescriptor.FromProperty(property, typeof(T));
        }

        /// <summary>
        /// Gets where a dependency property comes from when it is resolving its value.
        /// </summary>
        /// <param name="target">The target dependency object.</param>
        /// <param name="property">The property to extend.</param>
        /// <returns>
        /// Receives a value that tells where the value came from individually
        /// of the current resolved value.
        /// </returns>
        public static BaseValueSource GetValueSource(
            this DependencyObject target, DependencyProperty property)
        {
            ValueSource source = DependencyPropertyHelper.GetValueSource(target, property);
            // Only the base source is returned; animation, coercion and expression details of the
            // value source are dropped.
            return source.BaseValueSource;
        }

        /// <summary>
        /// Determines whether the given dependency property on the given target has not had a
        /// value explicitly set, where it is not located within an animation or a data
        /// binding.
        /// </summary>
        /// <param name="property">The property to extend.</param>
        /// <param name="target">The target dependency object.</param>
        /// <returns>
        /// True if the value source is <see cref="BaseValueSource.Default"/> or false
        /// otherwise.
        /// </returns>
        public static bool HasDefaultSource(
            this DependencyProperty property, DependencyObject target)
        {
            ValueSource valueSource =
                DependencyPropertyHelper.GetValueSource(target, property);
            // A coerced or animated value still counts as default when its base value comes from
            // the default.
            return valueSource.BaseValueSource == BaseValueSource.Default;
        }

        /// <summary>
        /// Determines whether the provided dependency property is currently bound to the
        /// given target.
        /// </summary>
        /// <param name="property">The property to extend.</param>
        /// <param name="target">The target dependency object.</param>
        /// <returns>
        /// True if this property is binding data; false otherwise.
        /// </returns>
        public static bool IsDataBound(
            this DependencyProperty property, DependencyObject target)
        {
            // Any binding expression counts, including multi and priority bindings.
            return BindingOperations.GetBindingExpressionBase(target, property) != null;
        }

        /// <summary>
        /// Removes a value-changed handler for the specified dependency property from the
        /// specified component.
        /// </summary>
        /// <typeparam name="T">
        /// The type of component to which the event handler is being removed.
        /// </typeparam>
        /// <param name="property">The property to extend.</param>
        /// <param name="component">The component to remove the event handler from.</param>
        /// <param name="handler">The value changed event handler to be removed.</param>
        /// <exception cref="ArgumentNullException">
        /// If the specified property or the handler is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If the specified component is null or the component is not in the design mode and
        /// the component has been disposed.
        /// </exception>
        public static void RemoveValueChanged<T>(
            this DependencyProperty property, T component, EventHandler handler) where T : UIElement
        {
            // The descriptor must be looked up by the same type as when the handler was added, or
            // the handler stays attached.
            property.Descriptor<T>().RemoveValueChanged(component, handler);
        }

        /// <summary>
        /// Removes a value-changed handler for the specified dependency property from the
        /// specified component.
        /// </summary>
        /// <param name="target">The target to remove the event handler from.</param>
        /// <param name="property">The property to extend.</param>
        /// <param name="handle">The value changed event handler to be removed.</param>
        /// <exception cref="ArgumentException">
        /// If the specified target is null or the target is not in the design mode and
        /// the target has been disposed.
        /// </exception>
        public static void RemoveValueChanged(
            this DependencyObject target, DependencyProperty property, EventHandler handle)
        {
            // Uses the runtime type, matching the non-generic AddValueChanged.
            DependencyPropertyDescriptor.FromProperty(property, target.GetType())
                                        .RemoveValueChanged(target, handle);
        }
    } // LORVIVIO.Editor.UI.Data.DependencyPropertyExtensions {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
