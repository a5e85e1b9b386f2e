/*
 * Controls a dictionary by pairing a key controller with a value controller. Keys go through the
 * key controller only for hashing and for parsing from text; writing uses the key's ToString. Each
 * value is copied, locked, hashed, viewed read-only and read or written through the value
 * controller. The base default is null, and GetDefaultValue builds a new empty dictionary on every
 * call. In XML each entry is one Item element that carries a key attribute beside the value's own
 * attributes and content.
 */
using LORVIVIO.Base.Extensions;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Uses <see cref="DataController{TKey, TKeyReadOnly}"/> and <see cref="DataController{TValue, TValueReadOnly}"/> to control all data contained in a <see cref="LockableDictionary{T, TValue}"/>.
    /// </summary>
    public class DataControllerDictionary<TKey, TValue, TValueReadOnly> : DataController<LockableDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValueReadOnly>>
    {
        private DataController<TKey, TKey> KeyDataController { get; }
        private DataController<TValue, TValueReadOnly> ValueDataController { get; }

        public DataControllerDictionary(DataController<TKey, TKey> keyDataController, DataController<TValue, TValueReadOnly> valueDataController) : base(null)
        {
            this.KeyDataController = keyDataController;
            this.ValueDataController = valueDataController;
        }

        public override IReadOnlyDictionary<TKey, TValueReadOnly> AsReadOnly(LockableDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                return null;
            }
            // The proxy is given the dictionary itself and a converter that maps each value
            // through the value controller's AsReadOnly.
            return new ReadOnlyProxyDictionary<TKey, TValue, TValueReadOnly>(dictionary, value => this.ValueDataController.AsReadOnly(value));
        }

        /// <summary>
        /// Keys are reused as they are, and only the values are deep-copied into the new
        /// dictionary.
        /// </summary>
        public override LockableDictionary<TKey, TValue> DeepCopy(LockableDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                return null;
            }
            LockableDictionary<TKey, TValue> deepCopyDictionary = new LockableDictionary<TKey, TValue>();
            foreach (KeyValuePair<TKey, TValue> kv in dictionary)
            {
                deepCopyDictionary[kv.Key] = this.ValueDataController.DeepCopy(kv.Value);
            }
            return deepCopyDictionary;
        }

        public override LockableDictionary<TKey, TValue> GetDefaultValue()
        {
            return new LockableDictionary<TKey, TValue>();
        }

        /// <summary>
        /// Null and an empty dictionary both count as default, and entry contents are not
        /// inspected.
        /// </summary>
        public override bool InDefaultState(LockableDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                return true;
            }
            return dictionary.Count == 0;
        }

        /// <summary>
        /// Each entry feeds its key and then its value, in the dictionary's enumeration order. The
        /// same entries enumerated in another order hash differently, and null feeds nothing.
        /// </summary>
        public override void Hash(LockableDictionary<TKey, TValue> dictionary, HashStream hashStream)
        {
            if (dictionary == null)
            {
                return;
            }
            foreach (KeyValuePair<TKey, TValue> kv in dictionary)
            {
                this.KeyDataController.Hash(kv.Key, hashStream);
                this.ValueDataController.Hash(kv.Value, hashStream);
            }
        }

        /// <summary>
        /// Values are locked before the dictionary itself, and keys are not locked.
        /// </summary>
        public override void Lock(LockableDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                return;
            }
            foreach (KeyValuePair<TKey, TValue> kv in dictionary)
            {
                this.ValueDataController.Lock(kv.Value);
            }
            dictionary.Lock();
        }

        // Dictionaries are parsed in collections. Each child contains:
        //  key = [unparsedKey]
        //  && both inner attributes and the element value to get the value. 
        #region MetaDeserialize

        public override LockableDictionary<TKey, TValue> MetaDeserialize(XElement unparsed)
        {
            // An Item without a key attribute is skipped. Parsing the key needs a key controller
            // that overrides MetaDeserializeString, such as Int32, Guid or String; the base
            // version throws NotImplementedException. The value controller reads the same Item
            // element, so the value's attributes and content sit beside the key.
            LockableDictionary<TKey, TValue> deserializedDictionary = new LockableDictionary<TKey, TValue>();

            IEnumerable<XElement> dictionaryItems = unparsed.Elements("Item");
            foreach (XElement dictionaryItem in dictionaryItems)
            {
                string keyString = dictionaryItem.Attribute("key")?.Value;
                if (keyString != null)
                {
                    TKey key = this.KeyDataController.MetaDeserializeString(keyString);
                    TValue value = this.ValueDataController.MetaDeserialize(dictionaryItem);
                    deserializedDictionary[key] = value;
                }
            }
            return deserializedDictionary;
        }
        #endregion // MetaDeserialize

        #region MetaSerialize

        /// <summary>
        /// Each value element is renamed Item, and its attributes are removed and re-added after
        /// key, so key comes first. For example, an Int32 value 5 under key a becomes Item key a
        /// value 5. A value whose element is null leaves its entry out.
        /// </summary>
        public override XElement MetaSerialize(LockableDictionary<TKey, TValue> dictionary, bool serializeDefaultValues, uint indentation)
        {
            if (dictionary == null)
            {
                return null;
            }
            XElement xDictionaryElement = new XElement("Dictionary");
            foreach (KeyValuePair<TKey, TValue> item in dictionary)
            {
                XElement xItemElement = this.ValueDataController.MetaSerialize(item.Value, serializeDefaultValues, indentation + 1);
                if (xItemElement == null)
                {
                    continue;
                }
                xItemElement.Name = "Item";
                XAttribute[] xExistingAttributes = xItemElement.Attributes().ToArray();
                xItemElement.RemoveAttributes();
                xItemElement.SetAttributeValue("key", item.Key.ToString());
                xExistingAttributes.ForEach(x => xItemElement.SetAttributeValue(x.Name, x.Value));
                xDictionaryElement.Add(xItemElement);
            }
            return xDictionaryElement;
        }
        #endregion MetaSerialize
    }
}
