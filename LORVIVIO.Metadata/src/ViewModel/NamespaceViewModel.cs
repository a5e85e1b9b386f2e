using System;
using System.Linq;
using System.Collections.ObjectModel;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Data;

namespace LORVIVIO.Metadata.ViewModel
{
    /// <summary>
    /// Namespace View Model.
    /// </summary>
    public class NamespaceViewModel : HierarchicalViewModelBase
    {
        #region Properties

        public bool Modified
        {
            get;
            set;
        }

        /// <summary>
        /// Model data.
        /// </summary>
        public Namespace Model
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
        public NamespaceViewModel(Namespace m)
        {
            this.Model = m;
            // Children are copied from the model once; later changes to the model's children are
            // not reflected.
            if (m != null)
                this.Children = new ObservableCollection<Object>(m.Children.Cast<Object>().Select(
                    c => c is Namespace ? new NamespaceViewModel((Namespace)c) : c));
            else
                this.Children = new ObservableCollection<Object>();
        }

        #endregion // Constructor(s)

        #region Public Functions

        public NamespaceViewModel Find(String datatypeOrNamespace)
        {
            String nsName = Namespace.GetNamespaceName(datatypeOrNamespace);
            // A null argument throws; the root model must be non-null.
            if (datatypeOrNamespace.Equals(this.Model.FullName) ||
                nsName.Equals(this.Model.FullName))
            {
                return (this);
            }
                        
            foreach (Object o in Children)
            {
                if (o is NamespaceViewModel)
                {
                    NamespaceViewModel vm = (o as NamespaceViewModel).Find(datatypeOrNamespace);
                    if (null != vm)
                        return (vm);
                }
            }
            return (null);
        }

        /// <summary>
        /// Factory method for given database datatype or wildcard namespace
        /// string.  The passed parent Model reference MUST match any namespace
        /// portion of the datatype string.
        /// 
        /// The output is the deepest namespace View Model.
        /// </summary>
        /// <param name="datatype"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static NamespaceViewModel Create(String datatype, Namespace parent)
        {
            // Null, empty or whitespace-only input is rejected before any tokenising.
            if (String.IsNullOrWhiteSpace(datatype))
                throw (new ArgumentException());

            String dataTypeName = Namespace.ConvertDataTypeToFriendlyName(datatype);
            // Empty entries are dropped, so doubled or trailing separators add no levels.
            String[] tokens = dataTypeName.Split(new String[] { Namespace.NAMESPACE_SEPARATOR_FRIENDLY },
                StringSplitOptions.RemoveEmptyEntries);

            // First takes the separate connection to the passed in parent namespace.
            NamespaceViewModel vm = new NamespaceViewModel(new Namespace(tokens[0], parent));
            // For the input "a:b:c", nodes a, b and c are chained and c is returned; the caller
            // reaches a only through c's model parents.
            NamespaceViewModel current = vm, child = vm;
            for (int i = 1; i < tokens.Length; ++i)
            {
                child = new NamespaceViewModel(new Namespace(tokens[i], current.Model));
                current.Children.Add(child);
                current = child;
            }
            // Returns the deepest node, not the top one created.
            return (child);
        }

        #endregion // Public Functions
    }

} // LORVIVIO.Metadata.ViewModel namespace
