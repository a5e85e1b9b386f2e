/*
 * Holds one entity part's measurements in one frame and turns them into a grade value. The full
 * constructor reads screen fill, position and comma-separated controller movement from frame info,
 * and takes camera distance from the parent frame's camera position. The no-source constructor
 * builds an off-screen placeholder. The three scaler-pairing properties look up scalers on the
 * part's type and cache the result, recomputing only when the type's matching edit timestamp
 * differs from the one stored with the cache. GradeValue multiplies the type's complexity by the
 * fill, distance and movement pairing values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.TechArt.Math;
using LORVIVIO.TechArt.Metadata.Objects;
using LORVIVIO.TechArt.Metadata.Serialization;
namespace LORVIVIO.TechArt.Cutscene.Grading
{
    /// <summary>
    /// 
    /// </summary>
    public class EntityPartData
    {
        #region Variables
        /// <summary>
        /// Cached pairings, valid only while the matching evaluation time equals the part type's
        /// edit time.
        /// </summary>
        private ScalerPairing _MovementScalerPairing;
        private ScalerPairing _DistanceScalerPairing;
        private ScalerPairing _FillScalerPairing;
        /// <summary>
        /// Start as DateTime.MinValue, so the first read of each pairing always computes it,
        /// because the type sets its edit times to DateTime.Now.
        /// </summary>
        private DateTime _MovementScalerEvaluationTime;
        private DateTime _DistanceScalerEvaluationTime;
        private DateTime _FillScalerEvaluationTime;
        #endregion // Variables
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public EntityPart TargetEntityPart { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public EntityData ParentEntityData { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public String ColorHex { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public Vector3 Position { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public float ScreenFill { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public float DistanceFromCamera { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public ScalerPairing DistanceScalerPairing
        {
            get
            {
                // When distance scaling is switched off in configuration, the shared NONE pairing
                // (value 1) is returned and the cache is left untouched.
                if (!Configuration.UseDistanceScalers)
                {
                    return ScalerPairing.NONE;
                }

                // A retuned distance scaler updates the type's timestamp, so this check makes
                // every part of that type recompute on its next read.
                if (this._DistanceScalerEvaluationTime != this.TargetEntityPart.Type.LastDistanceScalerEditTime)
                {
                    this._DistanceScalerPairing = ScalerPairing.GetScalerPairing(this.DistanceFromCamera, this.TargetEntityPart.Type.DistanceScalerList);
                    this._DistanceScalerEvaluationTime = this.TargetEntityPart.Type.LastDistanceScalerEditTime;
                }

                return this._DistanceScalerPairing;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public ScalerPairing MovementScalerPairing
        {
            get
            {
                if (!Configuration.UseMovementScalers)
                { 
                    return ScalerPairing.NONE;
                }

                if (this._MovementScalerEvaluationTime != this.TargetEntityPart.Type.LastMovementScalerEditTime)
                {
                    // Movement scaling is keyed on Movement, which is the largest parsed
                    // rotation-movement value.
                    this._MovementScalerPairing = ScalerPairing.GetScalerPairing(this.Movement, this.TargetEntityPart.Type.MovementScalerList);
                    this._MovementScalerEvaluationTime = this.TargetEntityPart.Type.LastMovementScalerEditTime;
                }

                return this._MovementScalerPairing;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public ScalerPairing FillScalerPairing
        {
            get
            {
                if (!Configuration.UseFillScalers)
                {
                    return ScalerPairing.NONE;
                }

                if (this._FillScalerEvaluationTime != this.TargetEntityPart.Type.LastFillScalerEditTime)
                {
                    // Fill scaling is keyed on ScreenFill.
                    this._FillScalerPairing = ScalerPairing.GetScalerPairing(this.ScreenFill, this.TargetEntityPart.Type.FillScalerList);
                    this._FillScalerEvaluationTime = this.TargetEntityPart.Type.LastFillScalerEditTime;
                }

                return this._FillScalerPairing;
            }
        }
        /// <summary>
        /// Parsed from comma-separated text in the constructor; a value that fails to parse is
        /// stored as 0.
        /// </summary>
        private List<float> ControllerPositionMovementList { get; set; }
        private List<float> ControllerRotationMovementList { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public float Movement { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public Boolean OnScreen
        {
            get
            {
                // Strictly positive fill counts as on screen; zero fill (the placeholder
                // constructor's value) does not.
                if (this.ScreenFill > 0.0)
                {
                    return (true);
                }

                return (false);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public float GradeValue
        {
            get
            {
                if (OnScreen)
                {
                    // Worked example: complexity 2, fill pairing 0.5, distance pairing 1 and
                    // movement pairing 1.5 give 2 × 0.5 × 1 × 1.5 = 1.5. A disabled scaler kind or
                    // an empty scaler list contributes NONE's 1.
                    return (TargetEntityPart.Type.Complexity * this.FillScalerPairing.Value * this.DistanceScalerPairing.Value * this.MovementScalerPairing.Value);
                }
                else
                {
                    return (0.0f);
                }
            }
        }
        #endregion // Properties
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        internal EntityPartData(EntityData ParentEntityData, EntityPart TargetEntityPart, int CutsceneFrameIndex, GradingFrameInfoEntityPart SourceFrameInfoEntityPart, String ColorHex)
        {
            this.TargetEntityPart = TargetEntityPart;
            // The instance is handed to the part before its remaining fields are assigned.
            this.TargetEntityPart.AddEntityPartData(CutsceneFrameIndex, this);
            this.ParentEntityData = ParentEntityData;
            this.ScreenFill = SourceFrameInfoEntityPart.ScreenFill.Value;
            this.Position = new Vector3(SourceFrameInfoEntityPart.Position);
            // Relies on ParentEntityData being assigned above and on the parent frame already
            // having its camera position set.
            this.DistanceFromCamera = Vector3.Distance(this.Position, this.ParentEntityData.ParentFrameData.CameraPosition);
            this.ColorHex = ColorHex;
            this.ControllerPositionMovementList = new List<float>();
            if (!String.IsNullOrEmpty(SourceFrameInfoEntityPart.ControllerPositionMovement))
            {
                // RemoveEmptyEntries drops blanks, so "0.2,,1.5" yields two values, not three.
                String[] rawValues = SourceFrameInfoEntityPart.ControllerPositionMovement.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                
                foreach (String value in rawValues)
                {
                    float parsedValue = 0.0f;
                    // float.TryParse uses the current culture and leaves 0 on failure; that 0 is
                    // still added, which keeps the list aligned with the raw entries.
                    float.TryParse(value, out parsedValue);
                    this.ControllerPositionMovementList.Add(parsedValue);
                }
            }
            this.ControllerRotationMovementList = new List<float>();
            if (!String.IsNullOrEmpty(SourceFrameInfoEntityPart.ControllerRotationMovement))
            {
                String[] rawValues = SourceFrameInfoEntityPart.ControllerRotationMovement.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (String value in rawValues)
                {
                    float parsedValue = 0.0f;
                    float.TryParse(value, out parsedValue);
                    this.ControllerRotationMovementList.Add(parsedValue);
                }
            }
            // Only rotation movement feeds Movement; the position list is parsed but not used
            // here.
            if (this.ControllerRotationMovementList.Count() > 0)
            {
                // For example, values 0.2, 1.5 and 0.7 give a Movement of 1.5. An empty or missing
                // field gives 0.
                this.Movement = this.ControllerRotationMovementList.Max();
            }
            else
            {
                this.Movement = 0.0f;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal EntityPartData(EntityData ParentEntityData, EntityPart TargetEntityPart, int CutsceneFrameIndex)
        {
            this.TargetEntityPart = TargetEntityPart;
            this.TargetEntityPart.AddEntityPartData(CutsceneFrameIndex, this);
            this.ParentEntityData = ParentEntityData;
            this.ScreenFill = 0.0f;
            this.Position = new Vector3();
            this.DistanceFromCamera = 0.0f;
            this.ColorHex = "#000000";
            this.Movement = 0.0f;
            this.ControllerPositionMovementList = new List<float>();
            this.ControllerPositionMovementList = new List<float>();
        }
        #endregion // Constructor(s)
    } // EntityPartData
} // LORVIVIO.TechArt.Cutscene.Grading namespace
