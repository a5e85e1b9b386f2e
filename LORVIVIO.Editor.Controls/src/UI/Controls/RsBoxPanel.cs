using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.UI.Controls
{
	/// <summary>
	/// Provides a panel that stacks its children with nothing offsetting.
	/// </summary>
	public class RsBoxPanel : Panel
    {
		/// <summary>
		/// Initialises a new instance of the <see cref="RsBoxPanel"/> class.
		/// </summary>
		public RsBoxPanel()
		{
		}

		/// <summary>
		/// Arranges the content of this panel. This method is called by the base class:
		/// <see cref="Panel"/>.
		/// </summary>
		/// <param name="finalSize">
		/// The size that this element should use to arrange its child elements.
		/// </param>
		/// <returns>
		/// The actual size that was used by the panel.
		/// </returns>
		protected override Size ArrangeOverride(Size finalSize)
        {
            // Every child gets the whole panel rectangle, so children overlap, and later children
            // are drawn on top of earlier ones.
            Rect rect = new Rect(finalSize);
            UIElementCollection internalChildren = this.InternalChildren;
            for (int index = 0, count = internalChildren.Count; index < count; index++)
            {
                UIElement child = internalChildren[index];
                // Null entries in the children collection are skipped.
                if (child != null)
                {
                    child.Arrange(rect);
                }
            }

            return finalSize;
        }

		/// <summary>
		/// Measures the layout size needed for child elements when ordering them within a
		/// <see cref="Panel"/>. This method is called by the base class:
		/// <see cref="Panel"/>.
		/// </summary>
		/// <param name="availableSize">
		/// An upper limit size that should not be exceeded.
		/// </param>
		/// <returns>
		/// A <see cref="Size"/> that represents the size needed for child elements when ordering
		/// them within this panel.
		/// </returns>
		protected override Size MeasureOverride(Size availableSize)
        {
            Size desiredSize = new Size();
            UIElementCollection internalChildren = this.InternalChildren;
            for (int index = 0, count = internalChildren.Count; index < count; index++)
            {
                UIElement child = internalChildren[index];
                if (child != null)
                {
                    // Each child is measured with the full available size, and the panel asks for
                    // the largest width and the largest height. For example, children of 10x40 and
                    // 30x20 give a desired size of 30x40.
                    child.Measure(availableSize);
                    Size size = child.DesiredSize;
                    desiredSize.Width = System.Math.Max(desiredSize.Width, size.Width);
                    desiredSize.Height = System.Math.Max(desiredSize.Height, size.Height);
                }
            }

            return desiredSize;
        }
    }
}
