/*
 * A named weight tied to a range point (a distance, movement or fill level) that ScalerPairing
 * interpolates between. Each setter raises ScalerRetuned only when the new value differs, and
 * EntityPartType listens to it to invalidate cached pairings.
 */
using System;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Metadata.Objects;
using System.Security.Cryptography;
using LORVIVIO.TechArt.Math;
using LORVIVIO.TechArt.SourceControl;
using LORVIVIO.TechArt.Metadata.Serialization;
using System.IO.Compression;
namespace LORVIVIO.TechArt.Cutscene.Grading
{
    /// <summary>
    /// 
    /// </summary>
    public class Scaler
    {
        #region Constants
        /// <summary>Default scaler with a value of 1.0f and a range value of 0.0f.</summary>
        public static readonly Scaler NONE = new Scaler("None", 1.0f, 0.0f);
        #endregion // Constants

        #region Variables
        private String _Name;
        private float _Value;
        private float _RangeValue;
        #endregion // Variables

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public String Name
        {
            get
            {
                return (this._Name);
            }

            set
            {
                // Only a real change raises the event, so re-assigning the same name causes no
                // recalculation.
                if (value != this._Name)
                {
                    this._Name = value;
                    // The event always holds the no-op default handler, so invoking it needs no
                    // null check.
                    ScalerRetuned(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public float Value
        {
            get
            {
                return (this._Value);
            }

            set
            {
                // Exact float comparison; NaN never equals itself, so assigning NaN always raises
                // the event.
                if (value != this._Value)
                {
                    this._Value = value;
                    ScalerRetuned(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public float RangeValue
        {
            get 
            { 
                return (this._RangeValue); 
            }
            
            set
            {
                if (value != this._RangeValue)
                {
                    this._RangeValue = value;
                    ScalerRetuned(this, new EventArgs());
                }                
            }
        }
        #endregion // Properties
        #region Events
        /// <summary>
        /// The empty lambda keeps the delegate non-null even before any listener subscribes.
        /// </summary>
        public event EventHandler<EventArgs> ScalerRetuned = (sender, args) => { return; };
        #endregion // Events
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Value"></param>
        /// <param name="RangeValue"></param>
        public Scaler(String Name, float Value, float RangeValue)
        {
            // These setters raise the event, but at this point only the default no-op handler is
            // attached.
            this.Name = Name;
            this.Value = Value;
            this.RangeValue = RangeValue;
        }
        #endregion // Constructor(s)
    } // Scaler class
} // LORVIVIO.TechArt.Cutscene.Grading 
