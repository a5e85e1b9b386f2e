using System;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a custom panel that wrappers its content when it reaches a defined threshold
    /// in this orientation direction. All children must be the same size.
    /// </summary>
    public class RsUniformWrapPanel : Panel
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

        private static readonly DependencyProperty<RsUniformWrapPanel, double> _horizontalItemSpace;
        private static readonly DependencyProperty<RsUniformWrapPanel, Orientation> _orientation;
        private static readonly DependencyProperty<RsUniformWrapPanel, double> _verticalItemSpace;
        /// <summary>
        /// These fields are filled in by MeasureOverride and then read by ArrangeOverride. Arrange
        /// relies on the most recent measure pass.
        /// </summary>
        private UVSize _constraint;
        private UVSize _maxItemSize;
        private Measurement _measurement;
        private UVSize _spacing;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsUniformWrapPanel"/> class.
        /// </summary>
        static RsUniformWrapPanel()
        {
            // Spacing and orientation all affect measure, because they change how many items fit
            // on a line and how many lines there are.
            DependencyPropertyInitialiseExtensions.Initialise(ref _horizontalItemSpace, "HorizontalItemSpace", PropertyOptions.AffectsMeasure);
            HorizontalItemSpaceProperty = _horizontalItemSpace.Property;

            DependencyPropertyInitialiseExtensions.Initialise(ref _orientation, "Orientation", Orientation.Horizontal, PropertyOptions.AffectsMeasure);
            OrientationProperty = _orientation.Property;

            DependencyPropertyInitialiseExtensions.Initialise(ref _verticalItemSpace, "VerticalItemSpace", PropertyOptions.AffectsMeasure);
            VerticalItemSpaceProperty = _verticalItemSpace.Property;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsUniformWrapPanel"/> class.
        /// </summary>
        public RsUniformWrapPanel()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the horizontal distance between the edges of child objects.
        /// </summary>
        public double HorizontalItemSpace
        {
            get { return _horizontalItemSpace.GetValue(this); }
            set { _horizontalItemSpace.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the orientation in which the panel content is arranged.
        /// </summary>
        public Orientation Orientation
        {
            get { return _orientation.GetValue(this); }
            set { _orientation.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the vertical distance between the edges of child objects.
        /// </summary>
        public double VerticalItemSpace
        {
            get { return _verticalItemSpace.GetValue(this); }
            set { _verticalItemSpace.SetValue(this, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Arranges the content of a UniformWrapPanel element.
        /// </summary>
        /// <param name="finalSize">
        /// The final area within the parent that this object should use to arrange itself and its
        /// children.
        /// </param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElementCollection children = InternalChildren;
            int count = children.Count;

            double itemPositionU = 0;
            int childIndex = 0;

            // U is the direction along a line and V runs across lines. In this loop, itemPositionU
            // holds the offset of the line and itemPositionV the offset within it. After an empty
            // measure, LineCount is 0 and nothing is arranged.
            for (int line = 0; line < _measurement.LineCount; ++line)
            {
                double itemPositionV = 0;

                // Layout all the children in line.
                for (int i = 0; i < _measurement.ItemDepth && childIndex < count; ++i, ++childIndex)
                {
                    UIElement child = children[childIndex];
                    // A null child is skipped but still uses up its slot, because childIndex
                    // advances through the for loop increment.
                    if (child == null)
                    {
                        continue;
                    }

                    // Vertical lines are columns, so the line offset is X and items advance down
                    // Y. The horizontal branch swaps the point's coordinates so that lines become
                    // rows.
                    if (Orientation == Orientation.Vertical)
                    {
                        // If vertical the item position is based on the top left of the grid.
                        // However if horizontal the start point refers to
                        // the top right of the grid.

                        // Initialise the point that holds the top left (based)
                        // corner of the arrange rect.
                        Point topLeft = new Point(itemPositionU, itemPositionV);

                        // Initialise the size that describes the arrange rect.
                        Size arrangeSize = GetArrangeSize(child, line);

                        // Arrange the item.
                        child.Arrange(new Rect(topLeft, arrangeSize));

                        // Update the v position to match the end of the arrange rect
                        // plus the uv spacing.
                        itemPositionV += (arrangeSize.Height + _spacing.U);
                    }
                    else
                    {
                        // If horizontal the item position is based on the top right of the grid.
                        // However if vertical the start point refers to
                        // the top left of the grid.

                        // Initialise the point that holds the top right (based)
                        // corner of the arrange rect.
                        Point topRight = new Point(itemPositionV, itemPositionU);

                        // Initialise the size that describes the arrange rect.
                        Size arrangeSize = GetArrangeSize(child, line);

                        // Arrange the item.
                        child.Arrange(new Rect(topRight, arrangeSize));

                        // Update the v position to match the end of the arrange rect
                        // plus the uv spacing.
                        itemPositionV += (arrangeSize.Width + _spacing.U);
                    }
                }

                // Update the uv position for the next line.
                itemPositionU += (_measurement.ItemSize.V + _spacing.V);
            }

            // The final size is returned unchanged, whatever space the lines actually used.
            return finalSize;
        }

        /// <summary>
        /// Measures the content of a UniformWrapPanel element.
        /// </summary>
        /// <param name="availableSize">
        /// The size within which the object can arrange its children.
        /// </param>
        /// <returns>
        /// A Size that represents the size that is required to arrange child content.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            UIElementCollection children = InternalChildren;
            // With no children, the measure state is left reset, with LineCount 0. This early
            // return also keeps SetDimensions from dividing by a zero ItemDepth.
            if (!InitialiseMeasure(availableSize, children))
            {
                return new Size();
            }

            SetDimensions(children);

            UVSize panelSize = CreatePanelSize(children);
            // The item size is derived from the panel size, so items stretch to share the whole
            // line length rather than keep their desired size.
            _measurement.ItemSize = CalculateItemSize(ref panelSize);

            return new Size(panelSize.Width, panelSize.Height);
        }

        /// <summary>
        /// Calculates the largest desired size of the children in this panel.
        /// </summary>
        /// <param name="availableSize">
        /// The total size that this panel might be afforded. This is used if the width/height is a
        /// star or auto size.
        /// </param>
        /// <param name="orientation">
        /// The current orientation for this panel instance.
        /// </param>
        /// <param name="children">
        /// The children elements contained within this panel.
        /// </param>
        /// <returns>
        /// The largest known rect on this panel.
        /// </returns>
        private static UVSize CalculateMaxItemSize(
            Size availableSize, Orientation orientation, UIElementCollection children)
        {
            UVSize result = new UVSize(orientation);

            for (int i = 0; i < children.Count; ++i)
            {
                UIElement child = children[i];
                if (child == null)
                {
                    continue;
                }

                // Every child is measured with the full available size, not a per-item share. The
                // largest desired size in each direction then becomes the uniform cell size.
                child.Measure(availableSize);

                UVSize childSize = new UVSize(orientation, child.DesiredSize);
                result.Max(childSize);
            }

            return result;
        }

        /// <summary>
        /// Calculates the amount of space that each item has in the u direction.
        /// </summary>
        /// <param name="children">
        /// The children elements contained within this panel.
        /// </param>
        /// <returns>
        /// The number of items that fit into a single line.
        /// </returns>
        private int CalculateItemDepth(UIElementCollection children)
        {
            // A zero maximum item length would allow unlimited items per line, so all children go
            // on one line.
            if (_maxItemSize.U > 0)
            {
                int result = 0;
                double position = 0;
                for (int i = 0; i < children.Count; ++i)
                {
                    // Items are added while one more full item still fits. For example, with a
                    // constraint of 100, an item length of 30 and spacing of 5, items start at 0,
                    // 35 and 70; 70 + 30 is not over 100, so 3 fit, and the fourth (105 + 30) does
                    // not.
                    if (position + _maxItemSize.U > _constraint.U)
                    {
                        // When a single item is longer than the constraint, one item per line is
                        // still allowed, so ItemDepth is never 0 for a non-empty panel.
                        if (_maxItemSize.U > _constraint.U)
                        {
                            result = 1;
                        }

                        break;
                    }

                    position += (_maxItemSize.U + _spacing.U);
                    ++result;
                }

                return result;
            }

            // This branch is reached only when the largest child has zero length in U.
            return children.Count;
        }

        /// <summary>
        /// Calculates the size of item size based on the total size of the panel.
        /// </summary>
        /// <param name="panelSize">
        /// The size of the panel that is applied.
        /// </param>
        /// <returns>
        /// The size that is required to arrange child items.
        /// </returns>
        private UVSize CalculateItemSize(ref UVSize panelSize)
        {
            // Gaps are removed before dividing. For example, a panel length of 100 with 3 items
            // and spacing of 5 gives (100 - 10) / 3 = 30 per item.
            double u = panelSize.U - (_measurement.ItemDepth - 1) * _spacing.U;
            u /= _measurement.ItemDepth;

            double v = panelSize.V - (_measurement.LineCount - 1) * _spacing.V;
            v /= _measurement.LineCount;

            return new UVSize(Orientation) { U = u, V = v };
        }

        /// <summary>
        /// Creates the uv size that is used when arranging the items in this panel.
        /// </summary>
        /// <param name="children">
        /// The children elements contained within this panel.
        /// </param>
        /// <returns>
        /// The size that is required to arrange child items.
        /// </returns>
        private UVSize CreatePanelSize(UIElementCollection children)
        {
            double maxU;
            double availableU = _constraint.U;
            // With an unbounded constraint, all items are laid out end to end. For example, 4
            // items of 30 with spacing of 5 give 4 * 30 + 3 * 5 = 135.
            if (DoubleUtil.IsInfinity(availableU))
            {
                double uSpace = _spacing.U * (children.Count - 1);
                maxU = _maxItemSize.U * children.Count + uSpace;
            }
            else
            {
                // A bounded panel takes the full constraint length, or the item length if that is
                // larger, because a single oversized item still gets its own line.
                maxU = Math.Max(_constraint.U, _maxItemSize.U);
            }

            // There is no trailing gap after the last line. For example, 3 lines of height 20 with
            // spacing of 5 give 3 * 25 - 5 = 70.
            return new UVSize(Orientation)
            {
                U = maxU,
                V = _measurement.LineCount * (_spacing.V + _maxItemSize.V) - _spacing.V
            };
        }

        /// <summary>
        /// Gets the size the specified child should be arranged with.
        /// </summary>
        /// <param name="child">
        /// The child element that has been requested to be arranged.
        /// </param>
        /// <param name="lineIndex">
        /// The index of the current line that is being arranged.
        /// </param>
        /// <returns>
        /// The size that the specified child should be arranged with.
        /// </returns>
        private Size GetArrangeSize(UIElement child, int lineIndex)
        {
            // A single line keeps each child's own desired size. Multi-line layouts stretch each
            // child to at least the shared item size so that the lines stay even.
            if (lineIndex == 0 && _measurement.LineCount == 1)
            {
                return child.DesiredSize;
            }

            return new Size
            {
                Width = Math.Max(child.DesiredSize.Width, _measurement.ItemSize.Width),
                Height = Math.Max(child.DesiredSize.Height, _measurement.ItemSize.Height)
            };
        }

        /// <summary>
        /// Initialise the measure state. This is called at the start of the
        /// <see cref="MeasureOverride"/>.
        /// </summary>
        /// <param name="availableSize">
        /// The total size that this panel might be afforded. This is used if the width/height is a
        /// star or auto size.
        /// </param>
        /// <param name="children">
        /// The children elements contained within this panel.
        /// </param>
        /// <returns>
        /// True if the measurement can go ahead; otherwise, false.
        /// </returns>
        private bool InitialiseMeasure(Size availableSize, UIElementCollection children)
        {
            // The measurement is reset on every pass, so a panel that has become empty arranges no
            // stale lines.
            _measurement = new Measurement();

            Orientation orientation = Orientation;
            _constraint = new UVSize(orientation, availableSize);
            _maxItemSize = CalculateMaxItemSize(availableSize, orientation, children);
            _spacing = new UVSize(orientation, HorizontalItemSpace, VerticalItemSpace);

            // Children are measured before the empty check. With zero children, the loop simply
            // yields a zero maximum size.
            return children.Count != 0;
        }

        /// <summary>
        /// Sets the dimensions for this panel instance.
        /// </summary>
        /// <param name="children">
        /// The children elements contained within this panel.
        /// </param>
        private void SetDimensions(UIElementCollection children)
        {
            _measurement.ItemDepth = CalculateItemDepth(children);
            // The number of lines is rounded up. For example, 7 items at 3 per line gives 3 lines,
            // with 1 item on the last.
            _measurement.LineCount = (int)Math.Ceiling((double)children.Count / _measurement.ItemDepth);
            // When everything fits on one line, ItemDepth is set to the child count so that
            // CalculateItemSize divides the line length by the real number of items.
            if (_measurement.LineCount == 1)
            {
                _measurement.ItemDepth = children.Count;
            }
        }
        #endregion

        #region Structures
        /// <summary>
        /// Represents the size that has been calculated by the measure function in design size.
        /// </summary>
        private struct Measurement
        {
            #region Properties
            /// <summary>
            /// Gets or sets the amount of items that can be placed in one line.
            /// </summary>
            public int ItemDepth { get; set; }

            /// <summary>
            /// Gets or sets the size that each child item should be arranged with.
            /// </summary>
            public UVSize ItemSize { get; set; }

            /// <summary>
            /// Gets or sets the amount of lines that this element can fit into within the
            /// available size.
            /// </summary>
            public int LineCount { get; set; }
            #endregion
        }

        /// <summary>
        /// Represents a structure that hold a uv value pair.
        /// </summary>
        private struct UVSize
        {
            #region Fields
            private readonly Orientation _orientation;
            #endregion

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="UVSize"/> struct.
            /// </summary>
            /// <param name="orientation">
            /// The orientation of this instance.
            /// </param>
            internal UVSize(Orientation orientation)
            {
                // U and V must be assigned before the Width and Height setters are called, because
                // a struct constructor cannot call instance members until every field is assigned.
                U = 0;
                V = 0;
                _orientation = orientation;
            }

            /// <summary>
            /// Initialises a new instance of the <see cref="UVSize"/> struct.
            /// </summary>
            /// <param name="orientation">
            /// The orientation of this instance.
            /// </param>
            /// <param name="size">
            /// The size whose values are used when initialising this instance.
            /// </param>
            internal UVSize(Orientation orientation, Size size)
            {
                U = 0;
                V = 0;
                _orientation = orientation;
                Width = size.Width;
                Height = size.Height;
            }

            /// <summary>
            /// Initialises a new instance of the <see cref="UVSize"/> struct.
            /// </summary>
            /// <param name="orientation">
            /// The orientation of this instance.
            /// </param>
            /// <param name="width">
            /// The initial width for this instance.
            /// </param>
            /// <param name="height">
            /// The initial height for this instance.
            /// </param>
            internal UVSize(Orientation orientation, double width, double height)
            {
                U = 0;
                V = 0;
                _orientation = orientation;
                Width = width;
                Height = height;
            }
            #endregion

            #region Properties
            /// <summary>
            /// Gets or sets the height based on the orientation and the internal state.
            /// </summary>
            public double Height
            {
                get
                {
                    // In vertical orientation, lines run down the panel, so height is the U
                    // direction and width the V direction.
                    if (_orientation == Orientation.Vertical)
                    {
                        return U;
                    }

                    return V;
                }

                set
                {
                    if (_orientation == Orientation.Vertical)
                    {
                        U = value;
                    }
                    else
                    {
                        V = value;
                    }
                }
            }

            /// <summary>
            /// Gets or sets the u value of this instance.
            /// </summary>
            public double U { get; set; }

            /// <summary>
            /// Gets or sets the v value of this instance.
            /// </summary>
            public double V { get; set; }

            /// <summary>
            /// Gets or sets the width based on the orientation and the internal state.
            /// </summary>
            public double Width
            {
                get
                {
                    if (_orientation == Orientation.Vertical)
                    {
                        return V;
                    }

                    return U;
                }

                set
                {
                    if (_orientation == Orientation.Vertical)
                    {
                        V = value;
                    }
                    else
                    {
                        U = value;
                    }
                }
            }
            #endregion

            #region Methods
            /// <summary>
            /// Assigns the maximum of both instances for each of the values.
            /// </summary>
            /// <param name="size">
            /// The size that is being compared to.
            /// </param>
            public void Max(UVSize size)
            {
                // This method mutates the instance it is called on. It only has an effect on a
                // variable, such as the local in CalculateMaxItemSize, not on a temporary copy.
                U = Math.Max(size.U, U);
                V = Math.Max(size.V, V);
            }
            #endregion
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.RsUniformWrapPanel {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
