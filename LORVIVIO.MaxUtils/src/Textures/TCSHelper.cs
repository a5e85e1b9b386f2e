/*
 * Reads and rewrites texture conversion specification XML files. Each query loads the file with
 * DTDs ignored and no resolver. It then checks that the root is
 * rage__CTextureConversionSpecification and looks inside the first resourceTextures/Item. A
 * missing file or malformed XML gives false or "Unknown" instead of an exception.
 * GenerateResourceTexturesElement replaces the resourceTextures block and saves the document back
 * to the same path.
 */
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.Statistics;
using LORVIVIO.Base.ConfigParser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Content;
using System.Xml;

namespace LORVIVIO.MaxUtils.Textures
{
    // For Helper Functions.
    /// <summary>
    /// This has been moved to
    ///     LORVIVIO.Pipeline.Service.Platform.Texture
    ///     SpecificationFactory            
    /// </summary>
    [Obsolete("Use LORVIVIO.Pipeline.Services.Platform.Texture.SpecificationFactory")]
    public static class TCSHelper
    {
        #region Static Methods Moved to Platform

        /// <summary>
        /// Returns true iff tcsPathname is a valid TCS file.
        /// </summary>
        /// <param name="tcsPathname"></param>
        /// <returns></returns>
        [Obsolete("Use LORVIVIO.Pipeline.Services.Platform.Texture.Specification.IsSpecification")]
        public static bool IsValidTCSFile(String tcsPathname)
        {
            // Only FileNotFoundException and XmlException are caught. Other failures, such as a
            // missing directory or denied access, still reach the caller.
            try
            {
                XDocument doc = LoadDocument(tcsPathname);
                // The string converts to a name with no namespace, so a namespaced root element
                // does not match.
                return (doc.Root.Name == "rage__CTextureConversionSpecification");
            }
            catch (FileNotFoundException)
            {
                return (false);
            }
            catch (XmlException)
            {
                return (false);
            }
        }

        /// <summary>
        /// Return true iff tcsPathname is a valid TCS filename with
        /// the resourceTextures element specified.
        /// </summary>
        /// <param name="tcsPathname"></param>
        /// <returns></returns>
        public static bool HasResourceTexturesElement(String tcsPathname)
        {
            try
            {
                XDocument doc = LoadDocument(tcsPathname);
                if (doc.Root.Name == "rage__CTextureConversionSpecification")
                {
                    // Element returns the first direct child with this name, or null if there is
                    // none.
                    XElement resourceTexturesEle = doc.Root.Element("resourceTextures");
                    return (null != resourceTexturesEle);
                }
                else
                {
                    return (false); 
                }
            }
            catch (FileNotFoundException)
            {
                return (false);
            }
            catch (XmlException)
            {
                return (false);
            }
        }

        /// <summary>
        /// Return true iff tcsPathname is a valid TCS filename with
        /// the resourceTextures element specified with a texture
        /// compression format.
        /// </summary>
        /// <param name="tcsPathname"></param>
        /// <returns></returns>
        public static bool HasTextureCompressionFormatElement(String tcsPathname)
        {
            try
            {
                XDocument doc = LoadDocument(tcsPathname);
                if (doc.Root.Name == "rage__CTextureConversionSpecification")
                {
                    XElement resourceTexturesEle = doc.Root.Element("resourceTextures");
                    // Only the first Item under resourceTextures is examined; any later Items are
                    // ignored.
                    if (null != resourceTexturesEle &&
                        null != resourceTexturesEle.Element("Item"))
                    {
                        XElement itemEle = resourceTexturesEle.Element("Item");
                        XElement compressionFormatEle = itemEle.Element("compressionFormat");
                        return (null != compressionFormatEle);
                    }
                    else
                    {
                        return (false);
                    }
                }
                else
                {
                    return (false);
                }
            }
            catch (FileNotFoundException)
            {
                return (false);
            }
            catch (XmlException)
            {
                return (false);
            }
        }

