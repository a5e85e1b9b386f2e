using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LORVIVIO.Editor.Controls.Dock
{
    /// <summary>
    /// Represents the resize grip within a <see cref="RsSplitter"/>.
    /// </summary>
    public class RsSplitterGrip : Thumb
    {
        #region Fields
        /// <summary>
        /// The backing dependency property for the <see cref="Orientation"/> property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(
            "Orientation",
            typeof(Orientation),
            typeof(RsSplitterGrip),
            new FrameworkPropertyMetadata(Orientation.Vertical));
 
        /// <summary>
        /// The backing dependency property for the <see cref="ResizeBehaviour"/> property.
        /// </summary>
        public static readonly DependencyProperty ResizeBehaviourProperty =
            DependencyProperty.Register(
            "ResizeBehaviour",
            typeof(GridResizeBehavior),
            typeof(RsSplitterGrip),
            new FrameworkPropertyMetadata(GridResizeBehavior.CurrentAndNext));
        #endregion Fields

        #region Constructor
        /// <summary>
        /// Initializes static members of the <see cref="RsSplitterGrip"/> class.
        /// </summary>
        static RsSplitterGrip()
        {
            // The look comes from a style keyed by this type in the theme dictionaries; without
            // one the grip has no template and draws nothing.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsSplitterGrip),
                new FrameworkPropertyMetadata(typeof(RsSplitterGrip)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsSplitterGrip"/> class.
        /// </summary>
        public RsSplitterGrip()
            : base()
        {
            // Every grip gets the same automation id, so UI automation cannot tell grips apart by
            // id alone.
            AutomationProperties.SetAutomationId(this, "RsSplitterGrip");
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Gets or sets the orientation of this resize grip.
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(RsSplitterGrip.OrientationProperty); }
            // This is a plain stored value with no change callback here. The default is Vertical.
            set { SetValue(RsSplitterGrip.OrientationProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating which columns in a Grid should be resized when
        /// a <see cref="RsSplitter"/> is moved.
        /// </summary>
        public GridResizeBehavior ResizeBehaviour
        {
            get { return (GridResizeBehavior)GetValue(RsSplitterGrip.ResizeBehaviourProperty); }
            // The default is CurrentAndNext. Nothing in this class reads the value; it is only
            // held for whatever handles the drag.
            set { SetValue(RsSplitterGrip.ResizeBehaviourProperty, value); }
        }
        #endregion Properties
    }
}
