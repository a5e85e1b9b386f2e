using System;
using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a untyped, extended version of the '<see cref="PropertyMetadata"/>' class that
    /// provides the actual implementation of tied methods and properties.
    /// </summary>
    internal abstract class EditorFrameworkPropertyMetadata : FrameworkPropertyMetadata
    {
        #region Fields

        /// <summary>
        /// Holds the untyped callback; WPF's own callback slot always points at the proxy instead.
        /// </summary>
        private PropertyChangedDelegate _changedCallback;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorFrameworkPropertyMetadata"/>
        /// class.
        /// </summary>
        protected EditorFrameworkPropertyMetadata()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the callback that is invoked when the value is changed.
        /// </summary>
        public PropertyChangedDelegate ChangedCallback
        {
            // Returns the delegate as stored, null when it was never set.
            get
            {
                return this._changedCallback;
            }

            set
            {
                this._changedCallback = value;
                // WPF calls the proxy, which forwards to this field, so replacing the delegate
                // later needs no re-wiring.
                this.PropertyChangedCallback = this.PropertyChangedCallbackProxy;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this property is attached to another object.
        /// </summary>
        public bool IsAttached { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the property is read only.
        /// </summary>
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Sets the options of this dependency property.
        /// </summary>
        public PropertyOptions Options
        {
            // Write-only: options are turned into base flags at once and are not kept as a single
            // value.
            set
            {
                this.SetOptions(value);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates a new instance of the <see cref="EditorFrameworkPropertyMetadata"/>
        /// class for the specified <paramref name="property"/>.
        /// </summary>
        /// <param name="property">
        /// The property for which to create the metadata object for.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="EditorFrameworkPropertyMetadata"/> class.
        /// </returns>
        public static EditorFrameworkPropertyMetadata Create(DependencyProperty property)
        {
            // The metadata type is built from the property's value type so the instance matches
            // the property.
            Type type = GetGenericMetadataType(property.PropertyType);
            // The generic type has a public parameterless constructor, so CreateInstance succeeds,
            // and the cast to the base type always holds.
            return Activator.CreateInstance(type) as EditorFrameworkPropertyMetadata;
        }

        /// <summary>
        /// Gets the type of the generic metadata object whose generic type argument is the
        /// provided '<paramref name="propertyType"/>'.
        /// </summary>
        /// <param name="propertyType">
        /// Specifies the generic type argument to use for the new metadata object.
        /// </param>
        /// <returns>
        /// The type of the generic metadata object whose generic type argument is the
        /// provided '<paramref name="propertyType"/>'.
        /// </returns>
        private static Type GetGenericMetadataType(Type propertyType)
        {
            // Example: a property of type double yields EditorFrameworkPropertyMetadata<double>.
            return typeof(EditorFrameworkPropertyMetadata<>).MakeGenericType(propertyType);
        }

        /// <summary>
        /// Represents the proxy method for the changed callback that will convert it
        /// to the correct overload.
        /// </summary>
        /// <param name="d">The dependency object whose property has changed.</param>
        /// <param name="e">The event data for this changed value.</param>
        private void PropertyChangedCallbackProxy(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The event arguments are dropped; the callback receives only the object whose value
            // changed.
            this.ChangedCallback(d);
        }

        /// <summary>
        /// Performs the actual setting of the specified options on this property.
        /// </summary>
        /// <param name="options">The options to set.</param>
        private void SetOptions(PropertyOptions options)
        {
            // Each flag is assigned true or false, so applying options clears any flag that is not
            // named.
            this.AffectsMeasure = options.HasFlag(PropertyOptions.AffectsMeasure);
            this.AffectsArrange = options.HasFlag(PropertyOptions.AffectsArrange);
            this.AffectsParentMeasure =
                options.HasFlag(PropertyOptions.AffectsParentMeasure);
            this.AffectsParentArrange =
                options.HasFlag(PropertyOptions.AffectsParentArrange);
            this.AffectsRender = options.HasFlag(PropertyOptions.AffectsRender);
            this.BindsTwoWayByDefault =
                options.HasFlag(PropertyOptions.BindsTwoWayByDefault);
            this.IsNotDataBindable = options.HasFlag(PropertyOptions.NotDataBindable);
            this.Inherits = options.HasFlag(PropertyOptions.Inheritable);
            // IsReadOnly and IsAttached are read only by this library, to pick the registration
            // call.
            this.IsReadOnly = options.HasFlag(PropertyOptions.ReadOnly);
            // Inheritable counts as attached, so inheritable properties always go through an
            // attached registration.
            this.IsAttached = options.HasFlag(PropertyOptions.Inheritable) ||
                              options.HasFlag(PropertyOptions.Attached);
        }

        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.EditorFrameworkPropertyMetadata {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
