using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Shell.Theming;

namespace LORVIVIO.Editor.Controls.AttachedDependencyProperties
{
    /// <summary>
    /// Provides attached dependency properties that provide extended functionality and make creating applications
    /// using this library easier to build.
    /// </summary>
    public static class ThemeProperties
    {
        /// <summary>
        /// Identifies the <see cref="ImageBackgroundColour" /> attached dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageBackgroundColourProperty =
            DependencyProperty.RegisterAttached(
                "ImageBackgroundColour",
                typeof(Brush),
                typeof(ThemeProperties),
                new FrameworkPropertyMetadata(
                Brushes.Transparent,
                FrameworkPropertyMetadataOptions.Inherits,
                OnBackgroundColourChanged));

        /// <summary>
        /// Gets the brush behind images for the specified object. The value is inherited, with
        /// transparent as the default.
        /// </summary>
        public static Brush GetImageBackgroundColour(DependencyObject obj)
        {
            Contract.Requires<ArgumentNullException>(obj != null);
            return (Brush)obj.GetValue(ImageBackgroundColourProperty);
        }

        /// <summary>
        /// Sets the brush behind images. Setting it locally also seeds the theme background, unless
        /// that was set locally itself.
        /// </summary>
        public static void SetImageBackgroundColour(DependencyObject obj, Brush value)
        {
            Contract.Requires<ArgumentNullException>(obj != null);
            obj.SetValue(ImageBackgroundColourProperty, value);
        }

        /// <summary>
        /// Determines whether the current thread has access to the dependency object specified by
        /// the given parameter.
        /// </summary>
        /// <param name="value">
        /// The dependency object that is being checked.
        /// </param>
        /// <returns>
        /// A value indicating whether the current thread has access to the dependency object.
        /// </returns>
        private static bool CheckAccess(object value)
        {
            // Objects with no dispatcher, such as frozen brushes, count as accessible from any
            // thread.
            System.Windows.Threading.Dispatcher dispatcher =
                (value as System.Windows.Threading.DispatcherObject)?.Dispatcher;
            return dispatcher == null || dispatcher.CheckAccess();
        }

        /// <summary>
        /// Converts the specified brush into a colour instance returning the actual colour being
        /// drawed by the brush.
        /// </summary>
        /// <param name="value">
        /// The brush to get the colour from.
        /// </param>
        /// <returns>
        /// The colour that the brush draws with.
        /// </returns>
        private static Color Convert(Brush value)
        {
            if (value == null)
            {
                return Colors.Transparent;
            }

            // Only solid and gradient brushes give a colour. A gradient gives its first stop, and
            // every other brush gives transparent.
            SolidColorBrush solid = value as SolidColorBrush;
            if (solid != null)
            {
                return solid.Color;
            }

            GradientBrush gradient = value as GradientBrush;
            if (gradient != null && gradient.GradientStops != null)
            {
                if (gradient.GradientStops.Count > 0)
                {
                    return gradient.GradientStops[0].Color;
                }

                return Colors.Transparent;
            }

            return Colors.Transparent;
        }

        /// <summary>
        /// Determines whether the dependency property specified by the given parameter has been
        /// manually set locally on the given parameter.
        /// </summary>
        /// <param name="obj">
        /// The object to check.
        /// </param>
        /// <param name="dp">
        /// The dependency property to check.
        /// </param>
        /// <returns>
        /// True if the dependency property has been set locally; otherwise, false.
        /// </returns>
        private static bool IsPropertySetLocally(DependencyObject obj, DependencyProperty dp)
        {
            return DependencyPropertyHelper.GetValueSource(obj, dp).BaseValueSource == BaseValueSource.Local;
        }

        /// <summary>
        /// Called when the value for the current attached property has been changed and
        /// synchronises the value with the theme background attached dependency property.
        /// </summary>
        /// <param name="d">
        /// The dependency object the property has changed on
        /// </param>
        /// <param name="e">
        /// The event data for the property change.
        /// </param>
        private static void OnBackgroundColourChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A brush owned by another thread cannot be read here, so the sync is skipped rather
            // than throwing.
            if (!CheckAccess(e.NewValue))
            {
                return;
            }

            // Only a value set locally is pushed across, so inherited changes do not copy the
            // colour at every level. An explicit local theme background always wins over the
            // derived one.
            if (IsPropertySetLocally(d, e.Property) &&
                !IsPropertySetLocally(d, AttachedThemeProperties.ThemeBackgroundProperty))
            {
                Color colour = Convert(e.NewValue as Brush);
                d.SetCurrentValue(AttachedThemeProperties.ThemeBackgroundProperty, colour);
            }
        }
    } // LORVIVIO.Editor.Controls.AttachedDependencyProperties.ThemeProperties {Static Class}
} // LORVIVIO.Editor.Controls.AttachedDependencyProperties {Namespace}
