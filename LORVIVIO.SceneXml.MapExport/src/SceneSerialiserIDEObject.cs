/*
 * Walks a scene's object tree and writes, for each exportable object that carries 2dfx light
 * effects, a text IDE file listing those lights. Write starts the walk over the scene's top-level
 * objects. WriteLightObjects recurses through grouping objects, gathers light definitions from the
 * object and its skeleton root, and, for environment-container scenes, logs lights whose GUID
 * first bytes collide under the same parent. It then writes one platform-independent file per
 * object, plus one file for each platform where the object or one of its lights has
 * platform-specific attributes. The scene given to the constructor is the only shared state: it
 * provides the objects, the scene type and the file names used in each header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// IDE file serialiser.
    /// </summary>
    public class SceneSerialiserIDEObject
    {
        /// <summary>
        /// Source of the top-level objects, the scene type that switches on the duplicate check,
        /// and the two file names written into every header line.
        /// </summary>
        private Scene scene_;

        #region Constants
        /// <summary>
        /// Opens the light section of each file; TAG_END closes it.
        /// </summary>
        private readonly string TAG_2DFX = "2dfx";
        private readonly string TAG_END = "end";
        #endregion // Constants

        /// <summary>
        /// Constructor; specify the Scene.
        /// </summary>
        /// <param name="scene"></param>
        public SceneSerialiserIDEObject(Scene scene)
        {
            this.scene_ = scene;
        }

        /// <summary>
        /// Recursive writing of the lightobjects.
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public bool WriteLightObjects(TargetObjectDef[] objs, String baseDirectory)
        {
            foreach (TargetObjectDef obj in objs)
            {
                // Containers, milo objects and MLO rooms get no file of their own; their children
                // are walked with the same base directory, so lights land in files named after the
                // child objects.
                if (obj.IsContainer() || obj.IsMilo() || obj.IsMloRoom())
                {
                    WriteLightObjects(obj.Children, baseDirectory);
                    continue;
                }
                else if (obj.DontExport() || obj.DontExportIDE() || obj.HasDrawableLODChildren() || obj.HasRenderSimParent() || !obj.IsObject() || obj.IsRefObject() || obj.IsInternalRef())
                    continue;

                // Built fresh for each object, so one object's lights never appear in another's
                // file.
                List<Definition> definitions = new List<Definition>();

                // Add any child lights if this is a skeleton (for fires)
                if (obj.SkeletonRoot != null)
                {
                    // The skeleton root is walked first, so its lights come before the object's
                    // own lights in the written section.
                    GetLightDefinitionsRecursive(obj.SkeletonRoot, definitions);
                }

                GetLightDefinitionsRecursive(obj, definitions);

                // An object with no collected lights produces no file for any platform.
                if (definitions.Count == 0)
                    continue;

                // Any collision found here is only logged; the files are still written with every
                // light.
                if (SceneType.EnvironmentContainer == this.scene_.SceneType)
                {
                    //check for duplicate hash which can only happen if the map section is the same and the guid starts with the same hash
                    Dictionary<byte, List<TargetObjectDef>> guids = new Dictionary<byte, List<TargetObjectDef>>();
                    foreach (Definition light in definitions)
                    {
                        // Only the first GUID byte is compared. If lights A and B share it and
                        // have the same Parent, reaching B builds names "A," and logs an error; if
                        // their parents differ, names stays empty and nothing is logged. The first
                        // light holding a byte is never reported.
                        byte first = light.Object.AttributeGuid.ToByteArray()[0];
                        if (guids.ContainsKey(first))
                        {
                            string names = "";
                            foreach (TargetObjectDef previous in guids[first])
                            {
                                if (previous.Parent == light.Object.Parent)
                                {
                                    names += previous.Name + ",";
                                }
                            }
                            if (names.Length > 0)
                            {
                                Log.Log__ErrorCtx(light.Object.Name, "Light {0} has an instance hash which is already existent on object {1}. https://wiki.studio.example/wiki/index.php/Map_Export_Errors#Duplicate_Light_hash", light.Object.Name, names);
                            }
                        }
                        else
                        {
                            guids.Add(first, new List<TargetObjectDef>());
                        }
                        // Every light is recorded after its check, so each later light is compared
                        // with all earlier ones.
                        guids[first].Add(light.Object);
                    }
                }
                
                foreach (Platform.Platform platform in Enum.GetValues(typeof(Platform.Platform)))
                {
                    string platformName = PlatformUtils.PlatformToRagebuilderPlatform(platform);
                    string filename = "";
                    // The Independent file is always written; any other platform gets a file only
                    // when the object or at least one collected light has attributes specific to
                    // it.
                    if (platform == Platform.Platform.Independent || obj.HasPlatformSpecificAttributes(platform) || CheckForPlatformLights(platform, definitions))
                    {
                        if (platform == Platform.Platform.Independent)
                        {
                            // With baseDirectory "out" and object "lamp", this gives
                            // out/lamp/lamp.ide; a platform file becomes
                            // out/lamp/lamp.<platformName>.ide.
                            filename = Path.Combine(baseDirectory, obj.Name, obj.Name + ".ide");
                        }
                        else
                        {
                            filename = Path.Combine(baseDirectory, obj.Name, obj.Name + "." + platformName + ".ide");
                        }

                        string dir = Path.GetDirectoryName(filename);
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);

                        Log.Log__Message("Writing {0}...", filename);
                        // File.CreateText overwrites a file left by an earlier run.
                        using (StreamWriter sw = File.CreateText(filename))
                        {
                            // Write header.
                            sw.WriteLine("# IDE generated from SceneXml file {0}, 3dsmax file {1}", Path.GetFileName(this.scene_.Filename), Path.GetFileName(this.scene_.ExportFilename));

                            // Write 2dfx in it.
                            sw.WriteLine(TAG_2DFX);
                            foreach (Definition d in definitions)
                            {
                                // A light inactive on this platform is still listed, but prefixed
                                // with # in the same way as the header line.
                                if (d.Object.IsActiveForPlatform(platform))
                                    sw.WriteLine(d.ToIDE2dfx());
                                else
                                    sw.WriteLine("#Not available for this platform - " + d.ToIDE2dfx());
                            }
                            sw.WriteLine(TAG_END);
                            sw.Close();
                        }
                    }
                }
            }
            // Always returns true; problems are only logged, and exceptions from file access pass
            // to the caller.
            return (true);
        }

        /// <summary>
        /// Write the light object IDE files for the scene.
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public bool Write(string baseDirectory)
        { 
            // Logs the scene and destination, then walks the scene's top-level objects.
            Log.Log__Message("Starting object IDE serialisation:");
            Log.Log__Message("  Scene:       {0}", scene_.Filename);
            Log.Log__Message("  Destination: {0}", baseDirectory);
            return (this.WriteLightObjects(this.scene_.Objects, baseDirectory));
        }

        #region Static Methods
        /// <summary>
        /// Dead-end functional delegate for walking hierarchy.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static bool DeadEndFunc(ObjectDef obj)
        {
            // Returns true only for 3ds Max group objects.
            if (obj.IsMAXGroup())
                return (true);
            return (false);
        }

        /// <summary>
        /// Recursively walk an object collecting all the light definitions.
        /// </summary>
        /// <param name="objectDef"></param>
        /// <param name="definitions"></param>
        private static void GetLightDefinitionsRecursive(TargetObjectDef objectDef, ICollection<Definition> definitions)
        {            
            // Add light effect definition.
            if (objectDef.Is2dfxLightEffect() && objectDef.HasParent())
            {
                // Only 2dfx light effects that have a parent are collected. The walk is
                // depth-first, with each object visited before its children, so parents precede
                // their descendants in the list.
                definitions.Add(new Definition(objectDef.MyScene, objectDef));
            }

            // Walk children.
            foreach (TargetObjectDef child in objectDef.Children)
                GetLightDefinitionsRecursive(child, definitions);
        }

        /// <summary>
        /// Returns true when any definition has attributes specific to the platform; an empty
        /// collection gives false.
        /// </summary>
        private static bool CheckForPlatformLights(Platform.Platform platform, ICollection<Definition> definitions)
        {
            bool retVal = false;
            foreach (Definition def in definitions)
            {
                if (def.Object.HasPlatformSpecificAttributes(platform))
                {
                    retVal = true;
                }
            }

            return retVal;
        }
        #endregion // Static Methods
    }

} // LORVIVIO.SceneXml.MapExport namespace
