/*
 * Holds two DateTime bounds with their UTC forms and span; the bounds are not ordered, so Span is
 * negative when upper precedes lower.
 */
using System;

namespace LORVIVIO.TechArt
{
    public class TimeRange
    {
        public DateTime Lower { get; }

        public DateTime LowerUtc => Lower.ToUniversalTime();

        public DateTime Upper { get; }

        public DateTime UpperUtc => Upper.ToUniversalTime();

        public TimeSpan Span => Upper - Lower;

        public TimeRange(DateTime lower, DateTime upper)
        {
            Lower = lower;
            Upper = upper;
        }
    }
}
