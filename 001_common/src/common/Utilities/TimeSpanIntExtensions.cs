/*
 * Turns an int count into a TimeSpan, so 5.AsSeconds() is five seconds.
 */
using System;

namespace common.Utilities
{
    public static class TimeSpanIntExtensions
    {
        public static TimeSpan AsSeconds(this int seconds) => TimeSpan.FromSeconds(seconds);

        public static TimeSpan AsMilliseconds(this int milliseconds) => TimeSpan.FromMilliseconds(milliseconds);
    }
}
