/*
 * Builds a static lookup from each ThemeBrushes property name to its non-null value, once per type
 * load. The string constructor turns a name into the matching DynamicResource key. An unknown name
 * leaves ResourceKey unset.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using LORVIVIO.Editor.Controls.Themes;

namespace LORVIVIO.Editor.Controls.Extensions
{
    public class ThemeResourceExtension : DynamicResourceExtension
    {
        #region Fields
        private static Dictionary<string, object> _resourceKeys = GetResourceKeys();
        #endregion

        #region Constructors
        public ThemeResourceExtension() : base()
        {
        }

        public ThemeResourceExtension(string resourceKey)
        {
            object keyValue;
            if (_resourceKeys.TryGetValue(resourceKey, out keyValue))
            {
                this.ResourceKey = keyValue;
            }
            else
            {
                DesignerProperties.GetIsInDesignMode(new DependencyObject());
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// GetValue(null) reads each property without an instance, as a static one, and properties
        /// whose value is null are left out of the map.
        /// </summary>
        private static Dictionary<string, object> GetResourceKeys()
        {
            Dictionary<string, object> keys = new Dictionary<string, object>();

            PropertyInfo[] properties = typeof(ThemeBrushes).GetProperties();
            foreach (PropertyInfo pi in properties)
            {
                object value = pi.GetValue(null);
                if (value != null)
                {
                    keys.Add(pi.Name, value);
                }
            }

            return keys;
        }
        #endregion
    } // ThemeResourceExtension
}
