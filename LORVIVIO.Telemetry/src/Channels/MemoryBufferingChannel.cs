/*
 * Collects telemetry in an in-memory queue and dispatches it in batches, either when a timer fires
 * (every 30 seconds by default) or when Flush or Dispose is called. Send drops and logs any
 * message without a compartment key or service address, because the dispatcher needs both. Each
 * timer tick stops the timer, sends the whole buffer in a single dispatcher call, and restarts the
 * timer unless the channel is disposed. The _timerLock and _disposed pair ensures that a tick
 * finishing after Dispose cannot restart the timer.
 */
using LORVIVIO.Telemetry.Extensibility;
using LORVIVIO.Telemetry.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace LORVIVIO.Telemetry.Channels
{
    public class MemoryBufferingChannel : ITelemetryChannel
    {
        /// <summary>
        /// Uses the Elasticsearch dispatcher with its own MessageSource, separate from the one the
        /// channel creates for itself.
        /// </summary>
        public MemoryBufferingChannel(TelemetryConfig config)
            : this(config, new ElasticsearchDispatcher(new MessageSource(config)))
        {
        }

        /// <summary>
        /// The timer starts immediately, so the first dispatch happens one interval after
        /// construction.
        /// </summary>
        public MemoryBufferingChannel(TelemetryConfig config, ITelemetryDispatcher dispatcher)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            if (dispatcher == null)
            {
                throw new ArgumentNullException(nameof(dispatcher));
            }

            _buffer = new TelemetryBuffer();
            _dispatcher = dispatcher;
            _messageSource = new MessageSource(config);

            _timer = new Timer();
            _timer.Interval = DefaultTimerIntervalInMilliseconds;
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }

        /// <summary>
        /// Gets or sets the interval at which the time will fire to dispatch telemetry messages.
        /// </summary>
        public TimeSpan DispatchInterval
        {
            get
            {
                return TimeSpan.FromMilliseconds(_timer.Interval);
            }
            set
            {
                // System.Timers.Timer needs a positive interval no larger than Int32.MaxValue
                // milliseconds; for example, TimeSpan.FromSeconds(5) sets 5000. Setting it while
                // the timer runs restarts the count.
                _timer.Interval = value.TotalMilliseconds;
            }
        }

        public void Dispose()
        {
            // _disposed is set under the same lock the tick handler checks, so a tick that
            // finishes later sees it and leaves the timer stopped.
            lock (_timerLock)
            {
                _disposed = true;
                _timer.Stop();
            }

            try
            {
                Flush();
            }
            finally
            {
                _timer.Dispose();
            }
        }

        public void Flush()
        {
            // Blocks until the dispatch finishes; dispatcher exceptions surface wrapped in an
            // AggregateException.
            DequeueAndSendAsync().Wait();
        }

        public void Send(ITelemetry telemetry)
        {
            if (string.IsNullOrEmpty(telemetry.Context.CompartmentKey))
            {
                _messageSource.TelemetryCompartmentKeyNotSet();
                return;
            }

            // default(Uri) is null; the dispatcher groups messages by this address.
            if (telemetry.Context.ServiceAddress == default(Uri))
            {
                _messageSource.TelemetryServiceAddressNotSet();
                return;
            }

            _buffer.Enqueue(telemetry);
        }

        private async Task DequeueAndSendAsync()
        {
            // Dequeue drains the whole buffer at once, and an empty result skips the dispatcher
            // call entirely.
            var telemetryMessages = _buffer.Dequeue();
            if (telemetryMessages.Any())
            {
                await _dispatcher.SendAsync(telemetryMessages).ConfigureAwait(false);
            }
        }

        private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped during a send so dispatches never overlap; it is started again
            // afterwards unless the channel has been disposed.
            _timer.Stop();
            try
            {
                await DequeueAndSendAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // An exception must not escape this async void handler; the batch is dropped.
            }
            finally
            {
                lock (_timerLock)
                {
                    if (!_disposed)
                    {
                        _timer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// 30000 ms is 30 seconds, the interval until DispatchInterval is changed.
        /// </summary>
        private const int DefaultTimerIntervalInMilliseconds = 30000;
        private readonly TelemetryBuffer _buffer;
        private readonly ITelemetryDispatcher _dispatcher;
        private readonly MessageSource _messageSource;
        private readonly Timer _timer;
        private readonly object _timerLock = new object();
        private bool _disposed;
    }
}
