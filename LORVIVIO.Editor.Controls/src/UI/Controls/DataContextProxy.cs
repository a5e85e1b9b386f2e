using System.Windows;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a dependency object that helps to forward on the data context of an element
    /// to another bound property.
    /// </summary>
    public class DataContextProxy : DependencyObject
    {
        #region Fields
        /// <summary>
        /// Defines the <see cref="Proxy"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ProxyProperty;

        /// <summary>
        /// The private reference to the dependency property backing object for the
        /// <see cref="Proxy"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<DataContextProxy, object> _proxy;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="DataContextProxy"/> class.
        /// </summary>
        static DataContextProxy()
        {
            // A plain property with no callback. Because this is a DependencyObject rather than an
            // element, it can be bound to a data context that it forwards.
            _proxy.Initialise<DataContextProxy, object>("Proxy");
            ProxyProperty = _proxy.Property;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the value that should be forwarded to another bound property.
        /// </summary>
        public object Proxy
        {
            get { return _proxy.GetValue(this); }
            set { _proxy.SetValue(this, value); }
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.DataContextProxy {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
