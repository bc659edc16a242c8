/*
 * Converts between Unix timestamps in seconds and DateTime values counted from 1970-01-01
 * 00:00:00. That epoch is built without a DateTimeKind, so no time zone shift is applied either
 * way.
 */
using System;

namespace CYBERO.Utils
{
    public class DateUtils
    {
        public static DateTime UnixToDateTime(UInt32 aTimestamp)
        {
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0);            
            d = d.AddSeconds(aTimestamp);
            return d;
        }
        public static DateTime UnixToDateTime(UInt64 aTimestamp)
        {
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0);
            d = d.AddSeconds(aTimestamp);
            return d;
        }
        public static DateTime UnixToDateTime(Int64 aTimestamp)
        {
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0);
            d = d.AddSeconds(aTimestamp);
            return d;
        }
        public static UInt32 DateTimeToUnix(DateTime aDate)
        {
            TimeSpan ts = aDate - new DateTime(1970, 1, 1, 0, 0, 0);
            return (UInt32)ts.TotalSeconds;
        }
        /// <summary>
        /// Parses the text as an unsigned 32-bit second count and formats it day first with a
        /// 24-hour clock; for example "86400" gives exactly one day after the epoch at 00:00:00.
        /// </summary>
        public static string UnixStrToDateTimeStr(string aInput)           
        {
            UInt32 tVal = Convert.ToUInt32(aInput);
            DateTime d = UnixToDateTime(tVal);
            
            return d.ToString("dd.MM.yyyy HH:mm:ss");
        }
    }
}
