// Stand-in for the WPF Toolkit's data point series (BarSeries, PieSeries, ColumnSeries, LineSeries): each reads an independent and a dependent
// value from every item of its ItemsSource through the property paths it is given, and draws them.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows.Media;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// Base of the series: the items source and the paths of the values drawn.
    /// </summary>
    public abstract class Series : FrameworkElement
    {
        protected static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.IndianRed, Brushes.SeaGreen,
            Brushes.Goldenrod, Brushes.MediumPurple, Brushes.DarkCyan, Brushes.Chocolate, Brushes.SlateGray };

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
            typeof(IEnumerable), typeof(Series), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnItemsSourceChanged));
        public static readonly DependencyProperty IndependentValuePathProperty = DependencyProperty.Register("IndependentValuePath",
            typeof(string), typeof(Series), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty DependentValuePathProperty = DependencyProperty.Register("DependentValuePath",
            typeof(string), typeof(Series), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string IndependentValuePath
        {
            get { return (string)GetValue(IndependentValuePathProperty); }
            set { SetValue(IndependentValuePathProperty, value); }
        }

        public string DependentValuePath
        {
            get { return (string)GetValue(DependentValuePathProperty); }
            set { SetValue(DependentValuePathProperty, value); }
        }

        /// <summary>
        /// Binding of the independent value (its path is read from each item; it wins over IndependentValuePath).
        /// </summary>
        public System.Windows.Data.Binding IndependentValueBinding { get; set; }

        /// <summary>
        /// Binding of the dependent value (its path is read from each item; it wins over DependentValuePath).
        /// </summary>
        public System.Windows.Data.Binding DependentValueBinding { get; set; }

        /// <summary>
        /// Title of the series, shown in the chart's legend.
        /// </summary>
        public object Title { get; set; }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Series series = (Series)d;
            if (e.OldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= series.OnItemsChanged;
            if (e.NewValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += series.OnItemsChanged;
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.InvalidateVisual();
        }

        /// <summary>
        /// The data points: (independent value, dependent value) of each item.
        /// </summary>
        internal List<KeyValuePair<object, double>> Points()
        {
            return GetPoints();
        }

        protected List<KeyValuePair<object, double>> GetPoints()
        {
            List<KeyValuePair<object, double>> points = new List<KeyValuePair<object, double>>();
            if (this.ItemsSource == null)
                return points;
            foreach (object item in this.ItemsSource)
            {
                object independent = ReadPath(item, this.IndependentValueBinding != null && this.IndependentValueBinding.Path != null
                    ? this.IndependentValueBinding.Path.Path : this.IndependentValuePath);
                object dependent = ReadPath(item, this.DependentValueBinding != null && this.DependentValueBinding.Path != null
                    ? this.DependentValueBinding.Path.Path : this.DependentValuePath);
                points.Add(new KeyValuePair<object, double>(independent, Convert.ToDouble(dependent, CultureInfo.InvariantCulture)));
            }
            return points;
        }

        private static object ReadPath(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
                return item;
            foreach (string name in path.Split('.'))
            {
                if (item == null)
                    return null;
                item = item.GetType().GetProperty(name).GetValue(item, null);
            }
            return item;
        }

        internal static Brush PaletteBrush(int index)
        {
            return Palette[index % Palette.Length];
        }

        /// <summary>
        /// Index of this series in its chart (its colour).
        /// </summary>
        protected int IndexInChart()
        {
            Chart chart = this.Parent as Chart;
            return chart == null ? 0 : Math.Max(0, chart.Series.IndexOf(this));
        }

        protected internal static FormattedText Label(object value)
        {
            return new FormattedText(Convert.ToString(value, CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11.0, Brushes.Black);
        }
    }

    /// <summary>
    /// Horizontal bars, one row an item, lengths in proportion to the largest dependent value.
    /// </summary>
    public class BarSeries : Series
    {
        protected override void OnRender(DrawingContext drawingContext)
        {
            List<KeyValuePair<object, double>> points = GetPoints();
            if (points.Count == 0)
                return;
            double max = 0.0;
            foreach (KeyValuePair<object, double> point in points)
                max = Math.Max(max, point.Value);
            double row = this.ActualHeight / points.Count;
            for (int i = 0; i < points.Count; ++i)
            {
                double width = max > 0.0 ? this.ActualWidth * Math.Max(0.0, points[i].Value) / max : 0.0;
                drawingContext.DrawRectangle(Palette[0], null, new Rect(0, row * i + row * 0.1, width, row * 0.8));
                drawingContext.DrawText(Label(points[i].Key), new Point(2, row * i + row * 0.1));
            }
        }
    }

    /// <summary>
    /// A pie, one slice an item, angles in proportion to the dependent values.
    /// </summary>
    public class PieSeries : Series
    {
        protected override void OnRender(DrawingContext drawingContext)
        {
            List<KeyValuePair<object, double>> points = GetPoints();
            double total = 0.0;
            foreach (KeyValuePair<object, double> point in points)
                total += Math.Max(0.0, point.Value);
            if (total <= 0.0)
                return;
            Point centre = new Point(this.ActualWidth / 2, this.ActualHeight / 2);
            double radius = Math.Min(this.ActualWidth, this.ActualHeight) / 2 * 0.9;
            double angle = 0.0;
            for (int i = 0; i < points.Count; ++i)
            {
                double sweep = 2 * Math.PI * Math.Max(0.0, points[i].Value) / total;
                StreamGeometry slice = new StreamGeometry();
                using (StreamGeometryContext ctx = slice.Open())
                {
                    ctx.BeginFigure(centre, true, true);
                    ctx.LineTo(new Point(centre.X + radius * Math.Cos(angle), centre.Y + radius * Math.Sin(angle)), true, false);
                    ctx.ArcTo(new Point(centre.X + radius * Math.Cos(angle + sweep), centre.Y + radius * Math.Sin(angle + sweep)),
                        new Size(radius, radius), 0, sweep > Math.PI, SweepDirection.Clockwise, true, false);
                }
                drawingContext.DrawGeometry(Palette[i % Palette.Length], new Pen(Brushes.White, 1.0), slice);
                double middle = angle + sweep / 2;
                drawingContext.DrawText(Label(points[i].Key),
                    new Point(centre.X + radius * 0.6 * Math.Cos(middle), centre.Y + radius * 0.6 * Math.Sin(middle)));
                angle += sweep;
            }
        }
    }

    /// <summary>
    /// Vertical columns, one an item, heights in proportion to the largest dependent value; the column series of a
    /// chart stand side by side in each item's slot.
    /// </summary>
    public class ColumnSeries : Series
    {
        protected override void OnRender(DrawingContext drawingContext)
        {
            List<KeyValuePair<object, double>> points = GetPoints();
            if (points.Count == 0)
                return;
            Chart chart = this.Parent as Chart;
            List<ColumnSeries> columns = new List<ColumnSeries>();
            if (chart != null)
                foreach (Series series in chart.Series)
                    if (series is ColumnSeries column)
                        columns.Add(column);
            int count = Math.Max(1, columns.Count);
            int index = Math.Max(0, columns.IndexOf(this));
            double max = 0.0;
            foreach (KeyValuePair<object, double> point in points)
                max = Math.Max(max, point.Value);
            double slot = this.ActualWidth / points.Count;
            double width = slot * 0.8 / count;
            for (int i = 0; i < points.Count; ++i)
            {
                double height = max > 0.0 ? this.ActualHeight * Math.Max(0.0, points[i].Value) / max : 0.0;
                double x = slot * i + slot * 0.1 + width * index;
                drawingContext.DrawRectangle(PaletteBrush(IndexInChart()), null, new Rect(x, this.ActualHeight - height, width, height));
                if (index == 0)
                    drawingContext.DrawText(Label(points[i].Key), new Point(slot * i + slot * 0.1, this.ActualHeight - 14));
            }
        }
    }

    /// <summary>
    /// A line through the items in order; the independent values (numbers or dates) spread along the width from the
    /// smallest to the largest, the dependent values up the height from zero to the largest.
    /// </summary>
    public class LineSeries : Series
    {
        protected override void OnRender(DrawingContext drawingContext)
        {
            List<KeyValuePair<object, double>> points = GetPoints();
            if (points.Count == 0)
                return;
            double[] xs = new double[points.Count];
            double minX = double.MaxValue, maxX = double.MinValue, maxY = 0.0;
            for (int i = 0; i < points.Count; ++i)
            {
                object key = points[i].Key;
                xs[i] = key is DateTime date ? date.Ticks : key is IConvertible ? Convert.ToDouble(key, CultureInfo.InvariantCulture) : i;
                minX = Math.Min(minX, xs[i]);
                maxX = Math.Max(maxX, xs[i]);
                maxY = Math.Max(maxY, points[i].Value);
            }
            Pen pen = new Pen(PaletteBrush(IndexInChart()), 2.0);
            Point? previous = null;
            for (int i = 0; i < points.Count; ++i)
            {
                double x = maxX > minX ? this.ActualWidth * (xs[i] - minX) / (maxX - minX) : this.ActualWidth / 2;
                double y = maxY > 0.0 ? this.ActualHeight * (1.0 - points[i].Value / maxY) : this.ActualHeight;
                Point current = new Point(x, y);
                if (previous != null)
                    drawingContext.DrawLine(pen, previous.Value, current);
                drawingContext.DrawEllipse(pen.Brush, null, current, 2.5, 2.5);
                previous = current;
            }
        }
    }
}
