/*
 * Base for controllers of values used as they are. The read-only view is the value itself, Lock
 * does nothing, and byte size is the fixed size from GetPrimitiveByteSize, which list hashing
 * reads through IDataControllerPrimitive. By default, an element's text goes through
 * MetaDeserializeString and a value is written with ToString.
 */
using System.Xml.Linq;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Utilities;
using LORVIVIO.TechArt.Collections;

namespace LORVIVIO.TechArt.Data
{
    public abstract class DataControllerPrimitive<T>: DataController<T,T>, IDataControllerPrimitive
    {
        protected DataControllerPrimitive(T defaultValue): base(defaultValue) { }
        public abstract byte GetPrimitiveByteSize();
        public override void Lock(T value) { }

        public override T AsReadOnly(T value) => value;

        #region MetaDeserialize

        public override T MetaDeserialize(XElement unparsed)
        {
            return this.MetaDeserializeString(unparsed.Value);
        }
        #endregion // MetaDeserialize

        #region MetaSerialize

        protected override string MetaSerializeString(T value) => value.ToString();
        #endregion // MetaSerialize

        public override long GetByteSize(T value) => this.GetPrimitiveByteSize();
    }
}
