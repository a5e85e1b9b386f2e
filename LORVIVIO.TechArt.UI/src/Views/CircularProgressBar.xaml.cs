/*
 * A spinner control that lays out nine ellipses (C0 to C8) along an arc when loaded, then turns
 * them with SpinnerRotate on a dispatcher timer. The timer runs only while the control is visible:
 * becoming visible starts it, hiding or unloading stops it. Start adds one Tick handler and Stop
 * removes one, so the calls need to alternate for the turn rate to stay at one step per tick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LORVIVIO.TechArt.UI.Views
{
    public partial class CircularProgressBar : UserControl
    {
        #region Constants
        /// <summary>
        /// Degrees added per tick; with the 75 ms interval that is ten ticks, or 750 ms, per full
        /// turn.
        /// </summary>
        private const int SPEED = 36;
        #endregion

        #region Fields
        private readonly TimeSpan _interval = TimeSpan.FromMilliseconds(75);
        private readonly DispatcherTimer _animationTimer;
        #endregion

        #region Properties
        public int PointRadius { get; } = 10;
        public int Size { get; } = 100;
        #endregion

        #region Constructor(s)
        public CircularProgressBar() : base()
        {
            InitializeComponent();

            // Created stopped; ContextIdle priority lets ticks wait behind layout, input and
            // rendering work on this control's dispatcher.
            _animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher)
            {
                Interval = _interval
            };
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// The modulo keeps the angle in [0, 360), e.g. 324 + 36 = 360 becomes 0.
        /// </summary>
        private void HandleAnimationTick(object sender, EventArgs e)
            => SpinnerRotate.Angle = (SpinnerRotate.Angle + SPEED) % 360;

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // With PointRadius 10 this is π·10/20 = π/2, the angle of the first ellipse.
            double offset = System.Math.PI * PointRadius / 20;
            // 2π / 5 · 0.5 = π/5, halved on the next line to π/10 (18°), so the nine ellipses span
            // 8 · 18° = 144° of the circle.
            double step = System.Math.PI * 2 / (PointRadius * 0.5) * 0.5;
            step *= 0.5;

            SetPosition(C0, offset, 0, step);
            SetPosition(C1, offset, 1, step);
            SetPosition(C2, offset, 2, step);
            SetPosition(C3, offset, 3, step);
            SetPosition(C4, offset, 4, step);
            SetPosition(C5, offset, 5, step);
            SetPosition(C6, offset, 6, step);
            SetPosition(C7, offset, 7, step);
            SetPosition(C8, offset, 8, step);

        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
            => Stop();

        /// <summary>
        /// For IsVisibleChanged the new value is a boxed bool.
        /// </summary>
        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                Start();
            else
                Stop();
        }

        /// <summary>
        /// Places the ellipse's top-left corner at angle offset + index·step on a circle of radius
        /// (Size − PointRadius)/2 = 45 around (45, 45); index 0 (angle π/2) lands at Left 90, Top
        /// 45.
        /// </summary>
        private void SetPosition(System.Windows.Shapes.Ellipse ellipse, double offset, double posOffSet, double step)
        {
            double dimension = (Size - PointRadius) * 0.5;
            ellipse.SetValue(Canvas.LeftProperty, dimension + System.Math.Sin(offset + posOffSet * step) * dimension);
            ellipse.SetValue(Canvas.TopProperty, dimension + System.Math.Cos(offset + posOffSet * step) * dimension);
        }

        private void Start()
        {
            _animationTimer.Tick += HandleAnimationTick;
            _animationTimer.Start();
        }

        private void Stop()
        {
            _animationTimer.Stop();
            _animationTimer.Tick -= HandleAnimationTick;
        }
        #endregion // Methods
    }
}
