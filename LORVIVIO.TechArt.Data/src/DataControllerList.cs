/*
 * Controls a list by handing every per-item operation to one item controller. Byte size uses the
 * item controller's fixed size when it has one. Hashing uses that size to decide whether to split
 * the list across tasks, each feeding its own child stream of the hash. XML is left to the item
 * controller's collection methods, so numeric items give one text block and other items give Item
 * elements.
 */
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Uses <see cref="DataController{TItem,TReadOnly}"/> to control all data contained in a <see cref="LockableList{T}"/>.
    /// </summary>
    public class DataControllerList<TItem, TItemReadOnly> : DataController<LockableList<TItem>, IReadOnlyList<TItemReadOnly>>
    {
        private DataController<TItem, TItemReadOnly> ItemDataController { get; }

        public DataControllerList(DataController<TItem, TItemReadOnly> itemDataController) : base(null)
        {
            this.ItemDataController = itemDataController;
        }

        public override IReadOnlyList<TItemReadOnly> AsReadOnly(LockableList<TItem> list)
        {
            if (list == null)
            {
                return null;
            }
            // The proxy is given the list itself and a converter that maps each item through the
            // item controller's AsReadOnly.
            return new ReadOnlyProxyList<TItem, TItemReadOnly>(list, item => this.ItemDataController.AsReadOnly(item));
        }

        public override LockableList<TItem> DeepCopy(LockableList<TItem> list)
        {
            if (list == null)
            {
                return null;
            }
            // The new list starts from an array of Count default items and is filled by index,
            // which keeps the source order.
            LockableList<TItem> deepCopyList = new LockableList<TItem>(new TItem[list.Count]);
            for(int i = 0; i < list.Count; i++)
            {
                deepCopyList[i] = this.ItemDataController.DeepCopy(list[i]);
            }
            return deepCopyList;
        }

        public override LockableList<TItem> GetDefaultValue()
        {
            return new LockableList<TItem>();
        }

        /// <summary>
        /// A primitive item controller gives Count times its fixed size, so 1000 Int32 items give
        /// 4000. Otherwise each item is sized in turn and the sizes are added.
        /// </summary>
        public override long GetByteSize(LockableList<TItem> list)
        {
            if(this.ItemDataController is IDataControllerPrimitive primitiveController)
            {
                return list.Count * primitiveController.GetPrimitiveByteSize();
            }
            else
            {
                long byteSize = 0;
                foreach(TItem item in list)
                {
                    byteSize += this.ItemDataController.GetByteSize(item);
                }
                return byteSize;
            }
        }

        public override void Hash(LockableList<TItem> list, HashStream hashStream)
        {
            if (list == null)
            {
                return;
            }

            long blockSize = hashStream.BlockSize;
            // The list is split only when its estimated bytes exceed one block of the hash stream.
            long totalByteSize = this.GetByteSize(list);
            if(totalByteSize > blockSize)
            {
                // split into multiple threads
                long threadCount = (totalByteSize > 0 ? totalByteSize / blockSize : 1);
                // For example, 4000 bytes with a 1024-byte block give 3 parts, so each range holds
                // ceil(1000 / 3) = 334 items: 0 to 333, 334 to 667, and 668 to 999.
                int listLength = (int)System.Math.Ceiling((float)list.Count / (float)threadCount);

                List<(int, int)> ranges = new List<(int, int)>();
                int i = 0;
                for(; i + listLength < list.Count;  i += listLength)
                {
                    ranges.Add((i, i + listLength - 1));
                }
                // The last range takes whatever is left, so every index is hashed exactly once.
                ranges.Add((i, list.Count - 1));

                List<Task> tasks = new List<Task>();
                foreach((int start, int end) in ranges)
                {
                    // Child streams are opened on the calling thread, one per range, in range
                    // order.
                    HashStream subStream = hashStream.OpenChildStream();
                    tasks.Add(Task.Run(() =>
                    {
                        try
                        {
                            for(int index = start; index <= end; index++)
                            {
                                // Several tasks hash items at once, so the item controller's Hash
                                // must cope with concurrent calls on different items.
                                this.ItemDataController.Hash(list[index], subStream);
                            }
                        }
                        finally
                        {
                            // Closing in finally ends the child stream even when an item's Hash
                            // throws.
                            subStream.Close();
                        }
                    }));
                }
                // Waiting on the tasks passes an item's exception on to the caller.
                Task.WaitAll(tasks.ToArray());
            }
            else
            {
                // single thread is fine
                foreach (TItem item in list)
                {
                    this.ItemDataController.Hash(item, hashStream);
                }
            }
        }

        /// <summary>
        /// Null and an empty list both count as default.
        /// </summary>
        public override bool InDefaultState(LockableList<TItem> value)
        {
            if (value == null)
            {
                return true;
            }
            return value.Count == 0;
        }

        /// <summary>
        /// Items are locked before the list itself.
        /// </summary>
        public override void Lock(LockableList<TItem> list)
        {
            if (list == null)
            {
                return;
            }
            foreach (TItem item in list)
            {
                this.ItemDataController.Lock(item);
            }
            list.Lock();
        }

        #region MetaDeserialize

        public override LockableList<TItem> MetaDeserialize(XElement unparsed)
        {
            return this.ItemDataController.MetaDeserializeCollection(unparsed);
        }
        #endregion // MetaDeserialize

        #region MetaSerialize

        public override XElement MetaSerialize(LockableList<TItem> list, bool serializeDefaultValues, uint indentation)
        {
            return this.ItemDataController.MetaSerializeCollection(list, serializeDefaultValues, indentation);
        }
        #endregion //MetaSerialize
    }
}
