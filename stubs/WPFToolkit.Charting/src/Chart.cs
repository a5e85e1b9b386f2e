// Stand-in for the WPF Toolkit's System.Windows.Controls.DataVisualization.Charting.Chart and its axes (linear, category, date): a panel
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

        /// <summary>
        /// Title drawn at the top of the chart.
        /// </summary>
        public object Title { get; set; }

        /// <summary>
        /// Title of the legend (the legend lists the series' titles under it at the top right).
        /// </summary>
        public object LegendTitle { get; set; }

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

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (this.Title != null)
                drawingContext.DrawText(Charting.Series.Label(this.Title), new Point(4, 2));
            if (this.LegendTitle == null)
                return;
            double y = 2;
            drawingContext.DrawText(Charting.Series.Label(this.LegendTitle), new Point(this.ActualWidth * 0.8, y));
            for (int i = 0; i < this.Series.Count; ++i)
            {
                y += 14;
                drawingContext.DrawRectangle(Charting.Series.PaletteBrush(i), null, new Rect(this.ActualWidth * 0.8, y + 2, 10, 10));
                drawingContext.DrawText(Charting.Series.Label(this.Series[i].Title), new Point(this.ActualWidth * 0.8 + 14, y));
            }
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

        /// <summary>
        /// Title drawn beside the axis.
        /// </summary>
        public object Title { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.Title == null)
                return;
            Point at = this.Orientation == AxisOrientation.Y ? new Point(2, this.ActualHeight / 2) : new Point(this.ActualWidth / 2, this.ActualHeight - 14);
            drawingContext.DrawText(Charting.Series.Label(this.Title), at);
        }
    }

    /// <summary>
    /// An axis of categories (the independent values of column series).
    /// </summary>
    public class CategoryAxis : Axis
    {
    }

    /// <summary>
    /// Unit of the interval of a date axis.
    /// </summary>
    public enum DateTimeIntervalType
    {
        Auto,
        Milliseconds,
        Seconds,
        Minutes,
        Hours,
        Days,
        Weeks,
        Months,
        Years
    }

    /// <summary>
    /// A date axis; with an interval it marks a tick every interval (in IntervalType units) across the chart area,
    /// from the earliest to the latest date of its chart's series.
    /// </summary>
    public class DateTimeAxis : Axis
    {
        public double? Interval { get; set; }

        public DateTimeIntervalType IntervalType { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Chart chart = this.Parent as Chart;
            if (chart == null || this.Interval == null || this.Interval.Value <= 0)
                return;
            DateTime? first = null, last = null;
            foreach (Series series in chart.Series)
                foreach (System.Collections.Generic.KeyValuePair<object, double> point in series.Points())
                    if (point.Key is DateTime date)
                    {
                        first = first == null || date < first ? date : first;
                        last = last == null || date > last ? date : last;
                    }
            if (first == null || last.Value <= first.Value)
                return;
            double span = (last.Value - first.Value).Ticks;
            Pen pen = new Pen(Brushes.Gray, 1.0);
            for (DateTime tick = first.Value; tick <= last.Value; tick = Step(tick))
            {
                double x = this.ActualWidth * (tick - first.Value).Ticks / span;
                drawingContext.DrawLine(pen, new Point(x, this.ActualHeight - 4), new Point(x, this.ActualHeight));
            }
        }

        private DateTime Step(DateTime date)
        {
            double n = this.Interval.Value;
            switch (this.IntervalType)
            {
                case DateTimeIntervalType.Milliseconds: return date.AddMilliseconds(n);
                case DateTimeIntervalType.Seconds: return date.AddSeconds(n);
                case DateTimeIntervalType.Minutes: return date.AddMinutes(n);
                case DateTimeIntervalType.Hours: return date.AddHours(n);
                case DateTimeIntervalType.Weeks: return date.AddDays(7 * n);
                case DateTimeIntervalType.Months: return date.AddMonths(Math.Max(1, (int)n));
                case DateTimeIntervalType.Years: return date.AddYears(Math.Max(1, (int)n));
                default: return date.AddDays(n);
            }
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
            base.OnRender(drawingContext);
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
