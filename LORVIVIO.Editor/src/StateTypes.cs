namespace LORVIVIO.Editor
{
    using LORVIVIO.Base.Attributes;

    /// <summary>
    /// Represents the state types that can be applied to a node that represents part of a
    /// pipeline process.
    /// </summary>
    public class StateTypes
    {
        #region Enumerations
        /// <summary>
        /// The state of a node within the pipeline process.
        /// </summary> 
        public enum State
        {
            /// <summary>
            /// A hierarchical object has not been run yet by a preprocess, and won't be
            /// included in any of this run's outputs.
            /// </summary>
            [DisplayIcon("pack://application:,,,/LORVIVIO.Editor;component/Resources/State/stateIconOrphaned16.png")]
            NotYetRan,

            /// <summary>
            /// The hierarchical object is waiting to be start processing.
            /// </summary>
            [DisplayIcon("pack://application:,,,/LORVIVIO.Editor;component/Resources/State/stateIconPending16.png")]
            Pending,

            /// <summary>
            /// The hierarchical object has been tagged to be run in this process.
            /// </summary>
            [DisplayIcon("pack://application:,,,/LORVIVIO.Editor;component/Resources/State/stateIconAssigned16.png")]
            Assigned,

            /// <summary>
            /// The hierarchical object has been successfully processed.
            /// </summary>
            [DisplayIcon("pack://application:,,,/LORVIVIO.Editor;component/Resources/State/stateIconCompleted16.png")]
            Completed,

            /// <summary>
            /// The hierarchical object has been processed, but it's children did have some
            /// errors.
            /// </summary>
            [DisplayIcon("pack://application:,,,/LORVIVIO.Editor;component/Resources/State/stateIconErrors16.png")]
            Errors,

            /// <summary>
            /// The hierarchical object is being synced.
            /// </summary>
            [DisplayIcon("pack://application:,,,/LORVIVIO.Editor;component/Resources/State/triggerIconChangelist16.png")]
            Syncing
        }
        #endregion
    } // LORVIVIO.Editor.StateTypes {Class}
} // LORVIVIO.Editor {Namespace}
