/*
 * Named bag of properties, held in a dictionary whose reads return null for missing keys.
 */
using System;

namespace LORVIVIO.MaxUtils
{
    public class Record
    {
        public String Title { get; private set; }

        private readonly MaxObservableDictionary properties = new MaxObservableDictionary();
        
        public Record(String title)
        {
            this.Title = title;
        }
        
        /// <summary>
        /// New keys go through Add, and existing keys are updated through the indexer, so a
        /// repeated key never reaches Add.
        /// </summary>
        public void Set(String key, Object prop)
        {
            if (!this.properties.ContainsKey(key))
            {
                this.Properties.Add(key, prop);
                return;
            }

            this.properties[key] = prop;
        }

        public MaxObservableDictionary Properties
        {
            get { return properties; }
        }
    }
}
