/*
 * A markup extension that gives markup the shared brush ResourceKey for a ThemeResourceId. It
 * ignores the service provider and returns the cached key for the id, so every use of one id
 * yields an equal key.
 */
using System;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    public class ThemeBrushKeyExtension : StaticExtension
    {
        #region Fields
        private readonly ThemeResourceId _resourceId;
        #endregion // Fields

        #region Constructors
        public ThemeBrushKeyExtension(ThemeResourceId resourceId)
        {
            _resourceId = resourceId;
        }
        #endregion // Constructors

        #region Methods
        public override object ProvideValue(IServiceProvider serviceProvider)
            => ThemeResourceKey.GetBrushKey(_resourceId);
        #endregion // Methods
    }
}
