/*
 * Event data carrying one Scene, fixed at construction by a private setter.
 */
using System;

namespace LORVIVIO.SceneXml
{

    public class SceneEventArgs : EventArgs
    {
        public Scene Scene { get; private set; }
        public SceneEventArgs(Scene scene)
        {
            Scene = scene;
        }
    }

}
