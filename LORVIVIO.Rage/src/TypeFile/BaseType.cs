/*
 * Abstract base for type files that holds a format version and a log. Subclasses supply loading
 * and saving through LoadFromFile and SaveToFile, and SaveAscii writes the version header that
 * derived text formats can build on.
 */
using System;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.ManagedRage.File;

namespace LORVIVIO.Rage.TypeFile
{
    public abstract class BaseType
    {
        #region Properties
        public int Version
        {
            get;
            private set;
        }

        public IUniversalLog Log
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        public BaseType(IUniversalLog log)
        {
            Log = log;
        }
        #endregion // Constructor(s)

        #region Abstract Methods
        public abstract bool LoadFromFile(string filename, string extension);
        public abstract bool SaveToFile(string filename, string extension);
        #endregion // Abstract Methods

        #region Public Virtual Methods
        /// <summary>
        /// Writes "Version: " and the number followed by a newline, for example "Version: 3". The
        /// version has a private setter, so derived classes cannot change it through the property.
        /// </summary>
        public virtual bool SaveAscii(AsciiTokenizer tokenizer)
        {
            // Add the format version into the type file
            tokenizer.PutDelimiter("Version: ");
            tokenizer.Put(Version);
            tokenizer.Put("\n");
            
            return true;
        }
        #endregion // Public Methods
    } // BaseType
} // LORVIVIO.Rage.TypeFile
