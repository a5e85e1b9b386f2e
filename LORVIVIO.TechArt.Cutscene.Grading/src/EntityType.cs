/*
 * Grading configuration for one kind of entity: its name, cut type, matching pattern and exclusion
 * patterns, plus a dictionary of its part types keyed by part name. The constructor builds every
 * part type from configuration and gives each one this entity type as its parent, so that part
 * types can reach their owner's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Metadata.Objects;
using LORVIVIO.TechArt.Metadata.Serialization;
namespace LORVIVIO.TechArt.Cutscene.Grading
{
    /// <summary>
    /// 
    /// </summary>
    public class EntityType
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public String Name { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public String CutTypeName { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public String Pattern { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public Dictionary<String, EntityPartType> PartsDictionary { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public String BoneExclusionPattern { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public String ModelExclusionPattern { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public int PartCount
        {
            get
            {
                // Same number as PartsDictionary.Count, reached through LINQ's Count().
                return (this.PartsDictionary.Count());
            }
        }
        #endregion // Properties
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        internal EntityType(GradingConfigurationEntityType SourceConfigurationEntityType)
        {
            this.Name = SourceConfigurationEntityType.Name;
            this.CutTypeName = SourceConfigurationEntityType.CutType;
            this.Pattern = SourceConfigurationEntityType.Pattern;
            this.PartsDictionary = new Dictionary<String, EntityPartType>();
            foreach (GradingConfigurationEntityPartType EntityPart in SourceConfigurationEntityType.Parts)
            {
                // Uses indexer assignment, so when two configured parts share a name the later one
                // replaces the earlier one, and PartCount is lower than the configured list
                // length.
                this.PartsDictionary[EntityPart.Name] = new EntityPartType(this, EntityPart);
            }
            this.ModelExclusionPattern = SourceConfigurationEntityType.ModelExclusionPattern;
            this.BoneExclusionPattern = SourceConfigurationEntityType.BoneExclusionPattern;
        }
        #endregion // Constructor(s)
        #region Object Overrides
        /// <summary>
        /// Returns a user presentable string.
        /// </summary>
        /// <returns>A user presentable string.</returns>
        public override String ToString()
        {
            // For example, a type named "Hero" with 3 parts shows as "Hero - 3 part(s)".
            return (String.Format("{0} - {1} part(s)", this.Name, this.PartsDictionary.Count));
        }
        #endregion // Object Overrides
    } // EntityType Class
} // LORVIVIO.TechArt.Cutscene.Grading namespace
