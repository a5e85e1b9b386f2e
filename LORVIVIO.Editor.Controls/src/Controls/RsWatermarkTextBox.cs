using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A text box whose look comes from a theme style keyed on this type. The watermark properties
    /// are values for that template to read; this class itself never shows or hides anything.
    /// </summary>
    public class RsWatermarkTextBox : TextBox
    {
        #region Dependency Properties
        /// <summary>
        /// ShowWatermark DependencyProperty declaration.
        /// </summary>
        public static readonly DependencyProperty ShowWatermarkProperty =
            DependencyProperty.Register("ShowWatermark", typeof(bool), typeof(RsWatermarkTextBox),
            new PropertyMetadata(true));

        /// <summary>
        /// Watermark DependencyProperty declaration.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(RsWatermarkTextBox), new PropertyMetadata(null));

        /// <summary>
        /// WatermarkForeground DependencyProperty declaration.
        /// </summary>
        public static readonly DependencyProperty WatermarkForegroundProperty =
            DependencyProperty.Register("WatermarkForeground", typeof(Brush), typeof(RsWatermarkTextBox),
            new PropertyMetadata(null));

        /// <summary>
        /// WatermarkPadding DependencyProperty declaration.
        /// </summary>
        public static readonly DependencyProperty WatermarkPaddingProperty =
            DependencyProperty.Register("WatermarkPadding", typeof(Thickness), typeof(RsWatermarkTextBox),
            new PropertyMetadata(new Thickness(0d)));

        /// <summary>
        /// WatermarkTemplate DependencyProperty declaration.
        /// </summary>
        public static readonly DependencyProperty WatermarkTemplateProperty =
            DependencyProperty.Register("WatermarkTemplate", typeof(DataTemplate), typeof(RsWatermarkTextBox),
            new PropertyMetadata(null));

        /// <summary>
        /// HideWatermarkOnFocus DependencyProperty declaration.
        /// </summary>
        public static readonly DependencyProperty HideWatermarkOnFocusProperty =
            DependencyProperty.Register("HideWatermarkOnFocus", typeof(bool), typeof(RsWatermarkTextBox),
            new PropertyMetadata(true));
        #endregion // Dependency Properties

        #region Constructors
        /// <summary>
        /// Static constructor to override default style key property.
        /// </summary>
        static RsWatermarkTextBox()
        {
            // Without this override the control takes the plain TextBox style, and none of the
            // watermark properties would be drawn. A style keyed on this type must exist in a
            // theme dictionary.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RsWatermarkTextBox),
                new FrameworkPropertyMetadata(typeof(RsWatermarkTextBox)));
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the watermark should currently be shown.
        /// This is a dependency property.
        /// </summary>
        public bool ShowWatermark
        {
            // Defaults to true. Nothing in this class changes it when Text changes, so it stays
            // whatever the caller or a binding sets.
            get { return (bool)GetValue(ShowWatermarkProperty); }
            set { SetValue(ShowWatermarkProperty, value); }
        }

        /// <summary>
        /// Gets or sets the watermark content.
        /// </summary>
        public object Watermark
        {
            // Typed as object so it can hold any content. WatermarkTemplate, null by default,
            // decides how non-text content is drawn.
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        /// <summary>
        /// Gets or sets the watermark foreground brush. This is a dependency property.
        /// </summary>
        public Brush WatermarkForeground
        {
            // Null by default, so any fallback colour has to come from the style.
            get { return (Brush)GetValue(WatermarkForegroundProperty); }
            set { SetValue(WatermarkForegroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the the watermark padding property. This is a dependency property.
        /// </summary>
        public Thickness WatermarkPadding
        {
            // Defaults to zero on every side, so the watermark sits against the content edge
            // unless the template adds a margin.
            get { return (Thickness)GetValue(WatermarkPaddingProperty); }
            set { SetValue(WatermarkPaddingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the watermark data template.
        /// </summary>
        public DataTemplate WatermarkTemplate
        {
            get { return (DataTemplate)GetValue(WatermarkTemplateProperty); }
            set { SetValue(WatermarkTemplateProperty, value); }
        }

        /// <summary>
        /// Defaults to true. Like ShowWatermark it is only read by the template; this class does
        /// not handle focus itself. This is a dependency property.
        /// </summary>
        public bool HideWatermarkOnFocus
        {
            get { return (bool)GetValue(HideWatermarkOnFocusProperty); }
            set { SetValue(HideWatermarkOnFocusProperty, value); }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.RsWatermarkTextBox {Class}
} // LORVIVIO.Editor.Controls {Namespace}
