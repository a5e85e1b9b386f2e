using System;
using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents the options that can be used during the display of a dialog box.
    /// </summary>
    public class DialogDisplayOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogDisplayOptions"/> class.
        /// </summary>
        public DialogDisplayOptions()
        {
            // Defaults: no image and no owner, with the prior active window returned to after the
            // dialog closes.
            this.Image = MessageDialogImage.None;
            this.ModalHandling = ModalBehaviour.ReturnToActivePrior;
            this.OwnerType = HandleType.Default;
            this.Owner = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogDisplayOptions"/> class.
        /// </summary>
        /// <param name="owner">
        /// The <see cref="Window"/> that owns the dialog.
        /// </param>
        public DialogDisplayOptions(Window owner)
            : this()
        {
            // The owner is stored untyped; OwnerType records which kind it is, so readers must
            // check it before casting.
            this.Owner = owner;
            this.OwnerType = HandleType.Window;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogDisplayOptions"/> class.
        /// </summary>
        /// <param name="owner">
        /// The <see cref="IntPtr"/> that owns the dialog.
        /// </param>
        public DialogDisplayOptions(IntPtr owner)
            : this()
        {
            // A native window handle is boxed as an IntPtr; OwnerType Handle is the signal to
            // unbox it as one.
            this.Owner = owner;
            this.OwnerType = HandleType.Handle;
        }

        /// <summary>
        /// Gets or sets value indicating the caption of the message box.
        /// </summary>
        public string Caption
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets value indicating which image should be shown alongside the text of the
        /// message box.
        /// </summary>
        public MessageDialogImage Image
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets value indicating how the modal behaviour should be handled when showing
        /// this message box.
        /// </summary>
        public ModalBehaviour ModalHandling
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets value indicating the text of the message box.
        /// </summary>
        public string Text
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DialogDisplayOptions"/> is
        /// created as top most.
        /// </summary>
        public bool TopMost
        {
            get;
            set;
        }

        /// <summary>
        /// Owner and OwnerType can only be set by the constructors, so the two always agree.
        /// </summary>
        internal object Owner
        {
            get;
        }

        internal HandleType OwnerType
        {
            get;
        }

        internal enum HandleType : byte
        {
            /// <summary>
            /// Default means no owner was given and Owner is null.
            /// </summary>
            Default = 0,
            Window = 1,
            Handle = 2
        }
    }
} // LORVIVIO.Editor.UI.Controls
