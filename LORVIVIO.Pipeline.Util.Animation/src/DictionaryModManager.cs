/*
 * Loads the animation dictionary modification metadata once per run into a singleton. The result
 * is a list of excluded dictionary names and, for each root namespace, a collection of dictionary
 * units, each holding included items and excluded aliases. InitWith deserialises the mod file
 * against the CDictionaryDefs structure loaded from the branch's animation metadata definitions,
 * then walks the resulting tunables. It replaces both maps only if every step completes. The
 * collections look things up through Equals overrides: units match by lowercased file name, and
 * items match by path, basename and override name together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.Pipeline.Util.Animation
{

    /// <summary>
    /// Collection of dictionary units
    /// </summary>
    public sealed class DictionaryUnitCollection : IEnumerable<IDictionaryUnit>
    {
        #region Methods

        /// <summary>
        /// Add a dictionary unit to the collection
        /// </summary>
        public void Add(IDictionaryUnit unit)
        {
            // Duplicates are not rejected; FindDictionaryNamed returns the first unit that
            // matches.
            _Items.Add(unit);
        }

        /// <summary>
        /// Find the dictionary unit with the specified name
        /// </summary>
        public IDictionaryUnit FindDictionaryNamed(string name)
        {
            foreach (IDictionaryUnit dictUnit in _Items)
            {
                // string.Equals is ordinal and case-sensitive, while DictionaryName is stored
                // lowercased, so a search for "Walk_Set" finds nothing when the unit holds
                // "walk_set".
                if (dictUnit.DictionaryName.Equals(name))
                {
                    return dictUnit;
                }
            }
            // Returns null both when the collection is empty and when no name matches.
            return null;
        }

        /// <summary>
        /// Check whether the dictionary unit is part of this collection
        /// </summary>
        public bool Contains(ref IDictionaryUnit inUnit)
        {
            foreach (IDictionaryUnit dictUnit in _Items)
            {
                // Uses the stored unit's Equals; for DictionaryUnit that means the same
                // DictionaryName, so units loaded under different roots with the same file name
                // count as equal.
                if (dictUnit.Equals(inUnit))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion // Methods

        #region IEnumerable<IDictionaryUnit> Interface Implmentation

        /// <summary>
        /// Return a generic enumerator for this unit list
        /// </summary>
        public IEnumerator<IDictionaryUnit> GetEnumerator()
        {
            // Hands out the list's own enumerator, so adding units while enumerating throws
            // InvalidOperationException.
            return _Items.GetEnumerator();
        }

        /// <summary>
        /// Return a non generic enumerator for this unit list
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }

        #endregion // IEnumerable<IDictionaryUnit> Interface Implmentation

        #region Private Data

        /// <summary>
        /// Internal items list
        /// </summary>
        private List<IDictionaryUnit> _Items = new List<IDictionaryUnit>();

        #endregion // Private Data
    } // DictionaryUnitCollection

    /// <summary>
    /// Collection of dictionary items
    /// </summary>
    public sealed class DictionaryItemCollection : IEnumerable<DictionaryItem>
    {
        #region Methods

        /// <summary>
        /// Check whether the dictionary item is part of this collection
        /// </summary>
        public bool Contains(ref DictionaryItem inUnit)
        {
            foreach (DictionaryItem dictItem in _Items)
            {
                // Delegates to DictionaryItem.Equals, which requires path, basename and override
                // name all to match.
                if (dictItem.Equals(inUnit))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion // Methods

        #region IEnumerable<DictionaryItem> Interface Implmentation

        /// <summary>
        /// Return a generic enumerator for this item list
        /// </summary>
        public IEnumerator<DictionaryItem> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        /// <summary>
        /// Return a non generic enumerator for this item list
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }

        #endregion // IEnumerable<DictionaryItem> Interface Implmentation

        #region Private Data

        /// <summary>
        /// Internal items list
        /// </summary>
        private List<DictionaryItem> _Items = new List<DictionaryItem>();

        #endregion // Private Data
    } // DictionaryItemCollection

    /// <summary>
    /// A dictionary with its included items and excluded aliases
    /// </summary>
    public sealed class DictionaryUnit : IDictionaryUnit
    {
        #region Private Data
        /// <summary>
        /// Backing field for DictionaryName; it always holds the lowercased form written by the
        /// private setter.
        /// </summary>
        private string _Dictionary;
        /// <summary>
        /// Root namespace exactly as read from metadata; unlike the key in
        /// DictionaryModManager.DictionaryUnits, it is not lowercased.
        /// </summary>
        private readonly string m_Rootname;
        #endregion // Private Data

        #region Accessors
        public string Rootname
        {
            get { return m_Rootname; }
        }

        public string DictionaryName
        {
            get { return _Dictionary; }
            // Lowercases with the current culture; a null value throws NullReferenceException
            // here.
            private set { _Dictionary = value.ToLower(); }
        }

        /// <summary>
        /// Stored as given; InitWith passes the raw dictionaryname string from metadata, which may
        /// be a bare file name rather than a full path.
        /// </summary>
        public string MainDictionaryPath { get; private set; }

        /// <summary>
        /// AddInclusion casts this back to List&lt;DictionaryItem&gt;; if any other collection type
        /// is assigned through this setter, the cast yields null and the Add call throws.
        /// </summary>
        public IEnumerable<DictionaryItem> Inclusions { get; set; }

        public IEnumerable<string> Exclusions { get; set; }
        #endregion //Accessors

        #region Constructor

        /// <param name="rootname">Root, e.g. base, DLC etc</param>
        /// <param name="mainDictionarypath">Path to main dictionary</param>
        public DictionaryUnit(string rootname, string mainDictionarypath)
        {
            // Both lists are created here so that AddInclusion and AddExclusion can cast them back
            // to List and append.
            Inclusions = new List<DictionaryItem>();
            Exclusions = new List<string>();

            m_Rootname = rootname;
            MainDictionaryPath = mainDictionarypath;
            // Name is derived from the path, for example "dir\Walk_Set" gives "walk_set"; a null
            // path makes GetFileName return null and the setter throw.
            DictionaryName = Path.GetFileName(MainDictionaryPath);
        }

        #endregion //Constructor

        #region Methods

        public void AddInclusion(DictionaryItem dictionaryItem)
        {
            (Inclusions as List<DictionaryItem>).Add(dictionaryItem);
        }

        public void AddExclusion(string alias)
        {
            (Exclusions as List<string>).Add(alias);
        }

        #endregion // Methods

        #region Operator Equality

        /// <summary>
        /// Equality based only on dictionary name
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            DictionaryUnit other = obj as DictionaryUnit;
            if (other == null)
            {
                return (false);
            }

            // Runs after the type check, so an object of any other type returns false before
            // reaching this shortcut.
            if (Object.ReferenceEquals(this, obj))
            {
                return (true);
            }

            // Only the lowercased names are compared; root, path, inclusions and exclusions play
            // no part in equality.
            if (DictionaryName == other.DictionaryName)
            {
                return (true);
            }
            return (false);
        }
        #endregion // Operator Equality
    } // DictionaryUnit

    /// <summary>
    /// Fields are set only in the constructor, so an item never changes after creation.
    /// </summary>
    public class DictionaryItem
    {
        private readonly string m_Path;
        private readonly string m_Basename;
        private readonly string m_OverrideName;

        public string Path
        {
            get { return (m_Path); }
        }

        public string Basename
        {
            get { return (m_Basename); }
        }

        public string OverrideName
        {
            get { return (m_OverrideName); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DictionaryItem(string path, string basename, string overridename)
        {
            m_Path = path;
            m_Basename = basename;
            m_OverrideName = overridename;
        }

        public override Boolean Equals(Object obj)
        {
            DictionaryItem other = obj as DictionaryItem;
            if (other == null)
            {
                return (false);
            }

            if (Object.ReferenceEquals(this, obj))
            {
                return (true);
            }
            // Each field is compared ordinally and case-sensitively, and two null fields count as
            // equal.
            if ((Path == other.Path) && (Basename == other.Basename) && (OverrideName == other.OverrideName))
            {
                return (true);
            }
            return (false);
        }
    } // DictionaryItem

    /// <summary>
    /// Singleton used to manage all edited and excluded dictionaries
    /// </summary>
    public sealed class DictionaryModManager
    {
        #region Singleton

        /// <summary>
        /// Created once by the static initialiser; the private constructor stops other instances
        /// being made.
        /// </summary>
        private static readonly DictionaryModManager _Instance = new DictionaryModManager();

        public static DictionaryModManager Instance
        {
            get { return _Instance; }
        }
        #endregion // Singleton

        #region Metadata Tunable Names

        /// <summary>
        /// Member names that InitWith looks up inside each structure tunable of the mod file.
        /// </summary>
        private static readonly String TUNABLE_ROOT_NAME = "namespace";
        private static readonly String TUNABLE_DICTIONARIES = "dictionaries";
        private static readonly String TUNABLE_DICT_NAME = "dictionaryname";
        private static readonly String TUNABLE_INCLUSIONS = "inclusions";
        private static readonly String TUNABLE_EXCLUSIONS = "exclusions";
        private static readonly String TUNABLE_PATH = "path";
        private static readonly String TUNABLE_LISTINGS = "listings";
        private static readonly String TUNABLE_BASENAME = "basename";
        private static readonly String TUNABLE_OVERRIDENAME = "overridename";

        #endregion // Metadata Tunable Names

        #region Private Data

        /// <summary>
        /// Keyed by lowercased root namespace; InitWith replaces the whole map rather than merging
        /// into it.
        /// </summary>
        private Dictionary<string, DictionaryUnitCollection> m_DictionaryUnits;
        private IEnumerable<string> m_ExcludedDictionaries;

        public Dictionary<string, DictionaryUnitCollection> DictionaryUnits
        {
            get { return (m_DictionaryUnits); }
        }

        public IEnumerable<string> ExcludedDictionaries
        {
            get { return (m_ExcludedDictionaries); }
        }

        /// <summary>
        /// Ensure that this manager is only initialised once per run
        /// </summary>
        private static bool m_Initialised = false;

        /// <summary>
        /// Logging context
        /// </summary>
        private static readonly string LOG_CTX = "Animation:DictionaryModificationManager";

        #endregion // Private Data

        #region Constructor(s)

        /// <summary>
        /// Private constructor
        /// </summary>
        private DictionaryModManager()
        {
            m_DictionaryUnits = new Dictionary<String, DictionaryUnitCollection>();
            m_ExcludedDictionaries = new List<string>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
                
        /// <summary>
        /// After the first call this returns true at once without reloading, even when that first
        /// call failed; the branch and file passed to later calls are ignored.
        /// </summary>
        public bool InitWith(IBranch branch, String dictionaryModFile, IUniversalLog log)
        {
            if (m_Initialised)
            {
                return (true);
            }

            // Stays false if any step below throws, because the catch falls through to the return
            // with the value unchanged.
            bool success = false;

            try
            {
                log.ProfileCtx(LOG_CTX, "Loading animation dictionary modification metadata.");
                //Set up metadata environment
                StructureDictionary dictionary = new StructureDictionary();
                // Builds the definitions folder from the branch, for example Metadata "M" gives
                // "M\definitions\tools\animation".
                string animMetaDefFilePath = Path.Combine(branch.Metadata, "definitions", "tools", "animation");

                dictionary.Load(branch, animMetaDefFilePath);
                Structure animMetaDefs = dictionary["CDictionaryDefs"];
                MetaFile animMetaFile = new MetaFile(animMetaDefs);
                animMetaFile.Deserialise(dictionaryModFile);

                // Closes the profile opened above; it is skipped when loading throws.
                log.ProfileEnd();

                // If either member is missing or is not an ArrayTunable, the as cast gives null
                // and the loops below throw into the catch.
                ArrayTunable excludedDicts = Tunable.FindFirstStuctureNamed("excludedDictionaries", animMetaFile.Members) as ArrayTunable;
                ArrayTunable editedDicts = Tunable.FindFirstStuctureNamed("editedDictionaries", animMetaFile.Members) as ArrayTunable;

                #region Load Excluded Dict List

                List<string> exDict = new List<string>();
                foreach (ITunable item in excludedDicts.Items)
                {
                    // Names are lowercased with the current culture, so callers must lowercase
                    // before comparing against this list.
                    exDict.Add(((item as StringTunable).Value.ToLower(CultureInfo.CurrentCulture)));
                }
                #endregion // Load Excluded Dict List

                #region Load Edited Dict Map

                // Results are built in locals, so the manager's maps stay untouched until the
                // whole file has parsed.
                Dictionary<String, DictionaryUnitCollection> loadedDict = new Dictionary<String, DictionaryUnitCollection>();
                foreach (ITunable entry in (editedDicts as ArrayTunable).Items)
                {
                    StructureTunable rootSTune = (entry as StructureTunable);
                    string rootname = ((rootSTune[TUNABLE_ROOT_NAME]) as StringTunable).Value;
                    ArrayTunable dictArrayTunable = (rootSTune[TUNABLE_DICTIONARIES] as ArrayTunable);

                    DictionaryUnitCollection dictionaries = new DictionaryUnitCollection();

                    foreach (ITunable dictEntry in dictArrayTunable.Items)
                    {
                        StructureTunable dictSTune = (dictEntry as StructureTunable);
                        string filename = ((dictSTune[TUNABLE_DICT_NAME]) as StringTunable).Value;
                        // The metadata file name becomes the unit's main dictionary path, and its
                        // lowercased file name becomes the unit's DictionaryName.
                        IDictionaryUnit dictUnit = new DictionaryUnit(rootname, filename);
                        ArrayTunable inclusionArray = (dictSTune[TUNABLE_INCLUSIONS] as ArrayTunable);

                        #region Load included anims or clips
                        //iterate over inclusion array, adding clips or animations to the inclusions list
                        foreach (ITunable incEntry in inclusionArray.Items)
                        {
                            StringTunable pathString = ((((StructureTunable) incEntry)[TUNABLE_PATH]) as StringTunable);
                            ArrayTunable listings = ((((StructureTunable) incEntry)[TUNABLE_LISTINGS]) as ArrayTunable);

                            foreach (ITunable listing in listings.Items)
                            {
                                StringTunable baseName = ((((StructureTunable)listing)[TUNABLE_BASENAME]) as StringTunable);
                                StringTunable overrideName = ((((StructureTunable)listing)[TUNABLE_OVERRIDENAME]) as StringTunable);

                                // Clears the override when it is missing or equals the basename
                                // ignoring case, for example basename "Walk" with override "walk"
                                // gives "". The change is written back into the tunable itself.
                                if (overrideName.Value == null || baseName.Value.ToLower().Equals(overrideName.Value.ToLower()))
                                {
                                    overrideName.Value = String.Empty;
                                }
                                // The path comes from the enclosing inclusion entry and is shared
                                // by all of that entry's listings.
                                DictionaryItem dictItem = new DictionaryItem(pathString.Value, baseName.Value, overrideName.Value);
                                (dictUnit as DictionaryUnit).AddInclusion(dictItem);
                            }
                        }

                        #endregion // Load included anims or clips

                        #region Load Excluded anims or clips
                        // Excluded aliases are lowercased with the current culture, matching the
                        // lowercasing of the excluded dictionary names.
                        ArrayTunable exclusionArrayTune = (dictSTune[TUNABLE_EXCLUSIONS] as ArrayTunable);
                        foreach (ITunable excItem in exclusionArrayTune.Items)
                        {
                            (dictUnit as DictionaryUnit).AddExclusion(((excItem as StringTunable).Value.ToLower(CultureInfo.CurrentCulture)));
                        }

                        #endregion // Load Excluded anims or clips

                        //Add DictUnit to DictUnits
                        dictionaries.Add(dictUnit);
                    }

                    // Dictionary.Add throws ArgumentException for a repeated root, even one
                    // differing only in case such as "Base" and "base", which abandons the whole
                    // load.
                    loadedDict.Add(rootname.ToLower(), dictionaries);
                }
                // Reached only after every entry has parsed, so a failure keeps the previous,
                // initially empty, maps.
                m_ExcludedDictionaries = exDict;
                m_DictionaryUnits = loadedDict;
                success = true;
                #endregion // Load Edited Dict Map

            }
            catch (Exception ex)
            {
                log.ExceptionCtx(LOG_CTX, ex, "Exception loading dictionary modification metadata  from {0}.", 
                    dictionaryModFile);
            }

            // Set even after a failure, so a failed load is never retried during the run.
            m_Initialised = true;
            return (success);
        }
        #endregion // Controller Methods
    } // DictionaryModManager
} // LORVIVIO.Pipeline.Util.Animation namespace
