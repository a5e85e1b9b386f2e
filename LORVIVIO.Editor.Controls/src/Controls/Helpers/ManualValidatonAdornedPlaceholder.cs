using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Represents the adorned element which the associated <see cref="ManualValidationAdorner"/>
    /// adorned.
    /// </summary>
    public class ManualValidatonAdornedPlaceholder : FrameworkElement, IAddChild
    {
        #region Fields

        /// <summary>
        /// The child element this adorned placeholder object contains.
        /// </summary>
        private UIElement _child;

        /// <summary>
        /// The manual validation adorner that is templating this placeholder.
        /// </summary>
        private ManualValidationAdorner _templatedAdorner;

        #endregion Fields

        #region IAddChild Interface Methods

        /// <summary>
        /// Overrides the <see cref="IAddChild.AddChild(object)"/>, and sets the specified child
        /// if it is a UIElement and no child has been set yet.
        /// </summary>
        void IAddChild.AddChild(object value)
        {
            // XAML content lands here. Only the first UIElement is kept, and null, non-UIElement
            // values and later children are ignored silently.
            if (value == null)
                return;

            if (!(value is UIElement))
                return;

            if (Child != null)
                return;

            this.Child = (UIElement)value;
        }

        /// <summary>
        /// Overrides the <see cref="IAddChild.AddText(string)"/>, and does nothing.
        /// </summary>
        void IAddChild.AddText(string text)
        {
        }

        #endregion IAddChild Interface Methods

        #region Properties

        /// <summary>
        /// Gets the element that is being decorated by the adorner who templates this placeholder
        /// object.
        /// </summary>
        public UIElement AdornedElement
        {
            get
            {
                // This stays null until the placeholder sits inside the template of a
                // ManualValidationAdorner.
                if (this.TemplatedAdorner != null)
                {
                    return this.TemplatedAdorner.AdornedElement;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the single child element of this placeholder object.
        /// </summary>
        public virtual UIElement Child
        {
            get
            {
                return _child;
            }

            set
            {
                // Assigning the current child again does nothing. A replaced child is removed from
                // the visual and logical trees before the new one is added.
                UIElement old = _child;
                if (old != value)
                {
                    RemoveVisualChild(old);
                    RemoveLogicalChild(old);
                    _child = value;
                    AddVisualChild(_child);
                    AddLogicalChild(value);

                    // The new child has to be measured against the adorned element's size.
                    InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Gets the templated adorner that is templated by this manual validation adorned place
        /// holder object.
        /// </summary>
        public ManualValidationAdorner TemplatedAdorner
        {
            get
            {
                // Only a found adorner is cached. A null result is looked up again on the next
                // access, until the template is attached.
                if (_templatedAdorner != null)
                    return _templatedAdorner;

                FrameworkElement parentTemplate = TemplatedParent as FrameworkElement;
                if (parentTemplate != null)
                {
                    // The templated parent is the adorner's Control, and its visual parent is the
                    // adorner itself.
                    DependencyObject parentAdorner = VisualTreeHelper.GetParent(parentTemplate);
                    _templatedAdorner = parentAdorner as ManualValidationAdorner;

                    // The first placeholder to resolve registers itself. A second placeholder in
                    // the same template does not replace it, so only one drives the adorner's
                    // transform.
                    if (_templatedAdorner != null && _templatedAdorner.AdornedPlaceholder == null)
                    {
                        _templatedAdorner.AdornedPlaceholder = this;
                    }
                }

                return _templatedAdorner;
            }
        }

        /// <summary>
        /// Gets an enumerator of the children of this adorned placeholder object in the logical
        /// tree.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                yield return _child;
            }
        }

        /// <summary>
        /// Gets the number of visual objects.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                if (_child != null)
                {
                    return 1;
                }
                return 0;
            }
        }

        #endregion Properties

        #region Protected Methods

        /// <summary>
        /// Overrides the <see cref="FrameworkElement.ArrangeOverride(Size)"/> method, positions
        /// child elements as determined by a layout logic.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            UIElement child = this.Child;
            if (child != null)
            {
                // The child fills the bounds, which come from the element's size reported in
                // measure.
                child.Arrange(new Rect(arrangeBounds));
            }

            return arrangeBounds;
        }

        /// <summary>
        /// Overrides <see cref="Visual.GetVisualChild"/>, and returns a child at the specified
        /// index from a collection of child elements.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the requested child element in the collection.
        /// </param>
        /// <returns>
        /// The requested child element, or null if there is no child or the index is not zero.
        /// </returns>
        protected override Visual GetVisualChild(int index)
        {
            if (_child == null || index != 0)
                return null;

            return _child;
        }

        /// <summary>
        /// Overrides the <see cref="FrameworkElement.MeasureOverride(Size)"/> method, and
        /// returns the render size of the adorned element, measuring the child against it.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            // Outside a template, or before the adorner is reachable, the placeholder takes no
            // space.
            if (TemplatedParent == null)
            {
                return new Size(0.0, 0.0);
            }

            if (AdornedElement == null)
            {
                return new Size(0.0, 0.0);
            }

            // The constraint is ignored, and the placeholder always matches the field. For
            // example, a 120×24 text box gives a 120×24 placeholder, so surrounding template parts
            // line up with it.
            Size elementSize = AdornedElement.RenderSize;

            UIElement child = Child;
            child?.Measure(elementSize);

            return elementSize;
        }

        /// <summary>
        /// Overrides the <see cref="FrameworkElement.OnInitialized(EventArgs)"/> method, and only
        /// initialises the element when it has a templated parent.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            // The base method raises the Initialized event. Skipping it means Initialized handlers
            // never run for a placeholder without a templated parent.
            if (TemplatedParent == null)
                return;

            base.OnInitialized(e);
        }

        #endregion Protected Methods
    } // LORVIVIO.Editor.Controls.Helpers.ManualValidatonAdornedPlaceholder {Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
