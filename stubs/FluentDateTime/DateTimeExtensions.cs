// Stands in for the FluentDateTime library (NuGet FluentDateTime): the DateTime extension methods the code calls.
using System;

namespace FluentDateTime
{
    public static class DateTimeExtensions
    {
        public static DateTime NextDay(this DateTime date)
        {
            return date.AddDays(1);
        }

        public static DateTime NextMonth(this DateTime date)
        {
            return date.AddMonths(1);
        }

        public static DateTime PreviousMonth(this DateTime date)
        {
            return date.AddMonths(-1);
        }

        public static DateTime FirstDayOfMonth(this DateTime date)
        {
            return date.AddDays(1 - date.Day);
        }

        public static DateTime LastDayOfMonth(this DateTime date)
        {
            return date.AddDays(DateTime.DaysInMonth(date.Year, date.Month) - date.Day);
        }

        public static DateTime FirstDayOfYear(this DateTime date)
        {
            return date.AddDays(1 - date.DayOfYear);
        }

        public static DateTime LastDayOfYear(this DateTime date)
        {
            return date.FirstDayOfYear().AddYears(1).AddDays(-1);
        }

        public static DateTime SetTime(this DateTime date, int hour, int minute)
        {
            return date.SetTime(hour, minute, 0);
        }

        public static DateTime SetTime(this DateTime date, int hour, int minute, int second)
        {
            return new DateTime(date.Year, date.Month, date.Day, hour, minute, second, 0, date.Kind);
        }

        /// <summary>
        /// A second outside 0–59 rolls into the minute here, while FluentDateTime builds a new
        /// DateTime and throws.
        /// </summary>
        public static DateTime SetSecond(this DateTime date, int second)
        {
            return date.AddSeconds(second - date.Second);
        }

        public static DateTime SetMillisecond(this DateTime date, int millisecond)
        {
            return date.AddMilliseconds(millisecond - date.Millisecond);
        }
    }
}
