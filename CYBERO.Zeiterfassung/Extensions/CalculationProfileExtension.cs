/*
 * Looks up a profile's normal working time in minutes for the weekday of a given instant, picking
 * one of seven per-day fields. UpdateZeitgruppen passes the shift start, so a shift crossing
 * midnight counts against the day it began.
 */
using System;
using CYBERO.Zeiterfassung.Models;

namespace CYBERO.Zeiterfassung.Extensions
{
    public static class CalculationProfileExtension
    {
        /// <summary>
        /// Determines the normal working time in minutes for the weekday of aStart.
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="aStart"></param>
        /// <returns></returns>
        public static int GetNormalarbeitszeit(this IConfigProfile profile, DateTime aStart)
        {
            // The weekday is taken from aStart as passed, with no time-zone conversion. The final
            // return of 0 is reached only for a DayOfWeek value outside the seven named days.
            switch (aStart.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return profile.NazMo;
                case DayOfWeek.Tuesday:
                    return profile.NazDi;
                case DayOfWeek.Wednesday:
                    return profile.NazMi;
                case DayOfWeek.Thursday:
                    return profile.NazDo;
                case DayOfWeek.Friday:
                    return profile.NazFr;
                case DayOfWeek.Saturday:
                    return profile.NazSa;
                case DayOfWeek.Sunday:
                    return profile.NazSo;
                default:
                    break;
            }

            return 0;
        }
    }
}
