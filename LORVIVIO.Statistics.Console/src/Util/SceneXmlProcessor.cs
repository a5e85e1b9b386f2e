/*
 * Loads a scene XML file into the scene model, converts it into a tree of statistics DTOs and
 * sends that tree to the statistics server through SceneXmlManipulationClient. Conversion recurses
 * from the scene into its objects and their children, attributes and first parameter block, and
 * into its materials and their sub-materials and textures. Missing transforms, scales and bounding
 * boxes are replaced with default-constructed values. Attribute and parameter values of
 * unsupported types are logged and dropped. Scene and texture paths are made absolute and
 * lower-cased. After a material's textures are converted, adjacent map and alpha textures are
 * linked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.SceneXml;
using SXml = LORVIVIO.SceneXml;
using Object = LORVIVIO.Statistics.Common.Dto.SceneXml.Object;
using Attribute = LORVIVIO.Statistics.Common.Dto.SceneXml.Attribute;

namespace LORVIVIO.Statistics.Console.Util
{
    /// <summary>
    /// Processor for reading scene xml files and populating the
    /// statistics database with the data.
    /// </summary>
    public class SceneXmlProcessor
    {
        #region Fields
        /// <summary>
        /// Log.
        /// </summary>
        protected ILog _log;

        /// <summary>
        /// Statistics server.
        /// </summary>
        protected IServer _server;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public SceneXmlProcessor(IServer server)
        {
            _log = LogFactory.CreateUniversalLog(GetType().Name);
            _server = server;
        }
        #endregion // Constructor(s)

        /// <summary>
        /// Exceptions from loading or converting the scene propagate to the caller; only errors
        /// raised by the upload call are caught below.
        /// </summary>
        public void SyncSceneXmlData(String filename)
        {
            // Load the scene xml file.
            SXml::Scene scene = new SXml::Scene(filename, SXml::LoadOptions.All, true);
            Scene sceneDto = ConvertSceneModelToDto(scene);

            // Keeps a read handle on the scene file for the whole upload. File.OpenRead shares the
            // file for reading only, so other processes cannot write to it until the upload
            // finishes.
            using (File.OpenRead(filename))
            {
                // The client is created outside the try block, so a failure in its constructor is
                // not logged here and Close is not reached.
                SceneXmlManipulationClient client = new SceneXmlManipulationClient(_server);
                try
                {
                    _log.Message("Syncing scene xml data for '{0}'.", filename);
                    client.PopulateSceneXmlFile(filename, sceneDto);
                }
                catch (Exception ex)
                {
                    // The exception is logged and not rethrown, so the method returns normally
                    // after a failed upload.
                    _log.ToolException(ex, "Unhandled exception while syncing scene xml data.");
                }
                finally
                {
                    // Close runs whether the upload succeeded or threw.
                    client.Close();
                }
            }
        }

        #region Private Conversion Methods
        /// <summary>
        /// Converts a scene xml scene model to a scene dto object.
        /// </summary>
        private Scene ConvertSceneModelToDto(SXml::Scene sceneModel)
        {
            Scene sceneDto = new Scene();
            // GetFullPath resolves a relative name against the current directory, and ToLower
            // makes, for example, C:\Scenes\A.xml and c:\scenes\a.xml produce the same stored
            // filename.
            sceneDto.Filename = System.IO.Path.GetFullPath(sceneModel.Filename).ToLower();
            sceneDto.Version = sceneModel.Version;
            sceneDto.Timestamp = sceneModel.ExportTimestamp;
            sceneDto.Username = sceneModel.ExportUser;

            // Recursively convert the object defs.
            foreach (SXml::TargetObjectDef objectDef in sceneModel.Objects)
            {
                // Only top-level objects are visited here; their children are converted inside
                // ConvertObjectToDto.
                Object objectDto = ConvertObjectToDto(objectDef);
                sceneDto.Objects.Add(objectDto);
            }

            // Recursively convert the material defs.
            foreach (SXml::Material.MaterialDef materialDef in sceneModel.Materials)
            {
                Material material = ConvertMaterialToDto(materialDef);
                sceneDto.Materials.Add(material);
            }

            return sceneDto;
        }

        /// <summary>
        /// Convert the specified target object def to the respective object dto.
        /// </summary>
        private Object ConvertObjectToDto(SXml::TargetObjectDef objectDef)
        {
            Object objectDto = new Object();
            objectDto.Guid = objectDef.Guid;
            objectDto.Name = objectDef.Name;
            objectDto.Class = objectDef.Class;
            objectDto.SuperClass = objectDef.SuperClass;
            objectDto.AttributeClass = objectDef.AttributeClass;
            objectDto.MaterialGuid = objectDef.Material;

            objectDto.PolyCount = (uint)objectDef.PolyCount;

            // A missing object transform gives a new Vector3f as the translation.
            objectDto.ObjectTranslation = (objectDef.ObjectTransform != null)
                ? objectDef.ObjectTransform.Translation
                : new LORVIVIO.Base.Math.Vector3f();

            // The conditional yields null when the transform is missing, and the ?? operator then
            // substitutes a default Quaternionf. Otherwise the rotation is built from the whole
            // transform by the Quaternionf constructor.
            objectDto.ObjectRotation = (objectDef.ObjectTransform != null ? new LORVIVIO.Base.Math.Quaternionf(objectDef.ObjectTransform) : null)
                ?? new LORVIVIO.Base.Math.Quaternionf();

            objectDto.ObjectScale = objectDef.ObjectScale
                ?? new LORVIVIO.Base.Math.Vector3f();

            // The node transform gets the same defaults as the object transform above: a new
            // Vector3f for translation and a default Quaternionf for rotation.
            objectDto.NodeTranslation = (objectDef.NodeTransform != null)
                ? objectDef.NodeTransform.Translation
                : new LORVIVIO.Base.Math.Vector3f();

            objectDto.NodeRotation = (objectDef.NodeTransform != null ? new LORVIVIO.Base.Math.Quaternionf(objectDef.NodeTransform) : null)
                ?? new LORVIVIO.Base.Math.Quaternionf();

            objectDto.NodeScale = objectDef.NodeScale
                ?? new LORVIVIO.Base.Math.Vector3f();

            // A missing box is replaced by one built from two default Vector3f values; the world
            // box below is handled the same way.
            objectDto.LocalBoundingBox = objectDef.LocalBoundingBox
                ?? new LORVIVIO.Base.Math.BoundingBox3f(new LORVIVIO.Base.Math.Vector3f(), new LORVIVIO.Base.Math.Vector3f());

            objectDto.WorldBoundingBox = objectDef.WorldBoundingBox
                ?? new LORVIVIO.Base.Math.BoundingBox3f(new LORVIVIO.Base.Math.Vector3f(), new LORVIVIO.Base.Math.Vector3f());

            // Recursively add the children of this object.
            foreach (SXml::TargetObjectDef childObjDef in objectDef.Children)
            {
                // Recursion depth equals the depth of the object hierarchy, and each child DTO is
                // attached to its parent in source order.
                Object childObjDto = ConvertObjectToDto(childObjDef);
                objectDto.Children.Add(childObjDto);
            }

            // Convert the attributes.
            foreach (KeyValuePair<String, object> kvp in objectDef.Attributes)
            {
                Attribute attributeDto = ConvertAttributeToDto(kvp.Key, kvp.Value);
                // A null result means the value's type was unsupported; the warning has already
                // been logged, so the attribute is simply left out.
                if (attributeDto != null)
                {
                    objectDto.Attributes.Add(attributeDto);
                }
            }

            // Convert the parameters.
            Dictionary<String, object>[] paramBlocks = objectDef.ParamBlocks;
            // Only the first parameter block is converted, and any further blocks are ignored. A
            // null or empty array adds no parameters.
            if (paramBlocks != null && paramBlocks.Any())
            {
                Dictionary<String, object> kvps = paramBlocks[0];
                foreach (KeyValuePair<String, object> kvp in kvps)
                {
                    Parameter parameterDto = ConvertParameterToDto(kvp.Key, kvp.Value);
                    if (parameterDto != null)
                    {
                        objectDto.Parameters.Add(parameterDto);
                    }
                }
            }

            return objectDto;
        }

        /// <summary>
        /// Converts an object's attribute value pair into a dto object.
        /// </summary>
        private Attribute ConvertAttributeToDto(String attributeName, object attributeValue)
        {
            Attribute attributeDto = new Attribute();
            attributeDto.Name = attributeName;
            // The is tests match exact boxed types, so a double or a long is not caught by the
            // float or Int32 branches and falls through to the warning branch.
            if (attributeValue is String)
            {
                attributeDto.StringValue = (String)attributeValue;
            }
            else if (attributeValue is Int32)
            {
                attributeDto.IntValue = (Int32)attributeValue;
            }
            else if (attributeValue is float)
            {
                attributeDto.FloatValue = (float)attributeValue;
            }
            else if (attributeValue is bool)
            {
                attributeDto.BoolValue = (bool)attributeValue;
            }
            else
            {
                _log.Warning("Unsupported attribute type '{0}' encountered.  Ignoring the attribute.",
                    attributeValue.GetType());
                // The caller treats null as "skip this attribute", so the object keeps its other
                // attributes.
                return null;
            }
            return attributeDto;
        }

        /// <summary>
        /// Converts an objects parameter value pair into a dto object
        /// </summary>
        private Parameter ConvertParameterToDto(String parameterName, object parameterValue)
        {
            // Uses the same type dispatch as ConvertAttributeToDto, and it also returns null for
            // unsupported types.
            Parameter parameterDto = new Parameter();
            parameterDto.Name = parameterName;
            if (parameterValue is String)
            {
                parameterDto.StringValue = (String)parameterValue;
            }
            else if (parameterValue is Int32)
            {
                parameterDto.IntValue = (Int32)parameterValue;
            }
            else if (parameterValue is float)
            {
                parameterDto.FloatValue = (float)parameterValue;
            }
            else if (parameterValue is bool)
            {
                parameterDto.BoolValue = (bool)parameterValue;
            }
            else
            {
                _log.Warning("Unsupported parameter type '{0}' encountered.  Ignoring the parameter.",
                    parameterValue.GetType());
                return null;
            }
            return parameterDto;
        }

        /// <summary>
        /// Helper method for converting a core material def to
        /// the respective statisics client dto object.
        /// </summary>
        private LORVIVIO.Statistics.Common.Dto.SceneXml.Material ConvertMaterialToDto(SXml::Material.MaterialDef materialDef)
        {
            LORVIVIO.Statistics.Common.Dto.SceneXml.Material materialDto = new LORVIVIO.Statistics.Common.Dto.SceneXml.Material();
            materialDto.Guid = materialDef.Guid;
            materialDto.Type = materialDef.MaterialType;
            materialDto.Preset = materialDef.Preset;

            // Recursively add the children of this object.
            if (materialDef.HasSubMaterials)
            {
                foreach (SXml::Material.MaterialDef subMaterialDef in materialDef.SubMaterials)
                {
                    // Sub-materials are converted by the same method, so each nested level gets
                    // its own texture conversion and alpha pairing.
                    LORVIVIO.Statistics.Common.Dto.SceneXml.Material subMaterialDto = ConvertMaterialToDto(subMaterialDef);
                    materialDto.SubMaterials.Add(subMaterialDto);
                }
            }

            // Iterate over the textures.
            if (materialDef.HasTextures)
            {
                foreach (SXml::Material.TextureDef textureDef in materialDef.Textures)
                {
                    LORVIVIO.Statistics.Common.Dto.SceneXml.Texture textureDto = ConvertTextureToDto(textureDef);
                    materialDto.Textures.Add(textureDto);
                }

                // Pairing runs only after all textures of this material are converted, so it sees
                // them in their original order. It never links textures across different
                // materials.
                SetAlphaTexturePaths(materialDto.Textures);
            }

            return materialDto;
        }

        /// <summary>
        /// Helper method for converting a core texture def to
        /// the respective statisics client dto object.
        /// </summary>
        private LORVIVIO.Statistics.Common.Dto.SceneXml.Texture ConvertTextureToDto(SXml::Material.TextureDef textureDef)
        {
            LORVIVIO.Statistics.Common.Dto.SceneXml.Texture textureDto = new LORVIVIO.Statistics.Common.Dto.SceneXml.Texture();
            // A null or empty path becomes an empty string instead of going to GetFullPath, which
            // throws on an empty string.
            if (!String.IsNullOrEmpty(textureDef.FilePath))
            {
                textureDto.Filename = System.IO.Path.GetFullPath(textureDef.FilePath).ToLower();
            }
            else
            {
                textureDto.Filename = "";
            }
            textureDto.Type = textureDef.Type;
            return textureDto;
        }

        /// <summary>
        /// Helper method for setting the alpha paths on the texture dtos.
        /// </summary>
        private void SetAlphaTexturePaths(IList<LORVIVIO.Statistics.Common.Dto.SceneXml.Texture> textureDtos)
        {
            // Only adjacent textures are linked. For example, with [DiffuseMap a, DiffuseAlpha b,
            // BumpMap c], at i=0 a gets b's filename as its alpha, i jumps to 2, and c has no
            // successor, so nothing more is linked. The alpha entry b stays in the list.
            for (int i = 0; i < textureDtos.Count; i++)
            {
                LORVIVIO.Statistics.Common.Dto.SceneXml.Texture currTextureDto = textureDtos[i];
                LORVIVIO.Statistics.Common.Dto.SceneXml.Texture nextTextureDto =
                    ((i + 1) < textureDtos.Count) ? textureDtos[i + 1] : null;

                if (null != nextTextureDto)
                {
                    LORVIVIO.SceneXml.Material.TextureTypes currType = currTextureDto.Type;
                    LORVIVIO.SceneXml.Material.TextureTypes nextType = nextTextureDto.Type;
                    if ((currType == LORVIVIO.SceneXml.Material.TextureTypes.DiffuseMap && nextType == LORVIVIO.SceneXml.Material.TextureTypes.DiffuseAlpha) ||
                        (currType == LORVIVIO.SceneXml.Material.TextureTypes.BumpMap && nextType == LORVIVIO.SceneXml.Material.TextureTypes.BumpAlpha) ||
                        (currType == LORVIVIO.SceneXml.Material.TextureTypes.SpecularMap && nextType == LORVIVIO.SceneXml.Material.TextureTypes.SpecularAlpha))
                    {
                        // The map comes first here, so the map receives the filename of the alpha
                        // texture that follows it.
                        currTextureDto.AlphaFilename = nextTextureDto.Filename;
                        // Skipping the partner stops an already linked alpha texture from being
                        // paired again with the texture after it.
                        ++i;
                    }
                    else if ((currType == LORVIVIO.SceneXml.Material.TextureTypes.DiffuseAlpha && nextType == LORVIVIO.SceneXml.Material.TextureTypes.DiffuseMap) ||
                             (currType == LORVIVIO.SceneXml.Material.TextureTypes.BumpAlpha && nextType == LORVIVIO.SceneXml.Material.TextureTypes.BumpMap) ||
                             (currType == LORVIVIO.SceneXml.Material.TextureTypes.SpecularAlpha && nextType == LORVIVIO.SceneXml.Material.TextureTypes.SpecularMap))
                    {
                        // The alpha comes first here, so the following map still receives the
                        // alpha's filename, and the map is skipped.
                        nextTextureDto.AlphaFilename = currTextureDto.Filename;
                        ++i;
                    }
                }
            }
        }
        #endregion // Private Conversion Methods
    }
}
