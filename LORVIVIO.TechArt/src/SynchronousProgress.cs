/*
 * Calls the handler directly on the reporting thread, unlike Progress<T>, which posts through a
 * captured SynchronizationContext.
 */
using System;

namespace LORVIVIO.TechArt
{
    public class SynchronousProgress<T> : IProgress<T>
    {
        private Action<T> ReportHandler { get; }

        public SynchronousProgress(Action<T> reportHandler)
        {
            this.ReportHandler = reportHandler;
        }

        public void Report(T value)
        {
            this.ReportHandler(value);
        }
    }
}
