using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Provides the base behaviour for any drop targets that can be activated.
    /// </summary>
    internal abstract class DropTargetViewOperator : ViewOperator, IDropTarget
    {
        /// <summary>
        /// Gets the screen bounds of the geometric area that the group occupies.
        /// </summary>
        public abstract Rect ScreenBounds { get; }

        /// <summary>
        /// Gets a value indicating the type of drop target this instance represents.
        /// </summary>
        public abstract DropTargetType Type { get; }

        /// <summary>
        /// Gets the group that has been dropped.
        /// </summary>
        protected abstract RsViewGroupControl DroppedGroup { get; }

        /// <summary>
        /// Gets the manager that the dropped group has been added to.
        /// </summary>
        protected abstract RsDockingManager Manager { get; }

        /// <summary>
        /// Calculates the preview rectangle that best represents the geometric preview for the
        /// specified target and this instance.
        /// </summary>
        /// <param name="group">
        /// The view group that describes where the drop target is sitting.
        /// </param>
        /// <returns>The preview rectangle.</returns>
        public abstract DropPreview CalculatePreviewGeometry(RsViewGroupControl group);

        /// <summary>
        /// Determines whether the specified <paramref name="group"/> can be dropped onto this
        /// target.
        /// </summary>
        /// <param name="group">The group to test.</param>
        /// <returns>true if the <paramref name="group"/> can be dropped; otherwise, false.</returns>
        public virtual bool CanDropGroup(RsViewGroupControl group)
        {
            return true;
        }

        /// <summary>
        /// Performs the drop action onto the specified <paramref name="group"/>.
        /// </summary>
        /// <param name="group">The group to add the dropped group to.</param>
        public void DoDrop(RsViewGroupControl group)
        {
            // The drop and the activation of its result happen inside one scoped operation, so the
            // layout change and the focus change are handled as one step.
            using (this.Manager.StartScopedViewOperation(this))
            {
                RsViewGroupControl result = this.DoDropOverride(group);
                // A null result means the override produced no group to focus, so activation is
                // skipped.
                if (result != null)
                {
                    Activator.Activate(this.Manager, result);
                }
            }
        }

        /// <summary>
        /// Performs the operators associated action.
        /// </summary>
        public override void Execute()
        {
        }

        /// <summary>
        /// Performs the drop action onto the specified <paramref name="group"/>.
        /// </summary>
        /// <param name="group">The group to add the dropped group to.</param>
        /// <returns>
        /// The <see cref="RsViewGroupControl"/> instance that should be activated.
        /// </returns>
        protected abstract RsViewGroupControl DoDropOverride(RsViewGroupControl group);
    }
}
