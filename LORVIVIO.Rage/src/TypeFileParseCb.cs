using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.ManagedRage.File;

namespace LORVIVIO.Rage
{
    /// <summary>
    /// Information about the callback to use with a particular entity in a particular section.
    /// </summary>
    public class TypeFileCbData
    {
        #region Properties
        public string EntityName
        {
            get;
            set;
        }

        public ManagedRage.File.AsciiTokenizer Tokenizer
        {
            get;
            set;
        }
        #endregion // Properties
    } // TypeFileCbData

    /// <summary>
    /// Stored data for a specific entity and the function in the tool which
    /// will handle the entity.
    /// </summary>
    public class EntityLoaderData
    {
        #region Properties
        /// <summary>
        /// Name of the entity in the project file.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Entity callback.
        /// </summary>
        public ParserCallback Callback
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor
        public EntityLoaderData(string name, ParserCallback callback)
        {
            Name = name;
            Callback = callback;
        }
        #endregion // Constructor
    } // EntityLoaderData

    /// <summary>
    /// Section loader data.
    /// </summary>
    public class SectionLoaderData
    {
        #region Properties
        /// <summary>
        /// Name.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Enable/disable duplicate loading.
        /// </summary>
        public bool AllowDuplicates
        {
            get;
            set;
        }

        public bool Activated
        {
            get;
            set;
        }

        /// <summary>
        /// Entities to load.
        /// </summary>
        public IEnumerable<EntityLoaderData> EntityData
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor
        public SectionLoaderData(string name)
        {
            this.Name = name;
            this.EntityData = new List<EntityLoaderData>();
        }
        #endregion // Constructor
    } // End of SectionLoaderData Class

    /// <summary>
    /// This class is responsible for parsing entities in a type file sections. Entities
    /// are registered with an associated callback to perform the actual loading. This
    /// class is used to guarantee robust loading of type files as well as permitting
    /// versioning of type files through callback registration in a way that makes incremental
    /// changes to the shader system manageable. The choice here is to focus on robustness
    /// rather than performance. Note that shader *instances* do not use this class. It is
    /// only concerned with loading the various shader preset and shader group type files. If
    /// it turns out that this is not desirable, either because of loading speed, complication
    /// in the type file system, or unreliablity, it should be scraped and the decision should
    /// be made to not permit versioning between widely separated disk builds.  
    /// </summary>
    public sealed class TypeFileParser
    {
        #region Properties
        public IEnumerable<SectionLoaderData> SectionData
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        public TypeFileParser()
        {
            this.SectionData = new List<SectionLoaderData>();
        }
        #endregion // Constructor(s)

        #region Public Functions
        /// <summary>
        /// A section keeps the allowDupes value from its first registration; later calls only add
        /// entities.
        /// </summary>
        public void RegisterLoader(string sectionName, string entityName, 
            ParserCallback callback, bool allowDupes)
        {
            bool foundSection = false;
            SectionLoaderData sectionData = new SectionLoaderData("");

            foreach (SectionLoaderData section in this.SectionData)
            {
                if (section.Name.Equals(sectionName))
                {
                    sectionData = section;
                    foundSection = true;
                    break;
                }
            }

            if (!foundSection)
            {
                sectionData = new SectionLoaderData(sectionName);
                (this.SectionData as List<SectionLoaderData>).Add(sectionData);
                sectionData.AllowDuplicates = allowDupes;
                sectionData.Activated = false;
            }

            // Create and add the entity to the list for this section.
            {
                EntityLoaderData entityData = new EntityLoaderData(entityName, callback);
                (sectionData.EntityData as List<EntityLoaderData>).Add(entityData);
            }
        }

