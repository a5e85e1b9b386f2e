using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Data;

namespace LORVIVIO.Metadata.ViewModel
{
    /// <summary>
    /// Structure Member View Model.
    /// </summary>
    public class MemberViewModel : ViewModelBase, IMemberViewModel
    {
        #region Properties
        /// <summary>
        /// Member model.
        /// </summary>
        public IMember Model
        {
            get;
            protected set;
        }

        /// <summary>
        /// Member's parent IMemberViewModel or null if this is the Root
        /// of our data structure.
        /// </summary>
        public IMemberViewModel Parent
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// A null parent means this member is the root of the data structure.
        /// </summary>
        public MemberViewModel(IMemberViewModel parent, IMember m)
        {
            this.Parent = parent;
            this.Model = m;

        }
        #endregion
    }

} // LORVIVIO.Metadata.ViewModel namespace
