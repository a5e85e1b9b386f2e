using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Provides extension methods for the <see cref="UIElement"/> class.
    /// </summary>
    public static class ElementExtensions
    {
        #region Public Methods
        /// <summary>
        /// Returns a value that indicates whether the element has been trimmed to fit based on the
        /// text trimming setting.
        /// </summary>
        /// <param name="element">
        /// The element whose trim state is being checked.
        /// </param>
        /// <returns>
        /// True if the element has been trimmed to fit the specified text trimming setting;
        /// otherwise, false.
        /// </returns>
        public static bool IsTrimmed(this UIElement element)
        {
            // Any element that is not a TextBlock always reports false, whatever its content.
            TextBlock textBlock = element as TextBlock;
            return textBlock != null && IsTextTrimmed(textBlock);
        }

        /// <summary>
        /// Returns a value that indicates whether the text inside the specified text block has
        /// been trimmed to fit based on the text trimming setting.
        /// </summary>
        /// <param name="textBlock">
        /// The text block whose text trim state is being checked.
        /// </param>
        /// <returns>
        /// True if the text of the text block has been trimmed to fit the specified text trimming
        /// setting; otherwise, false.
        /// </returns>
        public static bool IsTextTrimmed(this TextBlock textBlock)
        {
            // When TextTrimming.None is specified there is no point in getting the size.
            if (textBlock.TextTrimming == TextTrimming.None)
            {
                return false;
            }

            // The formatting mode and DPI are taken from the text block itself so the measured
            // width matches the rendered text. For example, at 144 DPI PixelsPerDip is 1.5.
            TextFormattingMode mode = TextOptions.GetTextFormattingMode(textBlock);
            Typeface typeface = new Typeface(
                textBlock.FontFamily,
                textBlock.FontStyle,
                textBlock.FontWeight,
                textBlock.FontStretch);
            DpiScale dpiScale = VisualTreeHelper.GetDpi(textBlock);
            double pixelsPerDip = dpiScale.PixelsPerDip;
            // No MaxTextWidth is set, so the text is measured without wrapping or trimming.
            // ActualWidth is 0 before the first layout pass, so any visible text reports as
            // trimmed until the block is arranged.
            FormattedText formattedText = new FormattedText(
                textBlock.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                textBlock.FlowDirection,
                typeface,
                textBlock.FontSize,
                textBlock.Foreground,
                new NumberSubstitution(),
                mode,
                pixelsPerDip);

            // This is only returning the width of the last line which means that if there
            // is trimmed text on any other line we will not be able to detect it.
            return formattedText.Width > textBlock.ActualWidth;
        }

        /// <summary>
        /// Determines whether the specified element is clipped by its ancestor.
        /// </summary>
        /// <param name="element">The element to try to find the ancestor of.</param>
        /// <returns>True if the element is clipped; otherwise false.</returns>
        public static bool IsClipped(this UIElement element)
        {
            // Only clipping by the nearest ScrollContentPresenter is detected. Without such an
            // ancestor the element is reported as not clipped.
            ScrollContentPresenter ancestor =
                VisualAndLogicTreeExtensions.GetVisualOrLogicalAncestor
                <ScrollContentPresenter>(element);
            if (ancestor == null)
            {
                return false;
            }

            GeneralTransform transform = element.TransformToAncestor(ancestor);
            Rect rect = new Rect(
                0,
                0,
                element.RenderSize.Width,
                element.RenderSize.Height);
            // This gives the element's full bounds in the presenter's coordinates. For example, a
            // 100x20 element scrolled 5 units up gives (0,-5,100,20).
            Rect elementRect = transform.TransformBounds(rect);
            Rect ancestorRect =
                new Rect(0, 0, ancestor.RenderSize.Width, ancestor.RenderSize.Height);

            // Intersect changes ancestorRect in place. With a 200x100 presenter the example above
            // becomes (0,0,100,15). No overlap turns it into Rect.Empty, whose infinite values
            // never compare close, so a fully hidden element counts as clipped.
            ancestorRect.Intersect(elementRect);
            // The element is clipped when its visible part differs from its full bounds by more
            // than the tolerance in any edge or size.
            return !AreClose(elementRect, ancestorRect);
        }

        /// <summary>
        /// Compares two rectangles for fuzzy equality.
        /// </summary>
        /// <param name="rect1">
        /// The first of the two rectangles to compare.
        /// </param>
        /// <param name="rect2">
        /// The other of the two rectangles to compare.
        /// </param>
        /// <returns>
        /// true if rectangle and this instance are indistinguishable to each other; otherwise,
        /// false.
        /// </returns>
        private static bool AreClose(Rect rect1, Rect rect2)
        {
            // Now compare each of the values..
            if (!AreClose(rect1.Left, rect2.Left))
            {
                // All four of left, top, width and height must match within tolerance. The first
                // mismatch ends the check.
                return false;
            }

            if (!AreClose(rect1.Top, rect2.Top))
            {
                return false;
            }

            if (!AreClose(rect1.Width, rect2.Width))
            {
                return false;
            }

            if (!AreClose(rect1.Height, rect2.Height))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares two double precision floating point numbers for fuzzy equality.  This
        /// uses a fixed acceptable range.
        /// </summary>
        /// <param name="value1">
        /// The first of the two double values to compare.
        /// </param>
        /// <param name="value2">
        /// The other of the two double values to compare.
        /// </param>
        /// <returns>
        /// True if two values are "close"; otherwise, false.
        /// </returns>
        private static bool AreClose(double value1, double value2)
        {
            // If both are NaN, CompareTo returns 0 - so consider them close.
            // Alternatively, if both are Infinity and have the same sign.
            if (value1.IsNonreal() || value2.IsNonreal())
            {
                // CompareTo, unlike ==, treats NaN as equal to NaN. A real value never compares
                // equal to a nonreal one.
                return value1.CompareTo(value2) == 0;
            }

            // Exact matches return here before the subtraction.
            if (value1 == value2)
            {
                return true;
            }

            double delta = value1 - value2;
            // The tolerance is absolute, not relative. A difference of 1E-06 (10.000001 against
            // 10) is close, while 2E-06 is not, whatever the magnitude of the values.
            return delta < 1.53E-06 && delta > -1.53E-06;
        }

        /// <summary>
        /// Determines if the specified double value represents a real number; i.e. it is not
        /// <see cref="double.NaN"/>, <see cref="double.PositiveInfinity"/> or
        /// <see cref="double.NegativeInfinity"/>.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <returns>True if the value is a real number; false otherwise.</returns>
        private static bool IsNonreal(this double value)
        {
            // Returns true for NaN and for either infinity, and false for every finite value.
            return double.IsNaN(value) || double.IsInfinity(value);
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Helpers.ElementExtensions {Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
