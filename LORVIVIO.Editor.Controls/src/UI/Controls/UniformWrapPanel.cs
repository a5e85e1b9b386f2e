/*
 * Lays children out in lines of equal-sized slots, wrapping along the flow axis and stacking lines
 * along the cross axis. MeasureOverride measures every child, takes the largest desired width and
 * height among them, works out how many slots fit on a line and how many lines are needed, then
 * divides the panel's extent evenly to get one uniform slot size. These results are kept in
 * instance fields that ArrangeOverride reads, so arranging relies on the preceding measure pass.
 * UVSize maps width and height onto a flow axis U and a cross axis V, so the same arithmetic
 * serves both orientations.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a panel class that will wrap its items horizontally but will always make the
    /// width the same for each item.
    /// </summary>
    public class UniformWrapPanel : System.Windows.Controls.Panel
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="HorizontalItemSpace"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalItemSpaceProperty;

        /// <summary>
        /// Identifies the <see cref="Orientation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty;

        /// <summary>
        /// Identifies the <see cref="VerticalItemSpace"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalItemSpaceProperty;

        /// <summary>
        /// The private reference to the dependency property for the
        /// <see cref="HorizontalItemSpace"/> property.
        /// </summary>
        private static readonly DependencyProperty<UniformWrapPanel, double> _horizontalItemSpace;

        /// <summary>
        /// The private reference to the dependency property for the <see cref="Orientation"/>
        /// property.
        /// </summary>
        private static readonly DependencyProperty<UniformWrapPanel, Orientation> _orientation;

        /// <summary>
        /// The private reference to the dependency property for the
        /// <see cref="VerticalItemSpace"/> property.
        /// </summary>
        private static readonly DependencyProperty<UniformWrapPanel, double> _verticalItemSpace;

        /// <summary>
        /// The available size from the latest measure pass, in flow/cross terms; CalculateItemDepth
        /// and CreatePanelSize compare against its U.
        /// </summary>
        private UVSize _constraint;
        /// <summary>
        /// The largest desired size found among the children, taken separately per axis, so its U
        /// and V may come from different children.
        /// </summary>
        private UVSize _maxItemSize;
        /// <summary>
        /// Items per line, line count and uniform slot size from the latest measure pass;
        /// ArrangeOverride walks children using these values.
        /// </summary>
        private Measurement _measurement;
        /// <summary>
        /// HorizontalItemSpace and VerticalItemSpace mapped to the flow (U) and cross (V) axes for
        /// the current orientation.
        /// </summary>
        private UVSize _spacing;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="UniformWrapPanel"/> class.
        /// </summary>
        static UniformWrapPanel()
        {
            // All three properties are registered with the AffectsMeasure option, because spacing
            // and orientation are inputs to the line and slot calculations in MeasureOverride.
            DependencyPropertyExtensions.Initialise(
                ref _horizontalItemSpace, "HorizontalItemSpace", PropertyOptions.AffectsMeasure);
            HorizontalItemSpaceProperty = _horizontalItemSpace.Property;

            DependencyPropertyExtensions.Initialise(
                ref _orientation, "Orientation", Orientation.Horizontal, PropertyOptions.AffectsMeasure);
            OrientationProperty = _orientation.Property;

            DependencyPropertyExtensions.Initialise(
                ref _verticalItemSpace, "VerticalItemSpace", PropertyOptions.AffectsMeasure);
            VerticalItemSpaceProperty = _verticalItemSpace.Property;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the horizontal space between each individual item.
        /// </summary>
        public double HorizontalItemSpace
        {
            get
            {
                return _horizontalItemSpace.GetValue(this);
            }

            set
            {
                _horizontalItemSpace.SetValue(this, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the direction of orientation of the items
        /// contained in this <see cref="UniformWrapPanel"/>.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                return _orientation.GetValue(this);
            }

            set
            {
                _orientation.SetValue(this, value);
            }
        }

        /// <summary>
        /// Gets or sets the vertical space between each individual item.
        /// </summary>
        public double VerticalItemSpace
        {
            get
            {
                return _verticalItemSpace.GetValue(this);
            }

            set
            {
                _verticalItemSpace.SetValue(this, value);
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Arranges the content of a <see cref="Panel"/> element.
        /// </summary>
        /// <param name="finalSize">
        /// The final area within the parent <see cref="Panel"/> element that this object should
        /// use to arrange itself and its children.
        /// </param>
        /// <returns>
        /// The actual size that is used after the <see cref="Panel"/> element is arranges in
        /// layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Positions children in the order of InternalChildren, filling each line with
            // ItemDepth children before moving to the next line.
            UIElementCollection children = InternalChildren;
            int count = children.Count;
            double position = 0;
            int iterator = 0;
            for (int line = 0; line < _measurement.LineCount; line++)
            {
                double multiplier = 0;
                // The iterator check stops the last line early when it holds fewer than ItemDepth
                // children.
                for (int i = 0; i < _measurement.ItemDepth && iterator < count; i++)
                {
                    UIElement child = children[iterator++];
                    // A null entry still consumes a slot index, but it is not arranged and does
                    // not advance the position along the line.
                    if (child != null)
                    {
                        if (Orientation == Orientation.Vertical)
                        {
                            Point childPosition = new Point(position, multiplier);
                            Size arrangeSize = GetArrangeSize(child);
                            child.Arrange(new Rect(childPosition, arrangeSize));
                            // The offset along the line grows by the child's arranged extent,
                            // which may exceed the uniform slot size when the child's desired size
                            // is larger.
                            multiplier += arrangeSize.Height + _spacing.U;
                        }
                        else
                        {
                            Point childPosition = new Point(multiplier, position);
                            Size arrangeSize = GetArrangeSize(child);
                            child.Arrange(new Rect(childPosition, arrangeSize));
                            multiplier += arrangeSize.Width + _spacing.U;
                        }
                    }
                }

                // Each line advances by the uniform slot depth plus the cross-axis spacing, not by
                // the tallest child on that line.
                position += _measurement.ItemSize.V + _spacing.V;
            }

            return finalSize;
        }

        /// <summary>
        /// Measures the child elements of a <see cref="Panel"/> in anticipation of arranging them
        /// during the <see cref="Panel.ArrangeOverride"/> pass.
        /// </summary>
        /// <param name="availableSize">
        /// An upper limit <see cref="Size"/> that should not be exceeded.
        /// </param>
        /// <returns>
        /// A <see cref="Size"/> that represents the size that is required to arrange child content.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            UIElementCollection children = InternalChildren;
            // With no children, the measure state is still reset, but sizing is skipped and an
            // empty size is returned.
            if (!InitializeMeasure(availableSize, children))
            {
                return new Size();
            }

            SetDimensions(children);
            UVSize panelSize = CreatePanelSize(children);
            // The uniform slot size is derived from the final panel size, so slots stretch to fill
            // any flow-axis space left over when the panel is given a finite constraint.
            _measurement.ItemSize = CalculateItemSize(ref panelSize);
            return new Size(panelSize.Width, panelSize.Height);
        }

        /// <summary>
        /// Measures each non-null child against the full available size and keeps the running
        /// per-axis maximum of the desired sizes.
        /// </summary>
        private static UVSize CalculateMaxItemSize(
            Size availableSize, Orientation orientation, UIElementCollection children)
        {
            UVSize maxItemSize = new UVSize(orientation);
            for (int i = 0; i < children.Count; i++)
            {
                UIElement child = children[i];
                if (child != null)
                {
                    child.Measure(availableSize);
                    UVSize layoutSlotSize = new UVSize(orientation, child.DesiredSize);
                    // Max updates the local copy in place; because UVSize is a struct, this works
                    // only on a variable, not on a value returned from a property.
                    maxItemSize.Max(layoutSlotSize);
                }
            }

            return maxItemSize;
        }

        /// <summary>
        /// Counts how many max-size slots, each followed by spacing, fit along the flow axis,
        /// capped at the child count. Example: constraint U 100, max U 30, spacing 5, five
        /// children: the running totals 0, 35 and 70 each leave room for another 30, giving 3; at
        /// 105 the next slot would overflow, so the result is 3.
        /// </summary>
        private int CalculateItemDepth(UIElementCollection children)
        {
            if (_maxItemSize.U > 0)
            {
                int depth = 0;
                double uvalue = 0;
                for (int i = 0; i < children.Count; i++)
                {
                    if (uvalue + _maxItemSize.U > _constraint.U)
                    {
                        // A single item wider than the constraint still gets one slot per line, so
                        // each child goes on its own line.
                        if (_maxItemSize.U > _constraint.U)
                        {
                            depth = 1;
                        }

                        break;
                    }

                    uvalue += _maxItemSize.U + _spacing.U;
                    depth++;
                }

                return depth;
            }
            else
            {
                // When every child has zero flow-axis size, all children are placed on a single
                // line.
                return children.Count;
            }
        }

        private UVSize CalculateItemSize(ref UVSize panelSize)
        {
            // Removes the gaps between slots, then splits what remains evenly. Example: panel U
            // 100, depth 3, spacing 5 gives (100 - 10) / 3 = 30; the V value is computed the same
            // way from the line count.
            double u = panelSize.U - ((_measurement.ItemDepth - 1) * _spacing.U);
            u /= _measurement.ItemDepth;
            double v = panelSize.V - ((_measurement.LineCount - 1) * _spacing.V);
            v /= _measurement.LineCount;
            return new UVSize(Orientation) { U = u, V = v };
        }

        /// <summary>
        /// Works out the panel's total size: flow extent from the constraint or the children, and
        /// cross extent from the line count.
        /// </summary>
        private UVSize CreatePanelSize(UIElementCollection children)
        {
            double uvalue;
            // An unbounded flow axis gets the natural width of one line, holding every child.
            // Example: four slots of 30 with spacing 5 give 120 + 15 = 135.
            if (double.IsInfinity(_constraint.U))
            {
                double space = _spacing.U * (children.Count - 1);
                uvalue = (_maxItemSize.U * children.Count) + space;
            }
            else
            {
                // A bounded flow axis takes the whole constraint, or the largest item when that is
                // wider.
                uvalue = Math.Max(_constraint.U, _maxItemSize.U);
            }

            // Each line adds one max-size slot plus spacing, and the trailing gap is removed.
            // Example: two lines of 20 with spacing 4 give 2 * 24 - 4 = 44.
            return new UVSize(Orientation)
                {
                    U = uvalue,
                    V = (_measurement.LineCount * (_spacing.V + _maxItemSize.V)) - _spacing.V
                };
        }

        /// <summary>
        /// Gives each child at least the uniform slot size on both axes, and more when its own
        /// desired size is larger.
        /// </summary>
        private Size GetArrangeSize(UIElement child)
        {
            return new Size()
            {
                Width = Math.Max(child.DesiredSize.Width, _measurement.ItemSize.Width),
                Height = Math.Max(child.DesiredSize.Height, _measurement.ItemSize.Height)
            };
        }

        /// <summary>
        /// Resets the state from the previous pass and fills the constraint, max item size and
        /// spacing. It returns false when there are no children, which tells MeasureOverride to
        /// skip the sizing steps that divide by ItemDepth and LineCount.
        /// </summary>
        private bool InitializeMeasure(Size availableSize, UIElementCollection children)
        {
            _measurement = new Measurement();
            Orientation orientation = Orientation;
            _constraint = new UVSize(orientation, availableSize);
            _maxItemSize = CalculateMaxItemSize(availableSize, orientation, children);
            _spacing = new UVSize(orientation, HorizontalItemSpace, VerticalItemSpace);
            return children.Count != 0;
        }

        private void SetDimensions(UIElementCollection children)
        {
            _measurement.ItemDepth = CalculateItemDepth(children);
            // Rounds up, so a partly filled last line still counts. Example: 5 children at 3 per
            // line gives ceil(1.67) = 2 lines.
            _measurement.LineCount = (int)Math.Ceiling(
                (double)children.Count / _measurement.ItemDepth);

            // When everything fits on one line, the depth is set to the exact child count, so the
            // slot width divides the line among the children that are present.
            if (_measurement.LineCount == 1)
            {
                _measurement.ItemDepth = children.Count;
            }
        }
        #endregion Methods

        #region Structs
        /// <summary>
        /// The layout result of one measure pass: ItemDepth is the number of slots per line,
        /// LineCount is the number of lines, and ItemSize is the uniform slot size.
        /// </summary>
        private struct Measurement
        {
            #region Properties
            public int ItemDepth { get; set; }

            public UVSize ItemSize { get; set; }

            public int LineCount { get; set; }
            #endregion Properties
        }

        /// <summary>
        /// An orientation-relative size. For Horizontal, U is Width and V is Height; for Vertical
        /// they swap, so U always runs along a line and V across the lines.
        /// </summary>
        private struct UVSize
        {
            #region Fields
            private readonly Orientation _orientation;
            #endregion Fields

            #region Constructors
            internal UVSize(Orientation orientation)
            {
                // In each constructor, U and V are assigned before the Width and Height setters
                // run, because a struct constructor must assign all of its members before it can
                // call property setters on this.
                U = 0;
                V = 0;
                _orientation = orientation;
            }

            internal UVSize(Orientation orientation, Size size)
            {
                U = 0;
                V = 0;
                _orientation = orientation;
                Width = size.Width;
                Height = size.Height;
            }

            internal UVSize(Orientation orientation, double width, double height)
            {
                U = 0;
                V = 0;
                _orientation = orientation;
                Width = width;
                Height = height;
            }
            #endregion Constructors

            #region Properties
            public double Height
            {
                get
                {
                    return _orientation == Orientation.Horizontal ? V : U;
                }

                set
                {
                    if (_orientation == Orientation.Horizontal)
                    {
                        V = value;
                    }
                    else
                    {
                        U = value;
                    }
                }
            }

            public double U { get; set; }

            public double V { get; set; }

            public double Width
            {
                get
                {
                    return _orientation == Orientation.Horizontal ? U : V;
                }

                set
                {
                    if (_orientation == Orientation.Horizontal)
                    {
                        U = value;
                    }
                    else
                    {
                        V = value;
                    }
                }
            }
            #endregion Properties

            #region Methods
            /// <summary>
            /// Raises each axis to the larger of this size and the given size, compared by U and V
            /// rather than by width and height.
            /// </summary>
            public void Max(UVSize size)
            {
                U = Math.Max(size.U, U);
                V = Math.Max(size.V, V);
            }
            #endregion Methods
        }
        #endregion Structs
    }
} // LORVIVIO.Editor.UI.Controls
