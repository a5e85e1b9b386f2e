using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Stands in a template for the adorned element. It sizes itself to that element and hosts at
    /// most one child, and it finds its TemplateAdorner lazily from the visual tree.
    /// </summary>
    public class TemplateAdornedPlaceholder : FrameworkElement, IAddChild
    {
        #region Fields
        /// <summary>
        /// The single visual and logical child, or null when empty.
        /// </summary>
        private UIElement _child;

        private TemplateAdorner _templatedAdorner;
        #endregion
        #region Constructors
        public TemplateAdornedPlaceholder()
            : base()
        {
        }
        #endregion // Constructors

        #region Properties
        public UIElement AdornedElement
        {
            get
            {
                // Null until the placeholder sits inside a TemplateAdorner's template (see
                // TemplatedAdorner).
                if (this.TemplatedAdorner != null)
                {
                    return this.TemplatedAdorner.AdornedElement;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the child element of this adorner.
        /// </summary>
        public virtual UIElement Child
        {
            get { return (_child); }
            set
            {
                UIElement oldChild = _child;
                // Assigning the same child again is ignored, so the child is not removed and
                // re-added.
                if (oldChild != value)
                {
                    // The old child leaves both trees before the new one joins, so a child never
                    // has two parents here.
                    this.RemoveVisualChild(oldChild);
                    this.RemoveLogicalChild(oldChild);

                    _child = value;

                    this.AddVisualChild(_child);
                    this.AddLogicalChild(value);
                    // The new child has to be measured, and MeasureOverride sizes it against the
                    // adorned element.
                    this.InvalidateMeasure();
                }
            }
        }
        public TemplateAdorner TemplatedAdorner
        {
            get
            {
                if (_templatedAdorner != null)
                {
                    return _templatedAdorner;
                }
                // Expects the templated parent to be a direct visual child of a TemplateAdorner;
                // any other nesting yields null. A null result is not cached, so the lookup runs
                // again on the next read.
                FrameworkElement parentElement = this.TemplatedParent as FrameworkElement;
                if (parentElement != null)
                {
                    DependencyObject adornerCandidate = System.Windows.Media.VisualTreeHelper.GetParent(parentElement);
                    _templatedAdorner = adornerCandidate as TemplateAdorner;
                    // The link is set only if the adorner has no placeholder yet, so the first
                    // placeholder found keeps it.
                    if (_templatedAdorner != null && _templatedAdorner.AdornedPlaceholder == null)
                    {
                        _templatedAdorner.AdornedPlaceholder = this;
                    }
                }
                return _templatedAdorner;
            }
        }

        /// <summary>
        /// Gets an enumerator over the single logical child of this element.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                yield return _child;
            }
        }

        protected override int VisualChildrenCount
        {
            get
            {
                if (_child != null)
                    return 1;

                return 0;
            }
        }
        #endregion // Properties

        #region IAddChild Implementation
        /// <summary>
        /// Only the first non-null UIElement is taken. Other values and later children are dropped
        /// without an exception.
        /// </summary>
        void IAddChild.AddChild(Object value)
        {
            if (value == null)
            {
                return;
            }

            if ((value is UIElement) == false)
            {
                return;
            }

            if (this.Child != null)
            {
                return;
            }

            this.Child = (UIElement)value;
        }

        /// <summary>
        /// Text is ignored by this element.
        /// </summary>
        /// <param name="text">
        /// A System.String that is the text to add. 
        /// </param>
        void IAddChild.AddText(string text)
        {
        }
        #endregion // IAddChild Implementation

        #region Layout
        /// <summary>
        /// Arranges the child element to fill the given bounds.
        /// </summary>
        /// <param name="arrangeBounds">The final area within which this element should arrange its child.</param>
        /// <returns>
        /// The actual size used.
        /// </returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            UIElement child = this.Child;
            if (child != null)
            {
                // The child is stretched over the full arranged size, starting at 0,0.
                child.Arrange(new Rect(arrangeBounds));
            }
            return arrangeBounds;
        }

        /// <summary>
        /// Returns a System.Windows.Media.Visual child at the specified index from a collection of child elements.
        /// </summary>
        /// <param name="index">The zero-based index of the requested child element in the collection.</param>
        /// <returns>
        /// The requested child element, or null if there is no child or the index is not zero.
        /// </returns>
        protected override Visual GetVisualChild(int index)
        {
            if (_child == null || index != 0)
            {
                return (null);
            }

            return (_child);
        }

        /// <summary>
        /// Measures the child element against the render size of the adorned element.
        /// </summary>
        /// <param name="constraint">An upper limit System.Windows.Size that should not be exceeded.</param>
        /// <returns>
        /// The render size of the adorned element, or an empty size if there is none.
        /// </returns>
        protected override Size MeasureOverride(Size constraint)
        {
            Size desiredSize = new Size(0, 0);
            // Outside a template, or before an adorner is found, the desired size is 0 by 0 and
            // the child is not measured.
            if (this.TemplatedParent == null)
            {
                return (desiredSize);
            }

            if (this.AdornedElement == null)
            {
                return (desiredSize);
            }

            // The size comes from the adorned element's last render, not from constraint. A 200 by
            // 30 text box yields 200 by 30 whatever constraint is passed.
            Size measureSize = this.AdornedElement.RenderSize;

            UIElement child = this.Child;
            if (child != null)
            {
                child.Measure(measureSize);
            }

            return (measureSize);
        }
        #endregion // Layout
        #region Event Raising Methods
        /// <summary>
        /// Raises the System.Windows.FrameworkElement.Initialized event. This method
        /// is invoked whenever System.Windows.FrameworkElement.IsInitialized is set
        /// to true.
        /// </summary>
        /// <param name="e">Arguments of the event being raised.</param>
        protected override void OnInitialized(EventArgs e)
        {
            // Added this here so that if the template isn't put into some sort of adorner
            // then this fe doesn't appear broken.
            if (this.TemplatedParent == null)
            {
                // Returning early skips base.OnInitialized, so Initialized handlers never run on a
                // placeholder without a templated parent.
                return;
            }

            base.OnInitialized(e);
        }
        #endregion
    } // LORVIVIO.Editor.Controls.TemplateAdornedPlaceholder {Class}
} // LORVIVIO.Editor.Controls {Namespace}
