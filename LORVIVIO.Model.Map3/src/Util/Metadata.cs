/*
 * Finds the texture settings (.tcs) file for a texture by locating the texture's .tcl file and
 * reading the parent path it names. GetTcsFilename searches for the .tcl in order: the drawable
 * dictionary zip nested in the section zip, then the texture dictionary zip nested there, then the
 * global dictionary that FindGlobalDictionaryWithTexture locates inside the exported gtxd.zip.
 * Each later stage runs only while the tcl stream is still null. The first stream found goes to
 * GetTcsFilenameFromTclStream, which turns the parent path into a local .tcs path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.GlobalTXD;

namespace LORVIVIO.Model.Map3.Util
{
    /// <summary>
    /// Provides static methods for retrieving map metadata
    /// </summary>
    public static class Metadata
    {
        /// <summary>
        /// Returns the TCS filename for the specified texture
        /// </summary>
        /// <param name="textureName">Texture</param>
        /// <param name="sectionZipFilename">ZIP filename of the section to look in first</param>
        /// <param name="drawableName">Name of the drawable to start searching texture dictionaries from</param>
        /// <param name="txdName">Name of the texture texture dictionary that contains the texture.</param>
        /// <param name="gv">Game view configuration</param>
        public static String GetTcsFilename(String textureName, String sectionZipFilename, String drawableName, 
                                            String txdName, ConfigGameView gv, bool checkExistence = true)
        {
            String tcsFile = String.Empty;
            // If the section zip is missing, every stage is skipped, including the global
            // fallback, so the result stays empty.
            if (File.Exists(sectionZipFilename))
            {
                String tclFileName = textureName + ".tcl";
                // Any exception from reading or extracting the zips is caught and discarded, so
                // the method returns whatever tcsFile held, normally empty.
                try
                {
                    using (ZipFile sectionZipFile = ZipFile.Read(sectionZipFilename))
                    {
                        // This stays null until some stage finds the tcl entry, and that null is
                        // what lets each later stage run.
                        MemoryStream tclStream = null;
                        if (drawableName != null)
                        {
                            
                            String drawableDictionaryName = drawableName + ".idr.zip";
                            if (sectionZipFile.ContainsEntry(drawableDictionaryName))
                            {
                                // First try to load this data from the drawable dictionary in the section.
                                using (MemoryStream entryStream = new MemoryStream())
                                {
                                    ZipEntry entry = sectionZipFile[drawableDictionaryName];
                                    entry.Extract(entryStream);
                                    // Extract leaves the position at the end of the stream, so it
                                    // is rewound before ZipFile.Read parses it as a nested
                                    // archive.
                                    entryStream.Seek(0, SeekOrigin.Begin);

                                    using (ZipFile drawableDictionaryZipFile = ZipFile.Read(entryStream))
                                    {
                                        if (drawableDictionaryZipFile.ContainsEntry(tclFileName))
                                        {
                                            // The tcl bytes are copied into a new stream that
                                            // outlives this using block; it is disposed after
                                            // parsing near the end of the method.
                                            tclStream = new MemoryStream();
                                            drawableDictionaryZipFile[tclFileName].Extract(tclStream);
                                        }
                                    }
                                }
                            }
                        }

                        if (tclStream == null)
                        {
                            if (txdName != null)
                            {
                                // This is the same nested-zip lookup as above, but in the texture
                                // dictionary named by txdName with .itd.zip appended.
                                string textureDictionaryName = txdName + ".itd.zip";
                                if (sectionZipFile.ContainsEntry(textureDictionaryName))
                                {
                                    // Next try to load this data from the texture dictionary in the section.
                                    using (MemoryStream entryStream = new MemoryStream())
                                    {
                                        ZipEntry entry = sectionZipFile[textureDictionaryName];
                                        entry.Extract(entryStream);
                                        entryStream.Seek(0, SeekOrigin.Begin);

                                        using (ZipFile textureDictionaryZipFile = ZipFile.Read(entryStream))
                                        {
                                            if (textureDictionaryZipFile.ContainsEntry(tclFileName))
                                            {
                                                tclStream = new MemoryStream();
                                                textureDictionaryZipFile[tclFileName].Extract(tclStream);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // This stage is only reached when neither section dictionary supplied the
                        // tcl, or when the names needed to look there were null.
                        if (tclStream == null)
                        {
                            // This is the worst case, we try and find it in the global txd
                            // hierarchy and then load the tcl from the exported gtxd.zip file.
                            GlobalRoot root = new GlobalRoot(Path.Combine(gv.AssetsDir, "maps", "ParentTxds.xml"),
                                                             Path.Combine(gv.AssetsDir, "maps", "Textures"),
                                                             ValidationOptions.DontValidate, true);
                            GlobalTextureDictionary globalDictionary = null;
                            FindGlobalDictionaryWithTexture(root, textureName, ref globalDictionary);

                            String globalDictionaryZipFilename = Path.Combine(gv.ExportDir, "data", "cdimages", "gtxd.zip");
                            // Both a matching global dictionary and the exported gtxd.zip under
                            // the export data/cdimages folder are needed; otherwise tclStream
                            // stays null and the result is empty.
                            if (globalDictionary != null && File.Exists(globalDictionaryZipFilename))
                            {
                                using (ZipFile globalDictionaryZipFile = ZipFile.Read(globalDictionaryZipFilename))
                                {
                                    if (globalDictionaryZipFile.ContainsEntry(globalDictionary.Name + ".itd.zip"))
                                    {
                                        // Finally try to load this data from the global texture dictionary.
                                        using (MemoryStream entryStream = new MemoryStream())
                                        {
                                            ZipEntry entry = globalDictionaryZipFile[globalDictionary.Name + ".itd.zip"];
                                            entry.Extract(entryStream);
                                            entryStream.Seek(0, SeekOrigin.Begin);

                                            using (ZipFile textureDictionaryZipFile = ZipFile.Read(entryStream))
                                            {
                                                if (textureDictionaryZipFile.ContainsEntry(tclFileName))
                                                {
                                                    tclStream = new MemoryStream();
                                                    textureDictionaryZipFile[tclFileName].Extract(tclStream);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // If no stage found the tcl, tcsFile keeps its empty starting value.
                        if (tclStream != null)
                        {
                            // The result can also be null here, when the tcl has no usable parent
                            // tags.
                            tcsFile = GetTcsFilenameFromTclStream(tclStream, gv, checkExistence);
                            tclStream.Dispose();
                            tclStream.Close();
                        }
                    }
                }
                catch
                {
                }
            }

            return tcsFile;
        }

        /// <summary>
        /// Reads the parent path from tcl data and turns it into a local .tcs path. It returns null
        /// when the parent tags are missing or empty, and an empty string when the resolved file
        /// does not exist.
        /// </summary>
        public static String GetTcsFilenameFromTclStream(MemoryStream tclStream, ConfigGameView gv, bool checkExistence = true)
        {
            String tcsFilename = null;
            // GetBuffer returns the whole backing array whatever the stream position, so the
            // stream need not be rewound after extraction; the data is decoded as UTF-8.
            byte[] tclData = tclStream.GetBuffer();
            String tclDataInString = Encoding.UTF8.GetString(tclData);
            int firstParentTag = tclDataInString.IndexOf("<parent>");
            int lastParentTag = tclDataInString.IndexOf("</parent>");
            // Eight is the length of the opening tag, and the first tag must sit past index 0 and
            // be followed by some content. In x<parent>abc</parent> the tags are at 1 and 12,
            // giving a length of 12-1-8 = 3, which yields abc.
            if (firstParentTag > 0 && lastParentTag > (firstParentTag + 8))
            {
                tcsFilename = tclDataInString.Substring(firstParentTag + 8, lastParentTag - firstParentTag - 8);
                if (String.IsNullOrEmpty(tcsFilename) == false)
                {
                    // Both asset tokens are swapped for the configured assets directory first,
                    // before the general rewrite below would turn them into environment variable
                    // references.
                    tcsFilename = tcsFilename.Replace("${RS_ASSETS}", gv.AssetsDir);
                    tcsFilename = tcsFilename.Replace("$(assets)", gv.AssetsDir);
                    // Remaining ${NAME} tokens become %NAME% so that ExpandEnvironmentVariables
                    // can resolve them; for example, ${TOOLS}/x becomes %TOOLS%/x. Unknown
                    // variables are left as written.
                    tcsFilename = tcsFilename.Replace("}", "%");
                    tcsFilename = tcsFilename.Replace("${", "%");
                    tcsFilename = Environment.ExpandEnvironmentVariables(tcsFilename);
                    tcsFilename = tcsFilename + ".tcs";
                    if (File.Exists(tcsFilename) == false)
                    {
                        Log.Log__Message("Found tcs {0} but not located on local disk.", tcsFilename);
                        tcsFilename = String.Empty;
                    }
                }
            }
            tclData = null;

            return tcsFilename;
        }

        /// <summary>
        /// Recursively searches the global texture dictionaries for the one containing the texture.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="textureName"></param>
        /// <param name="dictionary"></param>
        private static void FindGlobalDictionaryWithTexture(IDictionaryContainer root, String textureName,
                                                            ref GlobalTextureDictionary dictionary)
        {
            // This is a depth-first search: each dictionary is tested before its own children, and
            // the first match wins and is written through the ref parameter.
            IEnumerator<GlobalTextureDictionary> dictionaryIt = root.GlobalTextureDictionaries.Values.GetEnumerator();
            while (dictionaryIt.MoveNext())
            {
                GlobalTextureDictionary current = dictionaryIt.Current;
                // Work-in-progress dictionaries are skipped together with everything beneath them,
                // since the continue also skips the recursive call.
                if (current.WorkInProgress == true)
                {
                    continue;
                }

                if (current.ContainsTexture(textureName))
                {
                    dictionary = current;
                    return;
                }
                else
                {
                    FindGlobalDictionaryWithTexture(current, textureName, ref dictionary);
                    // A match found deeper in this branch stops the scan of the remaining siblings
                    // at every level.
                    if (dictionary != null)
                    {
                        break;
                    }
                }
            }
        }
    } // Metadata

} // LORVIVIO.Model.Map3.Util namespace
