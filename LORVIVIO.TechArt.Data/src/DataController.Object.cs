using System.Collections.Generic;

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
    }
}
