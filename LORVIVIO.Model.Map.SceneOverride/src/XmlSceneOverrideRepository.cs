/*
 * Keeps scene override data, processed content names and users in five XML files under one data
 * directory, one file per record kind. Every public call reads the whole file it needs into a
 * dictionary through a private Load method, answers or changes that dictionary, and writers then
 * rewrite the whole file through the matching Save method. Nothing is cached between calls, so
 * every query sees the current file contents and every write costs a full read and a full rewrite.
 * The three override kinds are keyed by an EntityKey built from content id, guid and hash.
 * Processed content and users are keyed by an integer id that the Create methods assign.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Model.Map.SceneOverride
{

    /// <summary>
    /// XML implementation of the ISceneOverrideRepository.
    /// </summary>
    /// <seealso cref="ISceneOverrideRepository"/>
    internal class XmlSceneOverrideRepository :
        ISceneOverrideRepository
    {
        #region Member Data
        /// <summary>
        /// Full paths of the five stores, set once in the constructor. Each path is used by exactly
        /// one Load/Save pair, so a file holds only one record kind.
        /// </summary>
        private String processedContentPathname_;
        private String lodOverridesPathname_;
        private String entityDeletesPathname_;
        private String attributeOverridesPathname_;
        private String usersPathname_;
        #endregion

        #region Construction / Deconstruction
        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="dataDirectory"></param>
        internal XmlSceneOverrideRepository(
            String dataDirectory)
        {
            // The directory must exist before any Save, because XDocument.Save does not create
            // missing folders. Directory.CreateDirectory also builds any missing parent folders.
            if (!Directory.Exists(dataDirectory))
            {
                Directory.CreateDirectory(dataDirectory);
            }

            // Only the paths are built here and no file is written. A store's file first appears
            // when something is created in it, and until then its Load method returns an empty
            // dictionary.
            this.processedContentPathname_ = Path.Combine(
                dataDirectory, "processed_content.xml");
            this.lodOverridesPathname_ = Path.Combine(
                dataDirectory, "lod_overrides.xml");
            this.entityDeletesPathname_ = Path.Combine(
                dataDirectory, "orphan_hd_delete_overrides.xml");
            this.attributeOverridesPathname_ = Path.Combine(
                dataDirectory, "attribute_overrides.xml");
            this.usersPathname_ = Path.Combine(
                dataDirectory, "users.xml");
        }
        #endregion

        #region Query Methods
        /// <summary>
        /// Query a single processed content record by the unique id key.
        /// </summary>
        /// <param name="processedContentId"></param>
        /// <returns>The found record else null.</returns>
        public ProcessedContentRecord GetProcessedContent(Int32 processedContentId)
        {
            // The whole processed content file is parsed on every lookup. Repeated single lookups
            // in a loop therefore reread the file each time.
            Dictionary<Int32, ProcessedContentRecord> records =
                this.LoadProcessedContentRecords();
            // A missing id gives null rather than an exception, and so does a file that does not
            // exist yet.
            if (records.ContainsKey(processedContentId))
                return (records[processedContentId]);

            return (null);
        }

        /// <summary>
        /// Query a single LOD override record by the unique entity-key.
        /// </summary>
        /// <param name="entityKey"></param>
        /// <returns>The found record else null.</returns>
        public LODOverrideRecord GetLODOverride(EntityKey entityKey)
        {
            // Lookup equality and hashing come from EntityKey.EntityKeyComparer, which the loader
            // installs in the dictionary. The caller's key only has to match under that comparer.
            Dictionary<EntityKey, LODOverrideRecord> records =
                this.LoadLODOverrideRecords();
            if (records.ContainsKey(entityKey))
                return (records[entityKey]);

            return (null);
        }

        /// <summary>
        /// Query a single entity delete record by the unique entity-key.
        /// </summary>
        /// <param name="entityKey"></param>
        /// <returns>The found record else null.</returns>
        public EntityDeleteRecord GetEntityDelete(EntityKey entityKey)
        {
            // Same pattern as GetLODOverride, run against the entity delete file.
            Dictionary<EntityKey, EntityDeleteRecord> records =
                this.LoadEntityDeleteRecords();
            if (records.ContainsKey(entityKey))
                return (records[entityKey]);

            return (null);
        }

        /// <summary>
        /// Query a single attribute override record by the unique entity-key.
        /// </summary>
        /// <param name="entityKey"></param>
        /// <returns>The found record else null.</returns>
        public AttributeOverrideRecord GetAttributeOverride(EntityKey entityKey)
        {
            // Same pattern as GetLODOverride, run against the attribute override file.
            Dictionary<EntityKey, AttributeOverrideRecord> records =
                this.LoadAttributeOverrideRecords();
            if (records.ContainsKey(entityKey))
                return (records[entityKey]);

            return (null);
        }

        /// <summary>
        /// Query a single user record by the unique user id key.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns>The found record else null.</returns>
        public UserRecord GetUser(Int32 userId)
        {
            // Users are keyed by the Id attribute stored in the users file, the same id that
            // CreateUser assigns.
            Dictionary<Int32, UserRecord> records = this.LoadUserRecords();
            if (records.ContainsKey(userId))
                return (records[userId]);

            return (null);
        }

        /// <summary>
        /// Create a new processed content record.
        /// </summary>
        /// <param name="processedContent"></param>
        /// <returns>The new unique id index.</returns>
        public Int32 CreateProcessedContent(ProcessedContentRecord processedContent)
        {
            // The new id depends on the ids already on disk, so the file is loaded before one is
            // chosen.
            Dictionary<Int32, ProcessedContentRecord> records =
                this.LoadProcessedContentRecords();

            // Assume our initial index is '1'; but if we have data overwrite it.
            Int32 index = 1;
            // New ids are one above the current largest, so gaps are never reused. With stored ids
            // 1, 2 and 5 the next id is 6, and with an empty or missing file it is 1.
            if (records.Count > 0)
                index = records.Keys.Max() + 1;

            // The caller's record object is given the new id as well as stored. After the call its
            // Id matches the returned value.
            processedContent.Id = index;
            // The new id is larger than every existing key, so this Add cannot hit a duplicate
            // key.
            records.Add(index, processedContent);
            // The whole dictionary, old records plus the new one, replaces the file contents.
            SaveProcessedContentRecords(records);
            return (index);
        }

        /// <summary>
        /// Create a new LOD Override
        /// </summary>
        /// <param name="record">LOD Override record to create.</param>
        /// <returns>The new unique entity-key index.</returns>
        public EntityKey CreateOrUpdateLODOverride(LODOverrideRecord record)
        {
            Dictionary<EntityKey, LODOverrideRecord> records = LoadLODOverrideRecords();
            // The key comes from the record's own ContentId, Guid and Hash fields. A record whose
            // three fields match a stored one replaces it completely, including position, user and
            // distances.
            EntityKey entityKey = new EntityKey(record.ContentId, record.Guid, record.Hash);
            if (records.ContainsKey(entityKey))
            {
                records[entityKey] = record;
            }
            else
            {
                records.Add(entityKey, record);
            }
            // Even a single change rewrites the whole LOD override file.
            SaveLODOverrideRecords(records);
            return (entityKey);
        }

        /// <summary>
        /// Create or update a list of LOD Overrides.
        /// </summary>
        /// <param name="recordsToUpdate">LOD Override records to update/create.</param>
        /// <returns>The new list of unique entity-key indicies.</returns>
        public IEnumerable<EntityKey> CreateOrUpdateLODOverrides(
            IEnumerable<LODOverrideRecord> recordsToUpdate)
        {
            // The batch form loads and saves the file once for the whole sequence, unlike calling
            // the single form once per record.
            Dictionary<EntityKey, LODOverrideRecord> records = LoadLODOverrideRecords();
            List<EntityKey> entityKeys = new List<EntityKey>();
            EntityKey entityKey;
            foreach (LODOverrideRecord record in recordsToUpdate)
            {
                entityKey = new EntityKey(record.ContentId, record.Guid, record.Hash);
                if (records.ContainsKey(entityKey))
                {
                    // For an existing entry, a distance of -1.0 means "leave unchanged", and every
                    // other field of the stored record is kept as it was. For example, stored
                    // Distance 50 and ChildDistance 20 with incoming Distance -1 and ChildDistance
                    // 30 end up as 50 and 30.
                    if (record.Distance != -1.0f)
                        records[entityKey].Distance = record.Distance;
                    if (record.ChildDistance != -1.0f)
                        records[entityKey].ChildDistance = record.ChildDistance;
                }
                else
                {
                    // A record not yet stored is added as given, so any -1.0 distances it carries
                    // are stored and saved as they are. If a later item in the same batch has the
                    // same key, its non -1.0 distances are written onto this same object.
                    records.Add(entityKey, record);
                }
                // One key is returned per input item in input order. Duplicate inputs therefore
                // give repeated keys, and an empty input gives an empty list but still rewrites
                // the file.
                entityKeys.Add(entityKey);
            }
            SaveLODOverrideRecords(records);
            return (entityKeys);
        }

        /// <summary>
        /// Create an entity-delete override
        /// </summary>
        /// <param name="record">Entity Delete record to create or update.</param>
        /// <returns>The new unique entity-key index.</returns>
        public EntityKey CreateOrUpdateEntityDelete(EntityDeleteRecord record)
        {
            // Unlike the LOD batch, entity deletes are always replaced as whole records when the
            // key already exists.
            Dictionary<EntityKey, EntityDeleteRecord> records = LoadEntityDeleteRecords();
            EntityKey entityKey = new EntityKey(record.ContentId, record.Guid, record.Hash);
            if (records.ContainsKey(entityKey))
            {
                records[entityKey] = record;
            }
            else
            {
                records.Add(entityKey, record);
            }
            // The full set of entity deletes is written back, old entries included.
            SaveEntityDeleteRecords(records);
            return (entityKey);
        }

        /// <summary>
        /// Create or update a list of Entity Deletes.
        /// </summary>
        /// <param name="recordsToUpdate">Entity Delete records to update/create.</param>
        /// <returns>The new list of unique entity-key indicies.</returns>
        public IEnumerable<EntityKey> CreateOrUpdateEntityDeletes(
            IEnumerable<EntityDeleteRecord> recordsToUpdate)
        {
            Dictionary<EntityKey, EntityDeleteRecord> records = LoadEntityDeleteRecords();
            List<EntityKey> entityKeys = new List<EntityKey>();
            EntityKey entityKey;
            foreach (EntityDeleteRecord record in recordsToUpdate)
            {
                // Within one batch, a later record with the same key replaces an earlier one, so
                // the last occurrence is what gets saved.
                entityKey = new EntityKey(record.ContentId, record.Guid, record.Hash);
                if (records.ContainsKey(entityKey))
                {
                    records[entityKey] = record;
                }
                else
                {
                    records.Add(entityKey, record);
                }
                entityKeys.Add(entityKey);
            }
            // The file is saved once after all items are applied, so nothing from the batch
            // reaches disk if enumerating the input throws.
            SaveEntityDeleteRecords(records);
            return (entityKeys);
        }

        /// <summary>
        /// Create an attribute override
        /// </summary>
        /// <param name="record">Attribute Override record to create.</param>
        /// <returns>The new unique entity-key index.</returns>
        public EntityKey CreateOrUpdateAttributeOverride(AttributeOverrideRecord record)
        {
            // Whole-record replace. Every flag and the priority come from the incoming record,
            // with no field-by-field merge.
            Dictionary<EntityKey, AttributeOverrideRecord> records = LoadAttributeOverrideRecords();
            EntityKey entityKey = new EntityKey(record.ContentId, record.Guid, record.Hash);
            if (records.ContainsKey(entityKey))
            {
                records[entityKey] = record;
            }
            else
            {
                records.Add(entityKey, record);
            }
            SaveAttributeOverrideRecords(records);
            return (entityKey);
        }

        /// <summary>
        /// Create or update a list of Attribute Overrides.
        /// </summary>
        /// <param name="recordsToUpdate">Attribute Override records to update/create.</param>
        /// <returns>The new list of unique entity-key indicies.</returns>
        public IEnumerable<EntityKey> CreateOrUpdateAttributeOverrides(
            IEnumerable<AttributeOverrideRecord> recordsToUpdate)
        {
            Dictionary<EntityKey, AttributeOverrideRecord> records = LoadAttributeOverrideRecords();
            List<EntityKey> entityKeys = new List<EntityKey>();
            EntityKey entityKey;
            foreach (AttributeOverrideRecord record in recordsToUpdate)
            {
                // As with entity deletes, a repeated key in the batch leaves the last occurrence
                // stored, and each occurrence still adds a key to the returned list.
                entityKey = new EntityKey(record.ContentId, record.Guid, record.Hash);
                if (records.ContainsKey(entityKey))
                {
                    records[entityKey] = record;
                }
                else
                {
                    records.Add(entityKey, record);
                }
                entityKeys.Add(entityKey);
            }
            SaveAttributeOverrideRecords(records);
            return (entityKeys);
        }

        /// <summary>
        /// Create a new user record.
        /// </summary>
        /// <param name="user"></param>
        /// <returns>The new unique id index.</returns>
        public Int32 CreateUser(UserRecord user)
        {
            // Ids are assigned as in CreateProcessedContent: the largest stored id plus one, or 1
            // when there are no users.
            Dictionary<Int32, UserRecord> records = this.LoadUserRecords();

            // Assume our initial index is '1'; but if we have data overwrite it.
            Int32 index = 1;
            if (records.Count > 0)
                index = records.Keys.Max() + 1;

            // The caller's user object receives the assigned id.
            user.Id = index;
            records.Add(index, user);
            SaveUserRecords(records);
            return (index);
        }

        /// <summary>
        /// Find processed content materialization key given internal game name.
        /// </summary>
        /// <param name="processedContentName"></param>
        /// <returns>Processed content materialization key else -1 if not found.</returns>
        public Int32 FindProcessedContentKey(String processedContentName)
        {
            Dictionary<Int32, ProcessedContentRecord> records =
                  this.LoadProcessedContentRecords();

            // The name match uses string ==, which is an ordinal, case-sensitive comparison. The
            // -1 result cannot be mistaken for an id assigned here, since those start at 1.
            if (records.Where(kvp => kvp.Value.Name == processedContentName).Count() == 0)
                return (-1);

            // If several records share the name, the one returned is the first in the dictionary's
            // enumeration order. The result is the record's Id property, which the loader fills
            // from the same attribute as the key.
            return (records.Where(kvp => kvp.Value.Name == processedContentName).First().Value.Id);
        }

        /// <summary>
        /// Find user key given user/login name.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>User key else -1 if not found.</returns>
        public Int32 FindUserKey(String userName)
        {
            // Users are matched by exact, case-sensitive name in the same way, with -1 when no
            // user has that name.
            Dictionary<Int32, UserRecord> records = this.LoadUserRecords();

            if (records.Where(kvp => kvp.Value.Name == userName).Count() == 0)
                return (-1);

            return (records.Where(kvp => kvp.Value.Name == userName).First().Value.Id);
        }

        /// <summary>
        /// Return all LOD override records for a specific processed content key.
        /// </summary>
        /// <param name="processedContentId">Processed content key.</param>
        /// <returns>Array of LOD override records for processed content key.</returns>
        public LODOverrideRecord[] GetLODOverridesForProcessedContent(Int32 processedContentId)
        {
            Dictionary<EntityKey, LODOverrideRecord> records = LoadLODOverrideRecords();
            // The filter uses only the ContentId part of the key, so all guids and hashes under
            // that content id are returned. An unknown id gives an empty array, not null.
            IEnumerable<LODOverrideRecord> requestedRecords = (from recordPair in records
                                                              where recordPair.Key.ContentId == processedContentId
                                                              select recordPair.Value);
            // ToArray takes a snapshot, so the returned array does not change with later writes to
            // the file.
            return (requestedRecords.ToArray());
        }

        /// <summary>
        /// Return all Entity Delete records for a specific processed content key.
        /// </summary>
        /// <param name="processedContentId">Processed content key.</param>
        /// <returns>Array of Entity Delete records for processed content key.</returns>
        public EntityDeleteRecord[] GetEntityDeletesForProcessedContent(Int32 processedContentId)
        {
            Dictionary<EntityKey, EntityDeleteRecord> records = LoadEntityDeleteRecords();
            // Same content id filter, applied to entity delete records.
            IEnumerable<EntityDeleteRecord> requestedRecords = (from recordPair in records
                                                              where recordPair.Key.ContentId == processedContentId
                                                              select recordPair.Value);
            return (requestedRecords.ToArray());
        }

        /// <summary>
        /// Return all Attribute Override records for a specific processed content key.
        /// </summary>
        /// <param name="processedContentId">Processed content key.</param>
        /// <returns>Array of Attribute Override records for processed content key.</returns>
        public AttributeOverrideRecord[] GetAttributeOverridesForProcessedContent(Int32 processedContentId)
        {
            Dictionary<EntityKey, AttributeOverrideRecord> records = LoadAttributeOverrideRecords();
            // Same content id filter, applied to attribute override records.
            IEnumerable<AttributeOverrideRecord> requestedRecords = (from recordPair in records
                                                                     where recordPair.Key.ContentId == processedContentId
                                                                     select recordPair.Value);
            return (requestedRecords.ToArray());
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Load processed-content records into memory.
        /// </summary>
        /// <returns></returns>
        private Dictionary<Int32, ProcessedContentRecord> LoadProcessedContentRecords()
        {
            // Integer keys use the default comparer, so the ids in the file must be unique.
            Dictionary<Int32, ProcessedContentRecord> records =
                new Dictionary<Int32, ProcessedContentRecord>();

            // Only FileNotFoundException is treated as "no data yet". Malformed XML, an unparsable
            // number or a missing required attribute throws out of this method and out of whatever
            // public call asked for the load.
            try
            {
                // Load the XML document.
                XDocument xmlDoc = XDocument.Load(this.processedContentPathname_);

                // Parse each of the records.
                foreach (XElement recordEl in xmlDoc.Root.Elements("ProcessedContent"))
                {
                    // The Id attribute is parsed twice, once for the key and once for the record,
                    // so the two always agree. A repeated Id in the file makes Add throw, and a
                    // missing Name attribute fails on .Value.
                    records.Add(
                        Int32.Parse(recordEl.Attribute("Id").Value),
                        new ProcessedContentRecord(
                            Int32.Parse(recordEl.Attribute("Id").Value),
                            recordEl.Attribute("Name").Value));
                }
            }
            catch (FileNotFoundException)
            {
                return (records);
            }

            return (records);
        }

        /// <summary>
        /// Load LOD override records into memory.
        /// </summary>
        /// <returns></returns>
        private Dictionary<EntityKey, LODOverrideRecord> LoadLODOverrideRecords()
        {
            // The comparer must match the one used by the other entity-keyed loaders, or keys
            // built by the public methods could miss entries.
            Dictionary<EntityKey, LODOverrideRecord> records =
                new Dictionary<EntityKey, LODOverrideRecord>(new EntityKey.EntityKeyComparer());

            try
            {
                // Load the XML document.
                XDocument xmlDoc = XDocument.Load(this.lodOverridesPathname_);

                // Parse each of the records.
                String modelName;
                foreach (XElement recordEl in xmlDoc.Root.Elements("LODOverride"))
                {
                    // ModelName is the only optional attribute here. Records without it load with
                    // the literal "????", and SaveLODOverrideRecords later writes that literal
                    // back into the file.
                    modelName = "????";
                    if (recordEl.Attribute("ModelName") != null)
                        modelName = recordEl.Attribute("ModelName").Value;

                    // The EntityKey takes guid then hash, while the record constructor takes hash
                    // then guid, so the two Parse orders differ on purpose. Positions and
                    // distances are parsed with the invariant culture, so a decimal point reads
                    // the same on any machine locale.
                    records.Add(
                        new EntityKey(
                            Int32.Parse(recordEl.Attribute("ContentId").Value),
                            UInt32.Parse(recordEl.Attribute("Guid").Value),
                            UInt32.Parse(recordEl.Attribute("Hash").Value)),
                        new LODOverrideRecord(
                            Int32.Parse(recordEl.Attribute("ContentId").Value),
                            UInt32.Parse(recordEl.Attribute("Hash").Value),                            
                            UInt32.Parse(recordEl.Attribute("Guid").Value),
                            modelName,
                            Single.Parse(recordEl.Attribute("PosX").Value, CultureInfo.InvariantCulture),
                            Single.Parse(recordEl.Attribute("PosY").Value, CultureInfo.InvariantCulture),
                            Single.Parse(recordEl.Attribute("PosZ").Value, CultureInfo.InvariantCulture),
                            Int32.Parse(recordEl.Attribute("UserId").Value),
                            Single.Parse(recordEl.Attribute("Distance").Value, CultureInfo.InvariantCulture),
                            Single.Parse(recordEl.Attribute("ChildDistance").Value, CultureInfo.InvariantCulture),
                            Int64.Parse(recordEl.Attribute("DateTimeSubmitted").Value)));                    
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file gives an empty dictionary. The first CreateOrUpdate call then
                // writes a new file containing only its own records.
                return (records);
            }

            return (records);
        }

        /// <summary>
        /// Load Entity Delete records into memory.
        /// </summary>
        /// <returns></returns>
        private Dictionary<EntityKey, EntityDeleteRecord> LoadEntityDeleteRecords()
        {
            // Entity deletes use the same key comparer as the other override kinds.
            Dictionary<EntityKey, EntityDeleteRecord> records =
                new Dictionary<EntityKey, EntityDeleteRecord>(new EntityKey.EntityKeyComparer());

            try
            {
                // Load the XML document.
                XDocument xmlDoc = XDocument.Load(this.entityDeletesPathname_);

                // Parse each of the records.
                String modelName;
                foreach (XElement recordEl in xmlDoc.Root.Elements("EntityDelete"))
                {
                    // Same "????" default as in the LOD loader when ModelName is absent.
                    modelName = "????";
                    if (recordEl.Attribute("ModelName") != null)
                        modelName = recordEl.Attribute("ModelName").Value;

                    // Same layout as an LOD override without the two distance fields. The record
                    // constructor again takes hash before guid.
                    records.Add(
                        new EntityKey(
                            Int32.Parse(recordEl.Attribute("ContentId").Value),
                            UInt32.Parse(recordEl.Attribute("Guid").Value),
                            UInt32.Parse(recordEl.Attribute("Hash").Value)),
                        new EntityDeleteRecord(
                            Int32.Parse(recordEl.Attribute("ContentId").Value),
                            UInt32.Parse(recordEl.Attribute("Hash").Value),
                            UInt32.Parse(recordEl.Attribute("Guid").Value),
                            modelName,
                            Single.Parse(recordEl.Attribute("PosX").Value, CultureInfo.InvariantCulture),
                            Single.Parse(recordEl.Attribute("PosY").Value, CultureInfo.InvariantCulture),
                            Single.Parse(recordEl.Attribute("PosZ").Value, CultureInfo.InvariantCulture),
                            Int32.Parse(recordEl.Attribute("UserId").Value),
                            Int64.Parse(recordEl.Attribute("DateTimeSubmitted").Value)));
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file is read as "no deletes recorded".
                return (records);
            }

            return (records);
        }

        /// <summary>
        /// Load Attribute Override records into memory.
        /// </summary>
        /// <returns></returns>
        private Dictionary<EntityKey, AttributeOverrideRecord> LoadAttributeOverrideRecords()
        {
            // Attribute overrides are keyed by the same three-part EntityKey and comparer.
            Dictionary<EntityKey, AttributeOverrideRecord> records =
                new Dictionary<EntityKey, AttributeOverrideRecord>(new EntityKey.EntityKeyComparer());

            try
            {
                // Load the XML document.
                XDocument xmlDoc = XDocument.Load(this.attributeOverridesPathname_);

                // Parse each of the records.
                String modelName;
                // These six reflection flags are optional in the file. Each is reset to false for
                // every element, so one record's value cannot carry over to the next.
                Boolean dontRenderInReflectionsValue, onlyRenderInReflectionsValue,
                    dontRenderInWaterReflectionsValue, onlyRenderInWaterReflectionsValue,
                    dontRenderInMirrorReflectionsValue, onlyRenderInMirrorReflectionsValue;
                foreach (XElement recordEl in xmlDoc.Root.Elements("AttributeOverride"))
                {
                    modelName = "????";
                    if (recordEl.Attribute("ModelName") != null)
                        modelName = recordEl.Attribute("ModelName").Value;

                    // An absent attribute means false. A present attribute must parse as a
                    // Boolean, and Boolean.Parse accepts "true"/"false" in any letter case.
                    dontRenderInReflectionsValue = false;
                    if (recordEl.Attribute("DontRenderInReflections") != null)
                        dontRenderInReflectionsValue = 
                          Boolean.Parse(recordEl.Attribute("DontRenderInReflections").Value);

                    onlyRenderInReflectionsValue = false;
                    if (recordEl.Attribute("OnlyRenderInReflections") != null)
                        onlyRenderInReflectionsValue =
                          Boolean.Parse(recordEl.Attribute("OnlyRenderInReflections").Value);

                    dontRenderInWaterReflectionsValue = false;
                    if (recordEl.Attribute("DontRenderInWaterReflections") != null)
                        dontRenderInWaterReflectionsValue =
                          Boolean.Parse(recordEl.Attribute("DontRenderInWaterReflections").Value);

                    onlyRenderInWaterReflectionsValue = false;
                    if (recordEl.Attribute("OnlyRenderInWaterReflections") != null)
                        onlyRenderInWaterReflectionsValue =
                          Boolean.Parse(recordEl.Attribute("OnlyRenderInWaterReflections").Value);

                    dontRenderInMirrorReflectionsValue = false;
                    if (recordEl.Attribute("DontRenderInMirrorReflections") != null)
                        dontRenderInMirrorReflectionsValue =
                          Boolean.Parse(recordEl.Attribute("DontRenderInMirrorReflections").Value);

                    onlyRenderInMirrorReflectionsValue = false;
                    if (recordEl.Attribute("OnlyRenderInMirrorReflections") != null)
                        onlyRenderInMirrorReflectionsValue =
                          Boolean.Parse(recordEl.Attribute("OnlyRenderInMirrorReflections").Value);

                    // DontCastShadows, DontRenderInShadows, StreamingPriorityLow, Priority and the
                    // position fields are required. Unlike the reflection flags, a missing one
                    // throws instead of defaulting.
                    records.Add(
                        new EntityKey(
                            Int32.Parse(recordEl.Attribute("ContentId").Value),
                            UInt32.Parse(recordEl.Attribute("Guid").Value),
                            UInt32.Parse(recordEl.Attribute("Hash").Value)),
                        new AttributeOverrideRecord(
                            Int32.Parse(recordEl.Attribute("ContentId").Value),
                            UInt32.Parse(recordEl.Attribute("Hash").Value),
                            UInt32.Parse(recordEl.Attribute("Guid").Value),
                            modelName,
                            Single.Parse(recordEl.Attribute("PosX").Value, CultureInfo.InvariantCulture),
                            Single.Parse(recordEl.Attribute("PosY").Value, CultureInfo.InvariantCulture),
                            Single.Parse(recordEl.Attribute("PosZ").Value, CultureInfo.InvariantCulture),
                            Int32.Parse(recordEl.Attribute("UserId").Value),
                            Boolean.Parse(recordEl.Attribute("DontCastShadows").Value),
                            Boolean.Parse(recordEl.Attribute("DontRenderInShadows").Value),
                            dontRenderInReflectionsValue,
                            onlyRenderInReflectionsValue,
                            dontRenderInWaterReflectionsValue,
                            onlyRenderInWaterReflectionsValue,
                            dontRenderInMirrorReflectionsValue,
                            onlyRenderInMirrorReflectionsValue,
                            Boolean.Parse(recordEl.Attribute("StreamingPriorityLow").Value),
                            Int32.Parse(recordEl.Attribute("Priority").Value),
                            Int64.Parse(recordEl.Attribute("DateTimeSubmitted").Value)));
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file is read as "no attribute overrides recorded".
                return (records);
            }

            return (records);
        }

        /// <summary>
        /// Load user records into memory.
        /// </summary>
        /// <returns></returns>
        private Dictionary<Int32, UserRecord> LoadUserRecords()
        {
            // Users are keyed by integer id like processed content, and a repeated Id in the file
            // makes Add throw.
            Dictionary<Int32, UserRecord> records =
                new Dictionary<Int32, UserRecord>();

            try
            {
                // Load the XML document.
                XDocument xmlDoc = XDocument.Load(this.usersPathname_);

                // Parse each of the records.
                foreach (XElement recordEl in xmlDoc.Root.Elements("User"))
                {
                    // Name is required, and the Id attribute is parsed once for the key and once
                    // for the record.
                    records.Add(
                        Int32.Parse(recordEl.Attribute("Id").Value),
                        new UserRecord(
                            Int32.Parse(recordEl.Attribute("Id").Value),
                            recordEl.Attribute("Name").Value));
                }
            }
            catch (FileNotFoundException)
            {
                // A missing users file means no users yet, so CreateUser will hand out id 1.
                return (records);
            }

            return (records);
        }

        /// <summary>
        /// Save processed content records to disk.
        /// </summary>
        /// <param name="records"></param>
        private void SaveProcessedContentRecords(Dictionary<Int32, ProcessedContentRecord> records)
        {
            // The file is rebuilt from scratch with a Root element and one child per record,
            // replacing everything previously on disk. The Id written comes from the dictionary
            // key, not from the record's Id property.
            XDocument xmlDoc = new XDocument(
                new XElement("Root",
                    from kvp in records
                    select new XElement("ProcessedContent",
                        new XAttribute("Id", kvp.Key),
                        new XAttribute("Name", kvp.Value.Name))));
            // XDocument.Save overwrites the file in place.
            xmlDoc.Save(this.processedContentPathname_);
        }

        /// <summary>
        /// Save LOD override records to disk.
        /// </summary>
        /// <param name="records"></param>
        private void SaveLODOverrideRecords(Dictionary<EntityKey, LODOverrideRecord> records)
        {
            // Numeric and Boolean attribute values passed to XAttribute are formatted through
            // XmlConvert, which does not depend on the current culture. This matches the invariant
            // parsing in the loaders, and Guid and Hash are written from the key.
            XDocument xmlDoc = new XDocument(
                new XElement("Root",
                    from kvp in records
                    select new XElement("LODOverride",
                        new XAttribute("ContentId", kvp.Key.ContentId),
                        new XAttribute("Guid", kvp.Key.Guid),
                        new XAttribute("Hash", kvp.Key.Hash),
                        new XAttribute("ModelName", kvp.Value.ModelName),
                        new XAttribute("PosX", kvp.Value.PosX),
                        new XAttribute("PosY", kvp.Value.PosY),
                        new XAttribute("PosZ", kvp.Value.PosZ),
                        new XAttribute("Distance", kvp.Value.Distance),
                        new XAttribute("ChildDistance", kvp.Value.ChildDistance),
                        new XAttribute("UserId", kvp.Value.UserId),
                        new XAttribute("DateTimeSubmitted", kvp.Value.UtcFileTimeSubmitted.ToString()))));
            // The rewritten file holds every LOD override, including records for content ids the
            // caller did not touch.
            xmlDoc.Save(this.lodOverridesPathname_);
        }

        /// <summary>
        /// Save Entity Delete override records to disk.
        /// </summary>
        /// <param name="records"></param>
        private void SaveEntityDeleteRecords(Dictionary<EntityKey, EntityDeleteRecord> records)
        {
            // Same write layout as the LOD overrides, minus Distance and ChildDistance. It matches
            // the attributes that LoadEntityDeleteRecords requires.
            XDocument xmlDoc = new XDocument(
                new XElement("Root",
                    from kvp in records
                    select new XElement("EntityDelete",
                        new XAttribute("ContentId", kvp.Key.ContentId),
                        new XAttribute("Guid", kvp.Key.Guid),
                        new XAttribute("Hash", kvp.Key.Hash),
                        new XAttribute("ModelName", kvp.Value.ModelName),
                        new XAttribute("PosX", kvp.Value.PosX),
                        new XAttribute("PosY", kvp.Value.PosY),
                        new XAttribute("PosZ", kvp.Value.PosZ),
                        new XAttribute("UserId", kvp.Value.UserId),
                        new XAttribute("DateTimeSubmitted", kvp.Value.UtcFileTimeSubmitted.ToString()))));
            // The whole entity delete file is replaced with the current dictionary.
            xmlDoc.Save(this.entityDeletesPathname_);
        }

        /// <summary>
        /// Save Attribute Override records to disk.
        /// </summary>
        /// <param name="records"></param>
        private void SaveAttributeOverrideRecords(Dictionary<EntityKey, AttributeOverrideRecord> records)
        {
            // All six reflection flags are always written, even though the loader treats them as
            // optional. Booleans come out as lowercase "true"/"false" through XmlConvert, which
            // Boolean.Parse reads back.
            XDocument xmlDoc = new XDocument(
                new XElement("Root",
                    from kvp in records
                    select new XElement("AttributeOverride",
                        new XAttribute("ContentId", kvp.Key.ContentId),
                        new XAttribute("Guid", kvp.Key.Guid),
                        new XAttribute("Hash", kvp.Key.Hash),
                        new XAttribute("ModelName", kvp.Value.ModelName),
                        new XAttribute("PosX", kvp.Value.PosX),
                        new XAttribute("PosY", kvp.Value.PosY),
                        new XAttribute("PosZ", kvp.Value.PosZ),
                        new XAttribute("DontCastShadows", kvp.Value.DontCastShadows),
                        new XAttribute("DontRenderInShadows", kvp.Value.DontRenderInShadows),
                        new XAttribute("DontRenderInReflections", kvp.Value.DontRenderInReflections),
                        new XAttribute("OnlyRenderInReflections", kvp.Value.OnlyRenderInReflections),
                        new XAttribute("DontRenderInWaterReflections", kvp.Value.DontRenderInWaterReflections),
                        new XAttribute("OnlyRenderInWaterReflections", kvp.Value.OnlyRenderInWaterReflections),
                        new XAttribute("DontRenderInMirrorReflections", kvp.Value.DontRenderInMirrorReflections),
                        new XAttribute("OnlyRenderInMirrorReflections", kvp.Value.OnlyRenderInMirrorReflections),
                        new XAttribute("StreamingPriorityLow", kvp.Value.StreamingPriorityLow),
                        new XAttribute("Priority", kvp.Value.Priority),
                        new XAttribute("UserId", kvp.Value.UserId),
                        new XAttribute("DateTimeSubmitted", kvp.Value.UtcFileTimeSubmitted.ToString()))));
            // After this save, every attribute override element carries all optional flags
            // explicitly.
            xmlDoc.Save(this.attributeOverridesPathname_);
        }

        /// <summary>
        /// Save user records to disk.
        /// </summary>
        /// <param name="records"></param>
        private void SaveUserRecords(Dictionary<Int32, UserRecord> records)
        {
            // Users are written in the same Root/element shape as processed content, with Id taken
            // from the key.
            XDocument xmlDoc = new XDocument(
                new XElement("Root",
                    from kvp in records
                    select new XElement("User",
                        new XAttribute("Id", kvp.Key),
                        new XAttribute("Name", kvp.Value.Name))));
            // Overwrites the users file with the full current set.
            xmlDoc.Save(this.usersPathname_);
        }
        #endregion
    }

} // LORVIVIO.Model.Map.SceneOverride namespace
