using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Represents helpers that allow for easy overriding of the properties associated with
    /// dependency properties.
    /// </summary>
    public static class DependencyPropertyOverrideExtensions
    {
        /// <summary>
        /// Overrides the default value for the metadata associated with the specified
        /// dependency property.
        /// </summary>
        /// <typeparam name="TOverride">
        /// The type in which to override the value.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to override the metadata for.</param>
        /// <param name="defaultValue">The default value to override.</param>
        public static void OverrideDefault<TOverride, T>(
            this DependencyProperty property, T defaultValue)
        {
            // The metadata only carries a default value, so the override leaves change and coerce
            // behaviour empty for TOverride.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue
                };
            // WPF allows one metadata override per type, so a second override for the same
            // TOverride throws.
            property.OverrideMetadata(typeof(TOverride), metadata);
        }

        /// <summary>
        /// Overrides the default value for the metadata associated with the specified
        /// dependency property.
        /// </summary>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to override the metadata for.</param>
        public static void OverrideDefaultValue<T>(this DependencyProperty property)
        {
            // The default value is the Type object for T, not a value of type T, and the override
            // is applied for T itself, so T is both the owner and the default.
            FrameworkPropertyMetadata metadata =
                new FrameworkPropertyMetadata
                {
                    DefaultValue = typeof(T)
                };
            // This throws if the property's value type does not accept a Type object as its
            // default.
            property.OverrideMetadata(typeof(T), metadata);
        }

        /// <summary>
        /// Overrides the metadata associated with the specified dependency property.
        /// </summary>
        /// <typeparam name="TOverride">
        /// The type in which to override the value.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to override the metadata for.</param>
        /// <param name="defaultValue">The default value to override.</param>
        public static void OverrideMetadata<TOverride, T>(
            this DependencyProperty property, T defaultValue)
        {
            // The default value is typed T here, unlike the object default in the Initialise
            // overloads, so a mismatch shows up at compile time.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue
                };
            // The override applies to TOverride and any type deriving from it that has no override
            // of its own.
            property.OverrideMetadata(typeof(TOverride), metadata);
        }

        /// <summary>
        /// Overrides the metadata associated with the specified dependency property.
        /// </summary>
        /// <typeparam name="TOverride">
        /// The type in which to override the value.
        /// </typeparam>
        /// <param name="property">The property to override the metadata for.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        public static void OverrideMetadata<TOverride>(
            this DependencyProperty property, PropertyChangedDelegate changedCallback)
        {
            // The metadata is built by reflection for the property's own value type, because there
            // is no T argument here to name the generic type.
            EditorFrameworkPropertyMetadata metadata =
                EditorFrameworkPropertyMetadata.Create(property);
            // Setting the untyped callback installs the proxy that calls it with only the changed
            // object.
            metadata.ChangedCallback = changedCallback;
            // Only the change callback is set on the new metadata; WPF merges the rest from the
            // base metadata.
            property.OverrideMetadata(typeof(TOverride), metadata);
        }

        /// <summary>
        /// Overrides the metadata associated with the specified dependency property.
        /// </summary>
        /// <typeparam name="TOverride">
        /// The type in which to override the value.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to override the metadata for.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        public static void OverrideMetadata<TOverride, T>(
            this DependencyProperty property, PropertyChangedDelegate<T> changedCallback)
        {
            // T must match the property's value type, because the typed proxy casts old and new
            // values to T.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    TypedChangedCallback = changedCallback
                };
            // Throws if TOverride is not a dependency object type or already has an override for
            // this property.
            property.OverrideMetadata(typeof(TOverride), metadata);
        }

        /// <summary>
        /// Overrides the metadata associated with the specified dependency property.
        /// </summary>
        /// <typeparam name="TOverride">
        /// The type in which to override the value.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to override the metadata for.</param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        public static void OverrideMetadata<TOverride, T>(
            this DependencyProperty property, PropertyCoerceDelegate<T> coerceCallback)
        {
            // The coerce proxy casts the base value to T, so T must be the property's value type.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    TypedCoerceCallback = coerceCallback
                };
            // One override per type: combine the coerce callback with others in a single call when
            // both are needed.
            property.OverrideMetadata(typeof(TOverride), metadata);
        }

        /// <summary>
        /// Overrides the metadata associated with the specified dependency property.
        /// </summary>
        /// <typeparam name="TOverride">
        /// The type in which to override the value.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to override the metadata for.</param>
        /// <param name="defaultValue">The default value to override.</param>
        /// <param name="callback">
        /// The callback that will handle value changes.
        /// </param>
        public static void OverrideMetadata<TOverride, T>(
            this DependencyProperty property,
            T defaultValue,
            PropertyChangedDelegate<T> callback)
        {
            // The default value and the typed change callback go into one metadata object, since
            // the override can happen only once per type.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    TypedChangedCallback = callback
                };
            // The override is applied to TOverride.
            property.OverrideMetadata(typeof(TOverride), metadata);
        }

        /// <summary>
        /// Overrides the metadata associated with the specified dependency property.
        /// </summary>
        /// <typeparam name="TOverride">
        /// The type in which to override the value.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to override the metadata for.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        public static void OverrideMetadata<TOverride, T>(
            this DependencyProperty property,
            PropertyChangedDelegate changedCallback,
            PropertyCoerceDelegate<T> coerceCallback)
        {
            // The untyped change callback and the typed coerce callback are combined so both are
            // set in a single override.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    ChangedCallback = changedCallback,
                    TypedCoerceCallback = coerceCallback
                };
            // The override is applied to TOverride.
            property.OverrideMetadata(typeof(TOverride), metadata);
        }

        /// <summary>
        /// Overrides the metadata associated with the specified dependency property.
        /// </summary>
        /// <typeparam name="TOverride">
        /// The type in which to override the value.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to override the metadata for.</param>
        /// <param name="defaultValue">The default value to override.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        public static void OverrideMetadata<TOverride, T>(
            this DependencyProperty property,
            T defaultValue,
            PropertyChangedDelegate<T> changedCallback,
            PropertyCoerceDelegate<T> coerceCallback)
        {
            // All three fields are set together because a second override for the same type is not
            // allowed.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    TypedChangedCallback = changedCallback,
                    TypedCoerceCallback = coerceCallback
                };
            // The override is applied to TOverride.
            property.OverrideMetadata(typeof(TOverride), metadata);
        }
    }
} // LORVIVIO.Editor.UI.Data
