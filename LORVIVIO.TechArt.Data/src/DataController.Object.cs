using System.Collections.Generic;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data
{
    public abstract partial class DataController<T, TReadOnly>
    {
        /// <summary>
        /// Whether the value equals the controller's default value.
        /// </summary>
        public virtual bool InDefaultState(T value)
        {
            return EqualityComparer<T>.Default.Equals(value, this.GetDefaultValue());
        }

        /// <summary>
        /// Hashes a boxed value of the controller's type.
        /// </summary>
        public void Hash(object value, HashStream hashStream)
        {
            this.Hash((T)value, hashStream);
        }

        /// <summary>
        /// Serializes a boxed value of the controller's type.
        /// </summary>
        public XElement MetaSerialize(object value, bool serializeDefaultValues, uint indentation)
        {
            return this.MetaSerialize((T)value, serializeDefaultValues, indentation);
        }
    }
}
