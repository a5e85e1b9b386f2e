using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Model audio collision settings: which models have audio collision settings, by their
    /// RAVE object name. The file holds "ModelAudioCollisionSettings" elements whose "name"
    /// attribute is the RAVE name and whose "model" attribute (else the RAVE name without its
    /// "MOD_" prefix) is the model.
    /// </summary>
    public class ModelAudioCollisionCollection
    {
        #region Constants
        private static readonly String RAVE_PREFIX = "MOD_";
        #endregion // Constants

        #region Member Data
        private readonly Dictionary<String, String> m_RaveNames =
            new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Loads the collection; a missing or empty filename gives an empty collection.
        /// </summary>
        public ModelAudioCollisionCollection(IBranch branch, String filename)
        {
            if (String.IsNullOrEmpty(filename) || !File.Exists(filename))
                return;
            try
            {
                XDocument doc = XDocument.Load(filename);
                foreach (XElement elem in doc.Descendants("ModelAudioCollisionSettings"))
                {
                    String raveName = (String)elem.Attribute("name");
                    if (String.IsNullOrEmpty(raveName))
                        continue;
                    String model = (String)elem.Attribute("model");
                    if (String.IsNullOrEmpty(model))
                        model = raveName.StartsWith(RAVE_PREFIX, StringComparison.OrdinalIgnoreCase) ?
                            raveName.Substring(RAVE_PREFIX.Length) : raveName;
                    m_RaveNames[model] = raveName;
                }
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error loading model audio collision settings {0}.", filename);
            }
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// RAVE name of the model's audio collision settings, or an empty string.
        /// </summary>
        public String GetRAVEName(String modelName)
        {
            String raveName;
            if (null != modelName && m_RaveNames.TryGetValue(modelName, out raveName))
                return (raveName);
            return (String.Empty);
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.SceneXml.MapExport namespace
