using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a panel which can arrange a number of children within a title bar.
    /// </summary>
    public class RsTitleBarPanel : Panel
    {
        #region Fields
        /// <summary>
        /// Identifies the MinLength attached dependency property.
        /// </summary>
        public static readonly DependencyProperty MinLengthProperty;

        /// <summary>
        /// Identifies the Priority attached dependency property.
        /// </summary>
        public static readonly DependencyProperty PriorityProperty;

        /// <summary>
        /// The private reference to the handle of the MinLength dependency
        /// property object.
        /// </summary>
        private static readonly DependencyProperty<RsTitleBarPanel, double> _minLength;

        /// <summary>
        /// The private reference to the handle of the Priority dependency property
        /// object.
        /// </summary>
        private static readonly DependencyProperty<RsTitleBarPanel, int> _priority;

        /// <summary>
        /// The private reference to the infinite space constant.
        /// </summary>
        private static readonly Size InfiniteSpace = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsTitleBarPanel"/> class.
        /// </summary>
        static RsTitleBarPanel()
        {
            // MinLength and Priority are both read by the measure pass, so a change on a child has
            // to trigger the parent's measure again; AffectsParentMeasure is what makes that
            // happen.
            _minLength.Initialise("MinLength", 0.00, PropertyOptions.AffectsParentMeasure | PropertyOptions.Attached);
            MinLengthProperty = _minLength.Property;

            _priority.Initialise("Priority", 0, PropertyOptions.AffectsParentMeasure | PropertyOptions.Attached);
            PriorityProperty = _priority.Property;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the value for the minimum length attached dependency property.
        /// </summary>
        /// <param name="obj">
        /// The dependency object to get the minimum length for.
        /// </param>
        /// <returns>
        /// The length of the minimum length attached dependency property for the specified
        /// dependency object.
        /// </returns>
        [AttachedPropertyBrowsableForChildren]
        public static double GetMinLength(DependencyObject obj)
        {
            return (double)obj.GetValue(MinLengthProperty);
        }

        /// <summary>
        /// Gets the value for the priority attached dependency property.
        /// </summary>
        /// <param name="obj">
        /// The dependency object to get the priority for.
        /// </param>
        /// <returns>
        /// The value of the priority attached dependency property for the specified dependency
        /// object.
        /// </returns>
        [AttachedPropertyBrowsableForChildren]
        public static int GetPriority(DependencyObject obj)
        {
            return (int)obj.GetValue(PriorityProperty);
        }

        /// <summary>
        /// Sets the value for the minimum length attached dependency property.
        /// </summary>
        /// <param name="obj">
        /// The dependency object to set the minimum length for.
        /// </param>
        /// <param name="value">
        /// The value to assign to the attached dependency property for the specified dependency
        /// object.
        /// </param>
        [AttachedPropertyBrowsableForChildren]
        public static void SetMinLength(DependencyObject obj, double value)
        {
            obj.SetValue(MinLengthProperty, value);
        }

        /// <summary>
        /// Sets the value for the priority attached dependency property.
        /// </summary>
        /// <param name="obj">
        /// The dependency object to set the priority for.
        /// </param>
        /// <param name="value">
        /// The value to assign to the attached dependency property for the specified dependency
        /// object.
        /// </param>
        [AttachedPropertyBrowsableForChildren]
        public static void SetPriority(DependencyObject obj, int value)
        {
            obj.SetValue(PriorityProperty, value);
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for
        /// a <see cref="T:System.Windows.FrameworkElement" /> derived class.
        /// </summary>
        /// <param name="arrangeSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // The last child is always the fill item and takes whatever width is left. Every
            // earlier child gets exactly its desired width, in the order it appears in Children.
            UIElement fillItem = Children.Count > 0 ? Children[Children.Count - 1] : null;
            if (fillItem == null)
            {
                // With no children the panel asks for zero size, and nothing is arranged.
                return new Size();
            }

            Rect remainingSpace = new Rect(arrangeSize);
            for (int i = 0; i < Children.Count - 1; i++)
            {
                UIElement element = Children[i];
                if (element == null)
                {
                    continue;
                }

                // Each child keeps the full height and the current left edge. Only its width is
                // cut down to what it desired.
                Rect itemRect = remainingSpace;
                itemRect.Width = element.DesiredSize.Width;
                element.Arrange(itemRect);
                // Moving X and shrinking Width by the same amount keeps the right edge of the
                // remaining rect fixed. If the widths add up to more than the panel, Width can go
                // negative before it reaches the fill item.
                remainingSpace.X += element.DesiredSize.Width;
                remainingSpace.Width -= element.DesiredSize.Width;
            }

            fillItem.Arrange(remainingSpace);
            return arrangeSize;
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child
        /// elements and determines a size for the <see cref="T:System.Windows.FrameworkElement" />
        /// derived class.
        /// </summary>
        /// <param name="availableSize">
        /// The available size that this element can give to child elements. Infinity can be
        /// specified as a value to indicate that the element will size to whatever content is
        /// available.
        /// </param>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its calculations
        /// of child element sizes.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // The fill item is decided here the same way as in ArrangeOverride. The two passes
            // must agree, or the sizes measured will not match the slots arranged.
            UIElement fillItem = Children.Count > 0 ? Children[Children.Count - 1] : null;
            if (fillItem == null)
            {
                return new Size();
            }

            // Measuring happens in priority order, highest first, so higher-priority items get
            // first claim on the space. Arrange still places children in the order of Children.
            // OrderByDescending is a stable sort, so children with equal priority keep their
            // collection order.
            List<UIElement> items =
                Children.Cast<UIElement>()
                .Where(item => item != null && item != fillItem)
                .OrderByDescending(GetPriority)
                .ToList();

            double[] minWidths = new double[items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                minWidths[i] = GetMinWidth(items[i]);
            }

            double[] itemWidths = new double[items.Count];
            // itemWidths[i] is the total minimum width reserved for all lower-priority items after
            // i. For example, with minWidths {40, 30, 20}, itemWidths is {50, 20, 0}.
            for (int i = items.Count - 2; i >= 0; i--)
            {
                itemWidths[i] = minWidths[i + 1] + itemWidths[i + 1];
            }

            // The fill item is measured first against the whole available size. Its desired width
            // is then taken off the top before any other item is considered.
            fillItem.Measure(availableSize);
            Size fillSize = fillItem.DesiredSize;
            // With an infinite available width, currentSize stays infinite and every item is
            // measured unconstrained.
            Size currentSize = new Size(availableSize.Width - fillSize.Width, availableSize.Height);
            Size largestSize = fillSize;
            for (int i = 0; i < items.Count; i++)
            {
                UIElement item = items[i];
                Size itemSize = currentSize;
                // An item gets whatever is left after reserving room for the items behind it, but
                // never less than its own minimum and never more than what remains. With 200 left,
                // minWidths[i] 40 and itemWidths[i] 50, it is offered 150.
                itemSize.Width = Math.Min(currentSize.Width, Math.Max(minWidths[i], currentSize.Width - itemWidths[i]));
                item.Measure(itemSize);
                // The result is clamped at zero so an item that overshoots cannot give the next
                // items a negative width.
                currentSize.Width = Math.Max(currentSize.Width - item.DesiredSize.Width, 0.0);
                // The reported width is the fill item plus every item's desired width. This can be
                // wider than availableSize.
                largestSize.Width += item.DesiredSize.Width;
                largestSize.Height = Math.Max(largestSize.Height, item.DesiredSize.Height);
            }
            
            return largestSize;
        }

        /// <summary>
        /// Calculates the required length of the specified element by finding the shorter of its minimum length
        /// attached property and the element's desired size.
        /// </summary>
        /// <param name="element">
        /// The element whose min length value calculated.
        /// </param>
        /// <returns>
        /// The length required by the specified element..
        /// </returns>
        private static double GetMinWidth(UIElement element)
        {
            // The element is measured at infinite size here so that its natural width is known. A
            // later Measure call in MeasureOverride replaces this result.
            double minValue = GetMinLength(element);
            element.Measure(InfiniteSpace);
            // The smaller value is taken, so a MinLength larger than the content's natural width
            // reserves only the natural width. The default MinLength of 0 reserves nothing.
            return Math.Min(minValue, element.DesiredSize.Width);
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsTitleBarPanel {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
