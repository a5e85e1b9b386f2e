/*
 * Rewrites path prefixes inside scene XML files, replacing the "from" folder with the "to" folder.
 * Main builds the file list from either the "files" option or the "dir" option and normalises both
 * paths into the shared From/To fields. For each file whose root element is "scene", it patches
 * the scene's export filename and then walks every object tree recursively, patching the
 * "filename" parameter of rsrefobject param blocks. Each patched file is saved in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Integration.SceneXml.PathPatcher
{
    sealed class Program
    {
        private const String OptFromPath = "from";
        private const String OptToPath = "to";
        private const String OptFilenameList = "files";
        private const String OptDirectory = "dir";
        
        static CommandOptions Options = null;

        /// <summary>
        /// These are set by Main before any patching, and both helpers read them, so neither helper
        /// may be called earlier.
        /// </summary>
        static String From = "";
        static String To = "";

        [STAThread]
        static Int32 Main(String[] args)
        {
            LongOption[] lopts = new LongOption[]
            {
                new LongOption(OptFromPath, LongOption.ArgType.Required, "Remap the RsRef from this Path"),
                new LongOption(OptToPath, LongOption.ArgType.Required, "Remap the RsRef to this Path"),
                new LongOption(OptFilenameList, LongOption.ArgType.Optional, "Applied on file(s) - semicolon separated values"),
                new LongOption(OptDirectory, LongOption.ArgType.Optional, "Applied on directory, gets the files from it.")
            };

            Program.Options = new CommandOptions(args, lopts);
            
            try
            {
                List<String> xmlFiles;
                // "files" takes precedence over "dir". When neither is given, the program exits
                // with success and touches nothing.
                if (Options.ContainsOption(OptFilenameList))
                {
                    var Filenames = Options[OptFilenameList].ToString();
                    if (String.IsNullOrWhiteSpace(Filenames))
                        return Constants.Exit_Success;

                    // Empty segments are dropped and only ".xml" names are kept, in any case. For
                    // example, "a.xml;b.txt;;C.XML" yields a.xml and C.XML.
                    var separatedFilenames = Filenames.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    xmlFiles = separatedFilenames.Where(f => f.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).ToList();
                }
                else if (Options.ContainsOption(OptDirectory))
                {
                    // The argument is the folder itself, with or without a trailing separator.
                    var optDir = Options[OptDirectory] as String;
                    if (String.IsNullOrWhiteSpace(optDir))
                        return Constants.Exit_Success;

                    // Searches all subfolders as well, not just the top level.
                    xmlFiles = Directory.EnumerateFiles(optDir, "*.xml", SearchOption.AllDirectories).ToList();
                }
                else
                {
                    return Constants.Exit_Success;
                }

                // Both ends are normalised with GetFullPath, like the attribute values they are
                // compared against, so relative paths and separator differences still match.
                From = Path.GetFullPath(Options[OptFromPath].ToString());
                To = Path.GetFullPath(Options[OptToPath].ToString());

                foreach (String filename in xmlFiles)
                {
                    var xDocument = XDocument.Load(filename);
                    // Only the root element is checked. A file with any other root is neither
                    // changed nor rewritten.
                    var xScene = xDocument.Element("scene");
                    if (xScene != null)
                    {
                        PatchSceneExportFilename(xScene);

                        var xObjects = xScene.Elements("objects").Elements("object");
                        foreach (XElement xElement in xObjects)
                        {
                            ProcessObject(xElement);
                            
                        }

                        // Overwrites the source file. Files saved before a later failure stay
                        // modified.
                        xDocument.Save(filename);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception in any file stops the whole run here, and remaining files are not
                // processed.
                return Constants.Exit_Failure;
            }


            return Constants.Exit_Success;
        }

        private static void PatchSceneExportFilename(XElement scene)
        {
            var xFilenameAttr = scene.Attribute("filename");

            // Probably  a non-proper export file
            if (String.IsNullOrWhiteSpace(xFilenameAttr.Value))
                return;

            var exportFilename = Path.GetFullPath(xFilenameAttr.Value);
            // The replace is ordinal and ignores case, and it replaces every occurrence. For
            // example, with From "C:\a\b" and To "D:\x", "C:\A\B\s.xml" becomes "D:\x\s.xml".
            var patchedExportFilename = exportFilename.Replace(From, To, StringComparison.OrdinalIgnoreCase);
            
            xFilenameAttr.SetValue(patchedExportFilename);
        }

        private static void ProcessObject(XElement xElement)
        {
            // Handle RsRef object paramblock
            var xClass = xElement.Attribute("class");
            // The class name match is case-sensitive and exact.
            if (xClass != null && xClass.Value == "rsrefobject")
            {
                var xParamBlocks = xElement.Element("paramblocks");
                if (xParamBlocks != null)
                {
                    var xRsRefParamBlocks = xParamBlocks.Elements("paramblock");
                    foreach (var xRsRefParamBlock in xRsRefParamBlocks)
                    {
                        // Only the first "filename" parameter in each param block is patched.
                        var xRsRefParameter = xRsRefParamBlock.Elements("parameter")
                            .FirstOrDefault(p => p.Attribute("name").Value == "filename");
                        if (xRsRefParameter != null)
                        {
                            var xAttribute = xRsRefParameter.Attribute("value");
                            if (String.IsNullOrWhiteSpace(xAttribute.Value))
                                continue; // Next paramblock

                            var rsrefPath = Path.GetFullPath(xAttribute.Value);
                            var patchedRsRefPath = rsrefPath.Replace(From, To, StringComparison.OrdinalIgnoreCase);
                            xAttribute.SetValue(patchedRsRefPath);
                        }
                    }
                }
            }

            // Children are visited whatever the parent's class, so rsref objects nested under
            // other objects are still patched.
            var xChildren = xElement.Element("children");
            if (xChildren != null)
            {
                var xChildObjects = xChildren.Elements("object");
                foreach (var xChildElement in xChildObjects)
                {
                    ProcessObject(xChildElement);
                }
            }
        }
    }
}
