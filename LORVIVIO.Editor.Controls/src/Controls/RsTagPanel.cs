using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace LORVIVIO.Editor.Controls
{
	/// <summary>
	/// Represents a custom panel that is similar to the wrap panel but places extra space
	/// between the items and between the lines of the panel.
	/// </summary>
	public class RsTagPanel : WrapPanel
	{
		#region Methods

		/// <summary>
		/// Arranges the children of this panel in wrapped lines, placing extra space between
		/// the items and between the lines.
		/// </summary>
		/// <param name="size">
		/// The <see cref="Size"/> that defines the area where this panel needs to place
		/// itels for each elements within its children.
		/// </param>
		/// <returns>
		/// The actual size that is used after the elements are arranged in layout.
		/// </returns>
		protected override Size ArrangeOverride(Size size)
		{
			// Follows the same rules as MeasureOverride: 5 units between items on a line and 3
			// between lines. With width 100 and three horizontal items of 40, the second ends at
			// 85 and the third would reach 130. So the third starts a second line, placed at the
			// first line's height plus 3.
			int firstInLineIndex = 0;
			double itemWidth = this.ItemWidth;
			double itemHeight = this.ItemHeight;
			double accumulatedV = 0.0;
			bool isHorizontal = this.Orientation == Orientation.Horizontal;
			double itemU = isHorizontal ? itemWidth : itemHeight;

			UVSize lineSize = new UVSize(this.Orientation);
			UVSize panelSize = new UVSize(this.Orientation, size.Width, size.Height);

			bool useItemU = !IsNaN(itemWidth);
			bool useItemV = !IsNaN(itemHeight);
			bool useItemUorV = isHorizontal ? useItemU : useItemV;

			UIElementCollection children = this.InternalChildren;
			int lineCount = 0;
			for (int i = 0, count = children.Count; i < count; ++i)
			{
				UIElement child = children[i];
				if (child == null)
				{
					continue;
				}

				double childWidth = useItemU ? itemWidth : child.DesiredSize.Width;
				double childHeight = useItemV ? itemHeight : child.DesiredSize.Height;
				UVSize sz = new UVSize(this.Orientation, childWidth, childHeight);

				// The 5-unit gap goes before every item except the first in its line.
				double w = (i == firstInLineIndex) ? sz.U : sz.U + 5.0;
				// GreaterThan ignores rounding differences, so a line that fits exactly is not
				// wrapped.
				if (GreaterThan(lineSize.U + w, panelSize.U))
				{
					// Wrap and arrange the line have measured so far because after measuring
					// this item, the size exceeds available space
					lineCount = firstInLineIndex == i ? lineCount : lineCount + 1;
					// Arranges items from firstInLineIndex up to, but not including, i; the
					// current item opens the next line.
					this.ArrangeLine(accumulatedV, lineSize.V, firstInLineIndex, i, useItemUorV, itemU);
					accumulatedV += lineSize.V + 3.0;
					lineSize = sz;

					if (GreaterThan(sz.U, panelSize.U))
					{
						// The size is still greater after starting a new line, just place
						// it alone on this line
						lineCount++;
						// Arranges only item i. The pre-increment leaves i past it, so
						// firstInLineIndex below starts after the oversized item.
						this.ArrangeLine(accumulatedV, sz.V, i, ++i, useItemUorV, itemU);
						accumulatedV += sz.V + 3.0;
						lineSize = new UVSize(this.Orientation);
					}

					firstInLineIndex = i;
				}
				else
				{
					lineSize.U += w;
					lineSize.V = Math.Max(sz.V, lineSize.V);
				}
			}

			// With no children, firstInLineIndex is 0, which is not below the count, so nothing is
			// arranged.
			if (firstInLineIndex < children.Count)
			{
				// Arrange the last line, if any
				lineCount++;
				this.ArrangeLine(accumulatedV, lineSize.V, firstInLineIndex, children.Count, useItemUorV, itemU);
			}

			Size resultSize = size;
			// Each line after the first adds 3 to the height, so three lines add 6.
			if (lineCount > 1)
			{
				resultSize.Height = resultSize.Height + ((lineCount - 1) * 3.0);
			}

			return resultSize;
		}

		/// <summary>
		/// Measures the children of this panel in wrapped lines, including the extra space
		/// between the items and between the lines.
		/// </summary>
		/// <param name="constraint">
		/// A <see cref="Size"/> that defines the maximum size that can be reached before
		/// wrapping.
		/// </param>
		/// <returns>
		/// The <see cref="Size"/> needed to contain the content for this panel.
		/// </returns>
		protected override Size MeasureOverride(Size constraint)
		{
			// Must keep the same gap and wrap rules as ArrangeOverride, or the measured size will
			// not fit the arranged items.
			UVSize lineSize = new UVSize(this.Orientation);
			UVSize curSize = new UVSize(this.Orientation);
			UVSize panelSize = new UVSize(this.Orientation, constraint.Width, constraint.Height);

			double itemWidth = this.ItemWidth;
			double itemHeight = this.ItemHeight;
			bool hasItemWidth = !IsNaN(itemWidth);
			bool hasItemHeight = !IsNaN(itemHeight);

			double itemWidthMeasure = hasItemWidth ? itemWidth : constraint.Width;
			double itemHeightMeasure = hasItemHeight ? itemHeight : constraint.Height;
			Size childConstraint = new Size(itemWidthMeasure, itemHeightMeasure);

			UIElementCollection children = this.InternalChildren;
			// An empty panel has no lines and therefore no line gaps.
			int lineCount = children.Count > 0 ? 1 : 0;
			int firstInLineIndex = 0;
			for (int i = 0, count = children.Count; i < count; ++i)
			{
				UIElement child = children[i];
				if (child == null)
				{
					continue;
				}

				// Children are measured against ItemWidth and ItemHeight when set, otherwise
				// against the whole constraint, which may be infinite.
				child.Measure(childConstraint);

				double childWidth = hasItemWidth ? itemWidth : child.DesiredSize.Width;
				double childHeight = hasItemHeight ? itemHeight : child.DesiredSize.Height;
				UVSize sz = new UVSize(this.Orientation, childWidth, childHeight);

				double w = i == firstInLineIndex ? sz.U : sz.U + 5.0;
				if (GreaterThan(lineSize.U + w, panelSize.U))
				{
					// Start a new line from the current element because the size exceeds
					// the available space.
					lineCount++;
					// Closes the current line: U keeps the longest line so far and V sums the line
					// thicknesses.
					curSize.U = Math.Max(lineSize.U, curSize.U);
					curSize.V += lineSize.V;
					lineSize = sz;

					if (GreaterThan(sz.U, panelSize.U))
					{
						// The current element is too wide so place it on its own line
						lineCount++;
						curSize.U = Math.Max(sz.U, curSize.U);
						curSize.V += sz.V;
						lineSize = new UVSize(this.Orientation);
					}

					firstInLineIndex = i;
				}
				else
				{
					lineSize.U += w;
					lineSize.V = Math.Max(sz.V, lineSize.V);
				}
			}

			curSize.U = Math.Max(lineSize.U, curSize.U);
			curSize.V += lineSize.V;

			// Added to Height after U and V are mapped back to width and height.
			double space = lineCount > 1 ? (lineCount - 1) * 3.0 : 0;
			return new Size(curSize.Width, curSize.Height + space);
		}

		/// <summary>
		/// Arranges a particular line in this panel.
		/// </summary>
		/// <param name="v">
		/// The position of the line along the panels lines axis.
		/// </param>
		/// <param name="lineV">
		/// The height of the line in this panel.
		/// </param>
		/// <param name="start">
		/// The index of the the first item in the line.
		/// </param>
		/// <param name="end">
		/// The index of the last item in the line.
		/// </param>
		/// <param name="useItemU">
		/// A value indicating whether to use the size of the item along a line or to use
		/// the width/height property.
		/// </param>
		/// <param name="itemU">
		/// A item length along a line.
		/// </param>
		private void ArrangeLine(
			double v,
			double lineV,
			int start,
			int end,
			bool useItemU,
			double itemU)
		{
			// Every child is stretched to the full line thickness lineV, and u advances by the
			// item length plus 5.
			double u = 0.0;
			bool isHorizontal = this.Orientation == Orientation.Horizontal;

			UIElementCollection children = this.InternalChildren;
			for (int i = start; i < end; i++)
			{
				UIElement child = children[i];
				if (child == null)
				{
					continue;
				}

				double x1 = isHorizontal ? u : v;
				double y1 = isHorizontal ? v : u;

				double childWidth = child.DesiredSize.Width;
				double childHeight = child.DesiredSize.Height;
				UVSize sz = new UVSize(this.Orientation, childWidth, childHeight);
				// When a fixed item length applies, it replaces the child's desired length along
				// the line.
				double childU = useItemU ? itemU : sz.U;
				
				childWidth = isHorizontal ? childU : lineV;
				childHeight = isHorizontal ? lineV : childU;

				child.Arrange(new Rect(x1, y1, childWidth, childHeight));
				u += childU + 5.0;
			}
		}

		/// <summary>
		/// Determines whether the specified value is NaN.
		/// </summary>
		/// <param name="value">
		/// The value that is to be evaluated.
		/// </param>
		/// <returns>
		/// True if the value is not a number; otherwise false.
		/// </returns>
		private static bool IsNaN(double value)
		{
			// NanUnion puts both fields at offset 0, so the double's bits can be read as the
			// ulong. The first mask keeps the sign and exponent, the second the 52 fraction bits.
			// NaN of either sign has every exponent bit set and a nonzero fraction. Infinity has a
			// zero fraction, so it returns false.
			NanUnion t = new NanUnion();
			t.DoubleValue = value;
			ulong exp = t.UintValue & 0xfff0000000000000;
			ulong sig = t.UintValue & 0x000fffffffffffff;
			return (exp == 0x7ff0000000000000 || exp == 0xfff0000000000000) && (sig != 0);
		}

		/// <summary>
		/// Determines whether the specified <paramref name="value1"/> is greater than the
		/// specified <paramref name="value2"/>.
		/// </summary>
		/// <param name="value1">
		/// The first value.
		/// </param>
		/// <param name="value2">
		/// The second value.
		/// </param>
		/// <returns>
		/// True if the <paramref name="value1"/> is greater than <paramref name="value2"/>;
		/// otherwise, false.
		/// </returns>
		private static bool GreaterThan(double value1, double value2)
		{
			// Values within the tolerance count as equal, so a value 1e-14 above 100 is not
			// greater than 100.
			return (value1 > value2) && !AreClose(value1, value2);
		}

		/// <summary>
		/// Determines whether the specified <paramref name="value1"/> is close to the
		/// specified value.
		/// </summary>
		/// <param name="value1">
		/// The first value.
		/// </param>
		/// <param name="value2">
		/// The second value.
		/// </param>
		/// <returns>
		/// True if the specified values are close to each other; otherwise, false.
		/// </returns>
		private static bool AreClose(double value1, double value2)
		{
			if (value1 == value2)
			{
				return true;
			}

			// Eps is the machine epsilon of double. For 100 and 100 the tolerance is (100 + 100 +
			// 10) * Eps, about 4.7e-14; the added 10 keeps it above zero when both values are near
			// zero.
			const double Eps = 2.2204460492503131E-16;
			double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * Eps;
			double delta = value1 - value2;
			return (-eps < delta) && (eps > delta);
		}

		#endregion Methods

		#region Classes

		/// <summary>
		/// Used to represent a value along a panels u/v axis.
		/// </summary>
		private struct UVSize
		{
			#region Fields

			/// <summary>
			/// The orientation that is being used for this instance.
			/// </summary>
			private Orientation _orientation;

			/// <summary>
			/// The value along the x-axis of the panel.
			/// </summary>
			internal double U;

			/// <summary>
			/// The value along the y-axis of the panel.
			/// </summary>
			internal double V;

			#endregion Field

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="UVSize"/> struct.
			/// </summary>
			/// <param name="orientation">
			/// The orientation to create this instance with.
			/// </param>
			/// <param name="width">
			/// The width of this instance.
			/// </param>
			/// <param name="height">
			/// The height of this instance.
			/// </param>
			internal UVSize(Orientation orientation, double width, double height)
			{
				// A struct constructor must assign every field before the property setters can use
				// this.
				this.U = this.V = 0;
				this._orientation = orientation;
				this.Width = width;
				this.Height = height;
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="UVSize"/> struct.
			/// </summary>
			/// <param name="orientation">
			/// The orientation to create this instance with.
			/// </param>
			internal UVSize(Orientation orientation)
			{
				this.U = this.V = 0;
				this._orientation = orientation;
			}

			#endregion Constructors

			#region Properties

			/// <summary>
			/// Gets or sets the width of this value.
			/// </summary>
			internal double Width
			{
				get
				{
					// U runs along a line and V across lines, so in vertical orientation Width is
					// read from V.
					return this._orientation == Orientation.Horizontal ? this.U : this.V;
				}

				set
				{
					if (this._orientation == Orientation.Horizontal)
					{
						this.U = value;
					}
					else
					{
						this.V = value;
					}
				}
			}

			/// <summary>
			/// Gets or sets the height of this value.
			/// </summary>
			internal double Height
			{
				get
				{
					return this._orientation == Orientation.Horizontal ? this.V : this.U;
				}

				set
				{
					if (this._orientation == Orientation.Horizontal)
					{
						this.V = value;
					}
					else
					{
						this.U = value;
					}
				}
			}

			#endregion Properties
		} // LORVIVIO.Editor.Controls.RsTagPanel.UVSize {Structure}

		/// <summary>
		/// Used to calculate whether an value is NaN.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		private struct NanUnion
		{
			#region Fields

			/// <summary>
			/// The actual double value that is being used.
			/// </summary>
			[FieldOffset(0)]
			internal double DoubleValue;

			/// <summary>
			/// The union value that is being used.
			/// </summary>
			[FieldOffset(0)]
			internal ulong UintValue;

			#endregion Fields
		} // LORVIVIO.Editor.Controls.RsTagPanel.NanUnion {Structure}
		#endregion Classes
	} // LORVIVIO.Editor.Controls.RsTagPanel {Class}
} // LORVIVIO.Editor.Controls {Namespace}
