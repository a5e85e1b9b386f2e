using System.Collections.Generic;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// An implementation of the <see cref="IStringKeyDataValueDictionaryData"/> interface that is read-only.
    /// </summary>
    public class ReadOnlyStringKeyDataValueDictionaryData : ReadOnlyData, IStringKeyDataValueDictionaryData
    {
        /// <summary>
        /// Gets the underlying data instances.
        /// </summary>
        public IReadOnlyDictionary<string, IData> Value => (this.StringKeyDataValueDictionaryData as IStringKeyDataValueDictionaryData).Value;

        /// <summary>
        /// Gets the underlying data that backs this read-only version.
        /// </summary>
        private StringKeyDataValueDictionaryData StringKeyDataValueDictionaryData { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyStringKeyDataValueDictionaryData"/> class.
        /// </summary>
        /// <param name="stringKeyDataValueDictionaryData"> The editable data that this read-only instance is working from. </param>
        public ReadOnlyStringKeyDataValueDictionaryData(StringKeyDataValueDictionaryData stringKeyDataValueDictionaryData)
            : base(stringKeyDataValueDictionaryData)
        {
            // Building the view locks the source dictionary data and its contents. After that,
            // assignments on the source throw ObjectLockedException.
            stringKeyDataValueDictionaryData.Lock();
            this.StringKeyDataValueDictionaryData = stringKeyDataValueDictionaryData;
        }

        /// <summary>
        /// Makes a deep copy of the instance.
        /// </summary>
        /// <returns>
        /// An editable <see cref="StringKeyDataValueDictionaryData"/> object that is a copy of this instance.
        /// </returns>
        public StringKeyDataValueDictionaryData ToEditable()
        {
            // The copy is a new, unlocked instance, and the nested data values are copied through
            // the controller.
            return this.StringKeyDataValueDictionaryData.DeepCopy();
        }
    } // LORVIVIO.TechArt.Data.Generic.ReadOnlyStringKeyDataValueDictionaryData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
