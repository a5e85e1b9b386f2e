/*
 * Grading configuration for one kind of entity part: its complexity weight and three ordered
 * scaler lists (distance, movement, fill) built from configuration. It subscribes to every
 * scaler's retune event and records when each list was last changed. EntityPartData compares these
 * timestamps against its cached pairings, so editing a scaler at run time makes every part of this
 * type recompute its pairing on its next read.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.TechArt.Metadata.Objects;
namespace LORVIVIO.TechArt.Cutscene.Grading
{
    /// <summary>
    /// 
    /// </summary>
    public class EntityPartType
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public EntityType ParentEntityType { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public String Name { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public String Pattern { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public bool IsFace { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public float Complexity { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public List<Scaler> DistanceScalerList { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public List<Scaler> MovementScalerList { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public List<Scaler> FillScalerList { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public DateTime LastFillScalerEditTime { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public DateTime LastMovementScalerEditTime { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public DateTime LastDistanceScalerEditTime { get; private set; }
        #endregion // Properties
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        internal EntityPartType(EntityType ParentEntityType, GradingConfigurationEntityPartType SourceConfigurationEntityPartType)
        {
            this.ParentEntityType = ParentEntityType;
            this.Name = SourceConfigurationEntityPartType.Name;
            this.Pattern = SourceConfigurationEntityPartType.Pattern;
            // IsFace and Complexity read .Value from the configuration entries, so those entries
            // must be present.
            this.IsFace = SourceConfigurationEntityPartType.IsFace.Value;
            this.Complexity = SourceConfigurationEntityPartType.Complexity.Value;
            this.DistanceScalerList = new List<Scaler>();
            // Scalers keep configuration order, and ScalerPairing walks them in exactly this order
            // when it looks for the bracketing pair.
            foreach (GradingConfigurationDistanceScaler DistanceScaler in SourceConfigurationEntityPartType.DistanceScalers)
            {
                Scaler newDistanceScaler = new Scaler(DistanceScaler.Name, DistanceScaler.Value.Value, DistanceScaler.Distance.Value);
                // The handler is attached after the Scaler constructor has run, so setter events
                // raised during construction do not touch these timestamps.
                newDistanceScaler.ScalerRetuned += DistanceScalerRetuned;
                this.DistanceScalerList.Add(newDistanceScaler);
            }
            this.MovementScalerList = new List<Scaler>();
            foreach (GradingConfigurationMovementScaler MovementScaler in SourceConfigurationEntityPartType.MovementScalers)
            {   
                Scaler newMovementScaler = new Scaler(MovementScaler.Name, MovementScaler.Value.Value, MovementScaler.Movement.Value);
                newMovementScaler.ScalerRetuned += MovementScalerRetuned;
                this.MovementScalerList.Add(newMovementScaler);
            }
            this.FillScalerList = new List<Scaler>();
            foreach (GradingConfigurationFillScaler FillScaler in SourceConfigurationEntityPartType.FillScalers)
            {
                Scaler newFillScaler = new Scaler(FillScaler.Name, FillScaler.Value.Value, FillScaler.Fill.Value);
                newFillScaler.ScalerRetuned += FillScalerRetuned;
                this.FillScalerList.Add(newFillScaler);
            }
            // Stamps start at construction time, which differs from the MinValue that each
            // EntityPartData cache starts with, so first reads always compute.
            this.LastFillScalerEditTime = DateTime.Now;
            this.LastMovementScalerEditTime = DateTime.Now;
            this.LastDistanceScalerEditTime = DateTime.Now;
        }

        #endregion // Constructor(s)

        #region Member Methods
        private void DistanceScalerRetuned(Object sender, EventArgs e)
        {
            // Raised by any change to a distance scaler's name, value or range; it invalidates
            // every cached distance pairing for this type.
            this.LastDistanceScalerEditTime = DateTime.Now;
        }
        private void MovementScalerRetuned(Object sender, EventArgs e)
        {
            this.LastMovementScalerEditTime = DateTime.Now;
        }
        private void FillScalerRetuned(Object sender, EventArgs e)
        {
            this.LastFillScalerEditTime = DateTime.Now;
        }
        /// <summary>
        /// 
        /// </summary>
        public void ResetScalerEditTimes()
        {
            // Bumps only the distance and movement stamps, forcing those pairings to be recomputed
            // on their next read; the fill stamp is left as it is.
            this.LastDistanceScalerEditTime = DateTime.Now;
            this.LastMovementScalerEditTime = DateTime.Now;
        }
        #endregion // Member Methods
        #region Internal Properties
        internal String FullName
        {
            get
            {
                // Combines the parent type name and this part's name, for example "Prop - Handle".
                return string.Format("{0} - {1}", this.ParentEntityType.Name, this.Name);
            }
        }
        #endregion // Internal Properties
    } // EntityPartType Class
} // LORVIVIO.TechArt.Cutscene.Grading
