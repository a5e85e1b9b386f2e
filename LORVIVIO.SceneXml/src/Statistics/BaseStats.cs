/*
 * Holds a statistic's name and its scene; the constructor lowercases the name, so "Tree01" is
 * stored as "tree01", while the Name setter stores values unchanged.
 */
using System;

namespace LORVIVIO.SceneXml.Statistics
{

    public class BaseStats
    {
        private String m_name;
        private Scene m_scene;

        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public Scene Scene
        {
            get { return m_scene; }
            set { m_scene = value; }
        }

        public BaseStats(string name, Scene scene)
        {
            Name = name.ToLower();
            Scene = scene;
        }
    }

} // LORVIVIO.SceneXml.Statistics namespace
