using System;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents a wrapper around a View.
    /// </summary>
    internal interface IDockingViewControl : IDockingControl
    {
        /// <summary>
        /// Gets a value indicating whether this document can be closed.
        /// </summary>
        bool CanClose { get; }

        /// <summary>
        /// Gets a value indicating whether this document can be hidden.
        /// </summary>
        bool CanHide { get; }

        /// <summary>
        /// Gets a value indicating whether this document is currently active.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Gets a value indicating the unique identifier for this view.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the docking manager that manages the docking for this control.
        /// </summary>
        RsDockingManager Site { get; }

        /// <summary>
        /// Hides the current view if the can hide flag is set to true; otherwise
        /// nothing happens.
        /// </summary>
        void Hide();
    }
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives
