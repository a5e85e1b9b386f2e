using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// When implemented, represents an object that can have it's style customizable
    /// by the docking framework.
    /// </summary>
    internal interface IKnownDockingControl
    {
        #region Methods

        /// <summary>
        /// Gets an integer id that represents the style key this instance
        /// has for its default style key.
        /// </summary>
        /// <returns>
        /// The style key id that represents the style this control currently has.
        /// </returns>
        DockingResourceKeyId GetKnownStyleKeyId();

        /// <summary>
        /// Gets a value indicating how this instance has got its current style.
        /// </summary>
        BaseValueSource GetStyleSource();

        /// <summary>
        /// Sets the default style key for this instance.
        /// </summary>
        /// <param name="key">
        /// The value to set the default style key for this instance to.
        /// </param>
        void SetDefaultStyleKey(ResourceKey key);

        /// <summary>
        /// Sets the dynamic resource reference for this instance.
        /// </summary>
        /// <param name="resourceKey">
        /// The value to set the dynamic resource reference for this instance to.
        /// </param>
        void SetStyleResourceReference(ResourceKey resourceKey);
        #endregion Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.IKnownDockingControl {Interface}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives
