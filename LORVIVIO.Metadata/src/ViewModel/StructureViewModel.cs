using System;
using System.Linq;
using System.Collections.ObjectModel;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;


namespace LORVIVIO.Metadata.ViewModel
{
    /// <summary>
    /// Structure View Model.
    /// </summary>
    public class StructureViewModel : HierarchicalViewModelBase
    {
        #region Properties

        /// <summary>
        /// Plain auto-property with no change notification, so setting it raises no event for
        /// bindings.
        /// </summary>
        public bool Modified
        {
            get;
            set;
        }

        /// <summary>
        /// Model data.
        /// </summary>
        public Structure Model
        {
            get;
            set;
        }

        /// <summary>
        /// View model children (contains structures).
        /// </summary>
        public ObservableCollection<Object> Children
        {
            get;
            set;
        }

        #endregion // Properties
        
        #region Constructor(s)

        /// <summary>
        /// Constructor, from Model instance.
        /// </summary>
        /// <param name="m"></param>
        public StructureViewModel(Structure m)
        {
            // A null model is accepted here and leaves Children empty, but Postprocess still needs
            // a non-null Model.
            this.Model = m;
            this.Children = new ObservableCollection<Object>();
            if (m != null && m.ImmediateDescendants != null)
                {
                // Each immediate descendant is wrapped in its own view model, and that constructor
                // recurses, so the whole subtree is built at once.
                foreach (Structure structure in m.ImmediateDescendants)
                {
                    this.Children.Add(new StructureViewModel(structure));
                }
            }
        }

        #endregion // Constructor(s)

        #region Public Functions
        /// <summary>
        /// Run post-processing for each member that requires it, typically to resolve
        /// inheritance.
        /// </summary>
        /// <remarks>
        /// Post-procesisng can be complicated, given inheritance but it can 
        /// be made easier so long as we assume no other post-processing has 
        /// taken place yet (in order).
        /// </remarks>
        /// <param name="defDict"></param>
        public void Postprocess(StructureDictionary defDict)
        {
            // Model is dereferenced before the null check below, so a null Model throws here.
            this.Model.Postprocess(defDict);

            // Children is replaced rather than cleared, because post-processing can change the
            // descendants, and bindings holding the old collection see no change.
            Children = new ObservableCollection<Object>();
            if (this.Model != null && this.Model.ImmediateDescendants != null)
            {
                foreach (Structure structure in this.Model.ImmediateDescendants)
                {
                    this.Children.Add(new StructureViewModel(structure));
                }
            }
        }
        #endregion // Public Functions
    }

} // LORVIVIO.Metadata.ViewModel namespace
