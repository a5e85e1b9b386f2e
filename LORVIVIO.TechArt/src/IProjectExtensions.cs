/*
 * Builds and caches, per project name, the cutscene parts found under the project's assets cuts
 * folder. Each folder holding a data_master.cutxml is searched for .clip files through one shared
 * MClip instance, made once in the static constructor. The first clip with an FBX file property
 * supplies the FBX path, and the folder right after the project's !!scenes folder in that path
 * becomes the mission name. The master cutxml is then deserialized, and each concat entry becomes
 * a shot of the part. A cached list stays in use until a Refresh call or
 * ClearProjectPartDefinitionCache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LORVIVIO.Configuration;
using LORVIVIO.ManagedRage.ClipAnimation;
using LORVIVIO.TechArt.Cutscene;
using LORVIVIO.TechArt.Metadata.Objects;
using LORVIVIO.TechArt.Metadata.Serialization;

namespace LORVIVIO.TechArt
{
    public static class IProjectExtensions
    {
        /// <summary>
        /// One clip object reloaded for every clip file read by GetPartDefinitionList.
        /// </summary>
        private static MClip _ClipFile = null;

        /// <summary>
        /// Keyed by project name alone, so projects sharing a name share one entry; a scan that
        /// finds no parts still caches its empty list.
        /// </summary>
        private static Dictionary<String, List<PartDefinition>> ProjectPartDefinitionCache = new Dictionary<String, List<PartDefinition>>();

        static IProjectExtensions()
        {
            MClip.Init();
            _ClipFile = new MClip(MClip.ClipType.Normal);
        }

        /// <summary>
        /// Expands $(assets), turns backslashes into slashes on both sides and compares prefixes
        /// ignoring case; with assets X:\proj\assets, "$(assets)\cuts\a" becomes
        /// "X:/proj/assets/cuts/a" and passes.
        /// </summary>
        public static Boolean ValidAssetFilePath(this IProject TargetProject, String FilePath)
        {
            String ProjectFilePath = FilePath.Replace("$(assets)", TargetProject.DefaultBranch.Assets);
            String ProjectAssetsPath = TargetProject.DefaultBranch.Assets.Replace("\\", "/");
            return ProjectFilePath.Replace("\\", "/").StartsWith(ProjectAssetsPath, true, CultureInfo.CurrentCulture);
        }

        public static void ClearProjectPartDefinitionCache()
        {
            ProjectPartDefinitionCache.Clear();
        }
        
        public static List<PartDefinition> GetPartDefinitionList(this IProject TargetProject, Boolean Refresh = false)
        {
            // Refresh only skips this lookup; the rescanned list still replaces the cached entry
            // at the end.
            if (!Refresh && ProjectPartDefinitionCache.ContainsKey(TargetProject.Name))
            {
                return ProjectPartDefinitionCache[TargetProject.Name];
            }

            String CutsceneMasterDataDirectory = Path.Combine(TargetProject.DefaultBranch.Assets, "cuts");
            List<PartDefinition> PartList = new List<PartDefinition>();

            // A missing cuts folder returns an empty list without caching it, so later calls check
            // the disk again.
            if (!Directory.Exists(CutsceneMasterDataDirectory))
            {
                return PartList;
            }

            // Builds a regex from the project root with backslashes, as the FBX path gets them: ".*"
            // lets any folders sit between root and animation, and backslashes are doubled so they
            // match literally.
            String ProjectCutscenePath = String.Format(@"{0}.*animation\cutscene\!!scenes\", TargetProject.RootDirectory.Replace("/", @"\")).ToLower();
            ProjectCutscenePath = ProjectCutscenePath.Replace(@"\", @"\\");

            foreach (String MasterDataFilePath in Directory.GetFiles(CutsceneMasterDataDirectory, "data_master.cutxml", SearchOption.AllDirectories))
            {
                String CutsceneDirectory = Path.GetDirectoryName(MasterDataFilePath);
                // The cutscene name is the last segment of the folder path, upper-cased; a folder
                // named a.b gives A, because the part after the dot is treated as an extension.
                String CutsceneName = Path.GetFileNameWithoutExtension(CutsceneDirectory).ToUpper();
                String FbxFilePath = String.Empty;

                // Clips are tried in file-system order until one yields an FBX path.
                foreach (String MasterDataClipFilePath in Directory.GetFiles(CutsceneDirectory, "*.clip"))
                {
                    _ClipFile.Load(MasterDataClipFilePath);

                    // Keeps the attributes of properties named FBXFile_DO_NOT_RESOURCE, cast to
                    // string attributes.
                    IEnumerable<MPropertyAttributeString> ClipPropertyAttributes = 
                        _ClipFile.GetProperties()
                        .Where(p => p.GetName() == "FBXFile_DO_NOT_RESOURCE")
                        .SelectMany(p => p.GetPropertyAttributes(), (p, a) => { return new { Property = p, Attribute = a }; })
                        .Where(a => a.Property.GetName() == "FBXFile_DO_NOT_RESOURCE")
                        .Select(a => a.Attribute as MPropertyAttributeString);

                    if (ClipPropertyAttributes.Count() > 0)
                    {
                        // Lower-casing the path and the expanded $(art) value lines it up with the
                        // lower-case project pattern built above.
                        FbxFilePath = ClipPropertyAttributes.First().GetString().ToLower();
                        FbxFilePath = FbxFilePath.Replace("$(art)", TargetProject.DefaultBranch.Art.ToLower());
                        FbxFilePath = FbxFilePath.Replace(@"/", @"\");
                        break;
                    }
                }

                // A part is skipped when no clip gave an FBX path or the path is not under the
                // project's !!scenes folder.
                if ((FbxFilePath != String.Empty) && Regex.IsMatch(FbxFilePath, ProjectCutscenePath))
                {
                    // With root c:\proj and FBX path
                    // c:\proj\art\animation\cutscene\!!scenes\mis1\cut.fbx, the last split piece
                    // is mis1\cut.fbx, and its first segment gives MIS1.
                    String MissionName = Regex.Split(FbxFilePath, ProjectCutscenePath).LastOrDefault();

                    if (MissionName != null)
                    {
                        MissionName = MissionName.Split('\\').First<String>();
                        MissionName = MissionName.ToUpper();

                        PartDefinition Part = new PartDefinition
                        {
                            Name = CutsceneName,
                            OwnerProject = TargetProject,                            
                            FbxFilePath = FbxFilePath,
                            MissionName = MissionName,
                            CutFilePath = MasterDataFilePath
                        };

                        // If the master file fails to deserialize, the part is dropped without any
                        // error.
                        try
                        {                        
                            rage__cutfCutsceneFile2 CutsceneFile = Serializer.Deserialize<rage__cutfCutsceneFile2>(MasterDataFilePath);

                            foreach (rage__cutfCutsceneFile2_SConcatData SceneConcatData in CutsceneFile.concatDataList)
                            {
                                // Each shot's cutxml path is built next to the master file and
                                // named after the concat scene name.
                                String ShotCutFilePath = Path.Combine(CutsceneDirectory, SceneConcatData.cSceneName + ".cutxml");

                                Part.ShotDefinitionList.Add(new ShotDefinition
                                {
                                    Parent = Part,
                                    CutFilePath = ShotCutFilePath,
                                    Name = SceneConcatData.cSceneName,
                                    EndFrame = SceneConcatData.iRangeEnd.Value,
                                    StartFrame = SceneConcatData.iRangeStart.Value
                                });
                            }

                            // A master file with no concat entries yields no part.
                            if (Part.ShotDefinitionList.Count > 0)
                            {
                                PartList.Add(Part);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            ProjectPartDefinitionCache[TargetProject.Name] = PartList;
            return PartList;
        }
    }
}