        /// <summary>
        /// Reads named sections until the input ends, or until a closing brace when stopAtBracket
        /// is set; sections with no registered loader are skipped.
        /// </summary>
        public bool ProcessTypeFile(AsciiTokenizer tokenizer, bool stopAtBracket)
        {
            // With no loaders registered, nothing is read from the tokenizer.
            if (IsEmpty)
            {
                return true;
            }

            TypeFileCbData cbData = new TypeFileCbData();
            string sectionName = string.Empty;
            bool foundSection;
            
            foreach (SectionLoaderData section in this.SectionData)
            {
                // Activation is reset per call, so it only shows which sections were seen in this
                // file.
                section.Activated = false;
            }

            int bracketLevel;

            while (true)
            {
                // Stop at the end of a bracketed section if that was requested.
                if ((stopAtBracket && Convert.ToBoolean(tokenizer.CheckToken("}",
                    true))) || (Convert.ToInt32(tokenizer.GetToken(ref sectionName, 
                    512)) == 0))
                {
                    break;
                }

                // Find this registered section (if any).
                foundSection = false;
                SectionLoaderData currentSectionData = new SectionLoaderData("");
                foreach (SectionLoaderData section in this.SectionData)
                {
                    if (section.Name.Equals(sectionName))
                    {
                        currentSectionData = section;
                        foundSection = true;
                        break;
                    }
                }

                // Bracket the section?
                bracketLevel = Convert.ToBoolean(tokenizer.CheckToken("{", true)) ? 1 : 0;
                
                if (foundSection)
                {
                    // Activated is set only for sections that do not allow duplicates.
                    currentSectionData.Activated = !currentSectionData.AllowDuplicates;

                    bool foundNoneName = false;
                    bool processEnd = false;

                    if (bracketLevel <= 0)
                    {
                        processEnd = true;
                    }

                    // Look for file entities.
                    while (!(Convert.ToBoolean(tokenizer.CheckToken("}", false))) && 
                        ((!processEnd || !foundNoneName) && 
                        (Convert.ToBoolean(tokenizer.GetToken(ref sectionName, 
                            MAX_NAMELEN)))))
                    {
                        // Load embedded entities.
                        foundNoneName = true;

                        // Look for parameter names embedded in the section.
                        if (sectionName.Equals("none"))
                        {
                            break;
                        }

                        int foundCount = 0;
                        foreach (EntityLoaderData entity in currentSectionData.EntityData)
                        {
                            // A loader named "all" takes every entity; only the first matching
                            // loader is called.
                            if (entity.Name.Equals(sectionName) || entity.Name.Equals("all"))
                            {
                                cbData.EntityName = sectionName;
                                cbData.Tokenizer = tokenizer;
                                entity.Callback(ref cbData);
                                foundCount++;
                                break;
                            }     
                        }

                        if (foundCount == 0)
                        {
                            if (WarningSpew)
                            {
                                Console.WriteLine(@"No entities to handle {0} in '{1}.type' file",
                                    sectionName, tokenizer.GetFilename());
                            }

                            // An unhandled entity body in braces is skipped token by token, one
                            // level only.
                            if (Convert.ToBoolean(tokenizer.CheckToken("{", true)))
                            {
                                while (!Convert.ToBoolean(tokenizer.CheckToken("}", true)))
                                {
                                    if (Convert.ToInt32(tokenizer.GetToken(ref sectionName, MAX_NAMELEN)) == 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (bracketLevel > 0)
                    {
                        tokenizer.CheckToken("}", true);
                    }
                }
                else
                {
                    // Did not find the section.
                    if (!(Convert.ToBoolean(tokenizer.CheckToken("none", true))) && 
                        WarningSpew)
                    {
                        Console.WriteLine(@"No sections registered to handle {0} in file {1}",
                            sectionName, tokenizer.GetName());
                    }

                    // Skip forward to the end of this section.
                    while (bracketLevel != 0)
                    {
                        if (Convert.ToBoolean(tokenizer.CheckToken("{", true)))
                        {
                            bracketLevel++;
                        }
                        else if (Convert.ToBoolean(tokenizer.CheckToken("}", true)))
                        {
                            bracketLevel--;
                        }
                        else if (Convert.ToInt32(tokenizer.GetToken(ref sectionName, MAX_NAMELEN)) 
                            == 0)
                        {
                            break;
                        }
                    }
                }
            }

            return true;
        }
        #endregion // Public Functions

        #region Member Data
        /// <summary>
        /// The section name read at the top of the loop allows 512 characters, not this limit.
        /// </summary>
        public static int MAX_NAMELEN = 128;
        #endregion // Member Data

        #region State Properties
        public bool IsEmpty
        {
            get
            {
                return (this.SectionData.Count() == 0);
            }
        }

        /// <summary>
        /// There is no setter here, so warnings stay off unless a subclass sets it.
        /// </summary>
        public bool WarningSpew
        {
            get;
            private set;
        }
        #endregion // State Properties
    } // End of TypeFileParser Class
} // LORVIVIO.Rage
