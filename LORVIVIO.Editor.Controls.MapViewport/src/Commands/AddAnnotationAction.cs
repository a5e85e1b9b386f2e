/*
 * Adds a new annotation to the map viewport's annotation collection. It uses the position carried
 * in the arguments or, when none was set, the X and Y the user enters in a modal coordinates
 * dialog.
 */
using System.Windows;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.Controls.MapViewport.Annotations;

namespace LORVIVIO.Editor.Controls.MapViewport.Commands
{
    public class AddAnnotationAction : ButtonAction<AddAnnotationCommandArgs>
    {
        public AddAnnotationAction(ParameterResolverDelegate<AddAnnotationCommandArgs> resolver)
            : base(resolver)
        {
        }

        #region Methods
        /// <summary>
        /// Handles the execution of the command and determines what happens when it does.
        /// </summary>
        /// <param name="args">
        /// The arguments to use for executing the command implementation.
        /// </param>
        public override void Execute(AddAnnotationCommandArgs args)
        {
            Point position = args.Position;
            // PositionSet is false only when the one-argument AddAnnotationCommandArgs constructor
            // was used. The dialog's view model then starts at 0,0.
            if (!args.PositionSet)
            {
                AnnotationCoordinatesViewModel viewModel =
                    new AnnotationCoordinatesViewModel();
                AnnotationCoordinatesWindow window =
                    new AnnotationCoordinatesWindow();
                window.DataContext = viewModel;
                Window parent = args.MapViewport.GetVisualOrLogicalAncestor<Window>();
                // The dialog's owner is the window that contains the viewport, so it shows as
                // modal over that window.
                window.Owner = parent;
                bool? result = window.ShowDialog();
                // A cancelled dialog (false) or one closed without a result (null) adds nothing.
                if (!result.GetValueOrDefault(false) || !result.HasValue)
                {
                    return;
                }

                position = new Point(viewModel.X, viewModel.Y);
            }

            AnnotationCollection annotations = args.MapViewport.Annotations;
            // The new annotation shares the collection's undo engine provider, so its later edits
            // register with the same undo history.
            annotations.Add(
                new Annotation(position, annotations.UndoEngineProvider));
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.Commands.AddAnnotationAction {Class}
} // LORVIVIO.Editor.Controls.MapViewport.Commands {Namespace}
