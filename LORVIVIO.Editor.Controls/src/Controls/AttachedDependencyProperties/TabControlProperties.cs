using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.AttachedDependencyProperties
{
    /// <summary>
    /// Exposes a number of attached properties to do with the <see cref="TabControl"/> class.
    /// </summary>
    public static class TabControlProperties
    {
        /// <summary>
        /// The
        /// <see cref="DependencyProperty"/>
        /// object that represents whether the line
        /// to the right of render tab header items should be drawn.
        /// </summary>
        public static readonly DependencyProperty ShowBreakLineProperty;

        /// <summary>
        /// Initializes the
        /// <see cref="TabControlProperties"/>
        /// static member.
        /// </summary>
        static TabControlProperties()
        {
            // Only a flag with no change callback, so any drawing must read it from styles or
            // templates.
            ShowBreakLineProperty =
                DependencyProperty.RegisterAttached(
                "ShowBreakLine",
                typeof(bool),
                typeof(TabControlProperties),
                new PropertyMetadata(false));
        }

        /// <summary>
        /// Gets the value for the
        /// <see cref="TabControlProperties.ShowBreakLine"/>
        /// attached dependency property from the supplied object instance.
        /// </summary>
        /// <param name="element">
        /// The
        /// <see cref="DependencyObject"/>
        /// object to retrieve the
        /// <see cref="TabControlProperties.ShowBreakLine"/>
        /// attached dependency property from.
        /// </param>
        /// <returns>
        /// The value of the
        /// <see cref="TabControlProperties.ShowBreakLine"/>
        /// attached dependency property.
        /// </returns>
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(TabControl))]
        public static bool GetShowBreakLine(DependencyObject element)
        {
            return (bool)element.GetValue(ShowBreakLineProperty);
        }

        /// <summary>
        /// Sets the value for the
        /// <see cref="TabControlProperties.ShowBreakLine"/>
        /// attached dependency property on the supplied object instance.
        /// </summary>
        /// <param name="element">
        /// The
        /// <see cref="DependencyObject"/>
        /// object to set the
        /// <see cref="TabControlProperties.ShowBreakLine"/>
        /// attached dependency property on.
        /// </param>
        /// <param name="value">
        /// The value to use when setting the
        /// <see cref="TabControlProperties.ShowBreakLine"/>
        /// attached dependency property.
        /// </param>
        public static void SetShowBreakLine(DependencyObject element, bool value)
        {
            element.SetValue(ShowBreakLineProperty, value);
        }
    } // LORVIVIO.Editor.Controls.AttachedDependencyProperties.TabControlProperties {Class}
} // LORVIVIO.Editor.Controls.AttachedDependencyProperties {Namespace}
