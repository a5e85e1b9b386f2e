/*
 * Stores report results on disk, one folder per report and one file per key. BinaryFileCache maps
 * a key to a file in its directory named by key.ToString(). The file holds the value's
 * assembly-qualified type name, then the DataContract serialization of the value. ReportCache
 * creates a BinaryFileCache lazily for each report name under its base directory and sends every
 * call to it. CreateHashKey turns a set of report parameters into an MD5 hex string, so equal
 * parameter sets give the same file name whatever order they arrive in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Dto.Reports;
using LORVIVIO.Statistics.Server.Report;

namespace LORVIVIO.Statistics.Server.Extensions
{

    /// <summary>
    /// Provides a way of storing cached items as files on disk.
    /// </summary>
    public class BinaryFileCache<TKey>
    {
        #region Members
        /// <summary>
        /// Every cached item is a file directly in this folder. The constructor creates the folder
        /// if it does not exist.
        /// </summary>
        private readonly string m_directory;
        #endregion // Members

        #region Properties
        /// <summary>
        /// Default indexer.
        /// </summary>
        public object this[TKey key]
        {
            get
            {
                // Presence is decided by the file existing. A file that exists but cannot be read
                // still passes this check, and the getter then returns null.
                if (!ContainsKey(key))
                {
                    throw new KeyNotFoundException(String.Format("Key '{0}' not found in cache located at '{1}'.", new[] { key.ToString(), m_directory }));
                }
                return RetrieveItemFromCache(key);
            }
            // Unlike Add, the setter overwrites an existing entry, because FileMode.Create
            // truncates the file.
            set { AddItemToCache(key, value); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor, using a base directory in which all chache objects are stored.
        /// </summary>
        public BinaryFileCache(String directory)
        {
            m_directory = directory;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Determines if the cache contains a item with the specified key.
        /// </summary>
        public bool ContainsKey(TKey key)
        {
            // The key's ToString() must be a valid file name. Keys whose strings are equal share
            // one file.
            return File.Exists(GetFilenameForKey(key));
        }

        /// <summary>
        /// Adds an item to the cache.
        /// </summary>
        public void Add(TKey key, Object value)
        {
            // Add refuses to overwrite; it throws ArgumentException when the key's file already
            // exists.
            if (ContainsKey(key))
            {
                throw new ArgumentException(String.Format("Key with value {0} already exists in the cache.", key));
            }
            AddItemToCache(key, value);
        }

        public void Remove(TKey key)
        {
            // File.Delete does not throw when the file is absent, so removing a missing key does
            // nothing.
            File.Delete(GetFilenameForKey(key));
        }

        public bool TryGetValue(TKey key, out Object value)
        {
            if (ContainsKey(key))
            {
                // This can return true with a null value when the file fails to deserialize,
                // because RetrieveItemFromCache then deletes the file and returns null.
                value = RetrieveItemFromCache(key);
                return true;
            }
            value = null;
            return false;
        }

        public void Clear()
        {
            // Only the files directly in the folder are deleted. The folder itself and any
            // subfolders stay.
            foreach (String file in Directory.GetFiles(m_directory))
            {
                File.Delete(file);
            }
        }

        private String GetFilenameForKey(TKey key)
        {
            return Path.Combine(m_directory, key.ToString());
        }

        private void AddItemToCache(TKey key, Object value)
        {
            // The value must not be null, since its runtime type is written first.
            using (FileStream fs = new FileStream(GetFilenameForKey(key), FileMode.Create))
            {
                BinaryWriter writer = new BinaryWriter(fs);
                // BinaryWriter writes the name with a length prefix, which is how ReadString knows
                // where the name ends and the XML begins.
                writer.Write(value.GetType().AssemblyQualifiedName);
                // The flush puts the type name into the stream before the serializer writes to the
                // same FileStream behind the writer.
                writer.Flush();
                DataContractSerializer serializer = new DataContractSerializer(value.GetType());
                serializer.WriteObject(fs, value);
            }
        }

        private Object RetrieveItemFromCache(TKey key)
        {
            try
            {
                using (FileStream fs = new FileStream(GetFilenameForKey(key), FileMode.Open))
                {
                    BinaryReader reader = new BinaryReader(fs);
                    // The type is resolved from the stored name and throws if it cannot be found.
                    // That failure is handled by the catch below.
                    Type type = Type.GetType(reader.ReadString(), true);
                    DataContractSerializer serializer = new DataContractSerializer(type);
                    return serializer.ReadObject(fs);
                }
            }
            catch (Exception ex)
            {
                // Any read, type-resolution or deserialization failure is logged here.
                Log.Log__Exception(ex, "Exception while deserialising item from report cache.");
                // The unreadable entry is deleted, so the next lookup is a plain miss rather than
                // the same failure again.
                Remove(key);
                return null;
            }
        }
        #endregion // Methods
    } // BinaryFileCache<TKey>

    /// <summary>
    /// Provides a way of caching report results on disk, using a folder per report.
    /// </summary>
    public class ReportCache
    {
        private string BaseDirectory { get; set; }
        /// <summary>
        /// Created on first use for each report name and kept for the life of this object. Each
        /// entry's folder is BaseDirectory combined with the report name.
        /// </summary>
        private Dictionary<string, BinaryFileCache<string>> ReportCaches { get; set; }

        public ReportCache(string baseDirectory)
        {
            BaseDirectory = baseDirectory;
            ReportCaches = new Dictionary<string, BinaryFileCache<string>>();

            if (!Directory.Exists(baseDirectory))
            {
                Directory.CreateDirectory(baseDirectory);
            }
        }

        /// <summary>
        /// Determines if the reports cache contains a cached result.
        /// </summary>
        public bool ContainsCachedResults(string report, string key)
        {
            // Every public method except ClearReportCache creates the report's cache on demand.
            // Creating it also creates the report's folder on disk.
            if (!ReportCaches.ContainsKey(report))
            {
                ReportCaches[report] = new BinaryFileCache<string>(System.IO.Path.Combine(BaseDirectory, report));
            }

            return ReportCaches[report].ContainsKey(key);
        }

        /// <summary>
        /// Adds the results to the reports cache.
        /// </summary>
        public void AddCachedResults(string report, string key, object results)
        {
            if (!ReportCaches.ContainsKey(report))
            {
                ReportCaches[report] = new BinaryFileCache<string>(System.IO.Path.Combine(BaseDirectory, report));
            }

            ReportCaches[report].Add(key, results);
        }

        /// <summary>
        /// Removes the results from the reports cache.
        /// </summary>
        public void RemoveCachedResults(string report, string key)
        {
            if (!ReportCaches.ContainsKey(report))
            {
                ReportCaches[report] = new BinaryFileCache<string>(System.IO.Path.Combine(BaseDirectory, report));
            }

            ReportCaches[report].Remove(key);
        }

        /// <summary>
        /// Gets any cached results from the reports cache.
        /// </summary>
        public object GetCachedResults(string report, string key)
        {
            if (!ReportCaches.ContainsKey(report))
            {
                ReportCaches[report] = new BinaryFileCache<string>(System.IO.Path.Combine(BaseDirectory, report));
            }

            object value;
            // The return value of TryGetValue is ignored. A miss and an unreadable file both give
            // null.
            ReportCaches[report].TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Clears the entire cache.
        /// </summary>
        public void ClearCache()
        {
            // Each report folder is deleted recursively, contents included.
            foreach (String folder in Directory.EnumerateDirectories(BaseDirectory))
            {
                Directory.Delete(folder, true);
            }
            // The dictionary is emptied because its entries refer to folders that are now gone.
            // The next call for a report makes its folder again.
            ReportCaches.Clear();
        }

        /// <summary>
        /// Clears the cache for a specifc report.
        /// </summary>
        public void ClearReportCache(string identifier)
        {
            // Only reports already used through this object since it was created or last fully
            // cleared are cleared. For any other report the call does nothing.
            if (ReportCaches.ContainsKey(identifier))
            {
                ReportCaches[identifier].Clear();
            }
        }
        #region Helper Methods
        /// <summary>
        /// Creates a key value that can be used to identify a unique combination of parameters.
        /// </summary>
        public string CreateHashKey(System.Collections.Generic.IDictionary<ServerReportParameterInfo, object> parameters)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                IList<string> strings = new List<string>();
                // Parameters are sorted by name, so the order of the dictionary does not change
                // the key.
                foreach (KeyValuePair<ServerReportParameterInfo, object> item in parameters.OrderBy(item => item.Key.Name))
                {
                    // List parameters are turned into their items' strings, sorted and joined with
                    // commas. For example, [3,1] and [1,3] both give "1,3".
                    if (item.Key.Type.IsGenericType && item.Key.Type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        System.Collections.IList list = (System.Collections.IList)item.Value;
                        List<string> itemStrings = new List<string>();
                        foreach (object itemInList in list)
                        {
                            itemStrings.Add(itemInList.ToString());
                        }
                        itemStrings.Sort();
                        strings.Add(String.Format("{0}:{1}", item.Key.Name, String.Join(",", itemStrings)));
                    }
                    else
                    {
                        // Other values use their ToString text in the form name:value. For
                        // example, Ids=[3,1] with Platform=PS3 gives "Ids:1,3;Platform:PS3".
                        strings.Add(String.Format("{0}:{1}", item.Key.Name, item.Value));
                    }
                }
                // The joined text is hashed with MD5, which gives a fixed-length string of hex
                // digits that can be used as a file name.
                return GetMd5Hash(md5Hash, String.Join(";", strings));
            }
        }

        private string GetMd5Hash(MD5 md5Hash, string input)
        {
            // The text is hashed as UTF-8. MD5 gives 16 bytes, so the key is always 32 characters
            // long.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // Each byte becomes two lowercase hex digits. For example, byte 10 becomes "0a".
                sBuilder.Append(data[i].ToString("x2"));
            }

            return sBuilder.ToString();
        }
        #endregion // Helper Methods
    } // ReportCache
}
