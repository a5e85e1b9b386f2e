using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a class that inherits from the adorner class and implements the visual child
    /// methods so that it can be used to add an arbitrary control into the visual tree.
    /// </summary>
    public class ControlBasedAdorner : Adorner
    {
        #region Fields
        /// <summary>
        /// The control that represents the child visual held by this object.
        /// </summary>
        private Control _child;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ControlBasedAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">
        /// The element to bind the adorner to.
        /// </param>
        public ControlBasedAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the control to use as the visual child.
        /// </summary>
        public Control Child
        {
            get
            {
                return _child;
            }

            set
            {
                // The old child is detached before the field is replaced, because WPF allows a
                // visual to have only one parent. Setting null only removes the current child.
                if (_child != null)
                {
                    this.RemoveVisualChild(_child);
                }

                _child = value;

                if (_child != null)
                {
                    this.AddVisualChild(_child);
                }
            }
        }

        /// <summary>
        /// Gets the number of visual child elements within this element.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                // Reports at most one child. This count must agree with GetVisualChild, or visual
                // tree walks will fail.
                if (_child != null)
                {
                    return 1;
                }

                return 0;
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for
        /// a <see cref="T:System.Windows.FrameworkElement" /> derived class.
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
            if (_child == null)
            {
                return new Size();
            }

            // The child is stretched over the whole final size from the origin. The size returned
            // is the child's actual render size, not finalSize.
            _child.Arrange(new Rect(new Point(0, 0), finalSize));
            return _child.RenderSize;
        }

        /// <summary>
        /// When overridden in a derived class, returns a child at the specified index from a
        /// collection of child elements.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the requested child element in the collection.
        /// </param>
        /// <returns>
        /// The requested child element. This should not return null; if the provided index is out
        /// of range, an exception is thrown.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Thrown when the index is out of range.
        /// </exception>
        protected override Visual GetVisualChild(int index)
        {
            // Index 0 is the only valid index, and only while a child is set.
            if (_child == null || index != 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            return _child;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.ControlBasedAdorner {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
