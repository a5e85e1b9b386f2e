using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.Controls.MapViewport.Annotations;

namespace LORVIVIO.Editor.Controls.MapViewport.Commands
{
    /// <summary>
    /// Removes a comment from the annotation returned by the resolver; AnnotationControl resolves
    /// it from its DataContext.
    /// </summary>
    public class DeleteAnnotationCommentAction : ButtonAction<Annotation, AnnotationComment>
    {
        public DeleteAnnotationCommentAction(ParameterResolverDelegate<Annotation> resolver)
            : base(resolver)
        {
        }

        #region Methods
        /// <summary>
        /// Handles the execution of the command and determines what happens when it does.
        /// </summary>
        public override void Execute(Annotation annotation, AnnotationComment comment)
        {
            annotation.RemoveComment(comment);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.Commands.DeleteAnnotationCommentAction {Class}
} // LORVIVIO.Editor.Controls.MapViewport.Commands {Namespace}
