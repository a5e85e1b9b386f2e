using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// A static class that allows the value of a property to be transfered to another
    /// <see cref="DependencyObject"/> and use the coerce value method to prevent infinite loops.
    /// </summary>
    public static class PropertyTransferMap
    {
        #region Fields
        /// <summary>
        /// A static weak dictionary containing the specified <see cref="DependencyObject"/>
        /// instances and whether or not the transferring of values is enabled.
        /// </summary>
        private static ConditionalWeakTable<DependencyObject, EnabledMap> _transferEnabledMap;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="PropertyTransferMap"/> class.
        /// </summary>
        static PropertyTransferMap()
        {
            // Keys are held weakly, so an entry does not keep its DependencyObject alive. The map
            // for an element disappears once that element is collected.
            _transferEnabledMap =
                new ConditionalWeakTable<DependencyObject, EnabledMap>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets a value indicating whether the transferring of the specified property on the
        /// specified dependency object is enabled.
        /// </summary>
        /// <param name="d">
        /// The <see cref="DependencyObject"/> whose property is to be checked.
        /// </param>
        /// <param name="p">The <see cref="DependencyProperty"/> that is to be checked.</param>
        /// <returns>
        /// True is the transferring of the specified property from the specified dependency object
        /// is enabled; otherwise, false.
        /// </returns>
        public static bool IsEnabled(DependencyObject d, DependencyProperty p)
        {
            EnabledMap objMap = null;
            bool isEnabled;
            // An object or property that was never transferred reads as disabled.
            if (!_transferEnabledMap.TryGetValue(d, out objMap) ||
                !objMap.TryGetValue(p, out isEnabled))
            {
                return false;
            }

            return isEnabled;
        }

        /// <summary>
        /// Transfers the specified property to the specified dependency object using the
        /// <see cref="DependencyObject.CoerceValue"/> method.
        /// </summary>
        /// <param name="d">
        /// The <see cref="DependencyObject"/> whose property is to be transferred.
        /// </param>
        /// <param name="p">The <see cref="DependencyProperty"/> that is to be transferred.</param>
        public static void TransferProperty(DependencyObject d, DependencyProperty p)
        {
            EnabledMap objMap;
            if (!_transferEnabledMap.TryGetValue(d, out objMap))
            {
                objMap = new EnabledMap();
                // The TryGetValue check comes first because ConditionalWeakTable.Add throws if the
                // key is already present.
                _transferEnabledMap.Add(d, objMap);
            }

            // The flag is true only while CoerceValue runs. A coerce callback can call IsEnabled
            // to tell a transfer apart from an ordinary coercion, and that is how update loops are
            // broken.
            objMap[p] = true;
            d.CoerceValue(p);
            // Cleared again so that later coercions of the same property are not treated as
            // transfers.
            objMap[p] = false;
        }
        #endregion

        /// <summary>
        /// A private collection used to wrap the fact that is to be used by the weak dictionary.
        /// </summary>
        private class EnabledMap : Dictionary<DependencyProperty, bool>
        {
        }
    }
} // LORVIVIO.Editor.Controls.Helpers
