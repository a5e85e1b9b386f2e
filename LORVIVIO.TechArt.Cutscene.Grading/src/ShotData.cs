/*
 * Loads one shot from its zipped grading data. The constructor extracts the zip to a temporary
 * directory, reads shot.data for revisions, paths and a timestamp, and attaches the shot to its
 * Part through the cutscene. It then builds a FrameData for each frame file and deletes the
 * directory. Cutscene frame indices come from the caller's counter, passed by reference and
 * advanced once per frame, so shots loaded in turn get consecutive indices. ResolveEntity caches
 * entities by frame-entity ID for this shot and hands unseen IDs to the cutscene.
 */
using System;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Metadata.Objects;
using System.IO;
using System.Security.Cryptography;
using LORVIVIO.TechArt.Math;
using LORVIVIO.TechArt.SourceControl;
using LORVIVIO.TechArt.Metadata.Serialization;
using System.IO.Compression;
using System.Collections.Generic;
using System.Globalization;

namespace LORVIVIO.TechArt.Cutscene.Grading
{
    /// <summary>
    /// 
    /// </summary>
    public class ShotData
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public CutsceneData ParentCutsceneData { get; private set; }
        /// <summary>
        /// Name of the shot, not including cutscene and shot part names.
        /// </summary>
        public String Name { get; private set; }
        /// <summary>
        /// Built in the constructor as the upper-case part name plus the shot name in brackets;
        /// GetShotData looks shots up by this value.
        /// </summary>
        public String FullName { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public DateTime DataTimeStamp { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public int SourceCutFileRevision { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public String SourceCutFilePath { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public int SourceFbxFileRevision { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public String SourceFbxFilePath { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public List<FrameData> FrameDataList { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public int CutsceneFrameIndex { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public String SourceShotDataZipFilePath { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        private Dictionary<String, Entity> _entityDictionary = new Dictionary<String, Entity>();
        /// <summary>
        /// 
        /// </summary>
        public int CutsceneIndex { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public Part ParentPart { get; set; }
        #endregion // Properties
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="Project"></param>
        /// <param name="ParentCutsceneData"></param>
        /// <param name="ShotName"></param>
        /// <param name="CutsceneFrameIndex"></param>
        /// <param name="CutsceneIndex"></param>
        /// <param name="GetLatest"></param>
        public ShotData(IProject Project, CutsceneData ParentCutsceneData, String ShotName, ref int CutsceneFrameIndex, int CutsceneIndex, bool GetLatest = false)
        {
            ShotDataZipFile TargetShotDataZipFile = new ShotDataZipFile(Project, ParentCutsceneData.Name, ShotName);
            // With GetLatest set, the zip is first synced to its head revision; the returned
            // directory belongs to this constructor, which deletes it below.
            String tempZipExtractPath = TargetShotDataZipFile.ExtractData(GetLatest);

            #region Read in Shot Info and populate pertinent fields            

            GradingShotInfo TargetShotInfo = Serializer.Deserialize<GradingShotInfo>(Path.Combine(tempZipExtractPath, "shot.data"));

            this.SourceShotDataZipFilePath = TargetShotDataZipFile.ZipFilePath;
            this.ParentCutsceneData = ParentCutsceneData;
            this.FrameDataList = new List<FrameData>();
            // Records the starting index before the frame loop advances the caller's counter.
            this.CutsceneFrameIndex = CutsceneFrameIndex;
            this.CutsceneIndex = CutsceneIndex;
            try
            {
                // Tries day-first British parsing, then month-first US parsing; a string invalid
                // in both throws from the second Parse.
                this.DataTimeStamp = DateTime.Parse(TargetShotInfo.DataTimeStamp, CultureInfo.GetCultureInfo("en-gb"));
            }
            catch (Exception)
            {
                this.DataTimeStamp = DateTime.Parse(TargetShotInfo.DataTimeStamp, CultureInfo.GetCultureInfo("en-us"));
            }
            this.SourceCutFileRevision = TargetShotInfo.SourceCutFileRevision.Value;
            this.SourceCutFilePath = TargetShotInfo.SourceCutFilePath;
            this.SourceFbxFileRevision = TargetShotInfo.SourceFbxFileRevision.Value;
            this.SourceFbxFilePath = TargetShotInfo.SourceFbxFilePath;
            this.ParentPart = this.ParentCutsceneData.ResolvePart(this.SourceFbxFilePath);
            // The shot registers itself with its part before its name and frames are set.
            this.ParentPart.AddShotData(this);
            this.Name = ShotName;
            this.FullName = String.Format("{0} [{1}]", this.ParentPart.Name, this.Name);
            #endregion // Read in Shot Info and populate pertinent fields
            #region Read in Frame Info
            // read in all frameinfo files and their associated images, (.frame.data files, and their pair frame images)
            foreach (String frameDataFilePath in Directory.GetFiles(tempZipExtractPath, "*.frame.data"))
            {
                // Each frame file is paired with a TIFF of the same stem, for example
                // "0001.frame.data" with "0001.tif".
                String frameImageDataFilePath = frameDataFilePath.Replace(".frame.data", ".tif");

                GradingFrameInfo frameInfo = Serializer.Deserialize<GradingFrameInfo>(frameDataFilePath);
                this.FrameDataList.Add(new FrameData(this, CutsceneFrameIndex, frameInfo, TargetShotInfo, frameImageDataFilePath));
                // Advances the caller's counter: starting at 100 with 40 frames, frames get
                // indices 100 to 139 and the caller's counter ends at 140.
                CutsceneFrameIndex++;
            }
            // Safe to delete only because each FrameData has already loaded its image with OnLoad
            // caching.
            Directory.Delete(tempZipExtractPath, true);
            #endregion // Read in Frame Info
        }
        #endregion // Constructor(s)
        #region Entity Resolver Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="SourceFrameInfoEntity"></param>
        /// <param name="SourceShotInfoEntity"></param>
        /// <returns></returns>
        internal Entity ResolveEntity(GradingFrameInfoEntity SourceFrameInfoEntity, GradingShotInfoEntity SourceShotInfoEntity)
        {
            // A cached ID returns at once and ignores the shot-info argument.
            if (this._entityDictionary.ContainsKey(SourceFrameInfoEntity.ID))
            {
                return (this._entityDictionary[SourceFrameInfoEntity.ID]);
            }
            // The first time an ID is seen, a shot-info entity is required; a null one throws
            // NullReferenceException here.
            String EntityName = SourceShotInfoEntity.Name;
            String EntityType = SourceShotInfoEntity.Type;
            Vector3 RootPosition = new Vector3(SourceFrameInfoEntity.RootPosition);
            // Passes the entities already resolved in this shot so the cutscene can take them into
            // account.
            Entity TargetEntity = ParentCutsceneData.ResolveEntity(EntityName, EntityType, RootPosition, this._entityDictionary.Values);
            this._entityDictionary[SourceFrameInfoEntity.ID] = TargetEntity;
            return (TargetEntity);
        }
        #endregion // Entity Resolver Methods
    } // ShotData Class
} // LORVIVIO.TechArt.Cutscene.Grading 
