using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.Controls.MapViewport.Annotations;

namespace LORVIVIO.Editor.Controls.MapViewport.Commands
{
    /// <summary>
    /// Removes an annotation from the viewport's collection; CanExecute always allows it.
    /// </summary>
    public class DeleteAnnotationAction : ButtonAction<MapViewport, Annotation>
    {
        public DeleteAnnotationAction(ParameterResolverDelegate<MapViewport> resolver)
            : base(resolver)
        {
        }

        #region Methods
        /// <summary>
        /// Handles the execution validation.
        /// </summary>
        public override bool CanExecute(MapViewport viewport, Annotation annotation)
        {
            return true;
        }

        /// <summary>
        /// Handles the execution of the command and determines what happens when it does.
        /// </summary>
        public override void Execute(MapViewport viewport, Annotation annotation)
        {
            // The viewport comes from the resolver; the annotation to remove is the second
            // argument.
            viewport.Annotations.Remove(annotation);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.Commands.DeleteAnnotationAction {Class}
} // LORVIVIO.Editor.Controls.MapViewport.Commands {Namespace}
