using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.TechArt.UI.Views
{
    /// <summary>
    /// Represents a custom control that has a header and the content.
    /// </summary>
    public class HeadedSectionControl : ContentControl
    {
        /// <summary>
        /// A public value containing the dependency property for the
        /// <see cref="Heading"/> property.
        /// </summary>
        public static readonly DependencyProperty HeadingProperty;

        /// <summary>
        /// A public value containing the dependency property for the
        /// <see cref="HeadingControl"/> property.
        /// </summary>
        public static readonly DependencyProperty HeadingControlProperty;

        /// <summary>
        /// Gets or sets the text that represents the heading in a heading/content
        /// control set.
        /// </summary>
        public string Heading
        {
            get
            {
                return (string)GetValue(HeadingProperty);
            }
            set
            {
                SetValue(HeadingProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the control that is being used as the heading in a
        /// heading/content control set. This is a dependency property. Available if you
        /// want to pass in your own Heading Control to add additional functionality to the
        /// header.
        /// </summary>
        public object HeadingControl
        {
            get
            {
                return GetValue(HeadingControlProperty);
            }
            set
            {
                SetValue(HeadingControlProperty, value);
            }
        }

        /// <summary>
        /// Initializes static members of the <see cref="HeadedSectionControl"/> class.
        /// </summary>
        static HeadedSectionControl()
        {
            // Heading defaults to the literal text "Heading" until it is set.
            HeadingProperty =
                DependencyProperty.Register(
                    nameof(Heading),
                    typeof(string),
                    typeof(HeadedSectionControl),
                    new PropertyMetadata("Heading"));

            HeadingControlProperty =
                DependencyProperty.Register(
                    nameof(HeadingControl),
                    typeof(object),
                    typeof(HeadedSectionControl),
                    new PropertyMetadata());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HeadedSectionControl"/> class.
        /// </summary>
        public HeadedSectionControl()
        {
            // Each instance merges the shared resources; CachedResourceDictionary.Resolve is used
            // so the same URI is not loaded again for every control.
            this.Resources.MergedDictionaries.Add(
                CachedResourceDictionary.Resolve("/LORVIVIO.TechArt.UI;component/Views/Resources/HeadedSectionControlResources.xaml"));
        }
    } // LORVIVIO.TechArt.UI.Views.HeadedSectionControl
} // LORVIVIO.TechArt.UI.Views
