using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Interaction logic for RsRangedSlider.xaml
    /// </summary>
    public partial class RsRangedSlider : UserControl
    {
        /// <summary>
        /// The DependencyProperty that manages the minimum value of the slider.  This is a
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(RsRangedSlider),
            new FrameworkPropertyMetadata(0.0D));

        /// <summary>
        /// The DependencyProperty that manages the maximum value of the slider.  This is a
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(RsRangedSlider),
            new FrameworkPropertyMetadata(0.0D));

        /// <summary>
        /// The DependencyProperty that manages the upper value of the slider.  This is a
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty UpperValueProperty =
            DependencyProperty.Register("UpperValue", typeof(double), typeof(RsRangedSlider),
            new FrameworkPropertyMetadata(0.0D, null, UpperValueCallback));

        /// <summary>
        /// The DependencyProperty that manages the lower value of the slider.  This is a
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty LowerValueProperty =
            DependencyProperty.Register("LowerValue", typeof(double), typeof(RsRangedSlider),
            new FrameworkPropertyMetadata(0.0D, null, LowerValueCallback));

        public RsRangedSlider()
        {
            InitializeComponent();
        }

        #region Properties
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double LowerValue
        {
            get { return (double)GetValue(LowerValueProperty); }
            set
            {
                // A lower value above UpperValue is silently ignored through this setter. To move
                // a 2..5 range to 6..8, set UpperValue to 8 before setting LowerValue to 6.
                // Otherwise the 6 is dropped.
                if (value <= UpperValue)
                {
                    SetValue(LowerValueProperty, value);
                }
            }
        }

        public double UpperValue
        {
            get { return (double)GetValue(UpperValueProperty); }
            set
            {
                // A value below LowerValue is ignored, so to move the range down, set LowerValue
                // first.
                if (value >= LowerValue)
                {
                    SetValue(UpperValueProperty, value);
                }
            }
        }

        /// <summary>
        /// Defaults to 0, the same as Minimum, so both inner sliders cover no range until this is
        /// set.
        /// </summary>
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        #endregion

        /// <summary>
        /// Coercion returns the value unchanged. The ordering between the two handles is enforced
        /// only in the CLR setters. The cast throws if the target is not an RsRangedSlider.
        /// </summary>
        private static object LowerValueCallback(DependencyObject target, object obj)
        {
            _ = (RsRangedSlider)target;
            return (double)obj;
        }

        private static object UpperValueCallback(DependencyObject target, object obj)
        {
            _ = (RsRangedSlider)target;
            return (double)obj;
        }
    }
}
