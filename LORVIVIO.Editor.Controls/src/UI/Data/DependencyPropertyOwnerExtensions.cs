using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Represents helpers that create new owners for the target dependency property.
    /// </summary>
    public static class DependencyPropertyOwnerExtensions
    {
        /// <summary>
        /// Initialises this property by creating a new owner for the target property.
        /// </summary>
        /// <typeparam name="TOwner">The type of the new owner.</typeparam>
        /// <typeparam name="T">
        /// The type of the property being initialised.
        /// </typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="target">The target dependency property.</param>
        /// <returns>
        /// The new dependency property for the owner.
        /// </returns>
        public static DependencyProperty InitialiseAsOwner<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            DependencyProperty target)
        {
            // Empty metadata keeps the target's own defaults and callbacks for the new owner.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>();
            // The owner is added to the existing property rather than registering a new one, so
            // both types share one identifier.
            property = DependencyProperty<TOwner, T>.CreateAsNewOwner(target, metadata);
            // This is the only overload that also returns the shared identifier, for storing in a
            // public static field.
            return property.Property;
        }

        /// <summary>
        /// Initialises this property by creating a new owner for the target property.
        /// </summary>
        /// <typeparam name="TOwner">The type of the new owner.</typeparam>
        /// <typeparam name="T">
        /// The type of the property being initialised.
        /// </typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="target">The target dependency property.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        public static void InitialiseAsOwner<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            DependencyProperty target,
            T defaultValue)
        {
            // The default value given here applies only to instances of the new owner type.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue
                };
            // The returned struct has no key, so a read-only target cannot be written through it.
            property = DependencyProperty<TOwner, T>.CreateAsNewOwner(target, metadata);
        }

        /// <summary>
        /// Initialises this property by creating a new owner for the target property.
        /// </summary>
        /// <typeparam name="TOwner">The type of the new owner.</typeparam>
        /// <typeparam name="T">
        /// The type of the property being initialised.
        /// </typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="target">The target dependency property.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        public static void InitialiseAsOwner<TOwner, T>(
                this ref DependencyProperty<TOwner, T> property,
                DependencyProperty target,
                PropertyChangedDelegate changedCallback)
        {
            // The untyped change callback runs only for the new owner type's metadata.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    ChangedCallback = changedCallback
                };
            // The resulting struct wraps the same identifier as the target property.
            property = DependencyProperty<TOwner, T>.CreateAsNewOwner(target, metadata);
        }

        /// <summary>
        /// Initialises this property by creating a new owner for the target property.
        /// </summary>
        /// <typeparam name="TOwner">The type of the new owner.</typeparam>
        /// <typeparam name="T">
        /// The type of the property being initialised.
        /// </typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="target">The target dependency property.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        public static void InitialiseAsOwner<TOwner, T>(
                this ref DependencyProperty<TOwner, T> property,
                DependencyProperty target,
                PropertyChangedDelegate<T> changedCallback)
        {
            // T must match the target property's value type, because the typed proxy casts the
            // values to T.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    TypedChangedCallback = changedCallback
                };
            // The struct is replaced in the caller's field.
            property = DependencyProperty<TOwner, T>.CreateAsNewOwner(target, metadata);
        }

        /// <summary>
        /// Initialises this property by creating a new owner for the target property.
        /// </summary>
        /// <typeparam name="TOwner">The type of the new owner.</typeparam>
        /// <typeparam name="T">
        /// The type of the property being initialised.
        /// </typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="target">The target dependency property.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void InitialiseAsOwner<TOwner, T>(
                this ref DependencyProperty<TOwner, T> property,
                DependencyProperty target,
                PropertyChangedDelegate changedCallback,
                PropertyOptions options)
        {
            // Options for an added owner only affect layout, binding and inheritance flags;
            // ReadOnly and Attached change nothing here because no new registration happens.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    ChangedCallback = changedCallback,
                    Options = options
                };
            // The struct is replaced in the caller's field.
            property = DependencyProperty<TOwner, T>.CreateAsNewOwner(target, metadata);
        }

        /// <summary>
        /// Initialises this property by creating a new owner for the target property.
        /// </summary>
        /// <typeparam name="TOwner">The type of the new owner.</typeparam>
        /// <typeparam name="T">
        /// The type of the property being initialised.
        /// </typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="target">The target dependency property.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void InitialiseAsOwner<TOwner, T>(
                this ref DependencyProperty<TOwner, T> property,
                DependencyProperty target,
                PropertyChangedDelegate<T> changedCallback,
                PropertyOptions options)
        {
            // The typed change callback and the layout flags from options apply only to the new
            // owner.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    TypedChangedCallback = changedCallback,
                    Options = options
                };
            // The struct is replaced in the caller's field.
            property = DependencyProperty<TOwner, T>.CreateAsNewOwner(target, metadata);
        }

        /// <summary>
        /// Initialises this property by creating a new owner for the target property.
        /// </summary>
        /// <typeparam name="TOwner">The type of the new owner.</typeparam>
        /// <typeparam name="T">
        /// The type of the property being initialised.
        /// </typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="target">The target dependency property.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        public static void InitialiseAsOwner<TOwner, T>(
                this ref DependencyProperty<TOwner, T> property,
                DependencyProperty target,
                PropertyChangedDelegate<T> changedCallback,
                PropertyCoerceDelegate<T> coerceCallback)
        {
            // Both typed proxies cast to T, so T must match the target's value type.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    TypedChangedCallback = changedCallback,
                    TypedCoerceCallback = coerceCallback
                };
            // The struct is replaced in the caller's field.
            property = DependencyProperty<TOwner, T>.CreateAsNewOwner(target, metadata);
        }

        /// <summary>
        /// Initialises this property by creating a new owner for the target property.
        /// </summary>
        /// <typeparam name="TOwner">The type of the new owner.</typeparam>
        /// <typeparam name="T">
        /// The type of the property being initialised.
        /// </typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="target">The target dependency property.</param>
        /// <param name="defaultValue">The default value for the property.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void InitialiseAsOwner<TOwner, T>(
                this ref DependencyProperty<TOwner, T> property,
                DependencyProperty target,
                T defaultValue,
                PropertyChangedDelegate changedCallback,
                PropertyOptions options)
        {
            // This is the fullest overload with the untyped callback: default value, change
            // callback and options for the new owner.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    ChangedCallback = changedCallback,
                    Options = options
                };
            // The struct is replaced in the caller's field.
            property = DependencyProperty<TOwner, T>.CreateAsNewOwner(target, metadata);
        }

        /// <summary>
        /// Initialises this property by creating a new owner for the target property.
        /// </summary>
        /// <typeparam name="TOwner">The type of the new owner.</typeparam>
        /// <typeparam name="T">
        /// The type of the property being initialised.
        /// </typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="target">The target dependency property.</param>
        /// <param name="defaultValue">The default value for the property.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void InitialiseAsOwner<TOwner, T>(
                this ref DependencyProperty<TOwner, T> property,
                DependencyProperty target,
                T defaultValue,
                PropertyChangedDelegate<T> changedCallback,
                PropertyOptions options)
        {
            // This is the fullest overload with the typed callback: default value, change callback
            // and options for the new owner.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    TypedChangedCallback = changedCallback,
                    Options = options
                };
            // The struct is replaced in the caller's field.
            property = DependencyProperty<TOwner, T>.CreateAsNewOwner(target, metadata);
        }
    }
} // LORVIVIO.Editor.UI.Data
