using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.Controls.MapViewport.Commands;

namespace LORVIVIO.Editor.Controls.MapViewport.Annotations
{
    /// <summary>
    /// Represents a custom user control that displays an annotation together with
    /// its comments.
    /// </summary>
    public partial class AnnotationControl : RsUserControl
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="AnnotationControl"/> class.
        /// </summary>
        public AnnotationControl()
        {
            InitializeComponent();

            // Deleting a comment acts on the Annotation held in this control's DataContext.
            DeleteAnnotationCommentAction deleteCommentAction =
                new DeleteAnnotationCommentAction(this.ResolveAnnotation);
            deleteCommentAction.AddBinding(MapViewportCommands.DeleteAnnotationComment, this);
            
            // Adding a comment needs the control itself, not only the annotation, because the
            // action reads and clears AddCommentTextBox and scrolls CommentsScrollViewer.
            AddAnnotationCommentAction addCommentAction =
                new AddAnnotationCommentAction(this.ResolveControl);
            addCommentAction.AddBinding(MapViewportCommands.AddAnnotationComment, this);
        }

        #region Command Resolvers
        /// <summary>
        /// Resolves the annotation this control is bound to.
        /// </summary>
        public Annotation ResolveAnnotation(CommandData data)
        {
            // Null when the DataContext is not an Annotation.
            return this.DataContext as Annotation;
        }

        /// <summary>
        /// Resolves this control.
        /// </summary>
        public AnnotationControl ResolveControl(CommandData data)
        {
            return this;
        }
        #endregion // Command Resolvers
        
        #region Event Handlers
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes the popup that hosts this control; the control is expected to sit inside a
            // Popup in the logical tree.
            Popup popup = this.GetLogicalAncestor<Popup>(false);
            popup.IsOpen = false;
        }

        private void RsUserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shows the end of the comment list when the control first loads.
            this.CommentsScrollViewer.ScrollToBottom();
        }
        #endregion // Event Handlers
    } // LORVIVIO.Editor.Controls.MapViewport.Annotations.AnnotationControl
} // LORVIVIO.Editor.Controls.MapViewport.Annotations
