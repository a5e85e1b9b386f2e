/*
 * Wraps a structure or array tunable in a view model whose children are built through
 * TunableViewModelFactory, so nested structures and arrays recurse into further hierarchical view
 * models. Children live in one observable dictionary, keyed by member name for a structure and by
 * zero-based position string for an array. Enumerating the view model yields those children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using LORVIVIO.Base;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.ViewModel
{
    public class HierarchicalTunableViewModel
        : TunableViewModel,
        IEnumerable<ITunableViewModel>,
        IEnumerable
    {
        #region Private Fields
        private bool m_bIsExpanded;
        /// <summary>
        /// These are the members indexed by their names or position in the
        /// data view.
        /// </summary>
        private ObservableDictionary<string, ITunableViewModel> m_Members;
        #endregion // Private Fields

        #region Properties
        /// <summary>
        /// Starts false. Setting it goes through SetPropertyValue, which receives a delegate that
        /// writes the backing field.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return m_bIsExpanded;
            }
            set
            {
                SetPropertyValue(value, () => IsExpanded,
                    new PropertySetDelegate(delegate(Object newValue) { m_bIsExpanded = (bool)newValue; }));
            }
        }

        public ObservableDictionary<string, ITunableViewModel> Members
        {
            get
            {
                return m_Members;
            }
            set
            {
                // Replacing the whole dictionary uses the same setter path, while the constructors
                // write m_Members directly.
                SetPropertyValue(value, () => Members,
                    new PropertySetDelegate(delegate(Object newValue) { m_Members = (ObservableDictionary<string, ITunableViewModel>)newValue; }));
            }
        }
        #endregion // Properties

        #region Constructor
        public HierarchicalTunableViewModel(ITunableViewModel parent, ITunableStructure tunable)
            : base(parent, tunable)
        {
            this.m_Members = new ObservableDictionary<string, ITunableViewModel>();

            // The key is taken from each child's Model.Name rather than from the enumerated key.
            foreach (KeyValuePair<string, ITunable> kvp in tunable)
            {
                ITunableViewModel vm = TunableViewModelFactory.Create(this, kvp.Value);
                this.m_Members.Add(vm.Model.Name, vm);
            }
        }

        public HierarchicalTunableViewModel(ITunableViewModel parent, ITunableArray tunable)
            : base(parent, tunable)
        {
            // Keys are stringified positions; for example, the third element is keyed "2".
            int iMemberIndex = 0;
            this.m_Members = new ObservableDictionary<string, ITunableViewModel>();

            foreach (ITunable member in tunable)
            {
                ITunableViewModel vm = TunableViewModelFactory.Create(this, member);
                this.m_Members.Add(iMemberIndex.ToString(), vm);
                iMemberIndex++;
            }
        }
        #endregion // Constructor

        #region IEnumerable Implementation
        public IEnumerator<ITunableViewModel> GetEnumerator()
        {
            return Members.Values.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion // IEnumerable Implementation
    }

} // LORVIVIO.Metadata.ViewModel namespace
