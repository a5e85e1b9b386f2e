/*
 * Loads an ini-style text file into memory as a map from section heading to an ordered list of
 * key/value pairs, and answers lookups against that map. Open or TryOpen builds the instance
 * through the private constructor and then parses the file line by line. CreateSection and GetList
 * switch the section that later lines are added to. Once loading is done, GetValue, GetEntries and
 * HasBlankEntries read the map, and nothing here writes changes back to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LORVIVIO.Base.Win32
{
    /// <summary>
    /// Class for reading from and writing to an ini-file.
    /// </summary>
    [Obsolete("Use LORVIVIO.Base.IO.IniFile instead.")]
    public class IniFile
    {
        #region Public Classes

        /// <summary>
        /// A list rather than a dictionary, so entries stay in file order and a repeated key is
        /// kept as a second entry.
        /// </summary>
        public class KeyValueList : List<KeyValuePair<String, String>>
        {
        }

        #endregion Public Classes

        #region Private Fields 

        /// <summary>
        /// Ini File data stored as a System.Collections.Generic.Dictionary.
        /// </summary>
        private Dictionary<String, KeyValueList> m_iniFile;

        /// <summary>
        /// Changing this through Filename does not reload or clear the parsed data.
        /// </summary>
        private String m_filename;

        #endregion Private Fields

        #region Properties

        public bool HasBlankEntries
        {
            get
            {
                // An instance with no sections at all counts as blank, so a missing or unreadable
                // file reports true.
                if (m_iniFile.Count == 0)
                    return true;

                bool hasBlankEntry = false;

                foreach (String entry in m_iniFile.Keys)
                {
                    KeyValueList entryList = m_iniFile[entry];
                    // A value counts as blank when it is null or empty. A section with no entries
                    // at all does not make this true.
                    IEnumerable<KeyValuePair<String, String>> blankValues = entryList.Where(strKvp => String.IsNullOrEmpty(strKvp.Value));
                    if (blankValues.Any())
                    {
                        hasBlankEntry = true;
                        break;
                    }
                }

                return hasBlankEntry;
            }
        }

        /// <summary>
        /// Get or set the ini file path.
        /// </summary>
        public String Filename
        {
            get 
            {
                return m_filename;
            }
            set
            {
                m_filename = value;
            }
        }
        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Private constructor; use IniFile.Open to construct an IniFile.
        /// </summary>
        private IniFile(String filename)
        {
            m_filename = filename;
            m_iniFile = new Dictionary<String, KeyValueList>();
        }

        #endregion // Constructor(s)

        #region Controller Methods

        public static IniFile Open(String filename)
        {
            IniFile iniFile = new IniFile(filename);

            // Parse file.
            if (File.Exists(filename))
            {
                // FileShare.ReadWrite lets the file be read even while another process has it open
                // for writing.
                using (Stream stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Stays null until the first heading, so key/value lines that come before any
                    // heading are skipped.
                    KeyValueList list = null;
                    // Create an instance of StreamReader to read from a file.
                    // The using statement also closes the StreamReader.
                    using (TextReader tr = new StreamReader(stream))
                    {
                        // Read lines from the file until 
                        // the end of the file is reached.
                        String line = String.Empty;
                        while ((line = tr.ReadLine()) != null)
                        {
                            if (line.StartsWith("["))
                            {
                                // Removes every bracket anywhere in the line without trimming it,
                                // so "[Main]" becomes "Main" and "[Main] x" becomes "Main x".
                                String heading = line.Replace("[", "").Replace("]", "");
                                // When a heading repeats, CreateSection returns false and GetList
                                // returns the existing list, so entries from both blocks are
                                // merged into one section.
                                iniFile.CreateSection(heading);
                                list = iniFile.GetList(heading);
                            }
                            else
                            {
                                if (list == null)
                                    continue;

                                // With a limit of 2, "path=a=b" gives key "path" and value "a=b".
                                // Lines with no '=' are skipped, including blank lines. Nothing is
                                // trimmed, so "k = v" gives "k " and " v".
                                String[] result = line.Split("=".ToCharArray(), 2);
                                if (result.Length < 2)
                                    continue;

                                String key = result[0];
                                String value = result[1];
                                list.Add(new KeyValuePair<string, string>(key, value));
                            }
                        }
                    }
                }
            }

            return iniFile;
        }

        public static IniFile TryOpen(String filename)
        {
            IniFile iniFile = null;
            try
            {
                iniFile = Open(filename);
                return iniFile;
            }
            catch
            {
                // Any exception from Open yields an empty instance that keeps the filename, so
                // callers never get null. A missing file already gives an empty instance from Open
                // itself.
                return new IniFile(filename);
            }
        }

        /// <summary>
        /// Create a new heading (Section).
        /// </summary>
        public bool CreateSection(String sectionName)
        {
            // A duplicate name leaves the existing section and its entries untouched.
            if (m_iniFile.ContainsKey(sectionName))
                return false;

            m_iniFile.Add(sectionName, new KeyValueList());
            return true;
        }

        public String GetValue(String sectionName, String entryKey)
        {
            if (m_iniFile.ContainsKey(sectionName))
            {
                KeyValueList entryList = m_iniFile[sectionName];
                // Key matching is case-sensitive, and the first match wins. Find returns a default
                // pair when nothing matches, so a missing key gives null while a missing section
                // gives String.Empty.
                KeyValuePair<String, String> entry = entryList.Find(kvp => kvp.Key.Equals(entryKey));
                return entry.Value;
            }
            return String.Empty;
        }

        /// <summary>
        /// This is a deferred iterator: the lookup runs when the result is enumerated, and an
        /// unknown section yields nothing.
        /// </summary>
        public IEnumerable<KeyValuePair<String, String>> GetEntries(String sectionName)
        {
            if (m_iniFile.ContainsKey(sectionName))
            {
                foreach (KeyValuePair<String, String> item in m_iniFile[sectionName])
                    yield return item;
            }
        }

        private KeyValueList GetList(String sectionName)
        {
            // Throws KeyNotFoundException for an unknown section; Open calls this only right after
            // CreateSection has ensured the section exists.
            return m_iniFile[sectionName];
        }

        #endregion // Controller Methods
    } // IniFile
}
