using System;

namespace ElnoLix.Utilities.Helper
{
    public static class DateHelper
    {
        /// <summary>
        /// Keeps only year and month; the time becomes midnight and the Kind becomes Unspecified.
        /// </summary>
        public static DateTime FirstDayOfMonth(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, 1);
        }

        /// <summary>Converting the specified time zone based on source time zone</summary>
        /// <param name="UTCDateTime">UTC date time, converting the specified time zone based on the source time zone</param>
        /// <param name="targetTimeZone">target time zone</param>
        /// <returns>Converting the specified time zone based on source time zone.</returns>
        public static DateTime ConvertFromUTCToLocalTimeZone(this DateTime UTCDateTime, TimeZoneInfo targetTimeZone)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(UTCDateTime, targetTimeZone);
        }

        /// <summary>Converting the specified time zone based on source time zone</summary>
        /// <param name="localDateTime">The local date time, is the local time of the source time zone, converts the specified time zone according to the source time zone</param>
        /// <param name="sourceTimeZone">source time zone</param>
        /// <returns>The converted specified time zone is based on the source time zone and is UTC time.</returns>
        public static DateTime ConvertFromLocalTimeZoneToUTC(this DateTime localDateTime, TimeZoneInfo sourceTimeZone)
        {
            return TimeZoneInfo.ConvertTimeToUtc(localDateTime, sourceTimeZone);
        }

        /// <summary>Converting the specified time zone based on source time zone</summary>
        /// <param name="UTCTime">UTC time span, converting the specified time zone according to the source time zone</param>
        /// <param name="targetTimeZone">target time zone</param>
        /// <returns>Converting the specified time zone based on source time zone.</returns>
        public static TimeSpan ConvertFromUTCToLocalTimeZone(this TimeSpan UTCTime, TimeZoneInfo targetTimeZone)
        {
            // Anchors the time on today's UTC date, so the offset used is the one in effect today;
            // across a daylight saving change the result differs by an hour.
            var utcNowDate = DateTime.UtcNow.Date;
            var utcDateTime = utcNowDate.Add(UTCTime);
            var convertedTime = utcDateTime.ConvertFromUTCToLocalTimeZone(targetTimeZone);
            // Only the time of day is kept, so any day rollover is dropped: 23:00 UTC to UTC+2
            // gives 01:00.
            return convertedTime.TimeOfDay;
        }
        
        /// <summary>The converted specified time zone is based on the source time zone and is UTC time.</summary>
        /// <param name="localTime">The local time span, the local time span of the original time zone, converts the specified time zone according to the original time zone</param>
        /// <param name="sourceTimeZone">source time zone</param>
        /// <returns>The converted specified time zone is based on the source time zone and is UTC time.</returns>
        public static TimeSpan ConvertFromLocalTimeZoneToUTC(this TimeSpan localTime, TimeZoneInfo sourceTimeZone)
        {
            // Kind is Unspecified because ConvertTimeToUtc throws when a Utc-kind value is paired
            // with a zone other than UTC.
            var utcNowDate = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 0, 0, 0, DateTimeKind.Unspecified);
            var utcDateTime = utcNowDate.Add(localTime);
            var convertedTime = utcDateTime.ConvertFromLocalTimeZoneToUTC(sourceTimeZone);
            // A local time that falls in a daylight saving gap is invalid and makes
            // ConvertTimeToUtc throw.
            return convertedTime.TimeOfDay;
        }
    }
}
