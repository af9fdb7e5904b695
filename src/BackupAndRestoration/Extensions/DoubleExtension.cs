using System;

namespace BackupAndRestoration.Extensions
{
    public static class DoubleExtension
    {
        /// <summary>
        /// Milliseconds as days, hours, minutes, seconds and milliseconds
        /// </summary>
        public static string GetReadableTimeFromMS(this double ms)
        {
            TimeSpan time = TimeSpan.FromMilliseconds(ms);
            // TotalDays is cast rather than using Days so the whole-day count is shown, and the
            // rest is the remainder within the day; e.g. 90061001 ms gives "1d 1h 1m 1s 1ms".
            return string.Format("{0}d {1}h {2}m {3}s {4}ms", (int)time.TotalDays, time.Hours, time.Minutes, time.Seconds, time.Milliseconds);
        }
    }
}
