/*
 * Lays out the tab items of a tool-window group in one row, left to right, with a one-unit gap
 * after each visible item, and shrinks the widest items when the row is wider than the space
 * given. MeasureOverride snapshots the children into a MeasureInfo, which wraps each child in an
 * ItemMeasureInfo that measures it at unlimited width. It then either keeps the natural widths or
 * levels the widest items down to one shared truncated width. ArrangeOverride replays the stored
 * positions, so it depends on the preceding measure. Preview repeats the calculation on a copy
 * with extra elements inserted, without arranging or flagging, to report where they would land.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Data;

#nullable enable

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Children are placed at y = 0, each at its own calculated height, so the panel's height is
    /// the tallest child capped at the available height.
    /// </summary>
    public class RsToolWindowGroupControlPanel : RsViewGroupControlPanel
    {
        #region Static Fields

        /// <summary>
        /// Set on each tab during a real (non-preview) measure. It is true when the tabs had to
        /// shrink to 90 units or less, and false when they fit or shrank less.
        /// </summary>
        public static readonly DependencyProperty IsCompressedProperty;

        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsToolWindowGroupControlPanel, bool> _isCompressed;
        #endregion Static Fields

        #region Fields

        /// <summary>
        /// Result of the last MeasureOverride, holding each child's computed width and X.
        /// ArrangeOverride only replays it, and it is null until the first measure.
        /// </summary>
        private MeasureInfo _measureInfo;

        #endregion Fields

        #region Constructors

        static RsToolWindowGroupControlPanel()
        {
            // Registered as inheritable, so a value set on a tab is seen by elements inside that
            // tab.
            _isCompressed.Initialise("IsCompressed", LORVIVIO.Editor.UI.Data.PropertyOptions.Inheritable);
            IsCompressedProperty = _isCompressed.Property;
        }

        public RsToolWindowGroupControlPanel()
        {
        }

        #endregion Constructors

        #region Methods

        public static bool GetIsCompressed(UIElement target)
        {
            return _isCompressed.GetValue(target);
        }

        public static void SetIsCompressed(DependencyObject target, bool value)
        {
            _isCompressed.SetValue(target, value);
        }

        /// <summary>
        /// Returns, in screen coordinates, the strip of the panel to the right of the tabs. It runs
        /// from the summed ActualWidth of the FrameworkElement children to the panel's bottom-right
        /// corner. The one-unit gaps are not included in the sum, and PointToScreen needs the panel
        /// to be connected to a presentation source.
        /// </summary>
        public override Rect GetUnusedScreenBounds()
        {
            double totalTabUsedWidth = 0.0;
            foreach (object child in Children)
            {
                if (child is UIElement childElement &&
                    childElement is FrameworkElement fe)
                {
                    totalTabUsedWidth += fe.ActualWidth;
                }
            }

            // Rect(Point, Point) spans both points in either order, so when the tabs are wider
            // than the panel the rectangle lies between the panel's right edge and the tabs' end.
            Point topLeft = this.PointToScreen(new Point(totalTabUsedWidth, 0.0));
            Point bottomRight = this.PointToScreen(new Point(this.ActualWidth, this.ActualHeight));
            return new Rect(topLeft, bottomRight);
        }

        /// <summary>
        /// Reports where request.Items would appear if inserted at request.Index, as a rectangle in
        /// panel coordinates. It runs the same shrink calculation the real layout would use, on a
        /// copy of the children.
        /// </summary>
        public override PreviewResult Preview(PreviewRequest request)
        {
            // The current rendered size is the constraint, so the preview shows how the row would
            // shrink at today's width.
            Size size = this.RenderSize;
            MeasureInfo previewInfo = new MeasureInfo(size, preview: true);
            // The copy has the new elements spliced in; Children itself is not changed.
            UIElements elements = UIElements.Create(Children, request);
            previewInfo.Measure(elements);

            ItemMeasureInfo item = previewInfo.Items[request.Index];
            Rect bounds = new Rect
            {
                X = item.X,
                Y = 0,
                Width = item.CalculatedSize.Width,
                Height = item.CalculatedSize.Height
            };
            // Widens the rectangle over the remaining inserted items. For example, two inserted
            // items of calculated widths 80 and 60 give X of the first, width 140 and the taller
            // height; the one-unit gap between them is not added.
            for (int i = request.Index + 1; i < request.Index + request.Items.Length; i++)
            {
                item = previewInfo.Items[i];
                bounds.Width += item.CalculatedSize.Width;
                bounds.Height = Math.Max(bounds.Height, item.CalculatedSize.Height);
            }
            return new PreviewResult(bounds);
        }

        /// <summary>
        /// Positions come from the last measure; the panel claims the whole final size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            _measureInfo.Arrange();
            return finalSize;
        }

        /// <summary>
        /// Each pass builds a fresh MeasureInfo, so no widths, positions or sort order carry over
        /// between passes.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            UIElementCollection children = Children;
            _measureInfo = new MeasureInfo(constraint, preview: false);
            return _measureInfo.Measure(UIElements.Create(children));
        }

        #endregion Methods

        /// <summary>
        /// Per-child layout record: the natural size from an unconstrained-width measure, the size
        /// it ends up with, and its X offset.
        /// </summary>
        private class ItemMeasureInfo
        {
            #region Fields

            private readonly UIElement _element;

            private readonly double _minWidth;

            private bool _measureInvalidated;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// Measures the element at once with infinite width and the panel's height, so
            /// DesiredSize is its natural width; CalculatedSize starts equal to it.
            /// </summary>
            public ItemMeasureInfo(UIElement element, Size availableSize)
            {
                element.Measure(availableSize);
                Size desiredSize = element.DesiredSize;

                _element = element;
                // Children that are not FrameworkElements have no minimum width, so 0 is used.
                _minWidth = (element as FrameworkElement)?.MinWidth ?? 0.0;

                DesiredWidth = desiredSize.Width;
                DesiredHeight = desiredSize.Height;
                CalculatedSize = desiredSize;
            }

            #endregion Constructors

            #region Properties

            public Size CalculatedSize { get; private set; }

            public double DesiredHeight { get; }

            public double DesiredWidth { get; }

            /// <summary>
            /// Reads and writes the attached IsCompressed value on the wrapped element.
            /// </summary>
            public bool IsCompressed
            {
                get
                {
                    return GetIsCompressed(_element);
                }
                set
                {
                    SetIsCompressed(_element, value);
                }
            }

            /// <summary>
            /// Left edge within the panel, assigned by MeasureInfo during measure.
            /// </summary>
            public double X { get; set; }

            public Visibility Visibility { get => _element.Visibility; }

            #endregion Properties

            #region Methods

            /// <summary>
            /// Places the element at (X, 0) with its calculated size, so every tab is top-aligned.
            /// </summary>
            public void Arrange()
            {
                Size size = CalculatedSize;
                _element.Arrange(new Rect(X, 0, size.Width, size.Height));
            }

            /// <summary>
            /// Only an element shrunk by ResolveSize is measured again, at its truncated size, so
            /// its content lays out to the narrower width. Other elements keep the measure from
            /// construction.
            /// </summary>
            public void Measure()
            {
                if (_measureInvalidated)
                {
                    _element.Measure(CalculatedSize);
                }
            }

            /// <summary>
            /// Items whose natural width is at least threshold take truncatedWidth, raised to
            /// MinWidth when that is larger, so MinWidth can leave the row wider than the
            /// constraint. Narrower items keep their natural width, and the height always stays at
            /// the natural height.
            /// </summary>
            public void ResolveSize(double threshold, double truncatedWidth)
            {
                if (DesiredWidth >= threshold)
                {
                    double width = Math.Max(_minWidth, truncatedWidth);
                    CalculatedSize = new Size(width, DesiredHeight);
                    _measureInvalidated = true;
                }
            }

            /// <summary>
            /// Index and count are positions in the full item list, collapsed items included.
            /// </summary>
            public void SetIndexProperties(int index, int count)
            {
                SetIsFirstVisibleItem(_element, index == 0);
                SetIsLastVisibleItem(_element, index == count - 1);
            }

            #endregion Methods
        }
        /// <summary>
        /// Runs one layout calculation over a snapshot of elements: measure each one, total the
        /// widths, then place items at natural width or shrink the widest. The real passes and
        /// Preview both use it; the preview flag limits the side effects.
        /// </summary>
        private class MeasureInfo
        {
            #region Fields

            /// <summary>
            /// Width unlimited, height from the constraint: the size every child is first measured
            /// with.
            /// </summary>
            private readonly Size _availableSize;

            private readonly Size _constraint;

            /// <summary>
            /// When true, IsCompressed is left alone, shrunk items are not measured again, and
            /// Arrange does nothing.
            /// </summary>
            private readonly bool _preview;

            /// <summary>
            /// Natural widths sorted ascending, with the narrowest at index 0; this is the input to
            /// MeasureWithOverrun.
            /// </summary>
            private List<double>? _desiredWidths;

            private double _maxDesiredHeight;

            /// <summary>
            /// Sum of natural widths plus one unit for each gap between neighbours (Count - 1).
            /// </summary>
            private double _totalDesiredWidth;

            #endregion Fields

            #region Constructors

            public MeasureInfo(Size constraint, bool preview)
            {
                _availableSize = new Size(double.PositiveInfinity, constraint.Height);
                _constraint = constraint;
                Items = Array.Empty<ItemMeasureInfo>();
                _preview = preview;
            }

            #endregion Constructors

            #region Properties

            public int Count { get => Items.Length; }

            public bool IsCompressed
            {
                set
                {
                    foreach (ItemMeasureInfo item in Items)
                    {
                        item.IsCompressed = value;
                    }
                }
            }

            public ItemMeasureInfo[] Items { get; private set; }

            /// <summary>
            /// When the row overruns, reports exactly the constraint width; otherwise it reports
            /// the natural total.
            /// </summary>
            public Size MeasuredSize
            {
                get
                {
                    if (Overrun > 0.0)
                    {
                        return new Size(_constraint.Width, _maxDesiredHeight);
                    }
                    return new Size(_totalDesiredWidth, _maxDesiredHeight);
                }
            }

            /// <summary>
            /// Positive when the row does not fit. With an infinite constraint width this is
            /// negative infinity, so no shrinking happens.
            /// </summary>
            public double Overrun => _totalDesiredWidth - _constraint.Width;

            #endregion Properties

            #region Indexers

            /// <summary>
            /// Valid only after SetDesiredSizes has filled the sorted list.
            /// </summary>
            public double this[int index] => _desiredWidths![index];

            #endregion Indexers

            #region Methods

            public void Arrange()
            {
                if (_preview)
                {
                    return;
                }

                for (int i = 0; i < Items.Length; i++)
                {
                    ItemMeasureInfo info = Items[i];
                    info.SetIndexProperties(i, Count);
                    info.Arrange();
                }
            }
            /// <summary>
            /// An empty child list returns a zero size and leaves Items as the empty array, so
            /// Arrange has nothing to place.
            /// </summary>
            public Size Measure(UIElements elements)
            {
                if (elements.Count == 0)
                {
                    return default;
                }

                SetItems(elements);
                SetDesiredSizes();
                double overrun = Overrun;
                if (overrun > 0.0)
                {
                    MeasureWithOverrun(overrun);
                }
                else
                {
                    MeasureWithoutOverrun();
                }
                return MeasuredSize;
            }

            /// <summary>
            /// Everything fits, so each item keeps its natural width and IsCompressed is cleared.
            /// Collapsed items get an X but take up no width or gap.
            /// </summary>
            private void MeasureWithoutOverrun()
            {
                double x = 0.0;
                for (int i = 0; i < Items.Length; i++)
                {
                    ItemMeasureInfo item = Items[i];
                    if (!_preview)
                    {
                        item.IsCompressed = false;
                    }
                    item.X = x;
                    if (item.Visibility != Visibility.Collapsed)
                    {
                        x += item.CalculatedSize.Width + 1;
                    }
                }
            }

            /// <summary>
            /// Finds a width level that removes exactly overrun units by lowering only the widest
            /// items. Those items are levelled down step by step through the sorted widths until
            /// the remaining amount fits between two steps.
            /// </summary>
            private void MeasureWithOverrun(double overrun)
            {
                double toReduce = overrun;
                double widthThreshold = 0.0;
                double truncatedWidth = 0.0;
                bool compressAll = false;

                // At step i, the Count - i widest items count as already level at this[i].
                // Lowering them to this[i - 1] removes (this[i] - this[i - 1]) * (Count - i)
                // units.
                for (int i = Count - 1; i > 0; i--)
                {
                    double currentDesired = this[i];
                    double nextDesired = currentDesired - this[i - 1];
                    int itemsToReduceCount = Count - i;
                    double amountToRemove = nextDesired * itemsToReduceCount;

                    // If that step would remove more than remains, the level stops between the two
                    // widths and the widest Count - i items share the remainder equally.
                    if (toReduce - amountToRemove < 0.0)
                    {
                        widthThreshold = currentDesired;
                        // For example, widths 50, 100 and 200 with constraint 250 give a total of
                        // 352 and an overrun of 102. The step at the widest removes 100, leaving
                        // 2. The next step would remove 100, so the threshold is 100 and the
                        // truncated width is 100 - 2 / 2 = 99, giving 50 + 99 + 99 + 2 = 250.
                        truncatedWidth = currentDesired - (toReduce / itemsToReduceCount);
                        compressAll = true;
                        break;
                    }

                    toReduce -= amountToRemove;
                }

                // The loop ended without stopping, or there is only one item, so every item drops
                // below the narrowest width, each losing toReduce / Count.
                if (!compressAll)
                {
                    widthThreshold = this[0];
                    truncatedWidth = widthThreshold - (toReduce / Count);
                }

                // A truncated width of 90 units or less flags every tab as compressed.
                bool hideTabText = truncatedWidth <= 90.0;

                double x = 0.0;
                foreach (ItemMeasureInfo item in Items)
                {
                    if (!_preview)
                    {
                        item.IsCompressed = hideTabText;
                    }
                    item.ResolveSize(widthThreshold, truncatedWidth);
                    item.X = x;
                    if (item.Visibility != Visibility.Collapsed)
                    {
                        x += item.CalculatedSize.Width + 1;
                    }

                    // Runs after this item's IsCompressed has been set, so the second measure sees
                    // the new flag.
                    if (!_preview)
                    {
                        item.Measure();
                    }
                }
            }

            private void SetDesiredSizes()
            {
                _desiredWidths = new List<double>(Count);
                // Starts at Count - 1 to count the gaps; widths 50, 100 and 200 give 352.
                _totalDesiredWidth = Count - 1;
                foreach (ItemMeasureInfo item in Items)
                {
                    _totalDesiredWidth += item.DesiredWidth;
                    _desiredWidths!.Add(item.DesiredWidth);
                    _maxDesiredHeight = Math.Max(_maxDesiredHeight, item.DesiredHeight);
                }

                // Height is capped at the constraint height.
                _maxDesiredHeight = Math.Min(_availableSize.Height, _maxDesiredHeight);
                // Sorting breaks the link between widths and items; only the values are needed for
                // the level calculation.
                _desiredWidths!.Sort();
            }

            private void SetItems(UIElements elements)
            {
                Items = new ItemMeasureInfo[elements.Count];
                for (int i = 0; i < elements.Count; i++)
                {
                    // Constructing each ItemMeasureInfo measures its element.
                    Items[i] = new ItemMeasureInfo(elements[i], _availableSize);
                }
            }

            #endregion Methods
        }

        /// <summary>
        /// Snapshot list of elements to lay out, separate from Children, so Preview can add
        /// elements without touching the panel.
        /// </summary>
        private class UIElements
        {
            #region Fields

            private readonly List<UIElement> _elements;

            #endregion Fields

            #region Constructors

            public UIElements(List<UIElement> list)
            {
                _elements = list;
            }

            #endregion Constructors

            #region Properties

            public int Count { get => _elements.Count; }

            #endregion Properties

            #region Indexers

            public UIElement this[int index] => _elements[index];

            #endregion Indexers

            #region Methods

            public static UIElements Create(UIElementCollection collection)
            {
                List<UIElement> list = new List<UIElement>();
                for (int i = 0; i < collection.Count; i++)
                {
                    list.Add(collection[i]);
                }
                return new UIElements(list);
            }

            /// <summary>
            /// Adds request.Items at request.Index; List.InsertRange throws if that index is
            /// negative or past the child count.
            /// </summary>
            public static UIElements Create(UIElementCollection collection, PreviewRequest request)
            {
                List<UIElement> list = new List<UIElement>();
                for (int i = 0; i < collection.Count; i++)
                {
                    list.Add(collection[i]);
                }
                list.InsertRange(request.Index, request.Items);
                return new UIElements(list);
            }

            #endregion Methods
        }
    }
}
