/*
 * Groups the shots that come from one FBX source file within a cutscene. It carries a complexity
 * scaler that defaults to 1, and its name is taken from the file path.
 */
using System.Collections.Generic;
using System.IO;
namespace LORVIVIO.TechArt.Cutscene.Grading
{ 
    /// <summary>
    /// 
    /// </summary>
    public class Part
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public string Name
        {
            // Upper-cased file name without folder or extension; for example, a path ending in
            // "shot_a.fbx" gives "SHOT_A". ShotData builds its FullName from this.
            get { return Path.GetFileNameWithoutExtension(FbxFilePath).ToUpper(); }
        }
        /// <summary>
        /// 
        /// </summary>
        public List<ShotData> ShotDataList { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public CutsceneData ParentCutsceneData { get; private set; }
        
        public string FbxFilePath { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public float ComplexityScaler {get;set; }
        #endregion // Properties

        #region Methods
        
        public void AddShotData(ShotData TargetShotData)
        {
            // Called by each ShotData constructor once the shot has resolved its part; duplicates
            // are not checked.
            ShotDataList.Add(TargetShotData);
        }
        #endregion //Methods
        #region Constructor(s)
        public Part(CutsceneData ParentCutsceneData, string FbxFilePath)
        {
            this.ParentCutsceneData = ParentCutsceneData;
            this.FbxFilePath = FbxFilePath;
            this.ShotDataList = new List<ShotData>();
            // Starts at 1 so that an untouched part leaves values multiplied by it unchanged.
            this.ComplexityScaler = 1;
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.TechArt.Cutscene.Grading namespace
