using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// The resource keys of the styles of the controls a docking manager creates itself; a theme
    /// or an application gives these controls other styles under these keys.
    /// </summary>
    internal static class DockingResourceKey
    {
        #region Fields
        /// <summary>
        /// The keys, indexed by <see cref="DockingResourceKeyId"/>.
        /// </summary>
        private static readonly ResourceKey[] Keys = CreateKeys();
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Gets the key of the style of the auto hide control.
        /// </summary>
        public static ResourceKey AutoHideControlStyleKey => Keys[(int)DockingResourceKeyId.AutoHideControlStyle];

        /// <summary>
        /// Gets the key of the style of the dock group control.
        /// </summary>
        public static ResourceKey DockGroupControlStyleKey => Keys[(int)DockingResourceKeyId.DockGroupControlStyle];

        /// <summary>
        /// Gets the key of the style of the control shown for a tool window that was not found.
        /// </summary>
        public static ResourceKey NotFoundToolWindowContentControlStyleKey => Keys[(int)DockingResourceKeyId.NotFoundToolWindowContentControlStyle];

        /// <summary>
        /// Gets the key of the style of the title shown for a tool window that was not found.
        /// </summary>
        public static ResourceKey NotFoundToolWindowTitleControlStyleKey => Keys[(int)DockingResourceKeyId.NotFoundToolWindowTitleControlStyle];
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Makes the key of the specified control's kind its default style key.
        /// </summary>
        /// <param name="control">The control.</param>
        public static void UpdateDefaultStyleKey(IKnownDockingControl control)
        {
            control.SetDefaultStyleKey(Keys[(int)control.GetKnownStyleKeyId()]);
        }

        private static ResourceKey[] CreateKeys()
        {
            ResourceKey[] keys = new ResourceKey[(int)DockingResourceKeyId.Count];
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i] = new ComponentResourceKey(typeof(RsDockingManager), (DockingResourceKeyId)i);
            }

            return keys;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.DockingResourceKey {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
