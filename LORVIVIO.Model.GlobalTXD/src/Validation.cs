/*
 * Checks an exported zip of global texture dictionaries against the GlobalRoot model and logs each
 * mismatch. The model is flattened to the global dictionaries that hold textures, keyed by
 * lowercased name. Each nested .zip entry is matched to one of them, extracted into memory, and
 * its .tcl entries are compared with that dictionary's texture keys. Names on both sides are
 * lowercased and stripped of extensions so they can match. Mismatches are only logged, and the
 * boolean result reports whether the zip could be processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ionic.Zip;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Model.Common;
using System.Xml.XPath;
using LORVIVIO.Model.Common.Extensions;

namespace LORVIVIO.Model.GlobalTXD
{
    public enum ValidationOptions
    {
        Validate,
        DontValidate
    }

    public enum ValidationDirection
    {
        Up,
        Down,
        Both
    }

    public static class Validation
    {
        #region Public Static Methods

        /// <summary>
        /// ToDictionary runs outside the try, so two dictionaries whose names differ only in case
        /// throw ArgumentException to the caller. The method returns false only when reading or
        /// validating the zip throws; missing or extra dictionaries still give true.
        /// </summary>
        public static bool ValidateModelAgainstExportedZip(GlobalRoot modelRoot, String zipFilepath, ILog log)
        {
            IList<GlobalTextureDictionary> gtds = GetGlobalTxdsWithGlobalTextures(modelRoot);
            IDictionary<String, GlobalTextureDictionary> gtdDictionary = gtds.ToDictionary(item => item.Name.ToLower());
            IList<String> foundGlobalTxds = new List<String>();

            try
            {
                using (ZipFile file = ZipFile.Read(zipFilepath))
                {
                    // Entries not ending in lowercase .zip are ignored, since EndsWith is
                    // case-sensitive here; the rest are looked up by their stripped name.
                    foreach (ZipEntry entry in file.Entries.Where(item => item.FileName.EndsWith(".zip")))
                    {
                        String globalTxdName = StripAllExtensions(entry.FileName);
                        
                        if (gtdDictionary.ContainsKey(globalTxdName))
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                entry.Extract(stream);
                                // Extract leaves the position at the end of the data, so the
                                // stream is rewound before the inner zip is read from it.
                                stream.Position = 0;
                                ValidateGlobalTxdAgainstZipFile(gtdDictionary[globalTxdName], stream, zipFilepath, log);
                            }
                            foundGlobalTxds.Add(globalTxdName);
                        }
                        else
                        {
                            log.Error("GlobalTXD: Parent txd model doesn't contain the '{0}' global txd.", globalTxdName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex, "GlobalTXD: Exception while parsing '{0}' zip file.", zipFilepath);
                return false;
            }
            
            // Except yields distinct keys, so each model dictionary missing from the export is
            // reported once.
            var result = from key in gtdDictionary.Keys.Except(foundGlobalTxds) select key;
            foreach (String global in result)
            {
                log.ErrorCtx("GlobalTXD: Parent txd zip file '{0}' doesn't contain the '{1}' global txd.", zipFilepath, global);
            }

            return true;
        }

        #endregion // Public Static Methods

        #region Private Static Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        private static IList<GlobalTextureDictionary> GetGlobalTxdsWithGlobalTextures(GlobalRoot root)
        {
            IList<GlobalTextureDictionary> globalTextureDictionaries = new List<GlobalTextureDictionary>();
            foreach (GlobalTextureDictionary dictionary in root)
            {
                globalTextureDictionaries.AddRange(GetGlobalTxdsWithGlobalTextures(dictionary));
            }
            return globalTextureDictionaries;
        }

        /// <summary>
        /// This function returns all the child global txds of the passed in global txd that contain
        /// global textures
        /// </summary>
        /// <param name="globalTxd"></param>
        /// <returns></returns>
        private static IEnumerable<GlobalTextureDictionary> GetGlobalTxdsWithGlobalTextures(GlobalTextureDictionary globalTxd)
        {
            // This is a pre-order walk: a dictionary comes before its descendants, and
            // dictionaries without textures are left out while their children are still visited.
            if (globalTxd.Textures != null && globalTxd.Textures.Any())
            {
                yield return globalTxd;
            }

            if (globalTxd.GlobalTextureDictionaries != null)
            {
                foreach (GlobalTextureDictionary child in globalTxd.GlobalTextureDictionaries.Values)
                {
                    foreach (GlobalTextureDictionary grandChild in GetGlobalTxdsWithGlobalTextures(child))
                    {
                        yield return grandChild;
                    }
                }
            }
        }

        /// <summary>
        /// Remove all of the extensions below the file extension of the file path passed in
        /// e.g. X.texturepaths.dat becomes X lower cased
        /// </summary>
        private static String StripAllExtensions(String filename)
        {
            // Strips one extension per pass until none is left, and GetFileNameWithoutExtension
            // also drops any folder part; e.g. 'Dir/Foo.Tex.zip' becomes 'dir/foo.tex.zip', then
            // 'foo.tex', then 'foo'.
            filename = filename.ToLower();
            while (!String.IsNullOrEmpty(Path.GetExtension(filename)))
            {
                filename = Path.GetFileNameWithoutExtension(filename);
            }
            return filename;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="globalTxd"></param>
        /// <param name="txdZipStream"></param>
        /// <returns></returns>
        private static void ValidateGlobalTxdAgainstZipFile(GlobalTextureDictionary globalTxd, Stream txdZipStream, 
                                                            String zipFilepath, ILog log)
        {
            // The texture keys are compared without their extensions, and are lowercased to match
            // the entry names.
            IList<String> globalTextures = globalTxd.Textures.Keys.Select(item => Path.GetFileNameWithoutExtension(item).ToLower()).ToList();
            // A texture counts as found only when an entry's fully stripped name equals a model
            // key that lost just its last extension.
            IList<String> texturesFoundInZipFile = new List<String>();

            using (ZipFile file = ZipFile.Read(txdZipStream))
            {
                // Only entries ending in lowercase .tcl are compared.
                foreach (ZipEntry entry in file.Entries.Where(item => item.FileName.EndsWith(".tcl")))
                {
                    // Entry names are lowercased here, as are the model keys above.
                    String textureName = StripAllExtensions(entry.FileName);

                    if (globalTextures.Contains(textureName))
                    {
                        texturesFoundInZipFile.Add(textureName);
                    }
                    else
                    {
                        log.Error("GlobalTXD: Parent txd model doesn't contain the '{0}' texture in the '{1}' global txd.", textureName, globalTxd.Name);
                    }
                }
            }

            // Each model texture with no matching entry is reported once, because Except yields
            // distinct keys.
            var result = from key in globalTextures.Except(texturesFoundInZipFile) select key;
            foreach(String textureName in result)
            {
                log.Error("GlobalTXD: Parent txd zip file '{0}' doesn't contain the '{1}' texture in the '{2}' txd.", zipFilepath, textureName, globalTxd.Name);
            }
        }
        #endregion // Private Static Methods
    } // Validation
} // LORVIVIO.GlobalTXD
