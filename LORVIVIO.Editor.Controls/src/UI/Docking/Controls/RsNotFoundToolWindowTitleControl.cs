using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a control that represents tool window title that could not be found by the application.
    /// </summary>
    public class RsNotFoundToolWindowTitleControl : Control, IKnownDockingControl
    {
        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsNotFoundToolWindowTitleControl"/> class.
        /// </summary>
        static RsNotFoundToolWindowTitleControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsNotFoundToolWindowTitleControl>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsNotFoundToolWindowTitleControl"/> class.
        /// </summary>
        internal RsNotFoundToolWindowTitleControl()
        {
        }
        #endregion Constructors

        #region IKnownDockingControl Implementation
        DockingResourceKeyId IKnownDockingControl.GetKnownStyleKeyId()
        {
            // Supplies the theme key for the placeholder title, so it can be styled apart from
            // real tool-window titles.
            return DockingResourceKeyId.NotFoundToolWindowTitleControlStyle;
        }

        BaseValueSource IKnownDockingControl.GetStyleSource()
        {
            // Reports where the current style came from, so a style set explicitly is kept.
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
    } // LORVIVIO.Editor.UI.Docking.Controls.RsNotFoundToolWindowTitleControl {Class}
}
