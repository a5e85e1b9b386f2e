/*
 * Wraps a MetaFile model for the editor and builds one tunable view model for each of the model's
 * members, stored under the same string key. The static Create overloads build the MetaFile either
 * by loading an XML file, whose root element picks the Structure definition from a dictionary, or
 * straight from a definition. They then pass it to the constructor. Failures in either Create are
 * logged and turned into a null result, while Save rethrows failures as ModelException. All three
 * properties with setters store their value through a delegate handed to SetPropertyValue rather
 * than writing the field directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Metadata.ViewModel
{
    /// <summary>
    /// MetaFile View Model.
    /// </summary>
    public class MetaFileViewModel : ViewModelBase
    {
        #region Member Data
        private bool m_bModified;
        private MetaFile m_MetaFile;
        /// <summary>
        /// Holds one view model per tunable in MetaFile.Members, keyed by the same names, so a
        /// tunable can be looked up by member name.
        /// </summary>
        private ObservableDictionary<string, ITunableViewModel> m_Members;
        #endregion // Member Data

        #region Properties

        /// <summary>
        /// File filename.
        /// </summary>
        public String Filename
        {
            // Reads through the MetaFile property, so it needs the model assigned before it is
            // called.
            get { return this.MetaFile.Filename; }
        }

        /// <summary>
        /// MetaFile model has been modified since load/save.
        /// </summary>
        public bool Modified
        {
            get { return m_bModified; }
            protected set
            {
                // SetPropertyValue gets the new value, an expression naming this property and a
                // delegate that performs the actual store into m_bModified.
                SetPropertyValue(value, () => Modified,
                    new PropertySetDelegate(delegate(Object newValue) { m_bModified = (bool)newValue; }));
            }
        }

        /// <summary>
        /// MetaFile model.
        /// </summary>
        public MetaFile MetaFile
        {
            get { return m_MetaFile; }
            protected set
            {
                SetPropertyValue(value, () => MetaFile,
                    new PropertySetDelegate(delegate(Object newValue) { m_MetaFile = (MetaFile)newValue; }));
            }
        }

        /// <summary>
        /// View model members (contains tunables).
        /// </summary>
        public ObservableDictionary<string, ITunableViewModel> Members
        {
            get { return m_Members; }
            set
            {
                SetPropertyValue(value, () => Members,
                    new PropertySetDelegate(delegate(Object newValue) { m_Members = (ObservableDictionary<string, ITunableViewModel>)newValue; }));
            }
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor; from MetaFile model.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="def"></param>
        public MetaFileViewModel(MetaFile file, Structure def)
        {
            this.Modified = false;
            // Must be assigned before the loop below, which enumerates this.MetaFile.Members.
            this.MetaFile = file;
            this.Members = new ObservableDictionary<string, ITunableViewModel>();
            foreach (KeyValuePair<string, ITunable> kvp in this.MetaFile.Members)
            {
                // A null parent makes each member's view model a top-level entry rather than a
                // child of another view model.
                ITunableViewModel vm = TunableViewModelFactory.Create(null, kvp.Value);
                // Writes through the field, which refers to the dictionary just assigned through
                // the Members property above.
                this.m_Members.Add(kvp.Key, vm);
            }
        }

        #endregion // Constructor(s)

        #region Public Static Methods

        /// <summary>
        /// Create from filename.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="defDict"></param>
        /// <returns></returns>
        public static MetaFileViewModel Create(String filename, StructureDictionary defDict)
        {
            // Parse data to pass to Model and then the View Model.
            // We assume RAG definitions for all these.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filename);
                Structure definition = null;
                // The XML root element name selects the definition, converted to the friendly data
                // type form so it can be looked up in defDict.
                String dataType = Namespace.ConvertDataTypeToFriendlyName(xmlDoc.DocumentElement.Name);
                if (defDict.ContainsKey(dataType))
                {
                    definition = defDict[dataType];
                    MetaFile metaFile = new MetaFile(filename, definition);
                    return new MetaFileViewModel(metaFile, definition);
                }
                else
                {
                    String message = String.Format("Definition dictionary does not contain entry for {0}.", dataType);
                    Log.Log__ErrorCtx(Consts.LOG_CONTEXT, message);
                    // An unknown data type is logged and yields null rather than an exception, so
                    // callers must check the result.
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any exception from loading the XML, building the MetaFile or building the view
                // models is logged with the filename, and null is returned.
                Log.Log__ExceptionCtx(ex, Consts.LOG_CONTEXT, "Unhandled exception constructing MetaFileViewModel from {0}.", filename);
                return null;
            }
        }

        /// <summary>
        /// Create from definition.
        /// </summary>
        /// <param name="definition"></param>
        /// <returns></returns>
        public static MetaFileViewModel Create(Structure definition)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Builds a MetaFile from the definition alone, without reading any file.
                MetaFile metaFile = new MetaFile(definition);                
                return new MetaFileViewModel(metaFile, definition);
            }
            catch (Exception ex)
            {
                Log.Log__ExceptionCtx(ex, Consts.LOG_CONTEXT, "Unhandled exception constructing new MetaFileViewModel {0}.", definition.DataType);
                return null;
            }
        }

        #endregion // Public Static Methods

        #region Public Functions
        /// <summary>
        /// Serialise model to filename.
        /// </summary>
        /// <param name="filename"></param>
        public void Save(String filename)
        {
            try
            {
                MetaFile.Serialise(filename);
            }
            catch (Exception ex)
            {
                // Unlike Create, a save failure is not swallowed; it is rethrown as ModelException
                // with the original exception as its inner exception.
                throw new ModelException("Unhandled exception saving MetaFileViewModel.", ex);
            }
        }
        #endregion // Public Functions
    }

} // LORVIVIO.Metadata.ViewModel namespace
