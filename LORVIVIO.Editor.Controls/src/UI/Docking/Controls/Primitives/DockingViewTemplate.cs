using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represens the templated info for a single dockable control.
    /// </summary>
    /// <typeparam name="T">
    /// The docking view type this template can instantiate.
    /// </typeparam>
    [DictionaryKeyProperty("DataTemplateKey")]
    public abstract class DockingViewTemplate<T> : DispatcherObject, IDockingViewTemplate, INameScope
        where T : RsDockingView
    {
        /// <summary>
        /// The backing name scope used for this template.
        /// </summary>
        private readonly NameScope _nameScope;

        /// <summary>
        /// The backing field for the <see cref="DataType"/> property.
        /// </summary>
        private Type _dataType;

        /// <summary>
        /// Initializes a new instance of the <see cref="DockingViewTemplate{T}"/> class.
        /// </summary>
        public DockingViewTemplate()
        {
            // Each template has its own name scope, so names registered by XAML inside one
            // template do not clash with another.
            _nameScope = new NameScope();
        }

        /// <summary>
        /// Gets the data template that was generated for the current type.
        /// </summary>
        public object DataTemplateKey
        {
            get
            {
                // Without a data type there is no key; such a template cannot be looked up by
                // type.
                if (this.DataType != null)
                {
                    // A new key is created on each read; DataTemplateKey compares by data type, so
                    // equal types still match as dictionary keys.
                    return new DataTemplateKey(this.DataType);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the type for which this template is providing a template.
        /// </summary>
        /// <remarks>
        /// The set accessor sets the value for this property.
        /// </remarks>
        public Type DataType
        {
            get { return _dataType; }
            set
            {
                // this test is a bit special, but because data type is normally defined in XAML,
                // this prevents am uninitialised instance of this template type being saved to
                // the dictionary
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Object is rejected because a template for it would match every data type.
                if (typeof(object).Equals(value))
                {
                    throw new ArgumentException();
                }

                _dataType = value;
            }
        }

        /// <summary>
        /// Finds an object in the name scope by the given name.
        /// </summary>
        /// <param name="name">
        /// The name of the object to find.
        /// </param>
        /// <returns>
        /// The requested object if found, otherwise, null.
        /// </returns>
        object INameScope.FindName(string name)
        {
            return _nameScope.FindName(name);
        }

        /// <summary>
        /// Gets a new instance of the <see cref="RsDockingView"/> class.
        /// </summary>
        /// <returns>
        /// A new <see cref="RsDockingView"/> instance that is backed by this template.
        /// </returns>
        RsDockingView IDockingViewTemplate.Load()
        {
            return Load();
        }

        /// <summary>
        /// Registers a name with the name scope, implementing
        /// </summary>
        /// <param name="name">
        /// Specifies the name to be registered.
        /// </param>
        /// <param name="scopedElement">
        /// Reference to the instantiated object in the form of the name.
        /// </param>
        void INameScope.RegisterName(string name, object scopedElement)
        {
            _nameScope.RegisterName(name, scopedElement);
        }

        /// <summary>
        /// Un-registers a name from the name scope.
        /// </summary>
        /// <param name="name">
        /// Specifies the name to be unregistered.
        /// </param>
        void INameScope.UnregisterName(string name)
        {
            _nameScope.UnregisterName(name);
        }

        /// <summary>
        /// When overridden by a derived class; loads the control that uses this template as its.
        /// </summary>
        /// <returns>
        /// The control that this template has loaded.
        /// </returns>
        public abstract T Load();
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.DockingViewTemplate{T} {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
