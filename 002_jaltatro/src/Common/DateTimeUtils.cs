/*
 * Extension methods for comparing dates and turning a DateTime into milliseconds since the Unix
 * epoch (UTC). The two timestamp methods differ only in rounding.
 */
using System;

namespace jaltatro.Common
{
    public static class DateTimeUtils
    {
        /// <summary>
        /// This is the Unix epoch in UTC. Calling ToUniversalTime on a UTC value leaves it
        /// unchanged.
        /// </summary>
        public static readonly DateTime ORIGIN_TIME = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToUniversalTime();

        /// <summary>
        /// The calendar fields are compared as they are stored, with no conversion between local
        /// time and UTC.
        /// </summary>
        public static bool IsSameDay(this DateTime time, DateTime other)
        {
            return time.Year == other.Year && time.Month == other.Month && time.Day == other.Day;
        }

        /// <summary>
        /// Both values are cut back to midnight first. For example, March 5 23:59 against March 4
        /// 00:01 gives 1. The result is negative when time is earlier than other.
        /// </summary>
        public static double DiffDays(this DateTime time, DateTime other)
        {
            DateTime start = new DateTime(time.Year, time.Month, time.Day);
            DateTime end = new DateTime(other.Year, other.Month, other.Day);

            return (start - end).TotalDays;
        }

        public static string GetHourMinuteText(this DateTime time)
        {
            return time.ToString("HH:mm");
        }

        public static long GetTotalMilliseconds(this DateTime dt)
        {
            double milliseconds = dt.ToUniversalTime().Subtract(ORIGIN_TIME).TotalMilliseconds;
            // Math.Round rounds to the nearest whole number, with halves going to the even
            // neighbour. For example, 1.6 ms becomes 2, while GetTimestamp would give 1.
            long timestamp = long.Parse(Convert.ToString(Math.Round(milliseconds)));

            return timestamp;
        }

        /// <summary>
        /// 时间转换为毫秒时间戳
        /// </summary>
        public static long GetTimestamp(this DateTime time)
        {
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The cast truncates toward zero, so it drops the fractional milliseconds.
            long timestamp = (long)(time.ToUniversalTime() - startTime).TotalMilliseconds;

            return timestamp;
        }
    }
}
