/*
 * Lists data files of a given type for a DLC build. GetFilenames reads setup2.xml in the build
 * folder for the device name and the content file name, then yields each dataFiles Item whose
 * fileType matches, with the device prefix replaced by the build path. A missing setup or content
 * file, or missing setup elements, gives an empty sequence. The setup file is read when
 * GetFilenames is called. The content file is read only when the result is enumerated, because the
 * inner method is an iterator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using System.IO;
using System.Xml.Linq;
using LORVIVIO.Base.ConfigParser;

namespace LORVIVIO.Model.Asset.Util
{
    /// <summary>
    /// Util class encapsulating extracting the stuff for DLC.
    /// </summary>
    public static class DLCContentUtil
    {
        /// <summary>
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="filetype"></param>
        /// <returns></returns>
        public static IEnumerable<String> GetFilenames(IBranch branch, String filetype)
        {
            String setupFilename = Path.Combine(branch.Build, "setup2.xml");

            String dlcGameName, contentFilename;
            if (GetSetupInformation(setupFilename, out dlcGameName, out contentFilename))
            {
                // datFile is taken as relative to the build folder. If it is rooted, Path.Combine
                // returns it unchanged.
                contentFilename = Path.Combine(branch.Build, contentFilename);
                return GetFilenames(contentFilename, dlcGameName, branch.Build, filetype);
            }

            return Enumerable.Empty<String>();
        }

        /// <summary>
        /// Because this is an iterator, the File.Exists check and the load run on each enumeration,
        /// not at call time.
        /// </summary>
        private static IEnumerable<String> GetFilenames(String contentFilename, String dlcGameName, String buildDir, String filetype)
        {
            if (File.Exists(contentFilename))
            {
                XDocument doc = XDocument.Load(contentFilename);
                foreach (XElement rpfElem in doc.XPathSelectElements("//dataFiles/Item"))
                {
                    XElement filenameElem = rpfElem.Element("filename");
                    XElement fileTypeElem = rpfElem.Element("fileType");

                    // The fileType match is exact and case-sensitive. Replace swaps every
                    // occurrence of "name:", not only a prefix. For example, device "dlcA",
                    // filename "dlcA:/data/x.rpf" and build "C:\b" give "C:\b/data/x.rpf".
                    if (filenameElem != null && fileTypeElem != null && fileTypeElem.Value == filetype)
                    {
                        // So I need to prefix this with the correct path.
                        yield return filenameElem.Value.Replace(string.Format("{0}:", dlcGameName), buildDir);
                    }
                }
            }

            yield break;
        }

        /// <summary>
        /// Reads in the confignames for the current dlc build.  Returns false if we cant read the info 
        /// for whatever reason.
        /// </summary>
        /// <param name="setupFilename"></param>
        /// <param name="dlcGameName"></param>
        /// <param name="contentFilename"></param>
        /// <returns></returns>
        private static bool GetSetupInformation(String setupFilename, out String dlcGameName, out String contentFilename)
        {
            // Both deviceName and datFile must exist under the SSetupData root. Otherwise both
            // outputs are set to null and false is returned.
            if (File.Exists(setupFilename))
            {
                XDocument doc = XDocument.Load(setupFilename);
                XElement deviceNameElem = doc.XPathSelectElement("/SSetupData/deviceName");
                XElement datFileElem = doc.XPathSelectElement("/SSetupData/datFile");

                if (deviceNameElem != null && datFileElem != null)
                {
                    dlcGameName = deviceNameElem.Value;
                    contentFilename = datFileElem.Value;

                    return true;
                }
            }

            contentFilename = null;
            dlcGameName = null;

            return false;
        }
    }
}
