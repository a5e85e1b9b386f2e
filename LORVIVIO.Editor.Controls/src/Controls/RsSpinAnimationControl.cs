using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A small busy indicator: a ring that turns while <see cref="IsSpinning"/> is true.
    /// </summary>
    public class RsSpinAnimationControl : Control
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="IsSpinning"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSpinningProperty =
            DependencyProperty.Register(
                "IsSpinning",
                typeof(bool),
                typeof(RsSpinAnimationControl),
                new FrameworkPropertyMetadata(false, OnIsSpinningChanged));

        /// <summary>
        /// The rotation the ring turns by.
        /// </summary>
        private readonly RotateTransform _rotation = new RotateTransform();
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsSpinAnimationControl"/> class.
        /// </summary>
        public RsSpinAnimationControl()
        {
            this.Width = 16;
            this.Height = 16;
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            this.RenderTransform = this._rotation;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the ring turns.
        /// </summary>
        public bool IsSpinning
        {
            get { return (bool)this.GetValue(IsSpinningProperty); }
            set { this.SetValue(IsSpinningProperty, value); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Draws an open ring in the foreground brush.
        /// </summary>
        /// <param name="drawingContext">
        /// The drawing context.
        /// </param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            double radius = Math.Min(this.ActualWidth, this.ActualHeight) / 2 - 1;
            if (radius <= 0)
            {
                return;
            }

            Point centre = new Point(this.ActualWidth / 2, this.ActualHeight / 2);
            PathFigure arc = new PathFigure { StartPoint = new Point(centre.X, centre.Y - radius) };
            arc.Segments.Add(new ArcSegment(
                new Point(centre.X - radius, centre.Y), new Size(radius, radius), 0, true, SweepDirection.Clockwise, true));
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(arc);
            drawingContext.DrawGeometry(null, new Pen(this.Foreground ?? Brushes.Gray, 2), geometry);
        }

        /// <summary>
        /// Starts or stops the turning.
        /// </summary>
        private static void OnIsSpinningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RsSpinAnimationControl control = (RsSpinAnimationControl)d;
            if ((bool)e.NewValue)
            {
                DoubleAnimation turn = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)))
                {
                    RepeatBehavior = RepeatBehavior.Forever,
                };
                control._rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
            }
            else
            {
                control._rotation.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsSpinAnimationControl {Class}
} // LORVIVIO.Editor.Controls {Namespace}
