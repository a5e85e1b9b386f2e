using System;
using System.Xml.Linq;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Base class of the data value classes (Generic/*Data): a data object that can be reset to
    /// its defaults.
    /// </summary>
    public abstract class Data :
        DataObject,
        IData,
        IDeepCopyable<Data>,
        IShallowCopyable<Data>
    {
        /// <summary>
        /// Puts every property back to its default value. Derived classes reset their own
        /// properties after calling this.
        /// </summary>
        public virtual void Reset()
        {
        }

        public Data ShallowCopy()
        {
            return this.ShallowCopyInternal() as Data;
        }

        public Data DeepCopy()
        {
            return this.DeepCopyInternal() as Data;
        }

        public ReadOnlyData ToReadOnly()
        {
            return this.ToReadOnlyInternal() as ReadOnlyData;
        }

        /// <summary>
        /// Reads a data object from a metadata file; the root element names the class.
        /// </summary>
        public static Data Create(string filePath, FileFormat fileFormat)
        {
            DataControllerObject<Data, IData> controller = new DataControllerObject<Data, IData>();
            XDocument document = XDocument.Load(filePath);
            document.Root.SetAttributeValue("type", document.Root.Name);
            return controller.MetaDeserialize(document.Root);
        }
    }
}
