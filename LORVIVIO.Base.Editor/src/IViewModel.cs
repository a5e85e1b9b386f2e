using System.ComponentModel;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// Interface for all view model objects
    /// </summary>
    public interface IViewModel : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Check if the View Model is selected
        /// </summary>
        bool IsSelected { get; set; }
    }
}
