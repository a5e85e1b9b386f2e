/*
 * Builds a cutscene's grading model from per-shot zip archives and the cut file they point to. The
 * constructor syncs and gathers every shot zip, checks that all of them name one cut file
 * revision, prints that revision from Perforce, and creates one ShotData per scene in its concat
 * list, passing a shared frame counter through them. While shots load, ResolveEntity and
 * ResolvePart grow EntityList and PartList on demand. A final pass gives each frame data for every
 * entity found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using LORVIVIO.TechArt.Math;
using LORVIVIO.TechArt.Metadata.Serialization;
using LORVIVIO.TechArt.Metadata.Objects;
using LORVIVIO.TechArt.Cutscene.Grading.Analysis;
using LORVIVIO.TechArt.SourceControl;
using LORVIVIO.Configuration;

namespace LORVIVIO.TechArt.Cutscene.Grading
{
    public class CutsceneData
    {
        #region Properties
        public String Name { get; private set; }

        public List<Entity> EntityList { get; private set; }
        public List<ShotData> ShotDataList { get; private set; }
        public List<Part> PartList { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public CutsceneData(IProject Project, String Name, Boolean GetLatest = false)
        {
            this.Name = Name;

            EntityList = new List<Entity>();
            ShotDataList = new List<ShotData>();
            PartList = new List<Part>();

            // Perforce's ... wildcard makes this sync every depot file that starts with the
            // cutscene name and ends in .zip.
            String ShotDataZipFilePath = Configuration.GetShotDataZipFileDirectoryPath(Project) + Name + "....zip";
            Perforce.GetHeadRevision(ShotDataZipFilePath);

            // The search pattern has no extension, so .zip is checked separately, ignoring case;
            // only file names in the "Name [shot]" form produced by GetFormatedShotName match.
            IEnumerable<String> ShotDataFilePathList = Directory.GetFiles(Configuration.GetShotDataZipFileDirectoryPath(Project), Name + " [*").Where(filePath => String.Equals(Path.GetExtension(filePath), ".zip", StringComparison.InvariantCultureIgnoreCase));

            if (ShotDataFilePathList.Count() == 0)
                throw (new InvalidDataException("No shot .zip files in perforce."));

            GradingShotInfo TempGradingShotInfo = null;
            foreach (String ShotDataFilePath in ShotDataFilePathList)
            {
                // Each archive must hold a shot.data entry. GetTempFileName creates the file, so
                // it is deleted first, because ExtractToFile without overwrite fails when the file
                // already exists.
                ZipArchive ShotDataZipFile = ZipFile.OpenRead(ShotDataFilePath);
                String TempFilePathName = Path.GetTempFileName();
                File.Delete(TempFilePathName);
                ShotDataZipFile.GetEntry("shot.data").ExtractToFile(TempFilePathName);
                ShotDataZipFile.Dispose();
                GradingShotInfo CurrentShotInfo = Serializer.Deserialize<GradingShotInfo>(TempFilePathName);
                // The first shot sets the reference cut path and revision; any later shot that
                // differs in either one aborts the load.
                if (TempGradingShotInfo == null)
                    TempGradingShotInfo = CurrentShotInfo;
                else
                {
                    if ((TempGradingShotInfo.SourceCutFilePath != CurrentShotInfo.SourceCutFilePath) || (TempGradingShotInfo.SourceCutFileRevision.Value != CurrentShotInfo.SourceCutFileRevision.Value))
                        throw (new InvalidDataException("Cut xmls for shots are out of sync across the .zip files in perforce or you have local .zip data which is causing issues."));
                }
            }

            if (!Project.ValidAssetFilePath(TempGradingShotInfo.SourceCutFilePath))
                throw (new Exception("Cutxml file [" + TempGradingShotInfo.SourceCutFilePath + "] referenced in shot info file is not a valid for the target project [" + Project.Name + "]"));

            // Reads the exact recorded revision as path#revision rather than the head, so the cut
            // file is the one the shots were built from.
            String PerforcePath = String.Format("{0}#{1}", TempGradingShotInfo.SourceCutFilePath, TempGradingShotInfo.SourceCutFileRevision.Value);
            String TempPathName = Path.GetTempFileName();
            File.Delete(TempPathName);
            Perforce.PrintFile(TempPathName, PerforcePath);
            rage__cutfCutsceneFile2 CutsceneData = Serializer.Deserialize<rage__cutfCutsceneFile2>(TempPathName);

            Int32 CurrentCutsceneFrameIndex = 0;
            Int32 CurrentShotIndex = 0;
            // Shot indices count from 0 in concat order; the frame index is passed by reference,
            // so each ShotData can continue from where the previous shot ended.
            foreach (String CurrentCutSceneName in CutsceneData.concatDataList.Select(data => data.cSceneName))
            {
                ShotDataList.Add(new ShotData(Project, this, CurrentCutSceneName, ref CurrentCutsceneFrameIndex, CurrentShotIndex, GetLatest));
                ++CurrentShotIndex;
            }

            // Entities first resolved in later shots have no data in earlier frames; this pass
            // gives every frame an entry for every entity.
            foreach (FrameData CurrentFrameData in this.GetFrameDataList())
            {
                foreach (Entity CurrentEntity in EntityList)
                    CurrentFrameData.EnsureEntityData(CurrentEntity);
            }
        }
        #endregion // Constructor(s)

        /// <summary>
        /// Candidates must match the stream name and type name and must not be in ExclusionEntities
        /// (null means nothing is excluded). When there is a last frame and at least one candidate,
        /// the candidate whose last-frame root position is nearest to RootPosition wins, and ties
        /// go to the earlier entity in EntityList. Otherwise a new entity is added with ID Count +
        /// 1, so IDs run 1, 2, 3 in creation order; this also happens when candidates exist but no
        /// frame exists yet.
        /// </summary>
        public Entity ResolveEntity(String StreamName, String TypeName, Vector3 RootPosition, IEnumerable<Entity> ExclusionEntities)
        {
            List<Entity> MatchingEntities = EntityList.Where(entity => ((entity.StreamName == StreamName) && (entity.Type.Name == TypeName) && ((ExclusionEntities == null) || !ExclusionEntities.Contains(entity)))).ToList();

            FrameData LastFrame = this.GetLastFrameData();

            if ((LastFrame != null) && (MatchingEntities.Count > 0))
            {
                return MatchingEntities.Select(matchingEntity => LastFrame.EnsureEntityData(matchingEntity)).Select(matchingEntityData => new { Entity = matchingEntityData.TargetEntity, Distance = Vector3.Distance(matchingEntityData.RootPosition, RootPosition) }).OrderBy(matchingEntityDistancePair => matchingEntityDistancePair.Distance).First().Entity;
            }
            else
            {
                Entity NewEntity = new Entity(this, StreamName, TypeName, (EntityList.Count + 1));
                EntityList.Add(NewEntity);

                return NewEntity;
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive path; an unknown path adds a new Part, so each
        /// path maps to exactly one Part.
        /// </summary>
        public Part ResolvePart(String FbxFilePath)
        {
            foreach (Part CurrentPart in PartList)
            {
                if (CurrentPart.FbxFilePath == FbxFilePath)
                    return CurrentPart;
            }

            Part NewPart = new Part(this, FbxFilePath);
            PartList.Add(NewPart);

            return NewPart;
        }
    }
}
