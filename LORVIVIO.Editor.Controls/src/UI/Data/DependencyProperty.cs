using System;
using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Represents a typed representation of a <see cref="DependencyProperty"/> class. This
    /// class wraps it and only allows setting to occur on the correct typed content.
    /// </summary>
    /// <typeparam name="TOwner">
    /// The type of the class that this property is owned by.
    /// </typeparam>
    /// <typeparam name="T">
    /// The type of the property wrapped by this object.
    /// </typeparam>
    public readonly struct DependencyProperty<TOwner, T>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DependencyProperty{TOwner, T}"/>
        /// struct.
        /// </summary>
        /// <param name="name">The name of this dependency property.</param>
        /// <param name="metadata">The metadata for this property.</param>
        internal DependencyProperty(
            string name, EditorFrameworkPropertyMetadata<T> metadata)
        {
            // Read-only registration returns a key; the property comes from it and the key is kept
            // for writes.
            if (metadata.IsReadOnly)
            {
                this.Key = RegisterKey(name, metadata);
                this.Property = this.Key.DependencyProperty;
            }
            else
            {
                // Writable properties have no key; every write below uses the property directly.
                this.Key = null;
                this.Property = Register(name, metadata);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DependencyProperty{TOwner, T}"/>
        /// struct.
        /// </summary>
        /// <param name="property">The dependency property being wrapped.</param>
        private DependencyProperty(DependencyProperty property)
        {
            // Properties wrapped from an added owner never carry a key.
            this.Key = null;
            this.Property = property;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the wrapped dependency property.
        /// </summary>
        public DependencyProperty Property { get; }

        /// <summary>
        /// Gets the wrapped dependency property key if one is available. Not all dependency
        /// properties have corresponding keys so this will be null.
        /// </summary>
        private DependencyPropertyKey Key { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Clears the local value of this property on the given target.
        /// </summary>
        /// <param name="target">The target dependency object.</param>
        public void ClearValue(DependencyObject target)
        {
            // Read-only properties can only be cleared through their key.
            if (this.Key == null)
            {
                target.ClearValue(this.Property);
                return;
            }

            target.ClearValue(this.Key);
        }

        /// <summary>
        /// Returns the value of this property for the target object.
        /// </summary>
        /// <param name="target">The target dependency object.</param>
        /// <returns>The value of this property for the target object.</returns>
        public T GetValue(DependencyObject target)
        {
            // The cast throws if the stored value is null and T is a non-nullable value type.
            return (T)target.GetValue(this.Property);
        }

        /// <summary>
        /// Determines whether the dependency property for the given target
        /// has not had a value explicitly set, where it is not located within
        /// an animation or a data binding.
        /// </summary>
        /// <param name="target">
        /// The target dependency object.
        /// </param>
        /// <returns>
        /// True if the value source is <see cref="BaseValueSource.Default"/>
        /// or false otherwise.
        /// </returns>
        public bool HasDefaultSource(DependencyObject target)
        {
            ValueSource source =
                DependencyPropertyHelper.GetValueSource(target, this.Property);
            return source.BaseValueSource == BaseValueSource.Default;
        }

        /// <summary>
        /// Overrides the metadata of this dependency property in the specified owner.
        /// </summary>
        /// <typeparam name="TOverride">
        /// The type of the dependency property owner from which to override metadata.
        /// </typeparam>
        /// <param name="changedCallback">
        /// The callback that handles changes to the value of this property on the specified
        /// type.
        /// </param>
        /// <exception cref="ArgumentException">
        /// If the type specified by <typeparamref name="TOverride"/> is not assignable to the
        /// type on which this dependency property is registered.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// If this dependency property is read-only, this method checks if the class
        /// associated with the given type is the provider of the dependency
        /// property (which is expected, since only the provider of the dependency property
        /// can override metadata), and if it is, then the method calls <see
        /// cref="DependencyPropertyKey.OverrideMetadata"/> for the read-only dependency
        /// property behind the scenes.
        /// </exception>
        public void OverrideMetadata<TOverride>(PropertyChangedDelegate<T> changedCallback)
        {
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    TypedChangedCallback = changedCallback
                };

            // Read-only properties must be overridden through their key; overriding through the
            // property throws.
            if (this.Key == null)
            {
                this.Property.OverrideMetadata(typeof(TOverride), metadata);
            }
            else
            {
                this.Key.OverrideMetadata(typeof(TOverride), metadata);
            }
        }

        /// <summary>
        /// Sets the value of a property without changing its value source.
        /// </summary>
        /// <param name="target">The target dependency object.</param>
        /// <param name="value">The coerced value to set.</param>
        public void SetCurrentValue(DependencyObject target, object value)
        {
            if (this.Key == null)
            {
                // SetCurrentValue keeps existing bindings and value sources in place.
                target.SetCurrentValue(this.Property, value);
            }
            else
            {
                // Read-only properties have no current-value call with a key, so this sets a local
                // value instead.
                target.SetValue(this.Key, value);
            }
        }

        /// <summary>
        /// Sets the local value of a dependency property, specified by its dependency
        /// property identifier.
        /// </summary>
        /// <param name="target">The target dependency object.</param>
        /// <param name="value">The value to set.</param>
        public void SetValue(DependencyObject target, object value)
        {
            if (this.Key == null)
            {
                target.SetValue(this.Property, value);
            }
            else
            {
                target.SetValue(this.Key, value);
            }
        }

        /// <summary>
        /// Creates a new dependency property for the specified owner.
        /// </summary>
        /// <param name="target">The dependency property to add a new owner for.</param>
        /// <param name="metadata">The metadata to assign to this property.</param>
        /// <returns>An instance of a new dependency property.</returns>
        internal static DependencyProperty<TOwner, T> CreateAsNewOwner(
            DependencyProperty target, EditorFrameworkPropertyMetadata<T> metadata)
        {
            // AddOwner returns the same identifier as the target, now also owned by TOwner.
            return new DependencyProperty<TOwner, T>(
                target.AddOwner(typeof(TOwner), metadata));
        }

        /// <summary>
        /// Registers a new dependency of the specified type for the owner
        /// type '<typeparamref name="TOwner"/>'.
        /// </summary>
        /// <param name="name">The name of this dependency property.</param>
        /// <param name="metadata">The metadata for this property.</param>
        /// <returns>
        /// An instance of the <see cref="DependencyProperty"/> class for this custom
        /// dependency property.
        /// </returns>
        private static DependencyProperty Register(
            string name, EditorFrameworkPropertyMetadata<T> metadata)
        {
            // IsAttached is true for both the Attached and Inheritable options.
            if (metadata.IsAttached)
            {
                Type owner = typeof(TOwner);
                return DependencyProperty.RegisterAttached(
                    name, typeof(T), owner, metadata);
            }
            else
            {
                Type owner = typeof(TOwner);
                return DependencyProperty.Register(
                    name, typeof(T), owner, metadata);
            }
        }

        /// <summary>
        /// Registers a new dependency property of the specified type for the owner
        /// type '<typeparamref name="TOwner"/>' that is read-only.
        /// </summary>
        /// <param name="name">The name of this dependency property.</param>
        /// <param name="metadata">The metadata for this property.</param>
        /// <returns>
        /// An instance of the <see cref="DependencyPropertyKey"/> class for this custom
        /// dependency property.
        /// </returns>
        private static DependencyPropertyKey RegisterKey(
            string name, EditorFrameworkPropertyMetadata<T> metadata)
        {
            // Attached read-only and plain read-only registrations both return a key.
            if (metadata.IsAttached)
            {
                Type owner = typeof(TOwner);
                return DependencyProperty.RegisterAttachedReadOnly(
                    name, typeof(T), owner, metadata);
            }
            else
            {
                Type owner = typeof(TOwner);
                return DependencyProperty.RegisterReadOnly(
                    name, typeof(T), owner, metadata);
            }
        } 
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.DependencyProperty{TOwner, T} {Struct}
} // LORVIVIO.Editor.UI.Data {Namespace}
