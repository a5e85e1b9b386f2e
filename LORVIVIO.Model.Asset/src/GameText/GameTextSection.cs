using System;
using System.Collections.Generic;
using LORVIVIO.Model.Common.GameText;

namespace LORVIVIO.Model.Asset.GameText
{
    using Platform = LORVIVIO.Platform.Platform;

    /// <summary>
    /// Represents a game text section. When managed by a section a currently this is used
    /// within mission text and the titles scaleform movie. This section is only accessed
    /// directly by the text streaming system.
    /// </summary>
    public class GameTextSection : IGameTextSection
    {

        #region Private classes
        /// <summary>
        /// 
        /// </summary>
        private class GameTextKey : IEquatable<GameTextKey>
        {
            #region Public Properties
            /// <summary>
            /// The Label this entry is stored against
            /// </summary>
            public String Label { get; private set; }

            /// <summary>
            /// The platform this entry is stored against
            /// </summary>
            public Platform? Platform { get; private set; }
            #endregion // Public Properties

            #region Constructor(s)
            /// <summary>
            /// 
            /// </summary>
            public GameTextKey(String label, Platform? platform)
            {
                this.Label = label;
                this.Platform = platform;
            }
            #endregion // Constructor(s)

            #region GameTextKey Implementation
            public bool Equals(GameTextKey other)
            {
                // Label comparison is ordinal and case-sensitive; GameTextSection lower-cases
                // labels before building keys so lookups ignore case.
                return Object.Equals(this.Label, other.Label) &&
                    Object.Equals(this.Platform, other.Platform);
            }
            #endregion // GameTextKey Implementation

            #region Equals Override
            /// <summary>
            /// Converts the passed object to a GameTextKey and calls the typed Equals function.
            /// </summary>
            public bool Equals(Object o)
            {
                return this.Equals(o as GameTextKey);
            }
            #endregion // Equals Override

            #region Object Overrides
            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public override int GetHashCode()
            {
                // Label must be non-null here; a null label throws when the key is hashed.
                int hash = this.Label.GetHashCode();

                // A null platform leaves the hash as the label hash alone, matching the equality
                // of two null-platform keys.
                if (this.Platform != null)
                {
                    hash ^= this.Platform.GetHashCode();
                }

                return hash;
            }

            /// <summary>
            /// 
            /// </summary>
            public override string ToString()
            {
                return String.Format("{0} - {1}", this.Label, (this.Platform != null ? this.Platform.ToString() : "else"));
            }
            #endregion // Object Overrides
        }
        #endregion


        #region Private members
        /// <summary>
        /// Custom key that is used to store both the Label and the platform
        /// for a particular entry
        /// </summary>
        private IDictionary<GameTextKey, IGameTextEntry> _entries =
            new Dictionary<GameTextKey, IGameTextEntry>();
        
        /// <summary>
        /// Private name of this section; used for DLC.
        /// </summary>
        private String _name;
        #endregion // Private members

        #region Properties
        /// <summary>
        /// Name of this section (used for DLC).
        /// </summary>
        public String Name
        {
            get { return _name; }
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        public GameTextSection(String name)
        {
            _name = name;
        }
        #endregion // Constructor


        #region Public functions
        /// <summary>
        /// 
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        public string GetText(String label, Platform platform)
        {
            // Lookup is case-insensitive because labels are lower-cased both when stored and when
            // requested.
            label = label.ToLower();

            IGameTextEntry entry;
            // The exact platform variant wins; otherwise the platform-less entry is used, e.g.
            // "[hi!ps3]" serves PS3 while "[hi]" serves every other platform.
            if (_entries.TryGetValue(new GameTextKey(label, platform), out entry))
            {
                return entry.Text;
            }
            else if (_entries.TryGetValue(new GameTextKey(label, null), out entry))
            {
                return entry.Text;
            }

            throw new KeyNotFoundException(String.Format("The '{0}' section doesn't contain the '{1}' label.",
                                                          Name, label));
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="label"></param>
        /// <param name="platform"></param>
        /// <param name="text"></param>
        public void AddText(String label, Platform? platform, String text)
        {
            label = label.ToLower();
            GameTextKey key = new GameTextKey(label, platform);

            IGameTextEntry entry;
            // The first text added for a label and platform pair is kept; later duplicates are
            // silently ignored rather than replacing it.
            if (_entries.TryGetValue(key, out entry))
            {
                return;
            }

            _entries.Add(key, new GameTextEntry(label, platform, text));
        }
        #endregion // Public functions
    }
} // LORVIVIO.Model.Asset.GameText namespace
