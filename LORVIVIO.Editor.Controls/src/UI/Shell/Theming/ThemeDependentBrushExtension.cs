/*
 * Picks the Light or the Dark brush by binding to the attached CurrentBaseTheme property and
 * converting its value. ProvideValue chooses where that value comes from. It tries the element
 * named by ElementName first, then the element whose property is being set, then a style Setter's
 * named element or styled element. With none of these, it returns Light as a fixed value with no
 * binding. Each binding gets a Converter that keeps a reference to this extension, so Dark and
 * Light are read when a conversion happens, not when the binding is built.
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
    public class ThemeDependentBrushExtension : MarkupExtension
    {
        public ThemeDependentBrushExtension()
        {
        }

        public Brush Dark { get; set; }

        public string ElementName { get; set; }

        public Brush Light { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // An explicit ElementName is used before the target is inspected.
            if (ElementName != null)
            {
                return CreateBinding().ProvideValue(serviceProvider);
            }

            // A target that is a DependencyObject, such as an element attribute, binds to that
            // same element's CurrentBaseTheme.
            DependencyObject targetObject = GetTargetObject(serviceProvider);
            if (targetObject != null)
            {
                return CreateBinding(targetObject).ProvideValue(serviceProvider);
            }

            // A Setter target has no element yet, so its binding is resolved relative to where the
            // style is applied.
            Setter targetSetter = GetTargetSetter(serviceProvider);
            if (targetSetter != null)
            {
                return CreateBinding(targetSetter).ProvideValue(serviceProvider);
            }

            // This value is fixed: it does not follow later base-theme changes.
            return Light;
        }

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
        /// Reads CurrentBaseTheme from the element with that name in the target's name scope.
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
            // A Setter with TargetName, as in a template trigger, reads the base theme from that
            // named part.
            if (setter.TargetName != null)
            {
                return new Binding
                       {
                           ElementName = setter.TargetName,
                           Path = new PropertyPath(AttachedThemeProperties.CurrentBaseThemeProperty),
                           Converter = new Converter(this)
                       };
            }
            
            // With no TargetName, Self resolves to the element the style is applied to.
            return new Binding
               {
                   Path = new PropertyPath(AttachedThemeProperties.CurrentBaseThemeProperty),
                   RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                   Converter = new Converter(this)
               };
        }

        /// <summary>
        /// Source is the target element itself, so the brush follows that element's own attached
        /// value.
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

        private class Converter : IValueConverter
        {
            private readonly ThemeDependentBrushExtension _extension;

            public Converter(ThemeDependentBrushExtension extension)
            {
                _extension = extension;
            }
            
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The value must be a boxed BaseTheme, since unboxing anything else throws. Light
                // gives the Light brush, and every other value, Dark included, gives the Dark
                // brush.
                return (BaseTheme)value != BaseTheme.Light ? _extension.Dark : _extension.Light;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
