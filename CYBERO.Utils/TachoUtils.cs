/*
 * Reads a timestamp from a data reader, assembling it from separate year, month, day and time
 * columns, or taking the ZEITPUNKT column when the year is 1985 or earlier.
 */
using System;
using System.Data;
namespace CYBERO.Utils
{
  public class TachoUtils
  {
    public static DateTime getTachoDateTime(IDataReader aReader)
    {
      DateTime ret;
      int year = Convert.ToInt32(aReader["TACHO_YEAR"]);
      if (year > 1985)
      {
        int month = Convert.ToInt32(aReader["TACHO_MONTH"]);
        double day_temp = Convert.ToDouble(aReader["TACHO_DAY"]);
        int day;
        // A fractional day is rounded up, so 31.5 becomes 32.
        if ((day_temp - Math.Truncate(day_temp)) == 0)
        {
          day = (int)Math.Truncate(Convert.ToDouble(aReader["TACHO_DAY"]));
        }
        else
        {
          day = ((int)Math.Truncate(Convert.ToDouble(aReader["TACHO_DAY"]))) + 1;
        }
        int hour = Convert.ToInt32(aReader["TACHO_HOURS"]);
        int minutes = Convert.ToInt32(aReader["TACHO_MINUTES"]);
        int seconds = Convert.ToInt32(aReader["TACHO_SECONDS"]);

        // Adding days to the first of the month lets an overflowing day roll over: month 1, day 32
        // gives 1 February.
        ret = new DateTime(year, month, 1, hour, minutes, seconds).AddDays(day - 1); // aufgerundeter Monatsletzter -> Erster des Folgemonats
      }
      else
      {
        ret = Convert.ToDateTime(aReader["ZEITPUNKT"]);
      }

      return ret;
    }
}
}
