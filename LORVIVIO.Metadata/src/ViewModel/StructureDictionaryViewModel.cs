using System;
using System.Collections.Generic;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Metadata.Model;

namespace LORVIVIO.Metadata.ViewModel
{
    /// <summary>
    /// Structure Dictionary model.
    /// </summary>
    public class StructureDictionaryViewModel : ViewModelBase
    {
        #region Member Data
        private StructureDictionary m_Model;
        #endregion // Member Data

        #region Properties

        /// <summary>
        /// StructureDictionary model.
        /// </summary>
        public StructureDictionary Model
        {
            get { return m_Model; }
            set
            {
                SetPropertyValue(value, () => this.Model,
                    new PropertySetDelegate(delegate(Object newValue) { m_Model = (StructureDictionary)newValue; }));
            }
        }

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public StructureDictionaryViewModel()
        {
            // Starts with an empty dictionary so that Load can merge into it.
            this.Model = new StructureDictionary();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dictionary"></param>
        public StructureDictionaryViewModel(StructureDictionary dictionary)
        {
            this.Model = dictionary;
        }

        #endregion // Constructors

        #region Commands

        /// <summary>
        /// Load and parse specified definition data (recursive).
        /// </summary>
        /// <param name="path"></param>
        public void Load(String path)
        {
            // The single-argument overload always recurses.
            Load(path, true);
        }

        /// <summary>
        /// Load and parse specified definition data.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="recurse"></param>
        public void Load(String path, bool recurse)
        {
            // model performs the PARSEXML merge and post-DAG-creation.
            this.Model.Load(null, path, recurse);

            // Update UI if necessary.
            OnPropertyChanged("Model");
        }

        #endregion // Commands

    }

} // LORVIVIO.Metadata.ViewModel namespace
