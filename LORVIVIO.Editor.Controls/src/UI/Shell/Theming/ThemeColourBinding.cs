/*
 * A Binding that also acts as its own converter. It watches a Theme-valued property, either the
 * target element's own UIEnvironment.ActualTheme or an ActualThemeProxy's Theme, and converts that
 * theme into the brush or colour for Id. The two factory methods choose the source.
 * ThemeColourExtension creates these bindings and can later read Id back from a property that
 * carries one.
 */
using System;
using System.Windows;
using System.Windows.Data;
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    internal class ThemeColourBinding : Binding, IValueConverter
    {
        private ThemeColourBinding(ThemeResourceId id)
        {
            Id = id;
            // Self binds to the ActualTheme value of the very element whose property is being set.
            RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            Path = new PropertyPath(UIEnvironment.ActualThemeProperty);
            // Being its own converter lets Convert reach Id without a ConverterParameter.
            Converter = this;
        }

        private ThemeColourBinding(ThemeResourceId id, ActualThemeProxy proxy)
        {
            Id = id;
            Source = proxy;
            Path = new PropertyPath(ActualThemeProxy.ThemeProperty);
            Converter = this;
        }

        public ThemeResourceId Id { get; }

        public static ThemeColourBinding CreateProxyBinding(ThemeResourceId id, ActualThemeProxy proxy)
        {
            return new ThemeColourBinding(id, proxy);
        }

        public static ThemeColourBinding CreateRelativeSelfBinding(ThemeResourceId id)
        {
            return new ThemeColourBinding(id);
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // A value that is not a Theme throws InvalidCastException. A null theme returns
            // UnsetValue, so the binding falls back to its FallbackValue or the property's
            // default.
            Theme theme = (Theme)value;
            if (theme == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Brush or any brush subclass as the target type gets the brush, and Color gets the
            // colour. Any other target type, such as object, gets null.
            if (typeof(System.Windows.Media.Brush).IsAssignableFrom(targetType))
            {
                return theme.GetBrush(Id);
            }

            if (typeof(System.Windows.Media.Color).IsAssignableFrom(targetType))
            {
                return theme.GetColour(Id);
            }

            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The binding is one-way: a brush or colour cannot be turned back into a theme.
            throw new NotSupportedException();
        }
    }
}
