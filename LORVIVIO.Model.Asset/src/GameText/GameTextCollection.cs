using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common.GameText;

namespace LORVIVIO.Model.Asset.GameText
{

    /// <summary>
    /// 
    /// </summary>
    public class GameTextCollection : IGameTextCollection
    {
        #region Private Constants
        /// <summary>
        /// Default section for labels with no ":section" suffix and for lookups with a null section
        /// name.
        /// </summary>
        private const String _globalSectionName = "global"; // global
        /// <summary>
        /// Appended to the language name for the single DLC file, e.g. language English gives
        /// "EnglishDLCNames.txt".
        /// </summary>
        private const String _dlcFilenamePostfix = "DLCNames";
        #endregion // Private Constants
        
        #region Private variables
        /// <summary>
        /// The branch that this collection will be sourced from
        /// </summary>
        private IBranch _branch;

        /// <summary>
        /// Private dictionary of game text sections stored by language and label section name.
        /// </summary>
        private IDictionary<Language, IList<IGameTextSection>> _sectionsPerLanguage =
            new Dictionary<Language, IList<IGameTextSection>>();
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="branch">Branch that the textual resources are sourced from.</param>
        public GameTextCollection(IBranch branch)
        {
            _branch = branch;
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        /// Returns a piece of text stored in this collection.
        /// </summary>
        /// <param name="label">Label of the text that we want to retrieve.</param>
        /// <param name="language">Language of the text that we want to retrieve.</param>
        /// <param name="sectionName">Which section of text should be searched for the label.</param>
        /// <returns>The associated piece of text.</returns>
        public string GetText(String label, Language language, LORVIVIO.Platform.Platform platform, String sectionName = null)
        {
            IList<IGameTextSection> allSections;
            // Languages are never loaded lazily; LoadLanguage must run first.
            if (!_sectionsPerLanguage.TryGetValue(language, out allSections))
            {
                throw new KeyNotFoundException("The requested language hasn't been loaded.  Make sure you call LoadLanguage() before attempting to retrieve a piece of text.");
            }

            if (sectionName == null)
            {
                sectionName = _globalSectionName;
            }

            // Section names are stored lower-cased by the parser, so the lookup name is lower-cased
            // to match.
            String lookupName = sectionName.ToLower();
            IGameTextSection section = allSections.FirstOrDefault(item => item.Name == lookupName);
            if (section == null)
            {
                throw new KeyNotFoundException(String.Format("A section with name '{0}' doesn't exist.",
                                                              sectionName));
            }

            return section.GetText(label, platform);
        }

        /// <summary>
        /// Attempts to return a piece of text stored in this collection.
        /// </summary>
        /// <param name="label">Label of the text that we want to retrieve.</param>
        /// <param name="language">Language of the text that we want to retrieve.</param>
        /// <param name="text">If the lookup is successful then the associate piece of text is stored in here otherwise null.</param>
        /// <returns>True if the lookup was successful otherwise false.</returns>
        public bool TryGetText(String label, Language language, LORVIVIO.Platform.Platform platform, out String text)
        {
            return this.TryGetText(label, language, platform, null, out text);
        }

        /// <summary>
        /// Attempts to return a piece of text stored in this collection.
        /// </summary>
        /// <param name="label">Label of the text that we want to retrieve.</param>
        /// <param name="language">Language of the text that we want to retrieve.</param>
        /// <param name="sectionName">Which section of text should be searched for the label.</param>
        /// <param name="text">If the lookup is successful then the associate piece of text is stored in here otherwise null.</param>
        /// <returns>True if the lookup was successful otherwise false.</returns>
        public bool TryGetText(String label, Language language, LORVIVIO.Platform.Platform platform, String sectionName, out String text)
        {
            // Only KeyNotFoundException becomes false; other failures, such as a null label, still
            // propagate.
            try
            {
                text = this.GetText(label, language, platform, sectionName);
                return true;
            }
            catch (KeyNotFoundException)
            {
                text = null;
                return false;
            }
        }

        /// <summary>
        /// Loads a initialises a specific language.
        /// </summary>
        /// <param name="language">The language that should be loaded.</param>
        /// <returns>True if the language has been loaded otherwise false.</returns>
        public bool LoadLanguage(Language language)
        {
            // A language loads once; later calls return true without re-reading files, so changes
            // on disk are not picked up.
            if (_sectionsPerLanguage.ContainsKey(language))
            {
                return true;
            }

            IList<IGameTextSection> sections = new List<IGameTextSection>();
            // The global section always exists, even when no file is found, so global lookups
            // report a missing label rather than a missing section.
            sections.Add(new GameTextSection(_globalSectionName));

            foreach (string filename in GetGameTextFilenames(language))
            {                
                if (File.Exists(filename))
                {
                    ParseFile(filename, sections);
                }
            }

            // The language is recorded even when no files were read, and this method never returns
            // false.
            _sectionsPerLanguage.Add(language, sections);

            return true;
        }
        #endregion // Public Methods

        #region Private Methods
        private IEnumerable<String> GetGameTextFilenames(Language language)
        {
            IProject project = _branch.Project;
            // For DLC projects the DLC names file comes first; with duplicate labels the first
            // added entry wins, so it takes precedence over the language directory.
            if (project.IsDLC)
            {
                yield return Path.Combine(_branch.Text, String.Format("{0}{1}.txt", language, _dlcFilenamePostfix));
            }

            String languageDir = Path.Combine(_branch.Text, language.ToString());
            if (Directory.Exists(languageDir))
            {
                // Directory enumeration order is not guaranteed, so which duplicate label wins
                // between files can vary.
                foreach (string filename in Directory.EnumerateFiles(languageDir, "*.txt"))
                {
                    yield return filename;
                }
            }
        }


        /// <summary>
        /// Parses a specific file loading all the text entries into specific sections that
        /// are handled within <paramref name="sections" />.
        /// </summary>
        /// <param name="filename">The file that should be parsed.</param>
        /// <param name="sections">Where the new text entries should be stored.</param>
        private void ParseFile(String filename, IList<IGameTextSection> sections)
        {
            /// Global variables used for while parsing this method
            bool inConntent = false;
            string label = null;
            string sectionName = null;
            LORVIVIO.Platform.Platform? platform = null;
            string text = null;

            // Matches "[label]", "[label:section]", "[label!platform]" or
            // "[label:section!platform]"; only word characters are allowed and the rest of the
            // line after "]" is ignored.
            Regex labelRegex = new Regex(@"^\[(?'label'\w+)(:(?'section'\w+))?(!(?'platform'\w+))?\]");

            using (StreamReader file = new StreamReader(filename))
            {
                String line;
                while ((line = file.ReadLine()) != null)
                {
                    // Lines starting with "{" are skipped wherever they appear, including inside a
                    // text body.
                    if (line.StartsWith("{") || String.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }
                    else if (line == "start")
                    {
                        inConntent = true;
                        continue;
                    }
                    else if (inConntent)
                    {
                        if (line == "end")
                        {
                            inConntent = false;
                        }
                        else
                        {
                            // each line between start and end declares a section
                            String name = line.ToLower();
                            IGameTextSection section = sections.FirstOrDefault(item => item.Name == name);
                            if (section == null)
                            {
                                section = new GameTextSection(name);
                                sections.Add(section);
                            }
                        }
                        continue;
                    }
                    else if (!line.StartsWith("["))
                    {
                        // Body lines are concatenated with no separator, so line breaks in the
                        // file do not survive; lines after an unmatched "[" line are dropped
                        // because label is null.
                        if (label != null)
                        {
                            // we are in the content of a word so just add the line to the current text
                            text += line;
                        }
                        continue;
                    }

                    // A new "[" line closes the previous entry; an entry whose body is empty is
                    // never stored.
                    if (label != null && !String.IsNullOrEmpty(text))
                    {
                        // need to store the last entry into the set of sections
                        AddText(label, platform, sectionName, text, sections);
                    }
                    
                    Match match = labelRegex.Match(line);
                    if (match.Success)
                    {
                        Group labelGroup = match.Groups["label"];
                        Group sectionGroup = match.Groups["section"];
                        Group platformGroup = match.Groups["platform"];

                        label = labelGroup.Value;
                        if (sectionGroup.Success)
                        {
                            sectionName = sectionGroup.Value.ToLower();
                        }
                        else
                        {
                            sectionName = _globalSectionName;
                        }

                        if (platformGroup.Success)
                        {
                            // Platform tags compare case-insensitively; an unknown tag becomes
                            // null, making the entry the fallback for all platforms.
                            switch (platformGroup.Value.ToLower())
                            {
                                case "ps3":
                                    platform = LORVIVIO.Platform.Platform.PS3;
                                    break;
                                case "360":
                                    platform = LORVIVIO.Platform.Platform.Xbox360;
                                    break;
                                case "pc":
                                    platform = LORVIVIO.Platform.Platform.Win32;
                                    break;
                                case "ps4":
                                    platform = LORVIVIO.Platform.Platform.PS4;
                                    break;
                                case "xb1":
                                    platform = LORVIVIO.Platform.Platform.XboxOne;
                                    break;
                                default:
                                    platform = null;
                                    break;
                            }
                        }
                        else
                        {
                            platform = null;
                        }
                        // Starting from "" rather than null lets the body check above distinguish
                        // a label with no text.
                        text = "";
                    }
                    else
                    {
                        label = null;
                    }
                }
            }

            // The last entry has no following label line to flush it, so it is stored here.
            if (label != null && !String.IsNullOrEmpty(text))
            {
                AddText(label, platform, sectionName, text, sections);
            }
        }

        /// <summary>
        /// Helper method to add the label section to the sections collection and find/create the requested section
        /// to add the new entry to.
        /// </summary>
        /// <param name="label">The new entrys label.</param>
        /// <param name="platform">Platform for the entry.</param>
        /// <param name="sectionName">The name of the section the text label belongs to.</param>
        /// <param name="text">The text belonging to the label.</param>
        /// <param name="sections">Where the label should be added.</param>
        private void AddText(String label, LORVIVIO.Platform.Platform? platform, String sectionName, String text, IList<IGameTextSection> sections)
        {
            // Sections named in "[label:section]" need no prior start/end declaration; they are
            // created on first use.
            IGameTextSection section = sections.FirstOrDefault(item => item.Name == sectionName);
            if (section == null)
            {
                section = new GameTextSection(sectionName);
                sections.Add(section);
            }

            section.AddText(label, platform, text);
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Model.Asset.GameText namespace
