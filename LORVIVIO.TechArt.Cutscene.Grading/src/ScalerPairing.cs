/*
 * Picks the two scalers that bracket a measured value and blends their values by how far the value
 * lies between their range points. Scalers are scanned in list order: Lower ends as the last one
 * whose range is at or below the value, and Upper as the first one above it. A value beyond either
 * end uses that end's scaler alone, and an empty list gives the shared NONE pairing with value 1.
 */
using LORVIVIO.TechArt.Math;
using System;
using System.Collections.Generic;
namespace LORVIVIO.TechArt.Cutscene.Grading
{
    /// <summary>
    /// 
    /// </summary>
    public class ScalerPairing
    {
        #region Constants
        /// <summary>
        /// A scaler pairing that represents no scaling, a value of 1.0f.
        /// </summary>
        public static readonly ScalerPairing NONE = new ScalerPairing();
        #endregion // Constants
        #region Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetRangeValue"></param>
        /// <param name="ScalerList"></param>
        /// <returns></returns>
        public static ScalerPairing GetScalerPairing(float TargetRangeValue, List<Scaler> ScalerList)
        {
            // An empty list returns the one shared NONE instance instead of a new object.
            if (ScalerList.Count == 0)
            {
                return (NONE);
            }
            else
            {
                return (new ScalerPairing(TargetRangeValue, ScalerList));
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public string Name 
        { 
            get 
            {
                // A side with more than 75% weight names the pairing alone; otherwise both names
                // appear, heavier side first.
                if (LowerWeight > 0.75)
                {
                    return Lower.Name;
                }
                else if (UpperWeight > 0.75)
                {
                    return Upper.Name;
                }
                else if (UpperWeight > LowerWeight)
                {
                    return String.Format("{0} - {1}", Upper.Name, Lower.Name);
                }
                else
                {
                    return String.Format("{0} - {1}", Lower.Name, Upper.Name);
                }                
            } 
        }
        /// <summary>
        /// 
        /// </summary>
        public Scaler Upper { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public float UpperWeight { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public Scaler Lower { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public float LowerWeight { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public float Value { get; private set; }

        #endregion //Properties
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetRangeValue"></param>
        /// <param name="ScalerList"></param>
        private ScalerPairing(float TargetRangeValue, List<Scaler> ScalerList)
        {
            // The early break assumes ascending range order: Lower is the last scaler with range
            // at or below the target, and Upper is the first one above it.
            foreach (Scaler TargetScaler in ScalerList)
            {
                if (TargetScaler.RangeValue > TargetRangeValue)
                {
                    this.Upper = TargetScaler;
                    break;
                }
                else
                {
                    this.Lower = TargetScaler;
                }
            }
            // Target below every range point: only Upper is set, and it takes full weight.
            if (this.Lower == null)
            {
                this.UpperWeight = 1.0f;
                this.Value = this.Upper.Value;
            }
            else
                if (this.Upper == null)
                {
                    this.LowerWeight = 1.0f;
                    this.Value = this.Lower.Value;
                }
                else
                {
                    float Delta = this.Upper.RangeValue - this.Lower.RangeValue;
                    float CurrentDelta = TargetRangeValue - this.Lower.RangeValue;
                    // Example: Lower at range 10, Upper at range 20 and target 15 give a delta of
                    // 10 and a current delta of 5, so the upper weight is 0.5 and the lower weight
                    // is 0.5.
                    this.UpperWeight = CurrentDelta / Delta;
                    this.LowerWeight = 1.0f - this.UpperWeight;
                    // The blend of the two scaler values is left to Utility.GetValueFromRange,
                    // with the upper weight as the position between them.
                    this.Value = Utility.GetValueFromRange(this.Lower.Value, this.Upper.Value, this.UpperWeight);
                }
        }
        /// <summary>
        /// 
        /// </summary>
        private ScalerPairing()
        {
            // Both ends are Scaler.NONE with value 1, so the pairing leaves any product it enters
            // unchanged.
            this.Upper = Scaler.NONE;
            this.Lower = Scaler.NONE;
            this.UpperWeight = 1.0f;
            this.LowerWeight = 0.0f;
            this.Value = 1.0f;
        }
        #endregion // Constructor(s)
    }
}
