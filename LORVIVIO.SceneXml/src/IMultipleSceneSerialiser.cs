using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// Scene serialisation interface for multiple scenes
    /// </summary>
    public interface IMultipleSceneSerialiser
    {
        /// <summary>
        /// The scene to be serialised
        /// </summary>
        Scene[] Scenes
        {
            // Read-only on the interface, so implementations decide how the scene array is
            // supplied.
            get;
        }
 
        /// <summary>
        /// Write the scene out to file
        /// </summary>
        /// <param name="filename">Full-path filename to be written to</param>
        bool Write(string filename);

        /// <summary>
        /// Write the scene out to file
        /// </summary>
        /// <param name="filename">Full-path filename to be written to</param>
        /// <param name="options">Extra options to pass the writer</param>
        bool Write(string filename, Dictionary<String, Object> options);

        /// <summary>
        /// Add a output manifest to the Scene's XML.
        /// </summary>
        bool WriteManifestData(XDocument xmlDoc);
    }

} // LORVIVIO.SceneXml namespace
