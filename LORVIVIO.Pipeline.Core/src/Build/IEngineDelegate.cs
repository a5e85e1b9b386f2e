using System;
using System.Collections.Generic;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Core.Build
{

    /// <summary>
    /// Callback given the content about to be built (pre-build) or just built (post-build);
    /// returns false to fail the build.
    /// </summary>
    public delegate bool ContentCollectionDelegate(IBranch branch, IEnumerable<IContentNode> contentList, Object userData);

    /// <summary>
    /// Callbacks the engine calls around each build step.
    /// </summary>
    public interface IEngineDelegate
    {
        ContentCollectionDelegate PreBuildCallback { get; set; }
        ContentCollectionDelegate PostBuildCallback { get; set; }
        Object PreBuildUserData { get; set; }
        Object PostBuildUserData { get; set; }
    } // IEngineDelegate interface

    /// <summary>
    /// Engine callbacks.
    /// </summary>
    public class EngineDelegate : IEngineDelegate
    {
        public ContentCollectionDelegate PreBuildCallback { get; set; }
        public ContentCollectionDelegate PostBuildCallback { get; set; }
        public Object PreBuildUserData { get; set; }
        public Object PostBuildUserData { get; set; }
    } // EngineDelegate class

} // LORVIVIO.Pipeline.Core.Build namespace
