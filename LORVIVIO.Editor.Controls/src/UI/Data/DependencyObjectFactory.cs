using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup.Primitives;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Represents an object that can be used to create copies of a specific dependency object.
    /// </summary>
    public abstract class DependencyObjectFactory
    {
        #region Fields
        /// <summary>
        /// Called once for each Build, so every product is a fresh instance.
        /// </summary>
        private readonly Func<DependencyObject> _creator;
        /// <summary>
        /// Applied in the order they were captured, so a later setter for the same property
        /// overwrites an earlier one.
        /// </summary>
        private readonly List<Setter> _setters;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DependencyObjectFactory"/> class.
        /// </summary>
        /// <param name="creator">
        /// The delegate to call when creating new dependency objects from this factory.
        /// </param>
        internal DependencyObjectFactory(Func<DependencyObject> creator)
        {
            _creator = creator;
            _setters = new List<Setter>();
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Creates a new dependency object factory for the specified subject with all specified
        /// properties already captured.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the objects that will be created from the factory.
        /// </typeparam>
        /// <param name="subject">
        /// The object whose properties should be used when currently when capturing.
        /// </param>
        /// <returns>
        /// The newly created instance of this class.
        /// </returns>
        public static DependencyObjectFactory<T> Create<T>(T subject)
            where T : DependencyObject, new()
        {
            // Only properties that MarkupWriter reports for the subject are captured. Values
            // coming from styles, templates or inheritance are not copied.
            DependencyObjectFactory<T> factory = new DependencyObjectFactory<T>();
            foreach (DependencyProperty dp in EnumerateDependencyProperties(subject))
            {
                // Each property becomes either a binding or a value setter, never both.
                factory.Capture(subject, dp);
            }

            return factory;
        }

        /// <summary>
        /// Creates a new dependency object of the type that this factory instance represents.
        /// </summary>
        /// <returns>
        /// A newly created dependency object.
        /// </returns>
        public DependencyObject Build()
        {
            // Setters run after construction, so anything set in T's constructor is overwritten
            // for captured properties.
            DependencyObject target = _creator();
            foreach (Setter setter in _setters)
            {
                // The same captured value object is handed to every built object, so a mutable
                // value is shared among all products.
                setter.Set(target);
            }

            return target;
        }

        /// <summary>
        /// Sets the specified binding for the given dependency property.
        /// </summary>
        /// <param name="dp">
        /// The dependency property whose current binding should be captured.
        /// </param>
        /// <param name="binding">
        /// The binding the specified dependency property is currently using.
        /// </param>
        internal void SetBinding(DependencyProperty dp, BindingBase binding)
        {
            _setters.Add(new SetBindingSetter(dp, binding));
        }

        /// <summary>
        /// Sets the specified value for the given dependency property.
        /// </summary>
        /// <param name="dp">
        /// The dependency property whose current value should be captured.
        /// </param>
        /// <param name="value">
        /// The value the specified dependency property is contains.
        /// </param>
        internal void SetValue(DependencyProperty dp, object value)
        {
            _setters.Add(new SetValueSetter(dp, value));
        }

        /// <summary>
        /// Enumerates all the dependency properties that have been assigned on the specified
        /// dependency object in xaml.
        /// </summary>
        /// <param name="subject">
        /// The subject whose dependency properties should be enumerated.
        /// </param>
        /// <returns>
        /// A collection containing the dependency properties of the specified dependency object
        /// that were assigned in xaml.
        /// </returns>
        private static IEnumerable<DependencyProperty> EnumerateDependencyProperties(DependencyObject subject)
        {
            MarkupObject markupObject = MarkupWriter.GetMarkupObjectFor(subject);
            foreach(MarkupProperty prop in markupObject.Properties)
            {
                if (prop.DependencyProperty != null)
                {
                    yield return prop.DependencyProperty;
                }
            }
        }

        /// <summary>
        /// Captures the specified property on the subject and stores that value in this object.
        /// </summary>
        /// <param name="subject">
        /// The object that contains a property that should be captured.
        /// </param>
        /// <param name="dp">
        /// The property that is to be captured.
        /// </param>
        private void Capture(DependencyObject subject, DependencyProperty dp)
        {
            BindingExpressionBase binding = BindingOperations.GetBindingExpressionBase(subject, dp);
            // A property that is bound is copied as its binding definition, not as its current
            // value, so each built object evaluates the binding against its own context.
            if (binding != null && binding.ParentBindingBase != null)
            {
                this.SetBinding(dp, binding.ParentBindingBase);
                return;
            }

            // ReadLocalValue can return DependencyProperty.UnsetValue, and that sentinel is stored
            // and applied unchanged.
            object value = subject.ReadLocalValue(dp);
            if (value is Expression)
            {
                // An expression belongs to the subject, so its current value is copied instead.
                value = subject.GetValue(dp);
            }

            this.SetValue(dp, value);
        }
        #endregion Methods

        #region Helper Classes
        /// <summary>
        /// Represents an object that encapsulates a specific behaviour on how a dependency object
        /// should be set when creating a new object from the factory.
        /// </summary>
        private class SetBindingSetter : Setter
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SetBindingSetter"/> class.
            /// </summary>
            /// <param name="dp">
            /// The dependency property that is to be set using this object.
            /// </param>
            /// <param name="binding">
            /// The binding object that will be assigned to the specified dependency property
            /// when the setter is used.
            /// </param>
            public SetBindingSetter(DependencyProperty dp, BindingBase binding)
            {
                this.Property = dp;
                this.Binding = binding;
            }

            /// <summary>
            /// Gets or sets the binding object that will be assigned to the specified dependency
            /// property when the setter is used.
            /// </summary>
            public BindingBase Binding { get; set; }

            /// <summary>
            /// Sets the state of the specified property in the target dependency object.
            /// </summary>
            /// <param name="target">
            /// The target dependency object that will be updated.
            /// </param>
            public override void Set(DependencyObject target)
            {
                // The same BindingBase instance is reused for every built object, and each target
                // gets its own expression.
                target.Bind(this.Property, this.Binding);
            }
        }

        /// <summary>
        /// Represents an object that encapsulates a specific behaviour on how a dependency object
        /// should be set when creating a new object from the factory.
        /// </summary>
        private abstract class Setter
        {
            /// <summary>
            /// Gets or sets the dependency property that is to be set when using this setter.
            /// </summary>
            public DependencyProperty Property { get; set; }

            /// <summary>
            /// Sets the state of the specified property in the target dependency object.
            /// </summary>
            /// <param name="target">
            /// The target dependency object that will be updated.
            /// </param>
            public abstract void Set(DependencyObject target);
        }

        /// <summary>
        /// Represents an object that encapsulates a specific behaviour on how a dependency object
        /// should be set when creating a new object from the factory.
        /// </summary>
        private class SetValueSetter : Setter
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SetValueSetter"/> class.
            /// </summary>
            /// <param name="dp">
            /// The dependency property that is to be set using this object.
            /// </param>
            /// <param name="value">
            /// The value which to assign to specified dependency property when the setter is used.
            /// </param>
            public SetValueSetter(DependencyProperty dp, object value)
            {
                this.Property = dp;
                this.Value = value;
            }

            /// <summary>
            /// Gets the value that will be assigned to the specified dependency property when the setter is used.
            /// </summary>
            public object Value { get; }

            /// <summary>
            /// Sets the state of the specified property in the target dependency object.
            /// </summary>
            /// <param name="target">
            /// The target dependency object that will be updated.
            /// </param>
            public override void Set(DependencyObject target)
            {
                // SetValue makes a local value, which takes precedence over style setters on the
                // new object.
                target.SetValue(this.Property, this.Value);
            }
        }
        #endregion Helper Classes
    } // LORVIVIO.Editor.UI.Data.DependencyObjectFactory {Class}

    /// <summary>
    /// Represents an object that can be used to create copies of a specific dependency object.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the objects that will be created from the factory.
    /// </typeparam>
    public class DependencyObjectFactory<T> : DependencyObjectFactory
        where T : DependencyObject, new()
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DependencyObjectFactory{T}"/> class.
        /// </summary>
        internal DependencyObjectFactory()
            : base(() => new T())
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Creates a new dependency object of the type that this factory instance represents.
        /// </summary>
        /// <returns>
        /// A newly created dependency object.
        /// </returns>
        public new T Build()
        {
            // The cast is guaranteed to succeed, because the creator passed by this class only
            // makes new T().
            return (T)base.Build();
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.DependencyObjectFactory{T} {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
