using System;
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Metadata.Objects
{
    /// <summary>
    /// The per-shot file of a cutscene grading capture (shot.data): where the shot came from and
    /// the entities captured in it.
    /// </summary>
    public class GradingShotInfo
    {
        public String DataTimeStamp { get; set; }
        public String SourceCutFilePath { get; set; }
        public Int32Tunable SourceCutFileRevision { get; set; } = new Int32Tunable();
        public String SourceFbxFilePath { get; set; }
        public Int32Tunable SourceFbxFileRevision { get; set; } = new Int32Tunable();
        public List<GradingShotInfoEntity> Entities { get; set; } = new List<GradingShotInfoEntity>();
    }

    public class GradingShotInfoEntity
    {
        public String ID { get; set; }
        public String Name { get; set; }
        public String Type { get; set; }
        public List<GradingShotInfoEntityPart> Parts { get; set; } = new List<GradingShotInfoEntityPart>();
    }

    public class GradingShotInfoEntityPart
    {
        public String Name { get; set; }
        /// <summary>The colour the part was drawn in on the capture's id image, as hex.</summary>
        public String Color { get; set; }
    }

    /// <summary>
    /// One captured frame of a shot: the camera and where each entity and part stood.
    /// </summary>
    public class GradingFrameInfo
    {
        public Int32Tunable FrameIndex { get; set; } = new Int32Tunable();
        public Int32Tunable SourceFrameIndex { get; set; } = new Int32Tunable();
        public Vector3Tunable CameraPosition { get; set; } = new Vector3Tunable();
        public FloatTunable CameraFOV { get; set; } = new FloatTunable();
        public List<GradingFrameInfoEntity> Entities { get; set; } = new List<GradingFrameInfoEntity>();
    }

    public class GradingFrameInfoEntity
    {
        public String ID { get; set; }
        public Vector3Tunable Position { get; set; } = new Vector3Tunable();
        public Vector3Tunable RootPosition { get; set; } = new Vector3Tunable();
        public Vector3Tunable RootRotation { get; set; } = new Vector3Tunable();
        public List<GradingFrameInfoEntityPart> Parts { get; set; } = new List<GradingFrameInfoEntityPart>();
    }

    public class GradingFrameInfoEntityPart
    {
        public String Name { get; set; }
        public FloatTunable ScreenFill { get; set; } = new FloatTunable();
        public Vector3Tunable Position { get; set; } = new Vector3Tunable();
        /// <summary>Comma-separated movement values of the part's controller.</summary>
        public String ControllerPositionMovement { get; set; }
        /// <summary>Comma-separated rotation values of the part's controller.</summary>
        public String ControllerRotationMovement { get; set; }
    }
}
