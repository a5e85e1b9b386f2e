using System.Collections.Generic;
using System.Xml;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// A tunable holding an ordered list of element tunables.
    /// </summary>
    public interface ITunableArray : ITunable, IEnumerable<ITunable>
    {
        /// <summary>
        /// Number of elements.
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Element at index.
        /// </summary>
        ITunable this[int index] { get; set; }

        /// <summary>
        /// Read the elements from the array element the reader is on.
        /// </summary>
        void Deserialise(XmlReader reader, XmlTunableFactory factory);
    } // ITunableArray
}
