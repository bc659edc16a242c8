/*
 * Converts between Unix seconds and DateTime values counted from the 1970 epoch, with no time-zone
 * conversion: results have DateTimeKind.Unspecified and inputs are not adjusted.
 */
using System;

namespace CYBERO.Utils
{
    public class DateUtils
    {
        public static DateTime UnixToDateTime(uint aTimestamp)
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            // Example: 86400 gives the epoch plus exactly one day.
            dtDateTime = dtDateTime.AddSeconds(aTimestamp);
            return dtDateTime;
        }

        public static DateTime UnixToDateTime(ulong aTimestamp)
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            dtDateTime = dtDateTime.AddSeconds(aTimestamp);
            return dtDateTime;
        }

        public static DateTime UnixToDateTime(long aTimestamp)
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            dtDateTime = dtDateTime.AddSeconds(aTimestamp);
            return dtDateTime;
        }

        public static uint DateTimeToUnix(DateTime aDate)
        {
            // Fractional seconds are cut off, so 90.7 seconds after the epoch gives 90.
            return (uint)(aDate - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
        }

        public static string UnixStrToDateTimeStr(string aInput)
        {
            // Non-numeric or negative text makes Convert throw; null converts to 0 and gives the
            // epoch itself, formatted.
            uint ldateTime = Convert.ToUInt32(aInput);
            DateTime ldt = UnixToDateTime(ldateTime);
            return ldt.ToString("dd.MM.yyyy HH:mm:ss");
        }
    }
}
