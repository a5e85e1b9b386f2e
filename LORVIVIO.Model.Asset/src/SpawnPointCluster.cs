/*
 * Builds the spawn points of one cluster file from XML: each Item element under MyPoints under
 * Points becomes a SpawnPoint that records the source file.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Base.Editor;
using LORVIVIO.Model.Common;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Model.Asset
{
    /// <summary>
    /// Represents a single spawn point cluster file.
    /// </summary>
    public class SpawnPointCluster : ISpawnPointCluster
    {
        public SpawnPointCluster(XElement xmlElem, string sourceFile,
            SpawnPointLookupTables tables)
        {
            SpawnPoints = new List<ISpawnPoint>();
            SourceFile = sourceFile;

            // Descendants matches at any depth, not only direct children.
            foreach (XElement pointsElem in xmlElem.Descendants("Points"))
            {
                foreach (XElement myPointsElem in pointsElem.Descendants("MyPoints"))
                {
                    foreach (XElement itemElem in myPointsElem.Descendants("Item"))
                    {
                        SpawnPoints.Add(new SpawnPoint(itemElem, sourceFile, tables));
                    }
                }
            }
        }

        /// <summary>
        /// Filled only by the constructor; XML with no matching elements leaves it empty.
        /// </summary>
        public IList<ISpawnPoint> SpawnPoints { get; private set; }

        public string SourceFile { get; private set; }
    }
}
