using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Provides a spinning animation to show the user that a long running task has started and that
    /// the user must wait for completion.
    /// </summary>
    public class RsBusyIndicator : RsBackgroundUIElement
    {
        #region Dependency Properties

        /// <summary>
        /// The dependency property that specifies the duration of one complete animation cycle.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AnimationDurationProperty;

        /// <summary>
        /// The dependency property that specifies the type of indicator to use.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AnimationTypeProperty;

        /// <summary>
        /// The dependency property that specifies whether the animation should start/stop operating.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsBusyProperty;

        /// <summary>
        /// The dependency property that specifies whether the indicator shows a indeterminate
        /// animation or a determinate one.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsIndeterminateProperty;

        /// <summary>
        /// The dependency property that specifies the value for the progress. This property needs to
        /// be in the [0, 100] range.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ProgressValueProperty;

        #endregion Dependency Properties

        #region Fields

        /// <summary>
        /// The private reference to the dependency property metadata object associated with the
        /// <see cref="AnimationDurationProperty"/> dependency object.
        /// </summary>
        private static readonly DependencyProperty<RsBusyIndicator, System.TimeSpan> _animationDuration;

        /// <summary>
        /// The private reference to the dependency property metadata object associated with the
        /// <see cref="AnimationTypeProperty"/> dependency object.
        /// </summary>
        private static readonly DependencyProperty<RsBusyIndicator, BusyAnimationType> _animationType;

        /// <summary>
        /// The private reference to the dependency property metadata object associated with the
        /// <see cref="IsBusyProperty"/> dependency object.
        /// </summary>
        private static readonly DependencyProperty<RsBusyIndicator, bool> _isBusy;

        /// <summary>
        /// The private reference to the dependency property metadata object associated with the
        /// <see cref="IsIndeterminateProperty"/> dependency object.
        /// </summary>
        private static readonly DependencyProperty<RsBusyIndicator, bool> _isIndeterminate;

        /// <summary>
        /// The private reference to the dependency property metadata object associated with the
        /// <see cref="ProgressValueProperty"/> dependency object.
        /// </summary>
        private static readonly DependencyProperty<RsBusyIndicator, double> _progressValue;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initialises static members of the <see cref="RsBusyIndicator"/> class.
        /// </summary>
        static RsBusyIndicator()
        {
            // AnimationDuration defaults to 650 ms. With eight frames each step shows for about 81
            // ms.
            DependencyPropertyInitialiseExtensions.Initialise<RsBusyIndicator, System.TimeSpan>(
                ref _animationDuration,
                nameof(AnimationDuration),
                System.TimeSpan.FromMilliseconds(650));
            AnimationDurationProperty = _animationDuration.Property;

            // DotCircle is the default type, and it is also what AnimationRenderer.Create falls
            // back to for any unrecognised enum value.
            DependencyPropertyInitialiseExtensions.Initialise<RsBusyIndicator, BusyAnimationType>(
                ref _animationType,
                nameof(AnimationType),
                BusyAnimationType.DotCircle);
            AnimationTypeProperty = _animationType.Property;

            // IsBusy starts false, so nothing animates until a caller sets it.
            DependencyPropertyInitialiseExtensions.Initialise<RsBusyIndicator, bool>(
                ref _isBusy, nameof(IsBusy), BooleanBoxes.False);
            IsBusyProperty = _isBusy.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsBusyIndicator, bool>(
                ref _isIndeterminate, nameof(IsIndeterminate), BooleanBoxes.True);
            IsIndeterminateProperty = _isIndeterminate.Property;

            // No default is given here, so ProgressValue starts at the default supplied by
            // Initialise.
            DependencyPropertyInitialiseExtensions.Initialise<RsBusyIndicator, double>(
                ref _progressValue, nameof(ProgressValue));
            ProgressValueProperty = _progressValue.Property;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsBusyIndicator"/> class.
        /// </summary>
        public RsBusyIndicator()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the duration of one complete animation cycle.
        /// </summary>
        public System.TimeSpan AnimationDuration
        {
            get { return _animationDuration.GetValue(this); }
            set { _animationDuration.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the type of indicator to use.
        /// </summary>
        public BusyAnimationType AnimationType
        {
            get { return _animationType.GetValue(this); }
            set { _animationType.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the animation should start/stop operating.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy.GetValue(this); }
            set { _isBusy.SetValue(this, BooleanBoxes.Box(value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the indicator shows a indeterminate animation or
        /// a determinate one.
        /// </summary>
        public bool IsIndeterminate
        {
            get { return _isIndeterminate.GetValue(this); }
            set { _isIndeterminate.SetValue(this, BooleanBoxes.Box(value)); }
        }

        /// <summary>
        /// Gets or sets the value for the progress. This property needs to be in the [0, 100] range.
        /// </summary>
        public double ProgressValue
        {
            get { return _progressValue.GetValue(this); }
            set { _progressValue.SetValue(this, value); }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns the element to use for the background element.
        /// </summary>
        /// <returns>
        /// The element to use for the background element.
        /// </returns>
        protected override UIElement CreateBackgroundElement()
        {
            return new AnimatedElement();
        }

        /// <summary>
        /// Determines whether properties changes should be passed onto the background element.
        /// </summary>
        /// <param name="property">
        /// The property object that determines whether passing should occur.
        /// </param>
        /// <returns>
        /// True if properties with the given id should be passed onto the background element; false
        /// otherwise.
        /// </returns>
        protected override bool ShouldForwardPropertyChange(System.Windows.DependencyProperty property)
        {
            // AnimatedElement registers itself as an owner of each of these five properties, and
            // its change handlers react to them. A property registered there must also be listed
            // here, or changes made on the indicator never reach the element that draws.
            return property == ProgressValueProperty ||
                property == IsBusyProperty ||
                property == IsIndeterminateProperty ||
                property == AnimationDurationProperty ||
                property == AnimationTypeProperty;
        }
        #endregion Methods

        /// <summary>
        /// Provides a renderer to draw a particular type of animation.
        /// </summary>
        private abstract class AnimationRenderer
        {
            #region Properties

            /// <summary>
            /// Gets the number of frames in the animation.
            /// </summary>
            public abstract int AnimationCount
            {
                get;
            }

            #endregion Properties

            #region Methods

            /// <summary>
            /// Creates a new instance of the <see cref="AnimationRenderer"/> class that can draw the
            /// specified animation type.
            /// </summary>
            /// <param name="size">The layout size for the busy control.</param>
            /// <param name="type">The busy control animation type.</param>
            /// <returns>
            /// A new instance of the <see cref="AnimationRenderer"/> class.
            /// </returns>
            public static AnimationRenderer Create(System.Windows.Size size, BusyAnimationType type)
            {
                // The smaller side is truncated to an int before the test, so any side under one
                // device independent pixel, such as a 0.6 by 40 size, counts as zero. Callers must
                // expect null: OnRender then draws nothing and StartAnimation stops any running
                // animation.
                if ((int)Math.Min(size.Width, size.Height) == 0)
                {
                    // This is being created before the first layout pass to no renderer should be
                    // created.
                    return null;
                }

                switch (type)
                {
                    case BusyAnimationType.SlicedCircle:
                        return new SlicedCircleRenderer(size);
                    case BusyAnimationType.DotCircle:
                        return new DotCircleRenderer(size);
                    case BusyAnimationType.SlicedRing:
                        return new SlicedRingRenderer(size);

                    // Unknown enum values get the dot ring rather than an exception or a null
                    // renderer.
                    default:
                        return new DotCircleRenderer(size);
                }
            }

            /// <summary>
            /// Renders the particular animation for the control associated with this instance using the
            /// specified arguments.
            /// </summary>
            /// <param name="args">
            /// The arguments that contain the context to use to render the element and the properties
            /// to use during the rendering.
            /// </param>
            public abstract void Render(ref AnimationRendererArguments args);
            #endregion Methods

            /// <summary>
            /// Defines a point spaced DotCircle animation.
            /// </summary>
            private class DotCircleRenderer : AnimationRenderer
            {
                #region Fields

                /// <summary>
                /// The number of dots to use within the animation.
                /// </summary>
                private const double DotCount = 8;

                /// <summary>
                /// A list of geometry used to draw the dots on the DotCircle.
                /// </summary>
                private readonly Geometry[] _geometry;

                #endregion Fields

                #region Constructors

                /// <summary>
                /// Initialises a new instance of the <see cref="DotCircleRenderer"/> class.
                /// </summary>
                /// <param name="size">
                /// The layout size for the busy control.
                /// </param>
                public DotCircleRenderer(System.Windows.Size size)
                {
                    // The layout is fitted to the smaller side, so in a non-square area the ring
                    // sits in the top left square of size min by min.
                    double min = Math.Min(size.Width, size.Height);
                    _geometry = new Geometry[AnimationCount];

                    // Worked example for min 100: radius 50, dot radius 10, centre radius 40. The
                    // first dot's centre is then (90, 50), so each dot just touches the outer edge
                    // of the ring.
                    double radius = min * 0.5;
                    double dr = radius * 0.2;
                    double cr = radius - dr;

                    // The step is negative, and screen y is flipped in CreateGeometry, so
                    // successive dots run clockwise on screen, starting at the right hand point.
                    // For eight dots the step is 45 degrees.
                    double dtheta = -2 * Math.PI / AnimationCount;
                    double theta = 0;
                    for (int i = 0; i < AnimationCount; i++)
                    {
                        _geometry[i] = CreateGeometry(theta, radius, cr, dr);
                        theta += dtheta;
                    }
                }
                #endregion Constructors

                #region Properties

                /// <summary>
                /// Gets the number of frames in the animation.
                /// </summary>
                public override int AnimationCount
                {
                    // This must stay equal to DotCount. DrawDot wraps the index with DotCount but
                    // scales opacity with AnimationCount, and the geometry array is sized by
                    // AnimationCount.
                    get { return 8; }
                }
                #endregion Properties

                #region Methods

                /// <summary>
                /// Renders the particular animation for the control associated with this instance using the
                /// specified arguments.
                /// </summary>
                /// <param name="args">
                /// The arguments that contain the context to use to render the element and the properties
                /// to use during the rendering.
                /// </param>
                public override void Render(ref AnimationRendererArguments args)
                {
                    // Every dot is drawn on every frame. Only the opacities change, so the cached
                    // geometry is reused and never rebuilt per frame.
                    for (int i = 0; i < AnimationCount; i++)
                    {
                        DrawDot(i, ref args);
                    }
                }

                /// <summary>
                /// Creates an instance of the <see cref="Geometry"/> class to represent a single dot within
                /// the DotCircle animation.
                /// </summary>
                /// <param name="angle">The angle within the DotCircle where the dot should be placed.</param>
                /// <param name="radius">The radius of the DotCircle.</param>
                /// <param name="centerRadius">The radius of the center of the DotCircle.</param>
                /// <param name="dotRadius">The radius of each of the dots displayed within the animation.</param>
                /// <returns>A new instance of the <see cref="Geometry"/> class.</returns>
                private static Geometry CreateGeometry(double angle, double radius, double centerRadius, double dotRadius)
                {
                    // y is subtracted from the centre because screen coordinates grow downwards.
                    // This keeps positive angles counterclockwise on screen, as in the usual maths
                    // convention.
                    double dx = Math.Cos(angle) * centerRadius;
                    double dy = Math.Sin(angle) * centerRadius;

                    return new System.Windows.Media.EllipseGeometry(new System.Windows.Point(radius + dx, radius - dy), dotRadius, dotRadius);
                }

                /// <summary>
                /// Draws the dot geometry at the specified index within the DotCircle animation.
                /// </summary>
                /// <param name="i">The index of the dot to draw.</param>
                /// <param name="args">Various properties used to draw the dot.</param>
                private void DrawDot(int i, ref AnimationRendererArguments args)
                {
                    // The modulo folds the frame index back into [0, DotCount). That matters
                    // because the Int32Animation in StartAnimation runs up to AnimationCount
                    // inclusive. Worked example with 8 dots at frame 3: dot 3 gets index 0, so it
                    // is fully transparent. Dot 2 gets index 7, so it is fully opaque. The tail
                    // fades from dot 2 backwards.
                    double index = (i + DotCount - args.AnimationIndex) % DotCount;

                    // Opacity is index / 7, giving steps 0, 1/7, ..., 1. The brightest dot sits
                    // just behind the transparent one, so the highlight appears to move forward
                    // one dot per frame.
                    args.Context.PushOpacity(index / (AnimationCount - 1));
                    // Pop sits in finally so the opacity push stays balanced with the context even
                    // if drawing throws. An unbalanced stack would leave later drawing in this
                    // context with the wrong opacity.
                    try
                    {
                        // A null pen means the dots are only filled with the inherited foreground
                        // brush, never outlined.
                        args.Context.DrawGeometry(args.Foreground, null, _geometry[i]);
                    }
                    finally
                    {
                        args.Context.Pop();
                    }
                }
                #endregion Methods
            }

            /// <summary>
            /// Defines a pie sliced DotCircle animation.
            /// </summary>
            private class SlicedCircleRenderer : AnimationRenderer
            {
                #region Fields

                /// <summary>
                /// The number of dots to use within the animation.
                /// </summary>
                private const double DotCount = 12;

                /// <summary>
                /// A list of geometry used to draw the dots on the DotCircle.
                /// </summary>
                private readonly Geometry[] _geometry;

                #endregion Fields

                #region Constructors

                /// <summary>
                /// Initialises a new instance of the <see cref="SlicedCircleRenderer"/> class.
                /// </summary>
                /// <param name="size">
                /// The layout size for the busy control.
                /// </param>
                public SlicedCircleRenderer(System.Windows.Size size)
                {
                    // Worked example for min 100: the outer radius is 50 and the inner radius is
                    // 20. Each slice therefore spans from 20 to 50 pixels out from the centre.
                    double min = Math.Min(size.Width, size.Height);
                    _geometry = new Geometry[AnimationCount];

                    double r = min * 0.5;
                    double dr = min * 0.2;

                    // The step is half of one slice pitch. Each pass of the loop advances theta
                    // twice, once to reach the slice's far edge and once more to leave a gap. With
                    // 12 slices that gives 15 degree slices with 15 degree gaps, which together
                    // cover the full 360 degrees.
                    double dtheta = -Math.PI / AnimationCount;
                    double theta = 0;
                    for (int i = 0; i < AnimationCount; i++)
                    {
                        // The first array holds the two points on the slice's start angle and the
                        // second holds the two on its end angle. Within each array, index 0 is on
                        // the outer radius and index 1 is on the inner radius.
                        Point[] inner = CreatePoints(theta, r, dr);
                        // The increment inside the argument is intentional. It moves theta to the
                        // slice's end edge before the second set of points is computed.
                        Point[] outer = CreatePoints(theta += dtheta, r, dr);

                        StreamGeometry geometry = new StreamGeometry();
                        using (StreamGeometryContext context = geometry.Open())
                        {
                            // The figure is closed and filled, and the four lines form a
                            // quadrilateral from outer start, outer end, inner end and back to
                            // inner start. The outer edge is straight rather than an arc, which at
                            // 15 degrees is close to a circle.
                            context.BeginFigure(inner[0], true, true);
                            context.LineTo(outer[0], true, true);
                            context.LineTo(outer[1], true, true);
                            context.LineTo(inner[1], true, true);
                        }

                        _geometry[i] = geometry;
                        // This second increment creates the gap before the next slice. Removing it
                        // would make the slices abut and only half fill the circle.
                        theta += dtheta;
                    }
                }

                #endregion Constructors

                #region Properties

                /// <summary>
                /// Gets the number of frames in the animation.
                /// </summary>
                public override int AnimationCount
                {
                    // This must stay equal to DotCount for the same reasons as in
                    // DotCircleRenderer.
                    get { return 12; }
                }
                #endregion Properties

                #region Methods

                /// <summary>
                /// Renders the particular animation for the control associated with this instance using the
                /// specified arguments.
                /// </summary>
                /// <param name="args">
                /// The arguments that contain the context to use to render the element and the properties
                /// to use during the rendering.
                /// </param>
                public override void Render(ref AnimationRendererArguments args)
                {
                    for (int i = 0; i < AnimationCount; i++)
                    {
                        DrawDot(i, ref args);
                    }
                }

                /// <summary>
                /// Creates the points necessary to create a single DotCircle piece geometry instance.
                /// </summary>
                /// <param name="angle">
                /// The angle within the DotCircle where the dot should be placed.
                /// </param>
                /// <param name="r">
                /// The radius of the DotCircle.
                /// </param>
                /// <param name="ir">
                /// The inner radius of the dot.
                /// </param>
                /// <returns>
                /// An array containing the two points needed for one edge of the slice.
                /// </returns>
                private static Point[] CreatePoints(double angle, double r, double ir)
                {
                    // As in the dot renderer, y is negated for screen coordinates. Points are
                    // measured from the centre (r, r) of the min by min square.
                    double x = Math.Cos(angle);
                    double y = Math.Sin(angle);

                    return
                        new[]
                        {
                        new Point(r + x * r, r - y * r),
                        new Point(r + x * ir, r - y * ir)
                        };
                }

                /// <summary>
                /// Draws the dot pie-slice geometry at the specified index within the DotCircle animation.
                /// </summary>
                /// <param name="i">
                /// The index of the dot to draw.
                /// </param>
                /// <param name="args">
                /// Various properties used to draw the dot.
                /// </param>
                private void DrawDot(int i, ref AnimationRendererArguments args)
                {
                    // The wrap and the fade work as in DotCircleRenderer, but over 12 slices, so
                    // opacity runs 0, 1/11, ..., 1.
                    double index = (i + DotCount - args.AnimationIndex) % DotCount;

                    // Pop is kept in finally for the same balancing reason as in the dot renderer.
                    args.Context.PushOpacity(index / (AnimationCount - 1));
                    try
                    {
                        args.Context.DrawGeometry(args.Foreground, null, _geometry[i]);
                    }
                    finally
                    {
                        args.Context.Pop();
                    }
                }
                #endregion Methods
            }

            /// <summary>
            /// Defines a pie sliced ring animation.
            /// </summary>
            private class SlicedRingRenderer : AnimationRenderer
            {
                #region Fields

                /// <summary>
                /// The number of dots within the animation.
                /// </summary>
                private const double SliceCount = 8;

                /// <summary>
                /// A list of geometry used to draw the slices on the DotCircle.
                /// </summary>
                private readonly Geometry[] _geometry;

                /// <summary>
                /// The radius of the DotCircle bounds.
                /// </summary>
                private readonly double _radius;

                /// <summary>
                /// The width of each slice in radians.
                /// </summary>
                private readonly double _sliceSize;

                #endregion Fields

                #region Constructors

                /// <summary>
                /// Initialises a new instance of the <see cref="SlicedRingRenderer"/> class.
                /// </summary>
                /// <param name="size">
                /// The layout size for the busy control.
                /// </param>
                public SlicedRingRenderer(System.Windows.Size size)
                {
                    // Only the smaller side is used, so the ring fits the top left min by min
                    // square.
                    double min = Math.Min(size.Width, size.Height);
                    _geometry = new Geometry[AnimationCount];

                    _radius = min * 0.5;
                    // Each slice is 35 degrees and each gap is 10 degrees. Eight slices times 45
                    // degrees is 360, so changing either angle without changing the count leaves
                    // an uneven seam.
                    _sliceSize = 35 * Math.PI / 180;

                    double sliceDiff = 10 * Math.PI / 180;
                    // The first slice starts 5 degrees below the x axis, which centres a gap on
                    // the right hand point. Subtracting a 45 degree pitch each pass lays the
                    // slices out clockwise on screen.
                    double angle = -(sliceDiff * 0.5);

                    for (int i = 0; i < AnimationCount; i++)
                    {
                        // An outer scale of 1 puts the outer edge on the bounding radius. The
                        // inner edge is fixed at 0.9 of it, so the ring is one tenth of the radius
                        // thick: 5 pixels when min is 100.
                        _geometry[i] = CreateGeometry(angle, 1);
                        angle -= (_sliceSize + sliceDiff);
                    }
                }
                #endregion Constructors

                #region Properties

                /// <summary>
                /// Gets the number of frames in the animation.
                /// </summary>
                public override int AnimationCount
                {
                    // This must stay equal to SliceCount. DrawDot uses SliceCount for both the
                    // wrap and the opacity scale, while the array is sized by this value.
                    get { return 8; }
                }
                #endregion Properties

                #region Methods

                /// <summary>
                /// Renders the particular animation for the control associated with this instance using the
                /// specified arguments.
                /// </summary>
                /// <param name="args">
                /// The arguments that contain the context to use to render the element and the properties
                /// to use during the rendering.
                /// </param>
                public override void Render(ref AnimationRendererArguments args)
                {
                    for (int i = 0; i < AnimationCount; i++)
                    {
                        DrawDot(i, _geometry[i], ref args);
                    }
                }

                /// <summary>
                /// Draws the specified geometry using specified rendering properties.
                /// </summary>
                /// <param name="i">The index of the geometry to draw within the ring animation.</param>
                /// <param name="geometry">The geometry to draw.</param>
                /// <param name="args">Rendering properties to specify how to render.</param>
                private static void DrawDot(int i, Geometry geometry, ref AnimationRendererArguments args)
                {
                    // The wrap and the fade work as in the other renderers: the slice at the
                    // current frame is transparent and the one before it is opaque.
                    double index = (i + SliceCount - args.AnimationIndex) % SliceCount;

                    // Pop is kept in finally so every PushOpacity is matched even if drawing
                    // throws.
                    args.Context.PushOpacity(index / (SliceCount - 1));
                    try
                    {
                        args.Context.DrawGeometry(args.Foreground, null, geometry);
                    }
                    finally
                    {
                        args.Context.Pop();
                    }
                }

                /// <summary>
                /// Creates the geometry that make up a single slice within the ring.
                /// </summary>
                /// <param name="angle">The angle to start the ring segment at.</param>
                /// <param name="outerScale">The scale to apply to get the outer edge radius.</param>
                /// <returns>A newly created <see cref="Geometry"/> instance.</returns>
                private Geometry CreateGeometry(double angle, double outerScale)
                {
                    // The inner radius is derived from _radius, not from outerRadius. An outer
                    // scale below 0.9 would therefore put the outer edge inside the inner one.
                    double outerRadius = _radius * outerScale;
                    double innerRadius = _radius * 0.9;

                    // The points come back in figure order: outer start, outer end, inner end,
                    // inner start.
                    Point[] points = CreatePoints(angle, _radius, outerRadius, innerRadius);
                    StreamGeometry streamGeometry = new StreamGeometry();

                    // The arcs use circular sizes. The non-large-arc flag holds only while the
                    // slice stays under 180 degrees.
                    double angleDegrees = _sliceSize * (180 / Math.PI);
                    Size inner = new Size(innerRadius, innerRadius);
                    Size outer = new Size(outerRadius, outerRadius);

                    using (StreamGeometryContext context = streamGeometry.Open())
                    {
                        // Draw outer arc
                        context.BeginFigure(points[0], true, true);
                        // The outer arc runs from start to end angle. That is increasing maths
                        // angle, which is counterclockwise on screen. The inner arc goes back
                        // clockwise, and closing the figure joins inner start to outer start.
                        context.ArcTo(
                            points[1],
                            outer,
                            angleDegrees,
                            false,
                            SweepDirection.Counterclockwise,
                            false,
                            true);

                        // Move to inner arc coordinates.
                        context.LineTo(points[2], false, true);

                        // Draw inner arc
                        context.ArcTo(
                            points[3],
                            inner,
                            angleDegrees,
                            false,
                            SweepDirection.Clockwise,
                            false,
                            true);
                    }

                    // The StreamGeometry is only filled once its context is disposed, which the
                    // using block above does before the geometry is returned.
                    return streamGeometry;
                }

                /// <summary>
                /// Create each of the four points needed for the pie slice.
                /// </summary>
                /// <param name="angle">
                /// The angle to start the ring segment at.
                /// </param>
                /// <param name="radius">
                /// The radius of the ring.
                /// </param>
                /// <param name="outerRadius">
                /// The outer radius of the ring to use when calculating the outerpoints.
                /// </param>
                /// <param name="innerRadius">
                /// The inner radius of the ring to use when claculating the inner points.
                /// </param>
                /// <returns>
                /// An array containing the four points needed for the pie slice.
                /// </returns>
                private Point[] CreatePoints(double angle, double radius, double outerRadius, double innerRadius)
                {
                    // y is negated for screen coordinates, so increasing angle runs
                    // counterclockwise on screen, matching the outer arc's sweep direction.
                    double x = Math.Cos(angle);
                    double y = Math.Sin(angle);

                    // The end edge is one slice width further on. Together with the start edge it
                    // bounds the 35 degree segment.
                    double x2 = Math.Cos(angle + _sliceSize);
                    double y2 = Math.Sin(angle + _sliceSize);

                    return
                        new[]
                        {
                        new Point(radius + x * outerRadius, radius - y * outerRadius),
                        new Point(radius + x2 * outerRadius, radius - y2 * outerRadius),
                        new Point(radius + x2 * innerRadius, radius - y2 * innerRadius),
                        new Point(radius + x * innerRadius, radius - y * innerRadius)
                        };
                }
                #endregion Methods
            }
        }

        /// <summary>
        /// Represents the visible element used to render a busy indicator.
        /// </summary>
        private class AnimatedElement : FrameworkElement
        {
            #region Fields

            /// <summary>
            /// The private reference to the dependency property metadata object associated with the
            /// <see cref="AnimationDurationProperty"/> dependency object.
            /// </summary>
            private static readonly DependencyProperty<AnimatedElement, System.TimeSpan> _animationDuration;

            /// <summary>
            /// The private reference to the dependency property metadata object associated with the
            /// <see cref="AnimationIndex"/> property.
            /// </summary>
            private static readonly DependencyProperty<AnimatedElement, int> _animationIndex;

            /// <summary>
            /// The private reference to the dependency property metadata object associated with the
            /// <see cref="AnimationTypeProperty"/> dependency object.
            /// </summary>
            private static readonly DependencyProperty<AnimatedElement, BusyAnimationType> _animationType;

            /// <summary>
            /// The private reference to the dependency property metadata object associated with the
            /// <see cref="IsBusyProperty"/> dependency object.
            /// </summary>
            private static readonly DependencyProperty<AnimatedElement, bool> _isBusy;

            /// <summary>
            /// The private reference to the dependency property metadata object associated with the
            /// <see cref="IsIndeterminateProperty"/> dependency object.
            /// </summary>
            private static readonly DependencyProperty<AnimatedElement, bool> _isIndeterminate;

            /// <summary>
            /// The private reference to the dependency property metadata object associated with the
            /// <see cref="ProgressValueProperty"/> dependency object.
            /// </summary>
            private static readonly DependencyProperty<AnimatedElement, double> _progressValue;

            #endregion Fields

            /// <summary>
            /// This is null until a non-degenerate size is known. It is rebuilt on every size
            /// change and type change, because the cached geometry depends on both.
            /// </summary>
            private AnimationRenderer _animationRenderer;

            /// <summary>
            /// Initialises static members of the <see cref="AnimatedElement"/> class.
            /// </summary>
            static AnimatedElement()
            {
                // AnimatedElement adds itself as an owner of the indicator's own property objects.
                // ShouldForwardPropertyChange can then hand values over under the same property
                // identity. Changing any of these restarts the animation while busy.
                DependencyPropertyOwnerExtensions.InitialiseAsOwner<AnimatedElement, System.TimeSpan>(
                    ref _animationDuration,
                    RsBusyIndicator.AnimationDurationProperty,
                    new PropertyChangedDelegate(OnAnimationPropertyChanged),
                    PropertyOptions.AffectsRender);

                // AnimationIndex is private and only ever driven by the animation. AffectsRender
                // makes each animated tick trigger OnRender.
                DependencyPropertyInitialiseExtensions.Initialise<AnimatedElement, int>(
                    ref _animationIndex,
                    nameof(AnimationIndex),
                    PropertyOptions.AffectsRender);

                // No AffectsRender is given for the type, so OnAnimationTypeChanged has to
                // invalidate the visual itself.
                DependencyPropertyOwnerExtensions.InitialiseAsOwner<AnimatedElement, BusyAnimationType>(
                    ref _animationType,
                    RsBusyIndicator.AnimationTypeProperty,
                    new PropertyChangedDelegate<BusyAnimationType>(OnAnimationTypeChanged));

                // IsBusy is the only property that can stop the animation. All the other handlers
                // only ever start or restart it.
                DependencyPropertyOwnerExtensions.InitialiseAsOwner<AnimatedElement, bool>(
                    ref _isBusy,
                    RsBusyIndicator.IsBusyProperty,
                    new PropertyChangedDelegate<bool>(OnIsBusyChanged));

                DependencyPropertyOwnerExtensions.InitialiseAsOwner<AnimatedElement, bool>(
                    ref _isIndeterminate,
                    RsBusyIndicator.IsIndeterminateProperty,
                    new PropertyChangedDelegate(OnAnimationPropertyChanged),
                    PropertyOptions.AffectsRender);

                DependencyPropertyOwnerExtensions.InitialiseAsOwner<AnimatedElement, double>(
                    ref _progressValue,
                    RsBusyIndicator.ProgressValueProperty,
                    new PropertyChangedDelegate(OnAnimationPropertyChanged),
                    PropertyOptions.AffectsRender);
            }

            /// <summary>
            /// Initialises a new instance of the <see cref="AnimatedElement"/> class.
            /// </summary>
            public AnimatedElement()
            {
                // Stretching lets the element take the full host area. The renderer size comes
                // from that area, so without it the element could measure to zero and never get a
                // renderer.
                this.HorizontalAlignment = HorizontalAlignment.Stretch;
                this.VerticalAlignment = VerticalAlignment.Stretch;
            }

            #region Properties

            /// <summary>
            /// Gets or sets the duration of one complete animation cycle.
            /// </summary>
            public System.TimeSpan AnimationDuration
            {
                get { return _animationDuration.GetValue(this); }
                set { _animationDuration.SetValue(this, value); }
            }

            /// <summary>
            /// Gets or sets a value indicating whether the animation should start/stop operating.
            /// </summary>
            public bool IsBusy
            {
                get { return _isBusy.GetValue(this); }
                set { _isBusy.SetValue(this, BooleanBoxes.Box(value)); }
            }

            /// <summary>
            /// Gets or sets a value indicating whether the indicator shows a indeterminate animation or
            /// a determinate one.
            /// </summary>
            public bool IsIndeterminate
            {
                get { return _isIndeterminate.GetValue(this); }
                set { _isIndeterminate.SetValue(this, BooleanBoxes.Box(value)); }
            }

            /// <summary>
            /// Gets or sets the value for the progress. This property needs to be in the [0, 100] range.
            /// </summary>
            public double ProgressValue
            {
                get { return _progressValue.GetValue(this); }
                set { _progressValue.SetValue(this, value); }
            }

            /// <summary>
            /// Gets or sets the current iteration of the animation that should be rendered.
            /// </summary>
            private int AnimationIndex
            {
                get { return _animationIndex.GetValue(this); }
                set { _animationIndex.SetValue(this, value); }
            }
            #endregion Properties

            #region Methods

            /// <summary>
            /// Responds to any rendering done on the current element.
            /// </summary>
            /// <param name="dc">Used to draw geometry to the scene.</param>
            protected override void OnRender(DrawingContext dc)
            {
                if (_animationRenderer == null)
                {
                    // We don't have DPI information at this point because this is called before the
                    // first layout pass has occurred. So the busy control is not measured or visible
                    // when the renderer is created.
                    return;
                }

                // The foreground is read through the inherited TextElement attached property, so
                // the indicator takes the text colour of the elements around it.
                AnimationRendererArguments args =
                    new AnimationRendererArguments()
                    {
                        AnimationIndex = AnimationIndex,
                        Context = dc,
                        Foreground = TextElement.GetForeground(this),
                        Size = new System.Windows.Size(ActualWidth, ActualHeight)
                    };
                // The renderer draws in the same coordinates as this element, with the origin at
                // its top left corner.
                _animationRenderer.Render(ref args);
            }

            /// <summary>
            /// Occurs when an element's layout size changes.
            /// </summary>
            /// <param name="sizeInfo">
            /// Details of the old and new size involved in the change.
            /// </param>
            protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
            {
                // The renderer is rebuilt before anything else, because both drawing and the
                // animation's frame count depend on it. Otherwise the next render would use
                // geometry sized for the old layout.
                SetAnimationType(sizeInfo.NewSize, _animationType.GetValue(this));
                base.OnRenderSizeChanged(sizeInfo);
                // Invalidating explicitly covers the case where IsBusy is false. Then no animated
                // index changes to trigger a redraw at the new size.
                this.InvalidateVisual();
                // This restarts the animation with the new renderer's frame count. It is also what
                // first starts the animation when IsBusy was set before the first layout, because
                // StartAnimation had nothing to animate until a renderer existed.
                this.OnAnimationPropertyChanged();
            }

            /// <summary>
            /// Occurs when the object reference passed is source of one of this class registered properties
            /// changing.
            /// </summary>
            /// <param name="source"> The source. </param>
            private static void OnAnimationPropertyChanged(DependencyObject source)
            {
                ((AnimatedElement)source).OnAnimationPropertyChanged();
            }

            /// <summary>
            /// Occurs when the object reference passed is source of one of this class registered properties
            /// changing.
            /// </summary>
            /// <param name="source"> The source. </param>
            /// <param name="oldValue"> The old value. </param>
            /// <param name="newValue"> The new value. </param>
            private static void OnAnimationTypeChanged(DependencyObject source, BusyAnimationType oldValue, BusyAnimationType newValue)
            {
                ((AnimatedElement)source).OnAnimationTypeChanged(newValue);
            }

            /// <summary>
            /// Occurs when the object reference passed is source of the <see cref="IsBusy"/>
            /// register property changing.
            /// </summary>
            /// <param name="s"> The source. </param>
            /// <param name="oldValue"> The old value. </param>
            /// <param name="newValue"> The new value. </param>
            private static void OnIsBusyChanged(DependencyObject s, bool oldValue, bool newValue)
            {
                ((AnimatedElement)s).ResolveAnimationState(newValue);
            }

            /// <summary>
            /// Responds to animation properties changing and updating the animation if necessary.
            /// </summary>
            private void OnAnimationPropertyChanged()
            {
                // While not busy, property changes only update stored values. The animation is not
                // started, so it cannot start while IsBusy is false.
                if (IsBusy)
                {
                    StartAnimation();
                }
            }

            /// <summary>
            /// Responds to the animation type changing and updating the animation.
            /// </summary>
            /// <param name="newValue">
            /// The new type of busy indicator that should be created and rendered.
            /// </param>
            private void OnAnimationTypeChanged(BusyAnimationType newValue)
            {
                // Before the first layout ActualWidth and ActualHeight are 0, so this yields a
                // null renderer. The renderer is then created on the next size change.
                System.Windows.Size size = new System.Windows.Size(ActualWidth, ActualHeight);
                SetAnimationType(size, newValue);
                // Different types have different frame counts, so a running animation must restart
                // to cover the new range.
                this.OnAnimationPropertyChanged();
                this.InvalidateVisual();
            }

            /// <summary>
            /// Starts the animation if the the specified value is true; otherwise stops the animation.
            /// </summary>
            /// <param name="isBusy">Determines whether the animation should be stopped or started.</param>
            private void ResolveAnimationState(bool isBusy)
            {
                if (isBusy)
                {
                    StartAnimation();
                }
                else
                {
                    StopAnimation();
                }
            }

            /// <summary>
            /// Sets the animation type the control will render out.
            /// </summary>
            /// <param name="size"> The layout size for the busy control. </param>
            /// <param name="type"> The animation type to set. </param>
            private void SetAnimationType(System.Windows.Size size, BusyAnimationType type)
            {
                _animationRenderer = AnimationRenderer.Create(size, type);
            }

            /// <summary>
            /// Starts the animation if it has not already been started.
            /// </summary>
            private void StartAnimation()
            {
                // When there is no renderer, any earlier animation is removed, so a stale frame
                // range does not keep ticking with nothing to draw.
                if (_animationRenderer == null)
                {
                    StopAnimation();
                    return;
                }

                int start = 0;
                // The end value equals the frame count, not count minus one. The renderers fold
                // that last value back to 0 with a modulo, so the cycle stays seamless.
                int end = _animationRenderer.AnimationCount;
                Duration duration = new Duration(this.AnimationDuration);

                // Each call builds a new animation and starts again from frame 0. Any property
                // change while busy therefore resets the visible position of the cycle.
                Int32Animation animation = new Int32Animation(start, end, duration)
                {
                    RepeatBehavior = RepeatBehavior.Forever
                };
                // BeginAnimation replaces any animation already on this property, so repeated
                // starts never stack.
                this.BeginAnimation(_animationIndex.Property, animation);
            }

            /// <summary>
            /// Stops the animation if it is running.
            /// </summary>
            private void StopAnimation()
            {
                // Passing null removes the animation. AnimationIndex then returns to its base
                // value, so a stopped indicator redraws at that frame rather than where it paused.
                this.BeginAnimation(_animationIndex.Property, null);
            }
            #endregion Methods
        }

        /// <summary>
        /// Provides all of the arguments needed by the animation renderer to render a busy animation.
        /// </summary>
        private struct AnimationRendererArguments
        {
            #region Properties

            /// <summary>
            /// Gets or sets the current iteration of the animation that should be rendered.
            /// </summary>
            public int AnimationIndex { get; set; }

            /// <summary>
            /// Gets or sets the context to draw the animation with.
            /// </summary>
            public DrawingContext Context { get; set; }

            /// <summary>
            /// Gets or sets the brush the animation should inherit within its rendering.
            /// </summary>
            public Brush Foreground { get; set; }

            /// <summary>
            /// Gets or sets the size of the animated element in device independent pixels.
            /// </summary>
            public System.Windows.Size Size { get; set; }
            #endregion Properties
        }
    }
}
