using LORVIVIO.Base.IO;
using LORVIVIO.Base.Math;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

/// <summary>
/// Utilty class to read an IDE file into memory; for querying data from without loading a full SceneXml structure in
/// memory.
/// </summary>
namespace LORVIVIO.SceneXml.MapExport.Util
{
    /// <summary>
    /// Utility class to read an IDE file into memory; for querying from without loading a full SceneXml structure in
    /// memory.
    /// </summary>
    public class IDEReaderBasic
    {
        #region Private Enum Declarations
        /// <summary>
        /// Store unique section.  We ignore this part of the IDE file for now.
        /// </summary>
        enum IDESection
        {
            Ignore,
            Objects,
            TimeObjects,
            AnimObjects,
            TimeAnimObjects,
            MiloObjects
        };
        #endregion // Private Enum Declarations

        #region Private Class Members
        /// <summary>
        /// Mapping of map sections to list of object names.
        /// </summary>
        private Dictionary<string, List<string>> m_dObjectNames;

        /// <summary>
        /// Mapping of map sections to list of texture dictionary names.
        /// </summary>
        private Dictionary<string, List<string>> m_dTXDNames;

        private Dictionary<string, BoundingBox3f> ObjectBounds;

        private string m_sPathPrefix;

        /// <summary>
        /// Mapping of archetype names to LOD distances.
        /// </summary>
        private Dictionary<string, float> m_dLODDistances;
        #endregion // Private Class Members

        #region Public Class Properties
        /// <summary>
        /// Mapping of map sections to list of object names.
        /// </summary>
        public Dictionary<string, List<string>> ObjectNames
        {
            get { return m_dObjectNames; }
        }

        /// <summary>
        /// Mapping of map sections to list of texture dictionary names.
        /// </summary>
        public Dictionary<string, List<string>> TXDNames
        {
            get { return m_dTXDNames; }
            private set { m_dTXDNames = value; }
        }
        #endregion // Public Class Properties

