using System.Collections.Generic;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// IHierarchicalModel for all view models that are containable within a tree structure
    /// </summary>
    public interface IHierarchicalViewModel : IViewModel
    {
        /// <summary>
        /// Check if the View Model is expanded
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// The Parent of this ViewModel check against name instead of reference, due to ViewModels are generated backwards to models
        /// Parent will be null if it is a root element
        /// </summary>
        IViewModel Parent { get; set; }

        /// <summary>
        /// Returns this elements children
        /// </summary>
        ICollection<IViewModel> Children { get; set; }

        /// <summary>
        /// Returns the child of the current view model with the specified string
        /// null if no child was found
        /// </summary>
        /// <param name="name">Name of the child</param>
        IViewModel GetChildWithString(string name);
    }
}
