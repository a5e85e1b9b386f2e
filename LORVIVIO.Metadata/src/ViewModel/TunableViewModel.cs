using System;
using System.Windows.Input;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Data;

namespace LORVIVIO.Metadata.ViewModel
{
    /// <summary>
    /// Tunable Data View Model.
    /// </summary>
    public class TunableViewModel : ViewModelBase, ITunableViewModel
    {
        #region Properties

        /// <summary>
        /// Accessor; this can be overridden with the correct key type as
        /// necessary.
        /// </summary>
        public Object Key
        {
            get;
            protected set;
        }

        /// <summary>
        /// Tunable model.
        /// </summary>
        public ITunable Model
        {
            get;
            protected set;
        }

        /// <summary>
        /// Tunable's parent ITunableViewModel or null if this is the Root
        /// of our data structure.
        /// </summary>
        public ITunableViewModel Parent
        {
            get;
            protected set;
        }

        #endregion // Properties

        #region Constructor(s)
        public TunableViewModel(ITunableViewModel parent, ITunable m)
        {
            this.Parent = parent;
            this.Model = m;
            // The model must be non-null; its Name is used as the key.
            this.Key = this.Model.Name;
        }
        #endregion

    }

} // LORVIVIO.Metadata.ViewModel namespace