        #region Constructor
        /// <summary>
        /// IDE reader constructor; specifying the path prefix to the IDE files.
        /// </summary>
        /// <param name="pathPrefix"></param>
        public IDEReaderBasic(string pathPrefix)
        {
            // Parsing runs inside the constructor, so a malformed number in any file makes
            // construction throw, because float.Parse is not guarded.
            this.m_sPathPrefix = pathPrefix;
            this.m_dLODDistances = new Dictionary<string, float>();
            this.m_dObjectNames = new Dictionary<string, List<string>>();
            this.TXDNames = new Dictionary<string, List<string>>();
            this.ObjectBounds = new Dictionary<string, BoundingBox3f>();
            Parse();
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        /// Get LOD distance for a specific object.
        /// </summary>
        /// <param name="object_name"></param>
        public float GetLODDistance(String object_name)
        {
            // All keys are stored lower-cased, so lookups are case-insensitive. A name with no
            // entry returns 0, not an error.
            if (!m_dLODDistances.ContainsKey(object_name.ToLower()))
                return (0);
            return (m_dLODDistances[object_name.ToLower()]);
        }

        public bool HasLODDistance(String object_name)
        {
            return (m_dLODDistances.ContainsKey(object_name.ToLower()));
        }

        /// <summary>
        /// Get bounding box for a specific object.
        /// </summary>
        /// <param name="object_name"></param>
        public BoundingBox3f GetBoundingBox(String object_name)
        {
            // A missing name returns a default-constructed box. Use HasBoundingBox to tell that
            // apart from a real entry.
            if (!HasBoundingBox(object_name.ToLower()))
                return (new BoundingBox3f());
            return (ObjectBounds[object_name.ToLower()]);
        }

        public bool HasBoundingBox(String object_name)
        {
            return (ObjectBounds.ContainsKey(object_name.ToLower()));
        }
        #endregion // Public Methods
        
        #region Private Methods
        private void Parse()
        {
            // Matches every .ide file under the prefix; the true argument is passed for a
            // recursive search. Files that share a base name in different folders overwrite each
            // other's section lists.
            string[] ides = FindUtil.Find(Path.Combine(this.m_sPathPrefix, "*.ide"), true);

            foreach (string ide in ides)
                ParseFile(ide);
        }

        private void ParseFile(string filename)
        {
            // The section key is the file name without its extension, for example "props" for
            // "a/props.ide".
            string section = System.IO.Path.GetFileNameWithoutExtension(filename);
            IDESection sectionType = IDESection.Ignore;

            using (StreamReader sr = new StreamReader(filename))
            {
                m_dObjectNames[section] = new List<string>();
                m_dTXDNames[section] = new List<string>();

                String line = String.Empty;
                while ((line = sr.ReadLine()) != null)
                {
                    if (String.IsNullOrEmpty(line))
                        continue;
                    if (line.StartsWith("#"))
                        continue;

                    // Section headers must match exactly. There is no trimming and no case
                    // folding, so "OBJS" or "objs " is read as a data line of the current section.
                    if ("objs" == line)
                        sectionType = IDESection.Objects;
                    else if ("tobj" == line)
                        sectionType = IDESection.TimeObjects;
                    else if ("anim" == line)
                        sectionType = IDESection.AnimObjects;
                    else if ("tanm" == line)
                        sectionType = IDESection.TimeAnimObjects;
                    else if ("mlo" == line)
                        sectionType = IDESection.MiloObjects;
                    else if ("end" == line)
                    {
                        sectionType = IDESection.Ignore;
                        continue;
                    }
                    else if (IDESection.Ignore != sectionType)
                    {
                        String[] tokens = line.Split(new char[] { ',' });
                        // Lines with fewer than three fields are skipped. Each case below also
                        // skips lines too short for it: objs and tobj lines need 11 fields, and
                        // anim and tanm lines need 12.
                        if (tokens.Length < 3)
                            continue;   // Invalid data line.

                        String object_name = String.Empty;
                        if (tokens.Length > 0)
                            object_name = tokens[0].ToLower();

                        switch (sectionType)
                        {
                            case IDESection.Ignore:
                                continue;
                            case IDESection.Objects:
                                // The code below reads up to tokens[10], so 11 fields are needed.
                                if (tokens.Length < 11)
                                    continue;

                                // Texture dictionary names are kept unique per section. Object
                                // names are appended without a duplicate check.
                                if (!m_dTXDNames[section].Contains(tokens[1].ToLower()))
                                    m_dTXDNames[section].Add(tokens[1].ToLower());
                                m_dObjectNames[section].Add(object_name);
                                // LOD distances and bounds are global across all files, so a name
                                // repeated in a later file overwrites the earlier value.
                                m_dLODDistances[object_name] = float.Parse(tokens[2], CultureInfo.InvariantCulture);
                                Vector3f bmin = new Vector3f(float.Parse(tokens[5], CultureInfo.InvariantCulture), float.Parse(tokens[6], CultureInfo.InvariantCulture), float.Parse(tokens[7], CultureInfo.InvariantCulture));
                                Vector3f bmax = new Vector3f(float.Parse(tokens[8], CultureInfo.InvariantCulture), float.Parse(tokens[9], CultureInfo.InvariantCulture), float.Parse(tokens[10], CultureInfo.InvariantCulture));
                                ObjectBounds[object_name] = new BoundingBox3f(bmin, bmax);
                                break;
                            // A tobj line reads up to tokens[10], so shorter lines are skipped.
                            case IDESection.TimeObjects:
                                if (tokens.Length < 11)
                                    continue;
                                if (!m_dTXDNames[section].Contains(tokens[1].ToLower()))
                                    m_dTXDNames[section].Add(tokens[1].ToLower());
                                m_dObjectNames[section].Add(tokens[0].ToLower());
                                m_dLODDistances[object_name] = float.Parse(tokens[2], CultureInfo.InvariantCulture);
                                bmin = new Vector3f(float.Parse(tokens[5], CultureInfo.InvariantCulture), float.Parse(tokens[6], CultureInfo.InvariantCulture), float.Parse(tokens[7], CultureInfo.InvariantCulture));
                                bmax = new Vector3f(float.Parse(tokens[8], CultureInfo.InvariantCulture), float.Parse(tokens[9], CultureInfo.InvariantCulture), float.Parse(tokens[10], CultureInfo.InvariantCulture));
                                ObjectBounds[object_name] = new BoundingBox3f(bmin, bmax);
                                break;
                            case IDESection.AnimObjects:
                                if (tokens.Length < 12)
                                    continue;

                                if (!m_dTXDNames[section].Contains(tokens[1].ToLower()))
                                    m_dTXDNames[section].Add(tokens[1].ToLower());
                                m_dObjectNames[section].Add(tokens[0].ToLower());
                                // In anim and tanm lines the LOD distance sits one field later
                                // than in objs, at index 3, and the bounds start at index 6
                                // instead of 5.
                                m_dLODDistances[object_name] = float.Parse(tokens[3], CultureInfo.InvariantCulture);
                                bmin = new Vector3f(float.Parse(tokens[6], CultureInfo.InvariantCulture), float.Parse(tokens[7], CultureInfo.InvariantCulture), float.Parse(tokens[8], CultureInfo.InvariantCulture));
                                bmax = new Vector3f(float.Parse(tokens[9], CultureInfo.InvariantCulture), float.Parse(tokens[10], CultureInfo.InvariantCulture), float.Parse(tokens[11], CultureInfo.InvariantCulture));
                                ObjectBounds[object_name] = new BoundingBox3f(bmin, bmax);
                                break;
                            case IDESection.TimeAnimObjects:
                                if (tokens.Length < 12)
                                    continue;

                                if (!m_dTXDNames[section].Contains(tokens[1].ToLower()))
                                    m_dTXDNames[section].Add(tokens[1].ToLower());
                                m_dObjectNames[section].Add(tokens[0].ToLower());
                                m_dLODDistances[object_name] = float.Parse(tokens[3], CultureInfo.InvariantCulture);
                                bmin = new Vector3f(float.Parse(tokens[6], CultureInfo.InvariantCulture), float.Parse(tokens[7], CultureInfo.InvariantCulture), float.Parse(tokens[8], CultureInfo.InvariantCulture));
                                bmax = new Vector3f(float.Parse(tokens[9], CultureInfo.InvariantCulture), float.Parse(tokens[10], CultureInfo.InvariantCulture), float.Parse(tokens[11], CultureInfo.InvariantCulture));
                                ObjectBounds[object_name] = new BoundingBox3f(bmin, bmax);
                                break;
                            case IDESection.MiloObjects:
                                // Interior lines contribute only a LOD distance, from field 5, and
                                // only when at least six fields are present. No bounds or texture
                                // dictionary is recorded for them.
                                if (tokens.Length >= 6)
                                    m_dLODDistances[object_name] = float.Parse(tokens[5], CultureInfo.InvariantCulture);
                                break;
                        }                        
                    }
                }
            }
        }
        #endregion // Private Methods
    }
} // LORVIVIO.SceneXml.MapExport.Util
