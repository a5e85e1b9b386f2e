/*
 * Reads an existing map data XML file from disk into an in-memory record of its name, streaming
 * and entity bounding boxes, physics dictionary names and entities. Instances come only from Load,
 * since the constructor is private. Load reads the top-level CMapData elements and, when given a
 * scene collection, passes each entities/Item element to ParseEntity. ParseEntity resolves the
 * archetype by name and rebuilds the entity's position, rotation, scale and LOD parent index. Any
 * exception while loading, such as a missing element or an unparsable number, makes Load return
 * null instead of a partly filled object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.XPath;
using System.Xml.Linq;

using LORVIVIO.Base.Math;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Collections;
using LORVIVIO.SceneXml.MapExport.Framework;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG
{
    public class IMAPFile
    {
        #region Constants

        /// <summary>
        /// File extension, including its leading dot.
        /// </summary>
        public static readonly string Extension = ".imap";

        #endregion //Constants

        #region Properties

        public String Name
        {
            get;
            set;
        }

        /// <summary>
        /// Streaming extents to be used to build the containers
        /// </summary>
        public BoundingBox3f StreamingExtents
        {
            get;
            set;
        }

        /// <summary>
        /// Entity extnets to be used to build the containers
        /// </summary>
        public BoundingBox3f EntityExtents
        {
            get;
            set;
        }

        /// <summary>
        /// List of physics dictionaries
        /// </summary>
        public List<string> PhysicsDictionaries
        {
            get;
            set;
        }

        /// <summary>
        /// Total number of entities in this IPL
        /// </summary>
        public uint EntityCount
        {
            get;
            set;
        }

        /// <summary>
        /// List of entities to be created.
        /// </summary>
        public List<Entity> Entities
        {
            get;
            set;
        }

        #endregion //Properties
        #region Constructor

        /// <summary>
        /// Private constructor
        /// </summary>
        private IMAPFile()
        {
            // The boxes and lists are created here so Load can assign Min and Max and add items
            // directly, without null checks.
            StreamingExtents = new BoundingBox3f();
            EntityExtents = new BoundingBox3f();
            PhysicsDictionaries = new List<string>();
            Entities = new List<Entity>();
        }

        #endregion //Constructor
        #region Static Controler Method

        /// <summary>
        /// Attempt to load an existing imap from disk.
        /// </summary>
        public static IMAPFile Load(String filename, SceneCollection sceneCollection)
        {
            try
            {
                // XDocument.Load throws on a missing or malformed file, and the catch below turns
                // that into a null result.
                XDocument xmlDoc = XDocument.Load(filename);

                // XPathSelectElement returns null when the element is absent, so the .Value and
                // .Attribute calls below throw. That makes the name and all four extents elements
                // required.
                XElement name = xmlDoc.XPathSelectElement("/CMapData/name");

                XElement entitiesExtentsMin = xmlDoc.XPathSelectElement("/CMapData/entitiesExtentsMin");
                XElement entitiesExtentsMax = xmlDoc.XPathSelectElement("/CMapData/entitiesExtentsMax");

                XElement streamingExtentsMin = xmlDoc.XPathSelectElement("/CMapData/streamingExtentsMin");
                XElement streamingExtentsMax = xmlDoc.XPathSelectElement("/CMapData/streamingExtentsMax");

                // Physics dictionaries are optional: if the element is absent, the query yields
                // nothing and PhysicsDictionaries stays empty.
                IEnumerable<XElement> physicsDictionaries = xmlDoc.XPathSelectElements("/CMapData/physicsDictionaries/Item");

                IMAPFile imap = new IMAPFile();
                imap.Name = name.Value;

                // float.Parse uses the invariant culture, so dot-formatted values such as "1.5"
                // read the same in every locale.
                imap.StreamingExtents.Min = new Vector3f(float.Parse(streamingExtentsMin.Attribute("x").Value, CultureInfo.InvariantCulture),
                    float.Parse(streamingExtentsMin.Attribute("y").Value, CultureInfo.InvariantCulture),
                    float.Parse(streamingExtentsMin.Attribute("z").Value, CultureInfo.InvariantCulture));

                imap.StreamingExtents.Max = new Vector3f(float.Parse(streamingExtentsMax.Attribute("x").Value, CultureInfo.InvariantCulture),
                    float.Parse(streamingExtentsMax.Attribute("y").Value, CultureInfo.InvariantCulture),
                    float.Parse(streamingExtentsMax.Attribute("z").Value, CultureInfo.InvariantCulture));

                imap.EntityExtents.Min = new Vector3f(float.Parse(entitiesExtentsMin.Attribute("x").Value, CultureInfo.InvariantCulture),
                    float.Parse(entitiesExtentsMin.Attribute("y").Value, CultureInfo.InvariantCulture),
                    float.Parse(entitiesExtentsMin.Attribute("z").Value, CultureInfo.InvariantCulture));

                imap.EntityExtents.Max = new Vector3f(float.Parse(entitiesExtentsMax.Attribute("x").Value, CultureInfo.InvariantCulture),
                    float.Parse(entitiesExtentsMax.Attribute("y").Value, CultureInfo.InvariantCulture),
                    float.Parse(entitiesExtentsMax.Attribute("z").Value, CultureInfo.InvariantCulture));

                foreach (XElement physicsDictionary in physicsDictionaries)
                {
                    imap.PhysicsDictionaries.Add(physicsDictionary.Value);
                }

                // The query is evaluated lazily, so Count() walks the elements once and the
                // foreach below walks them again.
                IEnumerable<XElement> entities = xmlDoc.XPathSelectElements("/CMapData/entities/Item");
                // The count is taken from the XML whether or not entities are parsed. EntityCount
                // can therefore be, say, 40 while Entities stays empty.
                imap.EntityCount = (uint)entities.Count();

                // With a null scene collection, only header data is loaded: name, extents, physics
                // dictionaries and count.
                if (sceneCollection != null)
                {
                    foreach(XElement childElement in entities)
                    {
                        Entity p = ParseEntity(childElement, sceneCollection);
                        imap.Entities.Add(p);
                    }
                }

                return imap;
            }
            catch (Exception)
            {
                // Every exception is swallowed here, so one bad entity discards the whole file.
                return null;
            }
        }

        /// <summary>
        /// Builds one Entity from an entities/Item element. It throws if archetypeName, position,
        /// rotation, scaleXY, scaleZ or parentIndex is missing, or if a value fails to parse.
        /// </summary>
        public static Entity ParseEntity(XElement entityElement, SceneCollection sceneCollection)
        {
            XElement archetypeNameElem = entityElement.XPathSelectElement("archetypeName");
            // The lookup uses only the archetypeName text. The second member of the returned pair
            // is what the Entity is built from.
            Pair<string, TargetObjectDef> archetype = sceneCollection.Find(archetypeNameElem.Value, null);

            var translationElem = entityElement.XPathSelectElement("position");
            Vector3f translation = new Vector3f(Convert.ToSingle(translationElem.Attribute("x").Value, CultureInfo.InvariantCulture),
                                                Convert.ToSingle(translationElem.Attribute("y").Value, CultureInfo.InvariantCulture),
                                                Convert.ToSingle(translationElem.Attribute("z").Value, CultureInfo.InvariantCulture));

            var rotationElem = entityElement.XPathSelectElement("rotation");
            // Quaternion components are read in x, y, z, w order.
            Quaternionf rotation = new Quaternionf(Convert.ToSingle(rotationElem.Attribute("x").Value, CultureInfo.InvariantCulture),
                                                     Convert.ToSingle(rotationElem.Attribute("y").Value, CultureInfo.InvariantCulture),
                                                     Convert.ToSingle(rotationElem.Attribute("z").Value, CultureInfo.InvariantCulture),
                                                     Convert.ToSingle(rotationElem.Attribute("w").Value, CultureInfo.InvariantCulture));

            var scaleXYElem = entityElement.XPathSelectElement("scaleXY");
            float scaleXY = Convert.ToSingle(scaleXYElem.Attribute("value").Value, CultureInfo.InvariantCulture);

            var scaleZElem = entityElement.XPathSelectElement("scaleZ");
            float scaleZ = Convert.ToSingle(scaleZElem.Attribute("value").Value, CultureInfo.InvariantCulture);

            Entity e = new Entity(archetype.Second);
            // The matrix is built from the rotation first. Its translation is then assigned
            // separately from the position element.
            e.WorldTransformOverride = new Matrix34f(rotation);
            e.WorldTransformOverride.Translation = translation;
            // One XY scale fills both X and Y. For example, scaleXY 2 and scaleZ 0.5 give a scale
            // of (2, 2, 0.5).
            e.ScaleOverride = new Vector3f(scaleXY, scaleXY, scaleZ);


            var parentIndexElem = entityElement.XPathSelectElement("parentIndex");
            // Read as a plain integer; unlike the float fields, no culture is passed.
            e.LODParentIndex = Convert.ToInt32(parentIndexElem.Attribute("value").Value);

            return e;
        }

        #endregion
    }
} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG namespace
