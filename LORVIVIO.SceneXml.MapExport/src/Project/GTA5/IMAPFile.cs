/*
 * Reads an IMAP metadata XML file into an in-memory summary: its name, streaming and entity
 * extents, physics dictionary names, entity count and, when a scene collection is given, the
 * entities themselves. Load picks fixed paths under the CMapData root with XPath and hands each
 * entity item to ParseEntity. ParseEntity looks up the archetype in the scene collection and
 * rebuilds the placement from position, rotation and scale. The private constructor creates the
 * boxes and lists so that Load can fill them in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Extensions;
using LORVIVIO.SceneXml;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5
{
    /// <summary>
    /// IMAP file wrapper class.
    /// </summary>
    public class IMAPFile
    {    
        public String Name { get; set; }
        public BoundingBox3f StreamingExtents { get; set; }
        public BoundingBox3f EntityExtents { get; set; }
        public List<String> PhysicsDictionaries { get; set; }
        public UInt32 EntityCount { get; set; }
        public List<Entity> Entities { get; set; }

        /// <summary>
        /// Private so instances come only from Load; the extents and lists are created here because
        /// Load sets Min and Max on the existing boxes and adds to the existing lists rather than
        /// assigning new ones.
        /// </summary>
        private IMAPFile()
        {
            StreamingExtents = new BoundingBox3f();
            EntityExtents = new BoundingBox3f();
            PhysicsDictionaries = new List<String>();
            Entities = new List<Entity>();
        }

        /// <summary>
        /// Any exception during loading, such as an unreadable file, a missing element or
        /// attribute, or a number that does not parse, is caught and becomes a null return, so
        /// callers must check for null.
        /// </summary>
        public static IMAPFile Load(String filename, SceneCollection sceneCollection)
        {
            try
            {
                XDocument imapDoc = XDocument.Load(filename);

                XElement Element_Name = imapDoc.XPathSelectElement("/CMapData/name");
                XElement Element_EntityExtentsMin = imapDoc.XPathSelectElement("/CMapData/entitiesExtentsMin");
                XElement Element_EntityExtentsMax = imapDoc.XPathSelectElement("/CMapData/entitiesExtentsMax");
                XElement Element_StreamingExtentsMin = imapDoc.XPathSelectElement("/CMapData/streamingExtentsMin");
                XElement Element_StreamingExtentsMax = imapDoc.XPathSelectElement("/CMapData/streamingExtentsMax");
                // If there are no physics dictionary items, the sequence is empty and the list
                // stays empty rather than failing.
                IEnumerable<XElement> Element_PhysicsDictionaries = imapDoc.XPathSelectElements("/CMapData/physicsDictionaries/Item");

                IMAPFile imapFile = new IMAPFile();
                imapFile.Name = Element_Name.Value;
                // float.Parse uses the invariant culture, so dot-formatted values such as "1.5"
                // read the same in every locale.
                imapFile.StreamingExtents.Min = new Vector3f(float.Parse(Element_StreamingExtentsMin.Attribute("x").Value, CultureInfo.InvariantCulture), float.Parse(Element_StreamingExtentsMin.Attribute("y").Value, CultureInfo.InvariantCulture), float.Parse(Element_StreamingExtentsMin.Attribute("z").Value, CultureInfo.InvariantCulture));
                imapFile.StreamingExtents.Max = new Vector3f(float.Parse(Element_StreamingExtentsMax.Attribute("x").Value, CultureInfo.InvariantCulture), float.Parse(Element_StreamingExtentsMax.Attribute("y").Value, CultureInfo.InvariantCulture), float.Parse(Element_StreamingExtentsMax.Attribute("z").Value, CultureInfo.InvariantCulture));
                imapFile.EntityExtents.Min = new Vector3f(float.Parse(Element_EntityExtentsMin.Attribute("x").Value, CultureInfo.InvariantCulture), float.Parse(Element_EntityExtentsMin.Attribute("y").Value, CultureInfo.InvariantCulture), float.Parse(Element_EntityExtentsMin.Attribute("z").Value, CultureInfo.InvariantCulture));
                imapFile.EntityExtents.Max = new Vector3f(float.Parse(Element_EntityExtentsMax.Attribute("x").Value, CultureInfo.InvariantCulture), float.Parse(Element_EntityExtentsMax.Attribute("y").Value, CultureInfo.InvariantCulture), float.Parse(Element_EntityExtentsMax.Attribute("z").Value, CultureInfo.InvariantCulture));
                foreach (XElement Element_PhysicsDictionary in Element_PhysicsDictionaries)
                    imapFile.PhysicsDictionaries.Add(Element_PhysicsDictionary.Value);

                IEnumerable<XElement> Element_Entities = imapDoc.XPathSelectElements("/CMapData/entities/Item");
                // The count is taken from the XML items whether or not entities are parsed, so
                // with a null scene collection EntityCount can be nonzero while Entities stays
                // empty.
                imapFile.EntityCount = (UInt32)Element_Entities.Count();

                // Entity parsing needs the scene collection to resolve archetype names; a null
                // collection skips it and yields only the summary fields.
                if (sceneCollection != null)
                {
                    foreach (XElement entityElement in Element_Entities)
                    {
                        Entity entity = ParseEntity(entityElement, sceneCollection);
                        imapFile.Entities.Add(entity);
                    }
                }

                return imapFile;
            }
            catch (Exception)
            {
            }

            return null;
        }

        public static Entity ParseEntity(XElement entityElement, SceneCollection sceneCollection)
        {
            XElement Element_ArchetypeName = entityElement.XPathSelectElement("archetypeName");
            // Resolves the archetype name against the scene collection; the second item of the
            // returned pair becomes the entity's object definition below.
            LORVIVIO.Base.Collections.Pair<String, TargetObjectDef> searchResult = sceneCollection.Find(Element_ArchetypeName.Value);

            XElement Element_Position = entityElement.XPathSelectElement("position");
            Vector3f position = new Vector3f(
                Convert.ToSingle(Element_Position.Attribute("x").Value, CultureInfo.InvariantCulture),
                Convert.ToSingle(Element_Position.Attribute("y").Value, CultureInfo.InvariantCulture),
                Convert.ToSingle(Element_Position.Attribute("z").Value, CultureInfo.InvariantCulture));

            XElement Element_Rotation = entityElement.XPathSelectElement("rotation");
            Quaternionf rotation = new Quaternionf(
                Convert.ToSingle(Element_Rotation.Attribute("x").Value, CultureInfo.InvariantCulture),
                Convert.ToSingle(Element_Rotation.Attribute("y").Value, CultureInfo.InvariantCulture),
                Convert.ToSingle(Element_Rotation.Attribute("z").Value, CultureInfo.InvariantCulture),
                Convert.ToSingle(Element_Rotation.Attribute("w").Value, CultureInfo.InvariantCulture));

            XElement Element_ScaleXY = entityElement.XPathSelectElement("scaleXY");
            float scaleXY = Convert.ToSingle(Element_ScaleXY.Attribute("value").Value, CultureInfo.InvariantCulture);
            XElement Element_ScaleZ = entityElement.XPathSelectElement("scaleZ");
            float scaleZ = Convert.ToSingle(Element_ScaleZ.Attribute("value").Value, CultureInfo.InvariantCulture);

            Entity entity = new Entity(searchResult.Second);
            // The world transform is built from the rotation alone, and its translation is then
            // set to the parsed position.
            entity.WorldTransformOverride = new Matrix34f(rotation);
            entity.WorldTransformOverride.Translation = position;
            // The file stores scale as two values, widened here to three axes with X and Y sharing
            // one; for example, scaleXY 2 and scaleZ 0.5 give (2, 2, 0.5).
            entity.ScaleOverride = new Vector3f(scaleXY, scaleXY, scaleZ);

            XElement Element_ParentIndex = entityElement.XPathSelectElement("parentIndex");
            // Parent index is read as an integer into LODParentIndex; a value that does not parse
            // throws, which Load turns into a null result.
            entity.LODParentIndex = Convert.ToInt32(Element_ParentIndex.Attribute("value").Value);

            return entity;
        }

        /// <summary>
        /// File extension for IMAP files, including the leading dot.
        /// </summary>
        public static readonly String Extension = ".imap";
    }

} // LORVIVIO.SceneXml.MapExport.Project.GTA5 namespace
