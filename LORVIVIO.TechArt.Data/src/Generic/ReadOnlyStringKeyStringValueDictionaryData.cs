/*
 * Wraps a StringKeyStringValueDictionaryData as a read-only object. The constructor locks the
 * given instance and keeps it, Value exposes its dictionary through the interface view, and
 * ToEditable produces a deep copy that can be changed again.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Miscellaneous.Attributes;
using LORVIVIO.TechArt.Miscellaneous.Constants;

namespace LORVIVIO.TechArt.Data.Generic
{
    [Author("Alex Carter")]
    [DataName("String Key / String Value Dictionary", "A key/value pair based on strings.")]
    [DataIconProvider(typeof(DataIconTextureAttribute), IconConstants.DataIconFolder, "StringKeyStringValueDictionary.png")]
    [DataPreviewProvider(typeof(DataPreviewTextAttribute), "{Value}")]
    public class ReadOnlyStringKeyStringValueDictionaryData :
        ReadOnlyData,
        IStringKeyStringValueDictionaryData
    {
        #region Constructors
        /// <summary>
        /// Calls Lock on the caller's own object rather than a copy, so that object stays locked
        /// after wrapping.
        /// </summary>
        public ReadOnlyStringKeyStringValueDictionaryData(StringKeyStringValueDictionaryData stringKeyStringValueDictionaryData)
            : base(stringKeyStringValueDictionaryData)
        {
            stringKeyStringValueDictionaryData.Lock();
            StringKeyStringValueDictionaryData = stringKeyStringValueDictionaryData;
        }
        #endregion

        #region Properties
        private StringKeyStringValueDictionaryData StringKeyStringValueDictionaryData { get; }

        /// <summary>
        /// The cast picks the explicit interface member, which returns the controller-built
        /// read-only proxy instead of the public LockableDictionary that could be edited.
        /// </summary>
        public IReadOnlyDictionary<string, string> Value => ((IStringKeyStringValueDictionaryData)StringKeyStringValueDictionaryData).Value;
        #endregion

        #region Methods
        public StringKeyStringValueDictionaryData ToEditable()
        {
            // DeepCopy builds a new dictionary, so the returned object shares no entries with the
            // locked one.
            return StringKeyStringValueDictionaryData.DeepCopy();
        }
        #endregion
    }
}
