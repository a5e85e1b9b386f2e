/*
 * Reads five XML files from one data directory when the object is built and serves lookups from
 * the in-memory dictionaries filled from them. Processed content and users are keyed by their
 * integer Id; LOD overrides, entity deletes and attribute overrides are keyed by EntityKey through
 * EntityKey.EntityKeyComparer. Each file's existence is checked once in the constructor, and a
 * file absent then yields an empty dictionary. Every create or update method throws
 * InvalidOperationException. GetEntityDelete re-reads its file on each call; the other reads use
 * the dictionaries built at construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace LORVIVIO.Model.Map.SceneOverride
{
    /// <summary>
    /// This class is not thread safe (although this class is wrapped by a 
    /// class that does provide thread safety)
    /// </summary>
    internal class XmlSceneOverrideReadOnlyRepository : ISceneOverrideRepository
    {
        /// <summary>
        /// Each pathname is paired with an existence flag taken once in the constructor; the
        /// matching loader returns an empty dictionary when the flag is false, so a file that
        /// appears later is never read.
        /// </summary>
        private string processedContentPathname_;
        private bool processedContentExists_;

        private string lodOverridesPathname_;
        private bool lodOverridesExists_;

        private string entityDeletesPathname_;
        private bool entityDeletesExists_;

        private string attributeOverridesPathname_;
        private bool attributeOverridesExists_;

        private string usersPathname_;
        private bool usersExists_;

        /// <summary>
        /// Filled once by the constructor and not changed afterwards; the three EntityKey
        /// dictionaries compare keys with EntityKey.EntityKeyComparer rather than EntityKey's own
        /// equality.
        /// </summary>
        private Dictionary<int, ProcessedContentRecord> processedContentRecords_;
        private Dictionary<EntityKey, LODOverrideRecord> lodOverrideRecords_;
        private Dictionary<EntityKey, EntityDeleteRecord> entityDeleteRecords_;
        private Dictionary<EntityKey, AttributeOverrideRecord> attributeOverrideRecords_;
        private Dictionary<int, UserRecord> userRecords_;

        /// <summary>
        /// Pathnames and existence flags must all be set before the Load calls, because each loader
        /// reads its own pair. Exceptions from parsing are not caught here, so a malformed file, a
        /// missing required attribute or a duplicate key makes construction fail.
        /// </summary>
        internal XmlSceneOverrideReadOnlyRepository(string dataDirectory)
        {
            // A directory that had to be created holds none of the files, so all five flags are
            // false and every dictionary starts empty.
            if (!Directory.Exists(dataDirectory))
            {
                Directory.CreateDirectory(dataDirectory);
            }

            processedContentPathname_ = Path.Combine(dataDirectory, "processed_content.xml");
            processedContentExists_ = File.Exists(processedContentPathname_);

            lodOverridesPathname_ = Path.Combine(dataDirectory, "lod_overrides.xml");
            lodOverridesExists_ = File.Exists(lodOverridesPathname_);

            entityDeletesPathname_ = Path.Combine(dataDirectory, "orphan_hd_delete_overrides.xml");
            entityDeletesExists_ = File.Exists(entityDeletesPathname_);

            attributeOverridesPathname_ = Path.Combine(dataDirectory, "attribute_overrides.xml");
            attributeOverridesExists_ = File.Exists(attributeOverridesPathname_);

            usersPathname_ = Path.Combine(dataDirectory, "users.xml");
            usersExists_ = File.Exists(usersPathname_);

            processedContentRecords_ = LoadProcessedContentRecords();
            lodOverrideRecords_ = LoadLODOverrideRecords();
            entityDeleteRecords_ = LoadEntityDeleteRecords();
            attributeOverrideRecords_ = LoadAttributeOverrideRecords();
            userRecords_ = LoadUserRecords();


        }


        #region Read operations
        /// <summary>
        /// Returns null rather than throwing when the id is unknown; the GetLODOverride,
        /// GetAttributeOverride and GetUser reads below follow the same rule.
        /// </summary>
        public ProcessedContentRecord GetProcessedContent(int processedContentId)
        {
            if (processedContentRecords_.ContainsKey(processedContentId))
            {
                return processedContentRecords_[processedContentId];
            }
            return null;
        }

        public LODOverrideRecord GetLODOverride(EntityKey lodOverrideKey)
        {
            if (lodOverrideRecords_.ContainsKey(lodOverrideKey))
            {
                return lodOverrideRecords_[lodOverrideKey];
            }
            return null;
        }

        /// <summary>
        /// Re-parses the entity delete file on every call instead of using entityDeleteRecords_, so
        /// each lookup costs a full file load. The existence flag is still the one from
        /// construction: if the file was absent then, this always returns null. If the file changes
        /// after construction, this can disagree with GetEntityDeletesForProcessedContent, which
        /// reads the cached dictionary.
        /// </summary>
        public EntityDeleteRecord GetEntityDelete(EntityKey entityKey)
        {
            var entityDeleteRecords = LoadEntityDeleteRecords();
            if (entityDeleteRecords.ContainsKey(entityKey))
            {
                return entityDeleteRecords[entityKey];
            }
            return null;
        }

        /// <summary>
        /// The lookup matches keys through EntityKey.EntityKeyComparer, since the dictionary was
        /// built with it.
        /// </summary>
        public AttributeOverrideRecord GetAttributeOverride(EntityKey key)
        {
            if (attributeOverrideRecords_.ContainsKey(key))
            {
                return attributeOverrideRecords_[key];
            }

            return null;
        }

        public UserRecord GetUser(int userId)
        {
            if (userRecords_.ContainsKey(userId))
            {
                return userRecords_[userId];
            }

            return null;
        }
        #endregion // Read operations

        #region Write operations
        /// <summary>
        /// Every write method throws whatever its argument, null included, so a caller must not
        /// route writes to this class.
        /// </summary>
        public int CreateProcessedContent(ProcessedContentRecord processedContent)
        {
            throw new InvalidOperationException("Read-only repository cannot create content");
        }

        public EntityKey CreateOrUpdateLODOverride(LODOverrideRecord record)
        {
            throw new InvalidOperationException("Read-only repository cannot create content");
        }

        public IEnumerable<EntityKey> CreateOrUpdateLODOverrides(IEnumerable<LODOverrideRecord> recordsToUpdate)
        {
            throw new InvalidOperationException("Read-only repository cannot create content");
        }
    
        public EntityKey CreateOrUpdateEntityDelete(EntityDeleteRecord record)
        {
            throw new InvalidOperationException("Read-only repository cannot create content");
        }

        public IEnumerable<EntityKey> CreateOrUpdateEntityDeletes(IEnumerable<EntityDeleteRecord> recordsToUpdate)
        {
            throw new InvalidOperationException("Read-only repository cannot create content");
        }

        public EntityKey CreateOrUpdateAttributeOverride(AttributeOverrideRecord record)
        {
            throw new InvalidOperationException("Read-only repository cannot create content");
        }

         public IEnumerable<EntityKey> CreateOrUpdateAttributeOverrides(IEnumerable<AttributeOverrideRecord> recordsToUpdate)
         {
             throw new InvalidOperationException("Read-only repository cannot create content");
         }

         public int CreateUser(UserRecord user)
         {
             throw new InvalidOperationException("Read-only repository cannot create content");
         }
        #endregion // Write operation


        #region Other operations
         /// <summary>
         /// Scans all records and compares names with string equality, which is ordinal and
         /// case-sensitive. For records {3:"A", 7:"B"}, "B" gives 7 and "b" gives -1. The loader
         /// never stores a null name, so a null argument also gives -1. When several records share
         /// a name, the one returned depends on dictionary enumeration order.
         /// </summary>
         public int FindProcessedContentKey(String processedContentName)
         {
             // The filter is evaluated twice, once here and once for First, so the records are
             // scanned twice on a hit.
             if (processedContentRecords_.Where(kvp => kvp.Value.Name == processedContentName).Count() == 0)
             {
                 return -1;
             }

             // Returns the record's Id; the loader builds key and record from the same attribute,
             // so this equals the dictionary key.
             return processedContentRecords_.Where(kvp => kvp.Value.Name == processedContentName).First().Value.Id;
         }

         /// <summary>
         /// Same lookup as FindProcessedContentKey over the user records, with -1 for no match and
         /// enumeration order deciding among duplicate names.
         /// </summary>
         public int FindUserKey(String userName)
         {
             if (userRecords_.Where(kvp => kvp.Value.Name == userName).Count() == 0)
             {
                 return -1;
             }

             return userRecords_.Where(kvp => kvp.Value.Name == userName).First().Value.Id;
         }

         /// <summary>
         /// Selects on the ContentId part of each key and returns a new array, empty when nothing
         /// matches; order follows dictionary enumeration. The entity delete and attribute override
         /// versions below work the same way.
         /// </summary>
         public LODOverrideRecord[] GetLODOverridesForProcessedContent(int processedContentId)
         {
             IEnumerable<LODOverrideRecord> records =
                        from recordPair in lodOverrideRecords_
                        where recordPair.Key.ContentId == processedContentId
                        select recordPair.Value;

             return records.ToArray();
         }

         public EntityDeleteRecord[] GetEntityDeletesForProcessedContent(int processedContentId)
         {
             IEnumerable<EntityDeleteRecord> records =
                        from recordPair in entityDeleteRecords_
                        where recordPair.Key.ContentId == processedContentId
                        select recordPair.Value;

             return records.ToArray();
         }

         public AttributeOverrideRecord[] GetAttributeOverridesForProcessedContent(int processedContentId)
         {

             IEnumerable<AttributeOverrideRecord> records =
                        from recordPair in attributeOverrideRecords_
                        where recordPair.Key.ContentId == processedContentId
                        select recordPair.Value;

             return records.ToArray();
         }
        #endregion // Other operations

         #region Private member methods
         /// <summary>
         /// Reads direct children of the root named ProcessedContent; other elements are skipped.
         /// Id and Name are required: a missing one throws NullReferenceException, and a
         /// non-integer Id throws FormatException.
         /// </summary>
         private Dictionary<int, ProcessedContentRecord> LoadProcessedContentRecords()
         {
             Dictionary<int, ProcessedContentRecord> records = new Dictionary<int, ProcessedContentRecord>();
             if (!processedContentExists_)
             {
                 return records;
             }

             // Only FileNotFoundException is caught, for a file removed between the existence
             // check and the load; it is thrown before any record is added, so an empty dictionary
             // is returned. Malformed XML, bad values and duplicates still propagate.
             try
             {
                 XDocument dataDoc = XDocument.Load(processedContentPathname_);
                 foreach (XElement element in dataDoc.Root.Elements("ProcessedContent"))
                 {
                     // Id is parsed twice, for the key and for the record, so both always agree. A
                     // repeated Id makes Dictionary.Add throw ArgumentException.
                     records.Add(Int32.Parse(element.Attribute("Id").Value), new ProcessedContentRecord(Int32.Parse(element.Attribute("Id").Value), element.Attribute("Name").Value));
                 }
             }
             catch (FileNotFoundException)
             {
             }

             return records;
         }

         /// <summary>
         /// Two LODOverride elements whose keys are equal under EntityKeyComparer make Add throw
         /// ArgumentException, which is not caught.
         /// </summary>
         private Dictionary<EntityKey, LODOverrideRecord> LoadLODOverrideRecords()
         {
             Dictionary<EntityKey, LODOverrideRecord> records = new Dictionary<EntityKey, LODOverrideRecord>(new EntityKey.EntityKeyComparer());
             if (!lodOverridesExists_)
             {
                 return records;
             }

             try
             {
                 XDocument dataDoc = XDocument.Load(lodOverridesPathname_);
                 foreach (XElement element in dataDoc.Root.Elements("LODOverride"))
                 {
                     // The placeholder is used only when the ModelName attribute is absent; a
                     // present attribute is kept as written.
                     String modelName = "????";
                     if (element.Attribute("ModelName") != null)
                     {
                         modelName = element.Attribute("ModelName").Value;
                     }
                     // EntityKey takes (ContentId, Guid, Hash) but the record constructor takes
                     // (ContentId, Hash, Guid); keep each order as it is when editing either call.
                     // ContentId, Guid, Hash, PosX/Y/Z, UserId, Distance, ChildDistance and
                     // DateTimeSubmitted are required: a missing one throws NullReferenceException
                     // and a bad value throws FormatException or OverflowException. Floats are
                     // parsed with the invariant culture, as they are saved.
                     records.Add(new EntityKey(Int32.Parse(element.Attribute("ContentId").Value), UInt32.Parse(element.Attribute("Guid").Value), UInt32.Parse(element.Attribute("Hash").Value)),
                       new LODOverrideRecord(Int32.Parse(element.Attribute("ContentId").Value),
                       UInt32.Parse(element.Attribute("Hash").Value),
                       UInt32.Parse(element.Attribute("Guid").Value),
                       modelName,
                       Single.Parse(element.Attribute("PosX").Value, CultureInfo.InvariantCulture),
                       Single.Parse(element.Attribute("PosY").Value, CultureInfo.InvariantCulture),
                       Single.Parse(element.Attribute("PosZ").Value, CultureInfo.InvariantCulture),
                       Int32.Parse(element.Attribute("UserId").Value),
                       Single.Parse(element.Attribute("Distance").Value, CultureInfo.InvariantCulture),
                       Single.Parse(element.Attribute("ChildDistance").Value, CultureInfo.InvariantCulture),
                       Int64.Parse(element.Attribute("DateTimeSubmitted").Value)));
                 }
             }
             catch (FileNotFoundException)
             {
             }

             return records;
         }

         /// <summary>
         /// Same parsing pattern as LoadLODOverrideRecords but without Distance and ChildDistance.
         /// The key takes Guid before Hash while the record takes Hash before Guid, so keep both
         /// argument orders as they are.
         /// </summary>
         private Dictionary<EntityKey, EntityDeleteRecord> LoadEntityDeleteRecords()
         {
             Dictionary<EntityKey, EntityDeleteRecord> records = new Dictionary<EntityKey, EntityDeleteRecord>(new EntityKey.EntityKeyComparer());
             if (!entityDeletesExists_)
             {
                 return records;
             }

             try
             {
                 XDocument dataDoc = XDocument.Load(entityDeletesPathname_);
                 foreach (XElement element in dataDoc.Root.Elements("EntityDelete"))
                 {
                     // ModelName is optional here as well and falls back to the same placeholder.
                     String modelName = "????";
                     if (element.Attribute("ModelName") != null)
                     {
                         modelName = element.Attribute("ModelName").Value;
                     }
                     // ContentId, Guid, Hash, PosX/Y/Z, UserId and DateTimeSubmitted are required;
                     // a missing one throws NullReferenceException. Floats are parsed with the
                     // invariant culture, so "1.5" reads the same on any machine locale.
                     records.Add(new EntityKey(Int32.Parse(element.Attribute("ContentId").Value), UInt32.Parse(element.Attribute("Guid").Value), UInt32.Parse(element.Attribute("Hash").Value)),
                       new EntityDeleteRecord(Int32.Parse(element.Attribute("ContentId").Value),
                       UInt32.Parse(element.Attribute("Hash").Value),
                       UInt32.Parse(element.Attribute("Guid").Value),
                       modelName,
                       Single.Parse(element.Attribute("PosX").Value, CultureInfo.InvariantCulture),
                       Single.Parse(element.Attribute("PosY").Value, CultureInfo.InvariantCulture),
                       Single.Parse(element.Attribute("PosZ").Value, CultureInfo.InvariantCulture),
                       Int32.Parse(element.Attribute("UserId").Value),
                       Int64.Parse(element.Attribute("DateTimeSubmitted").Value)));
                 }
             }
             catch (FileNotFoundException)
             {
             }

             return records;
         }

         /// <summary>
         /// Six reflection flags are optional, while DontCastShadows, DontRenderInShadows,
         /// StreamingPriorityLow and Priority are required along with the key and position
         /// attributes. A duplicate key throws ArgumentException, as in the other EntityKey
         /// loaders.
         /// </summary>
         private Dictionary<EntityKey, AttributeOverrideRecord> LoadAttributeOverrideRecords()
         {
             Dictionary<EntityKey, AttributeOverrideRecord> records = new Dictionary<EntityKey, AttributeOverrideRecord>(new EntityKey.EntityKeyComparer());
             if (!attributeOverridesExists_)
             {
                 return records;
             }

             try
             {
                 XDocument dataDoc = XDocument.Load(attributeOverridesPathname_);
                 foreach (XElement element in dataDoc.Root.Elements("AttributeOverride"))
                 {
                     String modelName = "????";
                     if (element.Attribute("ModelName")!=null)
                     {
                         modelName = element.Attribute("ModelName").Value;
                     }

                     // Each optional flag defaults to false when its attribute is absent.
                     // Boolean.Parse accepts "true" or "false" in any letter case, but a value
                     // such as "1" throws FormatException.
                     bool dontRenderInReflections = false;
                     if (element.Attribute("DontRenderInReflections")!=null)
                     {
                         dontRenderInReflections = Boolean.Parse(element.Attribute("DontRenderInReflections").Value);
                     }

                     bool onlyRenderInReflections = false;
                     if (element.Attribute("OnlyRenderInReflections")!=null)
                     {
                         onlyRenderInReflections = Boolean.Parse(element.Attribute("OnlyRenderInReflections").Value);
                     }

                     bool dontRenderInWaterReflections = false;
                     if (element.Attribute("DontRenderInWaterReflections")!=null)
                     {
                         dontRenderInWaterReflections = Boolean.Parse(element.Attribute("DontRenderInWaterReflections").Value);
                     }

                     bool onlyRenderInWaterReflections = false;
                     if (element.Attribute("OnlyRenderInWaterReflections")!=null)
                     {
                         onlyRenderInWaterReflections = Boolean.Parse(element.Attribute("OnlyRenderInWaterReflections").Value);
                     }

                     bool dontRenderInMirrorReflections = false;
                     if (element.Attribute("DontRenderInMirrorReflections")!=null)
                     {
                         dontRenderInMirrorReflections = Boolean.Parse(element.Attribute("DontRenderInMirrorReflections").Value);
                     }

                     bool onlyRenderInMirrorReflections = false;
                     if (element.Attribute("OnlyRenderInMirrorReflections")!=null)
                     {
                         onlyRenderInMirrorReflections = Boolean.Parse(element.Attribute("OnlyRenderInMirrorReflections").Value);
                     }

                     // As in the other loaders, the key takes Guid before Hash and the record
                     // takes Hash before Guid; the six optional flags are passed in the same order
                     // they are read above.
                     records.Add(new EntityKey(Int32.Parse(element.Attribute("ContentId").Value), UInt32.Parse(element.Attribute("Guid").Value), UInt32.Parse(element.Attribute("Hash").Value)),
                       new AttributeOverrideRecord(Int32.Parse(element.Attribute("ContentId").Value),
                       UInt32.Parse(element.Attribute("Hash").Value),
                       UInt32.Parse(element.Attribute("Guid").Value),
                       modelName,
                       Single.Parse(element.Attribute("PosX").Value, CultureInfo.InvariantCulture),
                       Single.Parse(element.Attribute("PosY").Value, CultureInfo.InvariantCulture),
                       Single.Parse(element.Attribute("PosZ").Value, CultureInfo.InvariantCulture),
                       Int32.Parse(element.Attribute("UserId").Value),
                       Boolean.Parse(element.Attribute("DontCastShadows").Value),
                       Boolean.Parse(element.Attribute("DontRenderInShadows").Value),
                       dontRenderInReflections,
                       onlyRenderInReflections,
                       dontRenderInWaterReflections,
                       onlyRenderInWaterReflections,
                       dontRenderInMirrorReflections,
                       onlyRenderInMirrorReflections,
                       Boolean.Parse(element.Attribute("StreamingPriorityLow").Value),
                       Int32.Parse(element.Attribute("Priority").Value),
                       Int64.Parse(element.Attribute("DateTimeSubmitted").Value)));
                 }
             }
             catch (FileNotFoundException)
             {
             }

             return records;
         }

         /// <summary>
         /// Mirrors LoadProcessedContentRecords for User elements: Id and Name are required, and a
         /// repeated Id throws ArgumentException.
         /// </summary>
         private Dictionary<int, UserRecord> LoadUserRecords()
         {
             Dictionary<int, UserRecord> records = new Dictionary<int, UserRecord>();
             if (!usersExists_)
             {
                 return records;
             }

             try
             {
                 XDocument dataDoc = XDocument.Load(usersPathname_);
                 foreach (XElement element in dataDoc.Root.Elements("User"))
                 {
                     records.Add(Int32.Parse(element.Attribute("Id").Value), new UserRecord(Int32.Parse(element.Attribute("Id").Value), element.Attribute("Name").Value));
                 }
             }
             catch (FileNotFoundException)
             {
             }

             return records;
         }         
         #endregion // Private member methods
    }
}
