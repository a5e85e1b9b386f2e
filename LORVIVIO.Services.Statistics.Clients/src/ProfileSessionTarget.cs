using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Model;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;

namespace LORVIVIO.Services.Statistics.Clients
{

    /// <summary>
    /// Log target that recieves profile messages and constructs a profiling sample out
    /// of the logging messages.
    /// </summary>
    internal class ProfileSessionTarget : LogTargetBase
    {
        #region Fields

        /// <summary>
        /// Keeps a stack of profile samples to populate the session with.
        /// </summary>
        private readonly Stack<ProfileSample> _profileSampleStack;

        /// <summary>
        /// The profile session we are to populate.
        /// </summary>
        private readonly ProfileSession _profileSession;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileSessionTarget"/> class.
        /// </summary>
        /// <param name="profileSession">The profile session to write the metrics to.</param>
        internal ProfileSessionTarget(ProfileSession profileSession)
            : base(true, false, false)
        {
            // The stack holds the samples that have begun but not yet ended; the top is the
            // innermost open sample.
            _profileSampleStack = new Stack<ProfileSample>();
            _profileSession = profileSession;
        }
        #endregion

        #region LogTargetBase Methods
        /// <summary>
        /// Process log messages, turning the profile messages into profile samples.
        /// </summary>
        /// <param name="messages">The messages to process.</param>
        protected override void ProcessMessagesCore(params LogMessage[] messages)
        {
            foreach (LogMessage message in messages)
            {
                // Only Profile (begin) and ProfileEnd messages are used; every other level is
                // ignored.
                if (message.Level == LogLevel.Profile)
                {
                    ProfileSample sample = new ProfileSample();
                    sample.ChildSamples = new List<ProfileSample>();
                    sample.Metric = message.Message;
                    sample.StartTime = message.Timestamp.ToUniversalTime();
                    // A sample begun while another is open becomes that sample's child, giving the
                    // nesting.
                    if (_profileSampleStack.Any())
                    {
                        _profileSampleStack.Peek().ChildSamples.Add(sample);
                    }

                    _profileSampleStack.Push(sample);
                }
                else if (message.Level == LogLevel.ProfileEnd)
                {
                    // Each ProfileEnd closes the most recently begun sample, so ends must pair
                    // with begins in order; an end with no open sample makes Pop throw.
                    ProfileSample currentSample = _profileSampleStack.Pop();
                    currentSample.EndTime = message.Timestamp.ToUniversalTime();

                    // Only outermost samples are added to the session; nested ones reach it
                    // through their parent's children.
                    if (!_profileSampleStack.Any())
                    {
                        _profileSession.Samples.Add(currentSample);
                    }
                }
            }
        }
        #endregion
    } // ProfileSessionTarget
}
