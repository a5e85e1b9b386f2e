using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a visual object that uses the specified style to decorate another visual object.
    /// </summary>
    public class StyleBasedAdorner : Adorner
    {
        #region Fields
        /// <summary>
        /// The private reference to the styled control that is displayed as the adorner's only
        /// visual child.
        /// </summary>
        private readonly Control _adorderChild;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="StyleBasedAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">
        /// The element to be adorned.
        /// </param>
        /// <param name="style">
        /// The style to base this instance off of.
        /// </param>
        public StyleBasedAdorner(UIElement adornedElement, Style style)
            : base(adornedElement)
        {
            // The child is a plain Control, so everything visible comes from the style's template;
            // a null style leaves nothing visible.
            _adorderChild = new Control()
            {
                Style = style
            };

            // Clipping keeps the styled content within the adorner's bounds, which follow the
            // adorned element.
            this.IsClipEnabled = true;
            // The adorner is purely decorative: with hit testing off, mouse input reaches the
            // adorned element, and with it disabled, the content cannot take input.
            this.IsHitTestVisible = false;
            this.IsEnabled = false;
            // Registering the child as a visual child is what makes it render and take part in
            // layout alongside the overrides below.
            this.AddVisualChild(_adorderChild);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the total count of visual children the adorner has.
        /// </summary>
        protected override int VisualChildrenCount
        {
            // Always exactly one child, and it must agree with GetVisualChild.
            get { return 1; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for
        /// a <see cref="FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="arrangeBounds">
        /// The final area within the parent that this object should use to arrange itself and its
        /// children.
        /// </param>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its calculations
        /// of child object allocated sizes.
        /// </returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size size = base.ArrangeOverride(arrangeBounds);
            // The child fills the whole arranged area, starting at the adorner's origin.
            _adorderChild.Arrange(new Rect(new Point(), size));
            return size;
        }

        /// <summary>
        /// Overrides <see cref="Visual.GetVisualChild(int)"/>, and returns a child at the sepcified
        /// index from a collection of child elements.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the requested child element in the collection.
        /// </param>
        /// <returns>
        /// The requested child element, or null if the provided index is not zero.
        /// </returns>
        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                return null;
            }

            return _adorderChild;
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child
        /// elements and determines a size for the <see cref="FrameworkElement"/>-derived class.
        /// </summary>
        /// <param name="availableSize">
        /// The size of the parent element constraint.
        /// </param>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its calculations
        /// of child element sizes.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // The offered size is ignored; the adorner is measured to the adorned element's
            // current rendered size, so it always covers the element exactly.
            Size pSize = this.AdornedElement.RenderSize;
            availableSize = pSize;
            _adorderChild.Measure(availableSize);
            return pSize;
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.StyleBasedAdorner {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
