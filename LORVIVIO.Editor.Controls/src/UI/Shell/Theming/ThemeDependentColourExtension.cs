/*
 * Picks the Light or the Dark colour by binding to the attached CurrentBaseTheme property and
 * converting its value. ProvideValue takes the first source that applies. It tries the element
 * named by ElementName, then the element whose property is being set, then a style Setter's
 * TargetName element or the styled element itself. With none of these, it returns Light as a fixed
 * colour and no binding. Light and Dark are Color structs, so an unset one stays default(Color)
 * rather than null. Each Converter holds this extension and reads both colours when it converts.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    public class ThemeDependentColourExtension : MarkupExtension
    {
        public ThemeDependentColourExtension()
        {
        }

        public Color Dark { get; set; }

        public string ElementName { get; set; }

        public Color Light { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A given ElementName is used before the provide-value target is examined.
            if (this.ElementName != null)
            {
                return CreateBinding().ProvideValue(serviceProvider);
            }
            
            // For an element attribute, the target is a DependencyObject and the binding reads
            // that element's own CurrentBaseTheme.
            DependencyObject targetObject = GetTargetObject(serviceProvider);
            if (targetObject != null)
            {
                return CreateBinding(targetObject).ProvideValue(serviceProvider);
            }
            
            // Setters are handled separately because the element that will receive the value is
            // only known when the style is applied.
            Setter targetSetter = GetTargetSetter(serviceProvider);
            if (targetSetter != null)
            {
                return CreateBinding(targetSetter).ProvideValue(serviceProvider);
            }
            
            // Returned as a plain value, so it stays Light even if the base theme later changes.
            return Light;
        }

        /// <summary>
        /// The cast gives null when the provider does not offer the service.
        /// </summary>
        private static T GetService<T>(IServiceProvider serviceProvider)
        {
            return (T)serviceProvider.GetService(typeof(T));
        }

        private static DependencyObject GetTargetObject(IServiceProvider serviceProvider)
        {
            return GetService<IProvideValueTarget>(serviceProvider).TargetObject as DependencyObject;
        }

        private static Setter GetTargetSetter(IServiceProvider serviceProvider)
        {
            return GetService<IProvideValueTarget>(serviceProvider).TargetObject as Setter;
        }

        /// <summary>
        /// Resolves the named element within the target's name scope.
        /// </summary>
        private Binding CreateBinding()
        {
            return new Binding
                   {
                       Path = new PropertyPath(AttachedThemeProperties.CurrentBaseThemeProperty),
                       ElementName = ElementName,
                       Converter = new Converter(this)
                   };
        }

        private Binding CreateBinding(Setter setter)
        {
            // A TargetName on the Setter, as used in templates, makes the named part the binding
            // source.
            if (setter.TargetName != null)
            {
                return new Binding
                       {
                           ElementName = setter.TargetName,
                           Path = new PropertyPath(AttachedThemeProperties.CurrentBaseThemeProperty),
                           Converter = new Converter(this)
                       };
            }
            
            // Self in a style setter refers to the element the style ends up on.
            return new Binding
               {
                   Path = new PropertyPath(AttachedThemeProperties.CurrentBaseThemeProperty),
                   RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                   Converter = new Converter(this)
               };
        }

        /// <summary>
        /// Binds directly to the element being set, using it as an explicit Source.
        /// </summary>
        private Binding CreateBinding(DependencyObject targetObject)
        {
            return new Binding
                   {
                       Path = new PropertyPath(AttachedThemeProperties.CurrentBaseThemeProperty),
                       Source = targetObject,
                       Converter = new Converter(this)
                   };
        }

        /// <summary>
        /// Holds the extension rather than copies of its colours, so later changes to Light or Dark
        /// are seen on the next conversion.
        /// </summary>
        private class Converter : IValueConverter
        {
            private readonly ThemeDependentColourExtension _extension;

            public Converter(ThemeDependentColourExtension extension)
            {
                _extension = extension;
            }
            
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Unboxing needs a BaseTheme value. Light selects Light, and any other value
                // selects Dark.
                return (BaseTheme)value == BaseTheme.Light ? _extension.Light : _extension.Dark;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
