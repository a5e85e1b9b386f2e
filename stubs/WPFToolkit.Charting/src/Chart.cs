// Stand-in for the WPF Toolkit's System.Windows.Controls.DataVisualization.Charting.Chart and its axes: a panel
// that lays its axes and series over one another, each drawing itself over the whole chart area.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// Orientation of an axis.
    /// </summary>
    public enum AxisOrientation
    {
        None,
        X,
        Y
    }

    /// <summary>
    /// A chart: its series (the XAML content) and axes share the chart area.
    /// </summary>
    [ContentProperty("Series")]
    public class Chart : Panel
    {
        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();

        public ObservableCollection<Axis> Axes { get; } = new ObservableCollection<Axis>();

        public Chart()
        {
            this.Series.CollectionChanged += OnPartsChanged;
            this.Axes.CollectionChanged += OnPartsChanged;
        }

        private void OnPartsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.InternalChildren.Clear();
            foreach (Axis axis in this.Axes)
                this.InternalChildren.Add(axis);
            foreach (Series series in this.Series)
                this.InternalChildren.Add(series);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in this.InternalChildren)
                child.Measure(availableSize);
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in this.InternalChildren)
                child.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }

    /// <summary>
    /// Base of the chart axes.
    /// </summary>
    public abstract class Axis : FrameworkElement
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
            typeof(AxisOrientation), typeof(Axis), new FrameworkPropertyMetadata(AxisOrientation.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public AxisOrientation Orientation
        {
            get { return (AxisOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }

    /// <summary>
    /// A linear value axis; with grid lines it divides the chart area into ten equal steps.
    /// </summary>
    public class LinearAxis : Axis
    {
        public static readonly DependencyProperty ShowGridLinesProperty = DependencyProperty.Register("ShowGridLines",
            typeof(bool), typeof(LinearAxis), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public bool ShowGridLines
        {
            get { return (bool)GetValue(ShowGridLinesProperty); }
            set { SetValue(ShowGridLinesProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!this.ShowGridLines)
                return;
            Pen pen = new Pen(Brushes.LightGray, 1.0);
            for (int i = 0; i <= 10; ++i)
            {
                if (this.Orientation == AxisOrientation.Y)
                {
                    double y = this.ActualHeight * i / 10.0;
                    drawingContext.DrawLine(pen, new Point(0, y), new Point(this.ActualWidth, y));
                }
                else
                {
                    double x = this.ActualWidth * i / 10.0;
                    drawingContext.DrawLine(pen, new Point(x, 0), new Point(x, this.ActualHeight));
                }
            }
        }
    }
}
