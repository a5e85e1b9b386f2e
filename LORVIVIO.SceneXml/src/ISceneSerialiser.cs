using System;
using System.Collections.Generic;

namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// Scene serialisation interface
    /// </summary>
    public interface ISceneSerialiser
    {
        /// <summary>
        /// The scene to be serialised
        /// </summary>
        Scene Scene
        {
            // Read-only on the interface; each serialiser works on one scene.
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
     
    }

} // LORVIVIO.SceneXml namespace
