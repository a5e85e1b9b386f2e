/*
 * Lays out children in pairs, so each even-index child goes in the left column and the following
 * odd-index child in the right, one pair per row. The available width is split between the two
 * columns in the ratio Left:Right. MeasureOverride first recomputes the row count, and
 * ArrangeOverride then reads that count from the same pass. With UseFullHeight the rows share the
 * panel height equally; otherwise each row is as tall as the taller child in its pair. Changing
 * any of the three properties triggers a new measure.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace LORVIVIO.TechArt.UI.Views
{
    public class TwoColumns : Panel
    {
        /// <summary>
        /// Relative weight of the left column; the default is 1.0 and values below 1.0 fail
        /// validation.
        /// </summary>
        public static readonly DependencyProperty LeftProperty;
        public static readonly DependencyProperty RightProperty;
        public static readonly DependencyProperty UseFullHeightProperty;

        public double Left
        {
            get => (double)GetValue(LeftProperty);
            set => SetValue(LeftProperty, value);
        }

        public double Right
        {
            get => (double)GetValue(RightProperty);
            set => SetValue(RightProperty, value);
        }

        public bool UseFullHeight
        {
            get => (bool)GetValue(UseFullHeightProperty);
            set => SetValue(UseFullHeightProperty, value);
        }

        /// <summary>
        /// The column count is fixed at two and serves only to divide the measure width.
        /// </summary>
        private int _columns = 2;
        /// <summary>
        /// Set by UpdateRowCount during measure and read by arrange to split the height evenly.
        /// </summary>
        private int _rows;

        static TwoColumns()
        {
            RightProperty = DependencyProperty.Register(
                "Right", typeof(double), typeof(TwoColumns),
                new FrameworkPropertyMetadata(
                    1.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure),
                ValidateRight);

            LeftProperty = DependencyProperty.Register(
                "Left", typeof(double), typeof(TwoColumns),
                new FrameworkPropertyMetadata(
                    1.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure),
                ValidateLeft);

            UseFullHeightProperty = DependencyProperty.Register(
                "UseFullHeight", typeof(bool), typeof(TwoColumns),
                new FrameworkPropertyMetadata(
                    false, FrameworkPropertyMetadataOptions.AffectsMeasure));
        }

        /// <summary>
        /// For example, with Left=1, Right=3 and a width of 400, unit is 100, so the left column
        /// gets 100 and the right gets 300.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            double totalRelative = Left + Right;

            // the 'unit' size for relative
            double unit = arrangeSize.Width / totalRelative;
            double width1 = unit * Left;
            double width2 = unit * Right;

            double yPos = 0;
            // This even split is kept only when UseFullHeight is true; otherwise each pair
            // overwrites it below.
            double height = arrangeSize.Height / _rows;

            // left to right - based on the kids 
            for (int i = 0; i < InternalChildren.Count; i += 2)
            {
                UIElement column1 = InternalChildren[i];
                // With an odd child count, the last row has no right-hand child.
                UIElement column2 = InternalChildren.Count > i + 1 ? InternalChildren[i + 1] : null;

                if (UseFullHeight == false)
                {
                    height = System.Math.Max(
                        column1?.DesiredSize.Height ?? 0,
                        column2?.DesiredSize.Height ?? 0);
                }


                // Rows stack from the top, and yPos moves down by each row's height.
                column1?.Arrange(new Rect(0, yPos, width1, height));
                column2?.Arrange(new Rect(width1, yPos, width2, height));
                yPos += height;
            }

            return arrangeSize;
        }

        /// <summary>
        /// Each child is measured at its column's share of the width and one row's share of the
        /// height.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            this.UpdateRowCount();

            double totalRelative = this.Left + this.Right;
            double unit = constraint.Width / totalRelative;
            double width1 = unit * this.Left;
            double width2 = unit * this.Right;

            double totalHeight = 0.0;
            double calculatedWidth = 0;
            // For example, five children give three rows, so each row is offered a third of the
            // height; an infinite height stays infinite.
            Size subconstraint = new Size(constraint.Width / _columns, constraint.Height / _rows);

            // measure everything at the 'min' size. 
            for (int i = 0; i < InternalChildren.Count; i += 2)
            {
                UIElement column1 = InternalChildren[i];
                UIElement column2 = InternalChildren.Count > i + 1 ? InternalChildren[i + 1] : null;
                column1.Measure(new Size(width1, subconstraint.Height));
                column2?.Measure(new Size(width2, subconstraint.Height));

                // The desired height sums the taller child of each pair.
                totalHeight += System.Math.Max(column1.DesiredSize.Height, column2?.DesiredSize.Height ?? 0);
                calculatedWidth = System.Math.Max(calculatedWidth, column1.DesiredSize.Width + (column2?.DesiredSize.Width ?? 0));
            }

            // Under an unbounded width, the widest pair's combined desired width is reported
            // instead.
            return new Size(double.IsInfinity(constraint.Width) ? calculatedWidth : constraint.Width, totalHeight);
        }

        /// <summary>
        /// The count is the number of children halved and rounded up, so 4 children give 2 rows and
        /// 5 give 3.
        /// </summary>
        private void UpdateRowCount()
        {
            if (InternalChildren.Count % 2 == 0)
            {
                this._rows = InternalChildren.Count / 2;
            }
            else
            {
                this._rows = (int)System.Math.Ceiling(InternalChildren.Count / 2f);
            }
        }

        private static bool ValidateLeft(Object value)
        {
            return ((double)value >= 1.0);
        }

        private static bool ValidateRight(Object value)
        {
            return ((double)value >= 1.0);
        }
    } // LORVIVIO.TechArt.UI.Views.TwoColumns
} // LORVIVIO.TechArt.UI.Views
