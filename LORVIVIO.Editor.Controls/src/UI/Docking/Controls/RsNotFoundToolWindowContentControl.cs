using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a control that represents tool window that could not be found by the application.
    /// </summary>
    public class RsNotFoundToolWindowContentControl : Control, IKnownDockingControl
    {
        #region Dependency Properties
        /// <summary>
        /// The dependency property representation of the <see cref="LayoutId"/> property.
        /// </summary>
        public static readonly DependencyProperty LayoutIdProperty;

        /// <summary>
        /// The id of the missing tool window, shown by the placeholder so the slot in the layout
        /// can still be identified.
        /// </summary>
        private static readonly DependencyProperty<RsNotFoundToolWindowContentControl, string> _layoutId;

        /// <summary>
        /// Initializes static members of the <see cref="RsNotFoundToolWindowContentControl"/> class.
        /// </summary>
        static RsNotFoundToolWindowContentControl()
        {
            // Read-only outside this assembly; the docking code fills it when it creates the
            // placeholder.
            _layoutId.Initialise(nameof(LayoutId), PropertyOptions.ReadOnly);
            LayoutIdProperty = _layoutId.Property;
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsNotFoundToolWindowContentControl>();
        }
        #endregion Dependency Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RsNotFoundToolWindowContentControl"/> class.
        /// </summary>
        internal RsNotFoundToolWindowContentControl()
        {
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the docking layout id that the tool window that was not found used.
        /// </summary>
        public string LayoutId
        {
            get { return _layoutId.GetValue(this); }
            internal set { _layoutId.SetValue(this, value); }
        }
        #endregion Properties

        #region IKnownDockingControl Implementation
        DockingResourceKeyId IKnownDockingControl.GetKnownStyleKeyId()
        {
            // Supplies the theme key that the docking styling uses to find this placeholder's
            // style.
            return DockingResourceKeyId.NotFoundToolWindowContentControlStyle;
        }

        BaseValueSource IKnownDockingControl.GetStyleSource()
        {
            // Lets the styling code tell an explicitly set style apart from the default before
            // applying the docking theme.
            return this.GetValueSource(StyleProperty);
        }

        void IKnownDockingControl.SetDefaultStyleKey(ResourceKey key)
        {
            this.SetValue(FrameworkElement.DefaultStyleKeyProperty, key);
        }

        void IKnownDockingControl.SetStyleResourceReference(ResourceKey resourceKey)
        {
            this.SetResourceReference(FrameworkElement.StyleProperty, resourceKey);
        }
        #endregion IKnownDockingControl Implementation
    } // LORVIVIO.Editor.UI.Docking.Controls.RsNotFoundToolWindowContentControl {Class}
}
