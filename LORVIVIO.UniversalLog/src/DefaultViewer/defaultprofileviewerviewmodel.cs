using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LORVIVIO.UniversalLog.ViewModel;

namespace LORVIVIO.UniversalLog.DefaultViewer
{
    internal class DefaultProfileViewerViewModel : INotifyPropertyChanged
    {
        private UniversalLogProfileGraphViewModel profileViewModel;
        private List<String> filenames;

        public List<UniversalLogComponentViewModel> Components { get; set; }

        public string Filename
        {
            get
            {
                // Caption suffix appended to the window title: null when no files are loaded, so
                // nothing is appended. One file gives " - name", and three files give " - 3 files
                // loaded."
                if (Filenames == null || Filenames.Count == 0)
                    return null;
                else if (Filenames.Count == 1)
                    return " - " + Filenames[0];
                else
                    return String.Format(" - {0} files loaded.", Filenames.Count);
            }
        }

        public List<String> Filenames
        {
            get { return filenames; }
            set
            {
                // Filename is computed from this list, so replacing the list must also raise a
                // change for "Filename" or the caption keeps its old text.
                SetProperty(ref filenames, value,
                    "Filename", "StatusText");
            }
        }

        public DefaultProfileViewerViewModel(List<String> filenames, List<UniversalLogComponentViewModel> viewModels)
        {
            this.filenames = filenames;
            Components = viewModels;
            // The list is also stored in a static on the graph view model, so every graph instance
            // shares it and the last viewer constructed wins.
            UniversalLogProfileGraphViewModel.GlobalViewModels = viewModels;
        }

        ~DefaultProfileViewerViewModel()
        {
            
        }

        #region PropertyChanged Handlers
        /// <summary>
        /// The event that is fired when any child property changes its value
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the property to the specified value and invokes the property changed notification
        /// handler if necessary.
        /// </summary>
        /// <typeparam name="T">The type of the property</typeparam>
        /// <param name="field">The field to store the value in</param>
        /// <param name="value">The new value that should be stored in the field</param>
        /// <param name="names">The properties that are to have its change notified for</param>
        private void SetProperty<T>(ref T field, T value, params String[] names)
        {
            // The default comparer compares lists by reference, so changing the list in place
            // never notifies. Only assigning a different list does.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null || names == null)
                return;
            foreach (string name in names)
                handler(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Called when the window is closing
        /// </summary>
        public void OnClosing()
        {
        }
        #endregion // PropertyChanged Handlers
    }

}
