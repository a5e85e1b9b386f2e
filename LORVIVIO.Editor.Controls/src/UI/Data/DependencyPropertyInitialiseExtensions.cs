using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Represents helpers that allow for the easy initialisation of dependency properties.
    /// These methods are created for us by the Microsoft team but they do not allow all
    /// the metadata fields to be set. This class extends the functionality to allow all
    /// properties to be set at registration.
    /// </summary>
    public static class DependencyPropertyInitialiseExtensions
    {
        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name)
        {
            // The empty metadata leaves default value, callbacks and options as the base metadata
            // defaults, so the property is registered as a plain read-write, non-attached
            // property.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>();
            // Assigning through the ref parameter replaces the caller's struct in place; the
            // property is registered with WPF here, so calling this twice with the same name and
            // owner makes WPF reject the second registration.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            object defaultValue)
        {
            // The default value is taken as object and is not checked against T here; WPF
            // validates it against the property type at registration and rejects a mismatched
            // value there.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue
                };
            // Registration happens once per call, so this is meant to run from a static field
            // initialiser or static constructor of the owner type.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            PropertyChangedDelegate changedCallback)
        {
            // Setting the untyped callback also installs the proxy that forwards every change to
            // it with only the changed object.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    ChangedCallback = changedCallback
                };
            // Without options the property is neither read-only nor attached, so it is registered
            // through the plain register path.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            PropertyChangedDelegate<T> changedCallback)
        {
            // The typed callback is reached through a proxy that skips reference types whose old
            // and new values are the same reference.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    TypedChangedCallback = changedCallback
                };
            // The property type registered is typeof(T), so the typed callback's casts of old and
            // new values always match the registered type.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            PropertyCoerceDelegate<T> coerceCallback)
        {
            // The coerce proxy casts the incoming base value to T, so the callback receives the
            // typed value and its result is returned as object.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    TypedCoerceCallback = coerceCallback
                };
            // Only coercion is set, so changes raise no callback from this metadata.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            PropertyOptions options)
        {
            // Options decide the registration path: ReadOnly yields a key-backed property, and
            // Attached or Inheritable yields an attached registration.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    Options = options
                };
            // When options include ReadOnly, the struct keeps the key so that later sets and
            // clears through it still work.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            object defaultValue,
            PropertyChangedDelegate changedCallback)
        {
            // The default value and the untyped change callback are set together; changing either
            // leaves the other as given.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    ChangedCallback = changedCallback
                };
            // The same registration rules apply as in the other overloads; only the metadata
            // differs.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            object defaultValue,
            PropertyChangedDelegate<T> changedCallback)
        {
            // A default value of the wrong type fails at registration, not when the typed callback
            // later casts values.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    TypedChangedCallback = changedCallback
                };
            // The typed callback only sees values after the default is in place, so the first
            // change reports the default as the old value.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            object defaultValue,
            PropertyCoerceDelegate<T> coerceCallback)
        {
            // The coerce callback also runs against the default value when WPF coerces it, so it
            // must accept it.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    TypedCoerceCallback = coerceCallback
                };
            // With no options this is a plain, writable, non-attached registration.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            object defaultValue,
            PropertyOptions options)
        {
            // Options with Inheritable also make the property attached, because the options setter
            // treats Inheritable as attached.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    Options = options
                };
            // A ReadOnly option here stores the key inside the returned struct; the caller must
            // keep the struct to write the value.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            PropertyChangedDelegate changedCallback,
            PropertyCoerceDelegate<T> coerceCallback)
        {
            // The untyped change callback and the typed coerce callback are routed through
            // separate proxies and do not interfere.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    ChangedCallback = changedCallback,
                    TypedCoerceCallback = coerceCallback
                };
            // Registration is immediate and runs only once for a given name and owner.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            PropertyChangedDelegate changedCallback,
            PropertyOptions options)
        {
            // Setting options after the callback does not reset the callback; options only set
            // layout, binding and registration flags.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    ChangedCallback = changedCallback,
                    Options = options
                };
            // The registration path follows the ReadOnly and Attached flags in the given options.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            PropertyChangedDelegate<T> changedCallback,
            PropertyCoerceDelegate<T> coerceCallback)
        {
            // Both typed proxies cast to T, so values of any other type reaching them throw an
            // invalid cast exception.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    TypedChangedCallback = changedCallback,
                    TypedCoerceCallback = coerceCallback
                };
            // With no options the property is registered as writable and not attached.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            PropertyChangedDelegate<T> changedCallback,
            PropertyOptions options)
        {
            // Inheritable in the options turns this into an attached registration as well.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    TypedChangedCallback = changedCallback,
                    Options = options
                };
            // The struct is overwritten through the ref parameter, so the caller's field holds the
            // registered property afterwards.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            PropertyCoerceDelegate<T> coerceCallback,
            PropertyOptions options)
        {
            // The coerce callback applies to both local and inherited values once the options are
            // applied.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    TypedCoerceCallback = coerceCallback,
                    Options = options
                };
            // A ReadOnly option makes the returned struct hold the key used for writes.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            object defaultValue,
            PropertyChangedDelegate changedCallback,
            PropertyCoerceDelegate<T> coerceCallback)
        {
            // Order in the initialiser does not matter here because each setter touches a
            // different part of the metadata.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    ChangedCallback = changedCallback,
                    TypedCoerceCallback = coerceCallback
                };
            // The default value is checked against T by WPF during this registration.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            object defaultValue,
            PropertyChangedDelegate changedCallback,
            PropertyOptions options)
        {
            // The default value, untyped change callback and options are all applied before
            // registration, since metadata cannot be changed once registered.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    ChangedCallback = changedCallback,
                    Options = options
                };
            // Options select between the four register calls: plain, attached, read-only, and
            // attached read-only.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            object defaultValue,
            PropertyChangedDelegate<T> changedCallback,
            PropertyCoerceDelegate<T> coerceCallback)
        {
            // The default value must be of type T or null for a reference type, otherwise the
            // typed proxies fail when casting.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    TypedChangedCallback = changedCallback,
                    TypedCoerceCallback = coerceCallback
                };
            // The registration is done once and the result is stored in the caller's struct.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            object defaultValue,
            PropertyChangedDelegate<T> changedCallback,
            PropertyOptions options)
        {
            // Typed change notifications are skipped when a reference-type value is replaced by
            // the same reference.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    TypedChangedCallback = changedCallback,
                    Options = options
                };
            // Inheritable or Attached options lead to an attached registration.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            object defaultValue,
            PropertyCoerceDelegate<T> coerceCallback,
            PropertyOptions options)
        {
            // The coerce callback must accept the default value because WPF can coerce it as well
            // as set values.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    TypedCoerceCallback = coerceCallback,
                    Options = options
                };
            // With ReadOnly set, only holders of the struct can set the value, because writes go
            // through the key.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            object defaultValue,
            PropertyChangedDelegate changedCallback,
            PropertyCoerceDelegate<T> coerceCallback,
            PropertyOptions options)
        {
            // This overload fills every metadata field; the change callback here receives only the
            // changed object.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    ChangedCallback = changedCallback,
                    TypedCoerceCallback = coerceCallback,
                    Options = options
                };
            // Registration uses the flags from the options, as in the shorter overloads.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="defaultValue">
        /// The default value for the property.
        /// </param>
        /// <param name="changedCallback">
        /// The callback that will handle value changes.
        /// </param>
        /// <param name="coerceCallback">
        /// The callback that will handle value coercion.
        /// </param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void Initialise<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            object defaultValue,
            PropertyChangedDelegate<T> changedCallback,
            PropertyCoerceDelegate<T> coerceCallback,
            PropertyOptions options)
        {
            // This overload fills every metadata field with typed callbacks for both change and
            // coercion.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    DefaultValue = defaultValue,
                    TypedChangedCallback = changedCallback,
                    TypedCoerceCallback = coerceCallback,
                    Options = options
                };
            // The registered property and, for ReadOnly, its key are stored in the caller's
            // struct.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified deprecated property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        public static void InitialiseDeprecated<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name)
        {
            // NotDataBindable stops bindings from targeting the property, and the empty change
            // callback means setting a value has no effect beyond storing it.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    Options = PropertyOptions.NotDataBindable,
                    ChangedCallback =
                        source =>
                        {
                            // Absorb any property changed events, preventing read/write access
                            // from actually reading or writing the property on the target item.
                        }
                };
            // The deprecated property is still registered, so markup that sets it keeps loading.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }

        /// <summary>
        /// Initialises the specified deprecated property with the specified name.
        /// </summary>
        /// <typeparam name="TOwner">
        /// The type of the class that will own this dependency property.
        /// </typeparam>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="property">The property to initialise.</param>
        /// <param name="name">The name of the property to initialise.</param>
        /// <param name="options">
        /// The options that should be applied to the property.
        /// </param>
        public static void InitialiseDeprecated<TOwner, T>(
            this ref DependencyProperty<TOwner, T> property,
            string name,
            PropertyOptions options)
        {
            // NotDataBindable is always added to the caller's options, so a deprecated property
            // can never be bound.
            EditorFrameworkPropertyMetadata<T> metadata =
                new EditorFrameworkPropertyMetadata<T>
                {
                    Options = options | PropertyOptions.NotDataBindable,
                    ChangedCallback =
                        source =>
                        {
                            // Absorb any property changed events, preventing read/write access
                            // from actually reading or writing the property on the target item.
                        }
                };
            // The caller's ReadOnly or Attached flags still choose the registration path.
            property = new DependencyProperty<TOwner, T>(name, metadata);
        }
    }
} // LORVIVIO.Editor.UI.Data