        /// <summary>
        /// Return texture compression format if specified, otherwise "Unknown".
        /// </summary>
        /// <param name="tcsPathname"></param>
        /// <returns></returns>
        public static String GetTextureCompressionFormat(String tcsPathname)
        {
            try
            {
                XDocument doc = LoadDocument(tcsPathname);
                if (doc.Root.Name == "rage__CTextureConversionSpecification")
                {
                    XElement resourceTexturesEle = doc.Root.Element("resourceTextures");
                    if (null != resourceTexturesEle &&
                        null != resourceTexturesEle.Element("Item"))
                    {
                        XElement itemEle = resourceTexturesEle.Element("Item");
                        XElement compressionFormatEle = itemEle.Element("compressionFormat");
                        if (null != compressionFormatEle)
                        {
                            // Value is the element's text content; for example,
                            // <compressionFormat>DXT1</compressionFormat> gives "DXT1".
                            return (compressionFormatEle.Value);
                        }
                        else
                        {
                            // A missing element, a missing Item, a wrong root, a missing file and
                            // bad XML all give "Unknown", so callers cannot tell these cases
                            // apart.
                            return ("Unknown");
                        }
                    }
                    else
                    {
                        return ("Unknown");
                    }
                }
                else
                {
                    return ("Unknown");
                }
            }
            catch (FileNotFoundException)
            {
                return ("Unknown");
            }
            catch (XmlException)
            {
                return ("Unknown");
            }
        }

        /// <summary>
        /// Remove any existing sourceTextures and resourceTextures elements and
        /// overwrite with specified values.
        /// </summary>
        /// <param name="tcsPathname"></param>
        /// <param name="sourceTexturePathnames"></param>
        /// <param name="resourceTexturePathname"></param>
        public static void GenerateResourceTexturesElement(String tcsPathname, String[] sourceTexturePathnames, String resourceTexturePathname)
        {
            // Unlike the queries, this method catches nothing, so a missing file or bad XML throws
            // to the caller.
            XDocument doc = LoadDocument(tcsPathname);
            // For each name, only the first matching direct child of the root is removed; any
            // further duplicates stay.
            XElement sourceTexturesEle = doc.Root.Element("sourceTexture");
            if (null != sourceTexturesEle)
            {
                sourceTexturesEle.Remove();
            }

            XElement resourceTexturesEle = doc.Root.Element("resourceTextures");
            if (null != resourceTexturesEle)
            {
                resourceTexturesEle.Remove();
            }

            // Select is lazy; the Item elements are built when ToArray runs below. An empty array
            // gives an empty sourceTextures element.
            IEnumerable<XElement> sourceTextureEles = sourceTexturePathnames.Select(sourceTexturePathname =>
                    new XElement("Item",
                        new XAttribute("type", "rage__CTextureConversionSourceTexture"),
                        new XElement("pathname", sourceTexturePathname)));
            // The result is resourceTextures/Item holding pathname, usage and sourceTextures, with
            // one Item per source pathname.
            XElement resourceTextureEle =
                new XElement("resourceTextures",
                new XElement("Item",
                    new XAttribute("type", "rage__CTextureConversionResourceTexture"),
                    new XElement("pathname", resourceTexturePathname),
                    new XElement("usage", "usage_Default"),
                    new XElement("sourceTextures", sourceTextureEles.ToArray()))
                );

            // The new block is appended as the root's last child, so its position in the file can
            // change.
            doc.Root.Add(resourceTextureEle);
            // The file is overwritten in place with the rebuilt document.
            doc.Save(tcsPathname);
        }

        #endregion // Static Methods

        /// <summary>
        /// Load an XML document without resolving external resources.
        /// </summary>
        /// <param name="pathname"></param>
        /// <returns></returns>
        private static XDocument LoadDocument(String pathname)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // Ignore skips a DOCTYPE declaration instead of throwing, which the default Prohibit
            // setting would do.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            // The reader is disposed once loading finishes, so the file is not held open and Save
            // can write to the same path.
            using (XmlReader reader = XmlReader.Create(pathname, settings))
            {
                return (XDocument.Load(reader));
            }
        }
    }
}
