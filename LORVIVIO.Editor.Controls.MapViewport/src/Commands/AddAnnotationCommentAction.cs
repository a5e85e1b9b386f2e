/*
 * Adds the text in an annotation control's comment box as a new comment on the annotation, clears
 * the box, and scrolls the comments list to its end.
 */
using System.Windows.Controls;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls.MapViewport.Annotations;

namespace LORVIVIO.Editor.Controls.MapViewport.Commands
{
    public class AddAnnotationCommentAction : ButtonAction<AnnotationControl, Annotation>
    {
        public AddAnnotationCommentAction(ParameterResolverDelegate<AnnotationControl> resolver)
            : base(resolver)
        {
        }

        #region Methods
        /// <summary>
        /// In AnnotationControl the resolver is ResolveControl, so annotationControl is the control
        /// that bound this action.
        /// </summary>
        public override void Execute(AnnotationControl annotationControl, Annotation annotation)
        {
            TextBox textBox = annotationControl.AddCommentTextBox;
            annotation.AddComment(textBox.Text);
            textBox.Text = "";
            annotationControl.CommentsScrollViewer.ScrollToBottom();
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.Commands.AddAnnotationCommentAction {Class}
} // LORVIVIO.Editor.Controls.MapViewport.Commands {Namespace}
