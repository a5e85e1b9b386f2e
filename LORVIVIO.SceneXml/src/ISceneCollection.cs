using System;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// Datastore for Scene objects.  Deals with loading and storing Scenes.
    /// </summary>
    public interface ISceneCollection
    {
        /// <summary>
        /// Load a Scene (from filename) and return a reference.
        /// </summary>
        /// <param name="filename">Filename of Scene.</param>
        /// <returns>New scene</returns>
        Scene LoadScene(String filename);

        /// <summary>
        /// Load a scene (from filename by either TextReader or XmlReader)
        /// </summary>
        Scene LoadScene(string filename, bool useTextReader);

        /// <summary>
        /// Unloads a scene from the datastore.
        /// </summary>
        /// <remarks>
        /// This is useful if you need to guarantueed reparse of the scene
        /// due to pipeline changes.
        /// </remarks>
        void UnloadScene(String filename);

        /// <summary>
        /// Returns a reference to a Scene if it is loaded.
        /// </summary>
        /// <param name="name">Name of Scene to return.</param>
        /// <returns>Reference to Scene, or null if not loaded.</returns>
        Scene GetScene(String name);

        /// <summary>
        /// Find an object from the scenes in the scene collection.
        /// </summary>
        /// <remarks>
        /// If the sceneName parameter is null then all loaded scenes are searched.
        /// </remarks>
        Pair<string, TargetObjectDef> Find(string name, string sceneName = null);
    }

} // LORVIVIO.SceneXml namespace
