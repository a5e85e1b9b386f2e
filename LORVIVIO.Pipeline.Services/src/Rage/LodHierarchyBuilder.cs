/*
 * Builds one combined LOD entity in a destination folder from the per-level source folders named
 * by an ILodDescription. Fabricate prepares the destination, textures and anim folders, then calls
 * CollectAndMergeData for high, medium, low and very low in that order. Each call loads that
 * level's entity type, merges it into Fragment and records files, textures and animations by file
 * name, with the first path seen for a name winning. Fabricate then saves Fragment with its meshes
 * and copies the recorded files across.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using LORVIVIO.Configuration;
using LORVIVIO.Base;
using LORVIVIO.Rage.TypeFile;
using LORVIVIO.Rage.Entity;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Services.Rage
{
    public class LodHierarchyBuilder
    {
        #region Properties
        /// <summary>
        /// Supplies the LodLevels map whose folder names, relative to SourceDirectory, hold each
        /// level's data.
        /// </summary>
        public ILodDescription LodDescription { get; set; }

        public String SourceDirectory { get; set; }

        public String DestinationDirectory { get; set; }

        /// <summary>
        /// The fragment type that every level is merged into and that is saved as the output
        /// entity; the constructor creates it empty.
        /// </summary>
        public FragmentType Fragment { get; set; }

        public IUniversalLog Log { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public LodHierarchyBuilder(ILodDescription lodDesc, String sourceDir, String destinationDir, IUniversalLog log)
        {
            this.LodDescription = lodDesc;
            this.SourceDirectory = sourceDir;
            this.DestinationDirectory = destinationDir;
            this.Log = log;
            this.Fragment = new FragmentType(Log);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public bool Fabricate()
        {
            // Never changes here, so Fabricate returns false only when the high level cannot be
            // collected.
            bool result = true;

            FragmentType mediumFragType = new FragmentType(this.Log);
            FragmentType lowFragType = new FragmentType(this.Log);
            FragmentType veryLowFragType = new FragmentType(this.Log);

            Dictionary<String, String> fileList = new Dictionary<String, String>();
            Dictionary<String, String> tcsList = new Dictionary<String, String>();
            Dictionary<String, String> animList = new Dictionary<String, String>();

            // Create destination directory if it does not exist.
            if (!Directory.Exists(this.DestinationDirectory))
                Directory.CreateDirectory(this.DestinationDirectory);

            // Create target texture directory if it does not exist
            String textureTarget = Path.Combine(this.DestinationDirectory, "textures");
            if (!Directory.Exists(textureTarget))
                Directory.CreateDirectory(textureTarget);

            // Create target animation directory if it does not exist
            String animTarget = Path.Combine(this.DestinationDirectory, @"anim");
            if (!Directory.Exists(animTarget))
                Directory.CreateDirectory(animTarget);


            // High detail type & assets / textures
            if (!CollectAndMergeData(LodLevel.High, this.Fragment, ref fileList, ref tcsList, ref animList))
            {
                // High is collected straight into Fragment and must succeed. The lower levels load
                // into their own fragment types and their results are ignored, so an absent or
                // failing lower level does not stop the build.
                Log.ErrorCtx(LOG_CTX, "No high detail LOD description for {0}.  Abandoning LOD fabrication process.", this.SourceDirectory);
                return (false);
            }

            // Medium detail type & assets / textures
            CollectAndMergeData(LodLevel.Medium, mediumFragType, ref fileList, ref tcsList, ref animList);

            // Lo detail type & assets / textures
            CollectAndMergeData(LodLevel.Low, lowFragType, ref fileList, ref tcsList, ref animList);
            
            // Very Low detail type & assets / texture
            CollectAndMergeData(LodLevel.VeryLow, veryLowFragType, ref fileList, ref tcsList, ref animList);




            // Save mesh files - full.mesh and hi.mesh
            this.Fragment.SaveToFile(String.Format("{0}/entity", this.DestinationDirectory), "type");
            // These are written before the copy step below, so the entity and mesh files produced
            // here are already in the destination and are not replaced by source files of the same
            // name.
            this.Fragment.SaveAllMeshes(this.DestinationDirectory);



            Dictionary<String, String> destinationFileList = new Dictionary<String,String>();
            // Indexes the destination's top-level files by file name alone, matching how fileList
            // is keyed.
            List<String> files = Directory.GetFiles(this.DestinationDirectory).ToList<String>();
            foreach ( String pathname in files )
            {
                destinationFileList.Add(Path.GetFileName(pathname), pathname);
            }

            foreach (KeyValuePair<String, String> kvp in fileList)
            {
                if (!destinationFileList.ContainsKey(kvp.Key))
                {
                    // Copy the file
                    String filename = Path.Combine(this.DestinationDirectory, kvp.Key);
                    // Ordinary files are copied only when the destination has no file of that
                    // name, whereas textures and animations below are always copied with
                    // overwrite.
                    System.IO.File.Copy(kvp.Value, filename, true);
                }
            }

            foreach (KeyValuePair<String, String> kvp in tcsList)
            {
                String filename = Path.Combine(textureTarget, kvp.Key);
                System.IO.File.Copy(kvp.Value, filename, true);
            }

            foreach (KeyValuePair<String, String> kvp in animList)
            {
                String filename = Path.Combine(animTarget, kvp.Key);
                System.IO.File.Copy(kvp.Value, filename, true);
            }

            return (result);
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Collects the files, textures and animations of a LOD level and merges its type into the fragment.
        /// </summary>
        private bool CollectAndMergeData(LodLevel lodLevel, FragmentType frag,
            ref Dictionary<String, String> fileList, ref Dictionary<String, String> tcsList, ref Dictionary<String, String> animList)
        {
            bool result = false;


            Dictionary<LodLevel, String> lodLevels = (this.LodDescription.LodLevels as Dictionary<LodLevel, String>);

            // A level absent from the description returns false without logging anything.
            if (lodLevels.ContainsKey(lodLevel))
            {
                // Example: with SourceDirectory "src" and a Medium entry "med", files come from
                // src\med, its textures from src\med\textures, and shared textures and animations
                // from src\textures and src\anim.
                String lodDir = Path.Combine(this.SourceDirectory, lodLevels[lodLevel]);
                String lodtexdir = Path.Combine(lodDir, "textures");
                String textureSourceDir = Path.Combine(this.SourceDirectory, "textures");
                String animSourceDir = Path.Combine(this.SourceDirectory, "anim");
                String entityFile = Path.Combine(lodDir, "entity");


                frag.ShadingGroup.LoadSvaFilesFrom(lodDir);


                // Reads only top-level files, and the level folder must exist because GetFiles
                // throws otherwise. Since High is collected first, a name found in both the high
                // folder and a lower one keeps the high path.
                foreach (String file in Directory.GetFiles(lodDir))
                {
                    if (!fileList.ContainsKey(Path.GetFileName(file)))
                        fileList.Add(Path.GetFileName(file), file);
                }
                
                if (Directory.Exists( lodtexdir ))
                {
                    foreach (String texture in Directory.GetFiles(lodtexdir))
                    {
                        if (!tcsList.ContainsKey(Path.GetFileName(texture)))
                            tcsList.Add(Path.GetFileName( texture ), texture);
                    }
                }

                if (Directory.Exists(textureSourceDir))
                {
                    // The shared texture folder is read after the level's own, so a level-specific
                    // texture shadows a shared one of the same name; rereading it at later levels
                    // adds nothing new.
                    foreach (String texture in Directory.GetFiles(textureSourceDir))
                    {
                        if (!tcsList.ContainsKey(Path.GetFileName(texture)))
                            tcsList.Add(Path.GetFileName(texture), texture);
                    }
                }

                if (Directory.Exists(animSourceDir))
                {
                    foreach (String anim in Directory.GetFiles(animSourceDir))
                    {
                        if (!animList.ContainsKey(Path.GetFileName(anim)))
                            animList.Add(Path.GetFileName(anim), anim);
                    }
                }
                
                // Files and textures gathered above stay in the lists even when this load fails.
                if ( frag.LoadFromFile(entityFile, "type") )
                {
                    // For High, frag is Fragment itself, so that level is set from Fragment's own
                    // loaded data.
                    this.Fragment.SetLodFromFragType(frag, lodLevel, lodDir);

                    result = true;
                }
                else
                {
                    this.Log.ErrorCtx(LOG_CTX, "Failed to load {0} entity {1}.  Abandoning LOD fabrication process.", lodLevel.ToString(), entityFile);
                    return (false);
                }

                // Only after a successful load are top-level source files with the exact ".rbs"
                // extension added, skipping names already listed.
                foreach (String file in Directory.GetFiles(this.SourceDirectory))
                {
                    if (fileList.ContainsKey(Path.GetFileName(file)))
                        continue;

                    String filename = Path.GetFileName(file);
                    String ext = Path.GetExtension(file);

                    if (ext == ".rbs")
                    {
                        if (!fileList.ContainsKey(filename))
                            fileList.Add(filename, file);
                    }

                }
            }

            return (result);
        }
        #endregion // Private Methods

        #region Constants
        /// <summary>
        /// Context shared by every error message this class logs.
        /// </summary>
        private static String LOG_CTX = "LOD Hiearchy Builder";    
        #endregion // Constants
    }
} // LORVIVIO.Pipeline.Services.Rage namespace
