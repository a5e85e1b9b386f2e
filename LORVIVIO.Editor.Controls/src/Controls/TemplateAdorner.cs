using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// An adorner that shows a control template over the adorned element. A
    /// <see cref="TemplateAdornedPlaceholder"/> inside the template marks where the adorned
    /// element sits.
    /// </summary>
    public sealed class TemplateAdorner : Adorner
    {
        #region Fields
        /// <summary>
        /// The control that hosts the template; null after <see cref="ClearChild"/>.
        /// </summary>
        private Control _child;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="TemplateAdorner"/> class.
        /// </summary>
        /// <param name="element">
        /// The element to adorn.
        /// </param>
        /// <param name="template">
        /// The template to show over the element.
        /// </param>
        public TemplateAdorner(UIElement element, ControlTemplate template)
            : base(element)
        {
            this._child = new Control();
            this._child.IsTabStop = false;
            this._child.Template = template;
            this.AddVisualChild(this._child);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the placeholder inside the template that stands for the adorned
        /// element.
        /// </summary>
        public TemplateAdornedPlaceholder AdornedPlaceholder { get; set; }

        /// <summary>
        /// Gets the number of visual children: one while the template is hosted.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return this._child != null ? 1 : 0; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Removes the hosted template from the visual tree.
        /// </summary>
        public void ClearChild()
        {
            this.RemoveVisualChild(this._child);
            this._child = null;
        }

        /// <summary>
        /// Shifts the adorner so that the placeholder, not the adorner's corner, lands on the
        /// adorned element.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            if (this.AdornedPlaceholder == null)
            {
                return transform;
            }

            GeneralTransformGroup group = new GeneralTransformGroup();
            group.Children.Add(transform);
            GeneralTransform descendant = this.TransformToDescendant(this.AdornedPlaceholder);
            if (descendant != null)
            {
                group.Children.Add(descendant);
            }

            return group;
        }

        /// <summary>
        /// Arranges the hosted template to fill the adorner.
        /// </summary>
        protected override Size ArrangeOverride(Size size)
        {
            Size finalSize = base.ArrangeOverride(size);
            if (this._child != null)
            {
                this._child.Arrange(new Rect(new Point(), finalSize));
            }

            return finalSize;
        }

        /// <summary>
        /// Gets the hosted template control.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (this._child == null || index != 0)
            {
                return null;
            }

            return this._child;
        }

        /// <summary>
        /// Measures the hosted template at its natural size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            if (this.AdornedElement != null &&
                this.AdornedElement.IsMeasureValid &&
                this.AdornedPlaceholder != null)
            {
                this.AdornedPlaceholder.InvalidateMeasure();
            }

            if (this._child == null)
            {
                return new Size();
            }

            this._child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            return this._child.DesiredSize;
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.TemplateAdorner {Class}
} // LORVIVIO.Editor.Controls {Namespace}
