/*
 * A markup extension that gives markup the shared colour ResourceKey for a ThemeResourceId. The
 * service provider is not used. The key it returns never equals the brush key for the same id.
 */
using System;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    public class ThemeColourKeyExtension : StaticExtension
    {
        #region Fields
        private readonly ThemeResourceId _resourceId;
        #endregion // Fields

        #region Constructors
        public ThemeColourKeyExtension(ThemeResourceId resourceId)
        {
            _resourceId = resourceId;
        }
        #endregion // Constructors

        #region Methods
        public override object ProvideValue(IServiceProvider serviceProvider)
            => ThemeResourceKey.GetColourKey(_resourceId);
        #endregion // Methods
    }
}
