using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Adorner which contains a Control based on the an Adorner template which gets shown when the
    /// manual validation has failed.
    /// </summary>
    public sealed class ManualValidationAdorner : Adorner
    {
        #region Fields

        /// <summary>
        /// The private field used for the templated child control.
        /// </summary>
        private Control _child;

        /// <summary>
        /// The private field used for the <see cref="ErrorMessage"/> property.
        /// </summary>
        private string _errorMessage;

        /// <summary>
        /// The private field used for the <see cref="AdornedPlaceholder"/> property.
        /// </summary>
        private ManualValidatonAdornedPlaceholder _adornedPlaceholder;

        #endregion Fields

        #region Constuctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualValidationAdorner"/> class.
        /// </summary>
        /// <param name="element">
        /// Element that is being adorned.
        /// </param>
        /// <param name="template">
        /// Control template that the adorner template represents.
        /// </param>
        public ManualValidationAdorner(UIElement element, ControlTemplate template)
            : base(element)
        {
            // The template is hosted in a plain Control, so this adorner has at most one visual
            // child, and that child is what the template builds.
            _child = new Control();
            // Keeps keyboard tab navigation from stopping on the error overlay.
            _child.IsTabStop = false;
            _child.Template = template;
            // This call must stay in step with VisualChildrenCount and GetVisualChild, which
            // report _child as the only child. Otherwise the template is not rendered or
            // hit-tested.
            this.AddVisualChild(_child);
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets text that is shown inside the adorner that represents the error message.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        /// <summary>
        /// Gets or sets the place holder used to allow extra element information to be shown.
        /// </summary>
        public ManualValidatonAdornedPlaceholder AdornedPlaceholder
        {
            get { return _adornedPlaceholder; }
            set { _adornedPlaceholder = value; }
        }

        /// <summary>
        /// Gets the number of child visual objects for this visual object.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                // The count is 1 only while _child is set, and it drops to 0 after ClearChild,
                // matching GetVisualChild.
                if (_child != null)
                {
                    return 1;
                }

                return 0;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Clears the current visual child.
        /// </summary>
        public void ClearChild()
        {
            // The child leaves the visual tree before the field is cleared, so the child count and
            // lookup agree afterwards.
            this.RemoveVisualChild(_child);
            _child = null;
        }

        /// <summary>
        /// Gets the desired transform of the current adorner.
        /// </summary>
        /// <param name="transform">
        /// The transform that converts between the parent and the adorned element.
        /// </param>
        /// <returns>
        /// The desired transform.
        /// </returns>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // Without a placeholder, the adorner's origin sits on the adorned element's origin.
            if (this.AdornedPlaceholder == null)
            {
                return transform;
            }

            GeneralTransformGroup group = new GeneralTransformGroup();
            group.Children.Add(transform);

            // Appending the mapping into the placeholder shifts the adorner so the placeholder,
            // not the adorner's corner, lands on the element. For example, a placeholder at (4, 2)
            // inside the template adds an offset of (-4, -2).
            GeneralTransform descendant = this.TransformToDescendant(this.AdornedPlaceholder);
            // When no mapping to the placeholder is available, only the parent transform is used.
            if (descendant != null)
            {
                group.Children.Add(descendant);
            }

            return group;
        }

        /// <summary>
        /// Overrides the <see cref="FrameworkElement.ArrangeOverride(Size)"/> method.
        /// </summary>
        protected override Size ArrangeOverride(Size size)
        {
            Size finalSize = base.ArrangeOverride(size);

            if (_child != null)
            {
                // The templated control always fills the adorner from its origin.
                _child.Arrange(new Rect(new Point(), finalSize));
            }

            return finalSize;
        }

        /// <summary>
        /// Overrides <see cref="Visual.GetVisualChild"/>, and returns a child at the specified
        /// index from a collection of child elements.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the requested child element in the collection.
        /// </param>
        /// <returns>
        /// The requested child element.
        /// </returns>
        protected override Visual GetVisualChild(int index)
        {
            if (_child == null || index != 0)
            {
                return null;
            }

            return _child;
        }

        /// <summary>
        /// Overrides the <see cref="FrameworkElement.MeasureOverride(Size)"/> method, and returns
        /// the desired size of the templated child control.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);

            // The placeholder sizes itself from the adorned element's RenderSize. So it is
            // re-measured once the element has a valid measure, which keeps it in step with the
            // field.
            if (this.AdornedElement != null &&
                this.AdornedElement.IsMeasureValid &&
                this.AdornedPlaceholder != null)
            {
                this.AdornedPlaceholder.InvalidateMeasure();
            }

            // An infinite constraint lets the template take its natural size. The adorner reports
            // that size, not the element's.
            _child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            return _child.DesiredSize;
        }

        #endregion Public Methods
    } // LORVIVIO.Editor.Controls.Helpers.ManualValidationAdorner {Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
