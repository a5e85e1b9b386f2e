/*
 * Turns one level-template XElement into a LevelTemplate. Only the Name child is required. The
 * Assets, Directories and VaultPaths groups and each of their children are optional, and anything
 * missing leaves its value as an empty string. MapsSource stays null when absent. The collected
 * strings are handed positionally to the LevelTemplate constructor, which interns every value
 * except the name.
 */
using System;
using System.Xml.Linq;
using LORVIVIO.Configuration.Implementation;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Holds no fields, so one instance can parse any number of elements independently.
    /// </summary>
    internal class XmlLevelTemplateReader
    {
        #region Methods
        /// <summary>
        /// Parse a single XElement to explicit ILevelTemplate implementation.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public ILevelTemplate ParseLevelTemplate(XElement element)
        {
            if (element == null) {
                throw new ArgumentNullException("element");
            }

            // These default to String.Empty rather than null because the LevelTemplate constructor
            // passes each of them to String.Intern, which throws on null. As a result, an absent
            // element and an empty one produce the same template.
            String commonDirectory = String.Empty;
            String exportDirectory = String.Empty;
            String processedDirectory = String.Empty;
            String independentDirectory = String.Empty;
            String metadataFile = String.Empty;
            String vaultAssetsPath = String.Empty;
            String vaultAreaCodesPath = String.Empty;
            String vaultArchetypesPath = String.Empty;
            String vaultEntitiesPath = String.Empty;
            String vaultScenariosPath = String.Empty;
            String vaultInteriorContentsPath = String.Empty;
            String vectorMapFilePath = String.Empty;
            String collisionVectorMapFilePath = String.Empty;
            // Unlike the others this defaults to null, because the constructor only interns a
            // non-null value. A null MapsSource therefore means the element was absent, while an
            // empty string means it was present but empty.
            String mapsSource = null;

            // Element(string) matches the first direct child with that local name in no namespace.
            // Children in a default XML namespace would not be found.
            XElement nameElement = element.Element("Name");
            if (nameElement == null)
            {
                // This is the only case that fails. A Name element that is present but empty
                // yields an empty name without error.
                throw (new ConfigurationException("Level Template missing 'Name' element."));
            }
            // Value joins the text of all descendant nodes, so nested markup inside Name is
            // flattened into one string.
            String name = nameElement.Value;

            XElement assetsElement = element.Element("Assets");
            if (assetsElement != null)
            {
                XElement metadataFileElement = assetsElement.Element("MetadataFile");
                if (metadataFileElement != null)
                {
                    metadataFile = metadataFileElement.Value;
                }

                XElement vectorMapFileElement = assetsElement.Element("VectorMapFile");
                if (vectorMapFileElement != null)
                {
                    vectorMapFilePath = vectorMapFileElement.Value;
                }

                // The tag read here is CollisionVectorMap, without the File suffix used by
                // VectorMapFile.
                XElement collisionVectorMapFileElement = assetsElement.Element("CollisionVectorMap");
                if (collisionVectorMapFileElement != null)
                {
                    collisionVectorMapFilePath = collisionVectorMapFileElement.Value;
                }
            }

            XElement directoriesElement = element.Element("Directories");
            if (directoriesElement != null)
            {
                XElement commonDirectoryElement = directoriesElement.Element("CommonDirectory");
                if (commonDirectoryElement != null)
                {
                    commonDirectory = commonDirectoryElement.Value;
                }

                XElement exportDirectoryElement = directoriesElement.Element("ExportDirectory");
                if (exportDirectoryElement != null)
                {
                    exportDirectory = exportDirectoryElement.Value;
                }

                XElement processedDirectoryElement = directoriesElement.Element("ProcessedDirectory");
                if (processedDirectoryElement != null)
                {
                    processedDirectory = processedDirectoryElement.Value;
                }

                XElement independentDirectoryElement = directoriesElement.Element("IndependentDirectory");
                if (independentDirectoryElement != null)
                {
                    independentDirectory = independentDirectoryElement.Value;
                }
            }

            XElement vaultPathsElement = element.Element("VaultPaths");
            if (vaultPathsElement != null)
            {
                // The singular AssetPath tag feeds the plural VaultAssetsPath property.
                XElement assetPathElement = vaultPathsElement.Element("AssetPath");
                if (assetPathElement != null)
                {
                    vaultAssetsPath = assetPathElement.Value;
                }

                XElement areaCodesPathElement = vaultPathsElement.Element("AreaCodes");
                if (areaCodesPathElement != null)
                {
                    vaultAreaCodesPath = areaCodesPathElement.Value;
                }

                XElement archetypesPathElement = vaultPathsElement.Element("Archetypes");
                if (archetypesPathElement != null)
                {
                    vaultArchetypesPath = archetypesPathElement.Value;
                }

                XElement entitiesPathElement = vaultPathsElement.Element("Entities");
                if (entitiesPathElement != null)
                {
                    vaultEntitiesPath = entitiesPathElement.Value;
                }

                XElement scenariosPathElement = vaultPathsElement.Element("Scenarios");
                if (scenariosPathElement != null)
                {
                    vaultScenariosPath = scenariosPathElement.Value;
                }

                XElement interiorContentsPathElement = vaultPathsElement.Element("InteriorContents");
                if (interiorContentsPathElement != null)
                {
                    vaultInteriorContentsPath = interiorContentsPathElement.Value;
                }
            }

            // Maps Source Directory
            XElement mapsSourceElement = element.Element("MapsSource");
            if (mapsSourceElement != null)
            {
                // For a non-null element, the explicit string cast returns the same text as Value.
                mapsSource = (String)mapsSourceElement;
            }

            // Every argument is a String and they are matched by position. Swapping two of them,
            // for example exportDirectory and processedDirectory, would still compile but would
            // store each path in the other's property.
            return (new LevelTemplate(name, commonDirectory, exportDirectory, processedDirectory, independentDirectory,
                                      metadataFile, vaultAssetsPath, vaultAreaCodesPath, vaultArchetypesPath,
                                      vaultEntitiesPath, vaultScenariosPath, vaultInteriorContentsPath, vectorMapFilePath,
                                      collisionVectorMapFilePath, mapsSource));
        }
        #endregion // Methods
    }
}
