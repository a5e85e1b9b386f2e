using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.MapViewport.Annotations
{
    /// <summary>
    /// Represents a custom user control that allows the user to edit a
    /// specified annotation comment.
    /// </summary>
    public partial class AnnotationCommentControl : RsUserControl
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="AnnotationCommentControl"/> class.
        /// </summary>
        public AnnotationCommentControl()
        {
            // Loads the XAML for this control; the markup declares no child elements, so the
            // control starts empty.
            this.InitializeComponent();
        }
    }
} // LORVIVIO.Editor.Controls.MapViewport.Annotations
