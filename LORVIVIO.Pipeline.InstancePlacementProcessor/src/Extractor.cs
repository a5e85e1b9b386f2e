/*
 * Builds instance-placement data from scene objects. The constructor loads the placement texture
 * metadata from the tools config and streams in every map-export scene whose name contains
 * "_vegetation". Process paints a white bitmap covering the metadata bounds, marks each object
 * whose reference name matches a definition with that definition's colour, and saves the bitmap
 * together with a list of the matched names. GenerateArchetypeList instead gathers objects whose
 * Rage material presets contain "trees_". Both paths end in PopulateDefinitions, which writes a
 * definition XML that gives each name a distinct colour. The shared state is static and is set by
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Pipeline.Services.InstancePlacement;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.Material;

namespace LORVIVIO.Pipeline.InstancePlacementProcessor
{
    /// <summary>
    /// All fields are static and set by the constructor, so a new Extractor replaces them for every
    /// instance. Process relies on them being loaded first.
    /// </summary>
    public class Extractor
    {
        private static readonly string LOG_CTX = "Instance Placement Processor";
        private static string TextureMetadataPath { get; set; }
        private static TextureMetadata TextureMetadata { get; set; }
        private static IBranch Branch { get; set; }
        private static IUniversalLog Log { get; set; }
        private static IContentTree ContentTree;
        private static ContentTreeHelper ContentHelper;
        private static SceneCollection SceneCollection;

        public Extractor(IBranch branch, IContentTree tree, ContentTreeHelper contentHelper, IUniversalLog log)
        {
            Extractor.Log = log;
            Extractor.Branch = branch;
            Extractor.ContentTree = tree;
            Extractor.ContentHelper = contentHelper;
            // The metadata path is rebuilt identically in GenerateArchetypeList, which loads its
            // own separate copy.
            Extractor.TextureMetadataPath = Path.Combine(branch.Project.Config.ToolsConfig, "processors", "LORVIVIO.Pipeline.InstancePlacementProcessor.xml");
            Extractor.TextureMetadata = TextureMetadata.Load(Extractor.TextureMetadataPath, branch, log);
            Extractor.SceneCollection = new SceneCollection(Extractor.Branch, Extractor.ContentTree, SceneCollectionLoadOption.StreamedIn);

            foreach (IContentNode node in Extractor.ContentHelper.GetAllMapExportNodes())
            {
                // Every map-export node is cast to File, so a node of any other type throws here.
                LORVIVIO.Pipeline.Content.File file = ((LORVIVIO.Pipeline.Content.File)node);
                string fileName = Path.GetFileNameWithoutExtension(file.AbsolutePath);

                // The match is a case-sensitive substring test on the file name without extension.
                if (!fileName.Contains("_vegetation"))
                {
                    continue;
                }

                // The returned scene is discarded; the call is made for its effect on the
                // collection that Process later enumerates.
                Extractor.SceneCollection.GetScene(fileName);

            }
        }

        /// <summary>
        /// Selecting the category first decides which definitions GetDefinitions returns. The
        /// method returns true on every path that completes.
        /// </summary>
        public bool Process(InstancePlacementType placementType)
        {
            TextureMetadata.SetSelectedCategory(placementType);
            InstanceDefinition[] definitions = TextureMetadata.GetDefinitions();

            // Ceiling makes the bitmap cover the whole bounds at one pixel per unit. For example,
            // MinBounds.X -10.2 and MaxBounds.X 89.5 give 99.7, so the width is 100.
            int width = (int)Math.Ceiling(TextureMetadata.Bounds.MaxBounds.X - TextureMetadata.Bounds.MinBounds.X);
            int height = (int)Math.Ceiling(TextureMetadata.Bounds.MaxBounds.Y - TextureMetadata.Bounds.MinBounds.Y);

            // Every pixel starts white. PopulateDefinitions draws each channel from 0 to 254, so
            // no definition colour it writes can equal the white background.
            Bitmap resultBitmap = new Bitmap(width, height);
            for(int i=0; i < width; i ++)
            {
                for (int j=0; j < height; j++)
                {
                    resultBitmap.SetPixel(i, j, Color.White);
                }
            }
            
            List<string> usedArchetypeNames = new List<string>();

            foreach (Scene subscene in Extractor.SceneCollection)
            { 
                // Unlike GenerateArchetypeList, this pass skips environment-container scenes.
                if (subscene.SceneType != SceneType.EnvironmentContainer)
                {
                    Extractor.Log.MessageCtx(LOG_CTX, String.Format("Processing scene \"{0}\"...", Path.GetFileNameWithoutExtension(subscene.Filename)));

                    foreach (TargetObjectDef targetObjectDef in subscene.Walk(Scene.WalkMode.DepthFirst))
                    {
                        foreach (InstanceDefinition definition in definitions)
                        {
                            // Objects are matched by comparing RefName to HighDetailName, ignoring
                            // case. If several definitions share a name, the last one's colour
                            // wins the pixel.
                            if (String.Compare(definition.HighDetailName, targetObjectDef.ObjectDef.RefName, true)==0)
                            {
                                // The position is offset from MinBounds and then rounded.
                                // Math.Round rounds halves to the even number, so 49.5 becomes 50
                                // but 48.5 becomes 48.
                                int x = (int)Math.Round((targetObjectDef.ObjectDef.NodeTransform.Translation.X - Extractor.TextureMetadata.Bounds.MinBounds.X));
                                int y = (int)Math.Round((targetObjectDef.ObjectDef.NodeTransform.Translation.Y - Extractor.TextureMetadata.Bounds.MinBounds.Y));
                                // Bitmap rows grow downward, so Y is flipped. With height 100, Y 0
                                // maps to row 99, the bottom row.
                                y = resultBitmap.Height - y - 1;

                                // Objects outside the bounds are skipped, and their names are not
                                // recorded as used.
                                if (x >= 0 && x < resultBitmap.Width && y >= 0 && y < resultBitmap.Height)
                                {
                                    resultBitmap.SetPixel(x, y, definition.Color);

                                    if (!usedArchetypeNames.Contains(definition.HighDetailName))
                                    {
                                        usedArchetypeNames.Add(definition.HighDetailName);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The file name comes from placementType's string form, in the terrain folder under
            // the branch metadata. It replaces any earlier bitmap of that name.
            resultBitmap.Save(Path.Combine(Branch.Metadata, "terrain", placementType + ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);

            // The list is rewritten on each run, one name per line in order of first placement.
            StreamWriter archetypeListFile = new StreamWriter(Path.Combine(Branch.Assets, "usedArchetypes.txt"));

            foreach (string archetypeName in usedArchetypeNames)
            {
                archetypeListFile.WriteLine(archetypeName);
            }

            archetypeListFile.Close();
            // Only archetypes that actually landed in the bitmap get definitions.
            PopulateDefinitions(placementType, usedArchetypeNames);

            return true;
        }

        /// <summary>
        /// Runs independently of the constructor-loaded metadata and scenes. It loads a fresh
        /// metadata copy and only the scenes named by the selected category's dependencies.
        /// </summary>
        public void GenerateArchetypeList(InstancePlacementType placementType)
        {
            string textureMetadataPath = Path.Combine(Branch.Project.Config.ToolsConfig, "processors", "LORVIVIO.Pipeline.InstancePlacementProcessor.xml");
            TextureMetadata textureMetadata = TextureMetadata.Load(textureMetadataPath, Branch, Log);
            textureMetadata.SetSelectedCategory(placementType);

            SceneCollection sceneCollection = new SceneCollection(Branch, ContentTree, SceneCollectionLoadOption.StreamedIn);

            IEnumerable<string> dependencies = textureMetadata.SelectedCategory.Dependencies;
            // Each dependency path has branch environment substitution applied; only its file name
            // without extension is then used to load the scene.
            dependencies = dependencies.Select(path => path = Branch.Environment.Subst(path));

            foreach (string dependency in dependencies)
            {
                string filename = Path.GetFileNameWithoutExtension(dependency);
                sceneCollection.GetScene(filename);
            }

            List<string> usedObjectNames = new List<string>();

            {
                // Each entry is matched as a case-sensitive substring of a material preset. Only
                // "trees_" is checked.
                List<string> texturesToCheck = new List<string>();
                texturesToCheck.Add("trees_");
                List<string> names = new List<string>();

                foreach (Scene subscene in sceneCollection)
                {
                    // Only environment-container scenes are searched, the opposite of the filter
                    // in Process.
                    if (subscene == null || subscene.SceneType != SceneType.EnvironmentContainer)
                        continue;

                    foreach (TargetObjectDef targetObjectDef in subscene.Walk(Scene.WalkMode.DepthFirst))
                    {
                        // Objects without a material are skipped before the lookup.
                        if (targetObjectDef.Material == Guid.Empty)
                            continue;

                        MaterialDef material = subscene.MaterialLookup[targetObjectDef.Material];

                        // A Rage material is tested directly. The continue then stops it from
                        // reaching the multi-material handling below.
                        if (material.MaterialType == MaterialTypes.Rage)
                        {
                            foreach (string texture in texturesToCheck)
                            {
                                if (material.Preset.Contains(texture))
                                {
                                    if (!names.Contains(targetObjectDef.Name))
                                        names.Add(targetObjectDef.Name);
                                }
                            }

                            continue;
                        }

                        if (material.MaterialType != MaterialTypes.MultiMaterial)
                            continue;

                        if (material.SubMaterials == null)
                            continue;

                        // Only Rage sub-materials one level down are tested; nested
                        // multi-materials are not searched.
                        foreach (MaterialDef subMaterial in material.SubMaterials)
                        {
                            if (subMaterial.MaterialType != MaterialTypes.Rage)
                                continue;

                            foreach (string texture in texturesToCheck)
                            {
                                if (subMaterial.Preset.Contains(texture))
                                {
                                    if (!names.Contains(targetObjectDef.Name))
                                        names.Add(targetObjectDef.Name);
                                }
                            }
                        }
                    }
                }


                // Each object name is added at most once, in the order it was first found.
                PopulateDefinitions(placementType, names);
            }
        }

        /// <summary>
        /// Writes one Definition element per name, with the same name as Name and HighDetailName,
        /// the name Process matches against. Every definition gets fixed LOD distances of 1000 and
        /// 120.
        /// </summary>
        private void PopulateDefinitions(InstancePlacementType placementType, List<string> archetypeNames)
        {
            StreamWriter placementDefinition = new StreamWriter(Path.Combine(Branch.Project.Config.ToolsConfig, "processors", placementType + ".xml"));

            List<string> usedColours = new List<string>();
            // The fixed seed yields the same sequence on every call, so the same names in the same
            // order always receive the same colours.
            Random r = new Random(123456789);

            foreach (string archetypeName in archetypeNames)
            {
                bool checkHtmlIsUnique = true;
                string htmlColor = null;

                while (checkHtmlIsUnique)
                {
                    // Each channel is taken modulo 255 and so lies between 0 and 254. A colour
                    // whose HTML string is already used is drawn again until a new one appears.
                    Color color = System.Drawing.Color.FromArgb(r.Next() % 255, r.Next() % 255, r.Next() % 255);
                    htmlColor = System.Drawing.ColorTranslator.ToHtml(color);

                    if (!usedColours.Contains(htmlColor))
                    {
                        usedColours.Add(htmlColor);
                        checkHtmlIsUnique = false;
                    }
                }

                // The output file is replaced on each call.
                placementDefinition.WriteLine(String.Format("<Definition Name=\"{0}\" HighDetailName=\"{0}\" LODDistance=\"1000\" HighDetailLODDistance=\"120\">", archetypeName));
                placementDefinition.WriteLine(String.Format("\t<Color Value=\"{0}\" />", htmlColor));
                placementDefinition.WriteLine("</Definition>");
            }

            placementDefinition.Close();
        }
    }


    /// <summary>
    /// Holds a single X/Y coordinate pair.
    /// </summary>
    internal class PlacementTask
    {
        public float x;
        public float y;

        public PlacementTask(float xCoordinate, float yCoordinate)
        {
            this.x = xCoordinate;
            this.y = yCoordinate;
        }
    }

    /// <summary>
    /// Pairs a definition name with a 2D position.
    /// </summary>
    class InstanceRejection
    {
        public Vector2f Position;
        public string InstanceDefinitionName;
        public InstanceRejection(string name, Vector2f position)
        {
            this.Position = position;
            this.InstanceDefinitionName = name;
        }
    }
}
