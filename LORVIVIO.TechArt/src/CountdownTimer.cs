using System;
using System.Diagnostics;

namespace LORVIVIO.TechArt
{
	/// <summary>
    /// Class that provides countdown functionality designed for both synchronous and asynchronous use.
    /// </summary>
    public class CountdownTimer
    {
        #region Fields
        private readonly Stopwatch _stopwatch;
        private TimeSpan _timeSpan;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Indicates if countdown has expired.
        /// </summary>
        public bool Expired
        {
            // Remaining is clamped at zero, so a zero-length countdown reports expired even before
            // Start.
            get { return (Remaining == TimeSpan.Zero); }
        }

        /// <summary>
        /// Indicates if countdown is running.
        /// </summary>
        public bool IsRunning
        {
            // False both when stopped with time left and when time has run out while the stopwatch
            // still runs.
            get { return (_stopwatch.IsRunning && (Remaining > TimeSpan.Zero)); }
        }

        /// <summary>
        /// Gets the Remaining TimeSpan until the countdown expires (Zero if already expired).
        /// </summary>
        public TimeSpan Remaining
        {
            get
            {
                // Elapsed keeps counting across Stop and Start, so pausing freezes the countdown
                // instead of restarting it.
                TimeSpan remaining = _timeSpan - _stopwatch.Elapsed;
                return ((remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero));
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Construct the CountdownTimer object.
        /// </summary>
        /// <param name="timeSpan">Timespan representing the duration of the countdown.</param>
        public CountdownTimer(TimeSpan timeSpan)
        {
            // Zero is allowed and gives a timer that is expired from the start.
            if (TimeSpan.Zero > timeSpan)
                throw new System.NotSupportedException("Negative timespan is not supported.");
            _timeSpan = timeSpan;
            _stopwatch = new Stopwatch();
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Resets the CountdownTimer to execute a new countdown.
        /// </summary>
        public void Reset(TimeSpan timeSpan)
        {
            if (TimeSpan.Zero > timeSpan)
                throw new System.NotSupportedException("Negative timespan is not supported.");
            _timeSpan = timeSpan;
            // Restart zeroes the elapsed time and leaves the stopwatch running, even if it was
            // stopped before.
            _stopwatch.Restart();
        }
        
        /// <summary>
        /// Resets the CountdownTimer to execute a new countdown.
        /// </summary>
        public void Reset()
        {
            // Keeps the current duration and restarts from zero elapsed, running.
            _stopwatch.Restart();
        }

        /// <summary>
        /// Starts the CountdownTimer.
        /// </summary>
        public void Start()
        {
            _stopwatch.Start();
        }
        
        /// <summary>
        /// Starts the CountdownTimer.
        /// </summary>
        public static CountdownTimer Start(TimeSpan timeSpan)
        {
            CountdownTimer countdownTimer = new CountdownTimer(timeSpan);
            countdownTimer.Start();
            return (countdownTimer);
        }

        /// <summary>
        /// Stops the CountdownTimer.
        /// </summary>
        public void Stop()
        {
            _stopwatch.Stop();
        }
        #endregion // Methods
    }
}
