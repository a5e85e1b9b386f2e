using System;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Defines a set of bit flag behaviours used when showing a modal window.
    /// </summary>
    [Flags]
    public enum ModalBehaviour
    {
        /// <summary>
        /// Used when all windows should be disabled while the modal dialog is visible.
        /// </summary>
        DisableAll = 0,

        /// <summary>
        /// Used when the parent window should only be disabled and the focus returns to the
        /// active window at the time the dialog was closes.
        /// </summary>
        DisableOwnerOnly = 1 << 0,

        /// <summary>
        /// Used when the active window prior to the dialog showing should become the one that has
        /// focus when the dialog is closed, while the owner remains active.
        /// </summary>
        ReturnToActivePrior = 1 << 2,

        /// <summary>
        /// Used when the owner window should become the one that has focus when the dialog is
        /// closed, while the owner remains active.
        /// </summary>
        ReturnToOwner = 1 << 3,

        /// <summary>
        /// Used when the last non modal window should become the one that has the focus when the
        /// dialog is closed; which is different from the active window prior to showing.
        /// </summary>
        ReturnToLastActive = ReturnToOwner | ReturnToActivePrior,

        /// <summary>
        /// Used when the helper should use the current active window as the owner of the window.
        /// </summary>
        UseActiveAsOwner = 1 << 5,

        /// <summary>
        /// Defines a modal preset value that should be used as the default option for a
        /// <c>ModalResponseHelper</c> instance.
        /// </summary>
        DefaultPreset = ReturnToActivePrior,

        /// <summary>
        /// Defines a modal preset value that should be used for a <c>ModalResponseHelper</c>
        /// instance to create a modal dialog that only disables the owner and returns the user
        /// to the owner when it closes.
        /// </summary>
        RelaxedPreset = DisableOwnerOnly | ReturnToOwner,

        /// <summary>
        /// Defines a modal preset value that should be used as the default option to mimic the
        /// resulting behaviour produced by native window modal dialogs.
        /// </summary>
        WindowsDialogPreset = DisableOwnerOnly | ReturnToOwner | UseActiveAsOwner,

        /// <summary>
        /// Defines a modal preset value that should be used to imitate the behaviour seen as the
        /// default behaviour in Visual Studio.
        /// </summary>
        UnobtrusivePreset = DisableOwnerOnly | ReturnToLastActive,
    } // LORVIVIO.Editor.UI.Controls.ModalBehaviour {Enum}
} // LORVIVIO.Editor.UI.Controls
