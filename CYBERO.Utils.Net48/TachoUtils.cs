using System;
using System.Data;

namespace CYBERO.Utils
{
    public class TachoUtils
    {
        /// <summary>
        /// Gibt ein DateTime zurück das aus den Tacho-Time-Infos rekonstruiert wurde.
        /// Wir müssen nach refnum 1985 prüfen. Bis dahin wurden die Datensätze aus IDNRs
        /// errechnet. Eine weitere Fehlerquelle ist der DAY wert. 1 Minute nach Mitternacht kann der Tacho den Tag um eins erhöhen. Ab 1986 wird der date/time precise gespeichert.
        /// </summary>
        /// <param name="aReader">IDataReader (SqlDataReader or ODBCDataReader)</param>
        public static DateTime getTachoDateTime(IDataReader aReader)
        {
            DateTime retDateTime;
            int year = Convert.ToInt32(aReader["TACHO_YEAR"]);
            
            // Years up to 1985 take the stored ZEITPUNKT value; only later years are rebuilt from
            // the separate fields.
            if (year > 1985)
            {
                int month = Convert.ToInt32(aReader["TACHO_MONTH"]);
                int day;
                
                double dblDay = Convert.ToDouble(aReader["TACHO_DAY"]);
                // A day with a fractional part is rounded up, e.g. 14.3 becomes 15; whole days
                // stay as they are.
                if (dblDay - Math.Truncate(dblDay) == 0.0) // dblDay hat keine Nachkommastellen.
                    day = (int)Math.Truncate(Convert.ToDouble(aReader["TACHO_DAY"]));
                else
                    day = (int)Math.Truncate(Convert.ToDouble(aReader["TACHO_DAY"])) + 1; // dblDay hat Nachkommastellen, dann wird aufgerundet.

                int hours = Convert.ToInt32(aReader["TACHO_HOURS"]);
                int minutes = Convert.ToInt32(aReader["TACHO_MINUTES"]);
                int seconds = Convert.ToInt32(aReader["TACHO_SECONDS"]);
                // Starting from the 1st and adding day - 1 lets a rounded-up day run past the
                // month end. For example, day 31 in April gives 1 May, where new DateTime(year, 4,
                // 31) would throw.
                retDateTime = new DateTime(year, month, 1, hours, minutes, seconds).AddDays(day - 1); // aufgerundeter Monatsletzter -> Erster des Folgemonats
            }
            else
            {
                retDateTime = Convert.ToDateTime(aReader["ZEITPUNKT"]);
            }
            return retDateTime;
        }

    }
}
