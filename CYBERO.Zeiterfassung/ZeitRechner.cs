/*
 * Calculates one work shift against the profile given to the constructor. It fills in durations in
 * minutes, then, for ended shifts, derives the Zeitgruppen and after that the daily and night
 * allowances. The partial files all read the single _profile field. AutoCorrection, which fills
 * the countries the allowance lookup reads, is a separate public call and is not made here.
 */
using System;
using System.Runtime.CompilerServices;
using CYBERO.Zeiterfassung.Extensions;
using CYBERO.Zeiterfassung.Models;
using CYBERO.Zeiterfassung.Common;

namespace CYBERO.Zeiterfassung
{
    public partial class ZeitRechner
    {
        // ##########################################################################
        // Attributes
        // ##########################################################################

        private IConfigProfile _profile;

        // ##########################################################################
        // Construction
        // ##########################################################################

        public ZeitRechner(IConfigProfile profile)
        {
            // The profile is kept by reference without a null check, and every calculation reads
            // it.
            _profile = profile;
        }

        // ##########################################################################
        // Methods
        // ##########################################################################

        public void BerechneSchicht(ISchicht aSchicht)
        {
            // A null shift is ignored without error.
            if (aSchicht == null)
            {
                return;
            }

            if (aSchicht.Bis != null)
            {
                // The cast truncates, so 90 minutes 40 seconds counts as 90. An open shift keeps
                // whatever Dauer it already had, while open time entries below are reset to null.
                aSchicht.Dauer = (int)((DateTime)aSchicht.Bis - aSchicht.Von).TotalMinutes;
            }

            foreach (var schichtZeit in aSchicht.Zeiten)
            {
                if (schichtZeit.Bis != null)
                {
                    schichtZeit.Dauer = (int)((DateTime)schichtZeit.Bis - schichtZeit.Von).TotalMinutes;
                }
                else {
                    schichtZeit.Dauer = null;
                }
            }

            if (aSchicht.Bis != null)
            {
                UpdateZeitgruppen(aSchicht);
            }

            // Allowances come after Dauer is set, because the daily allowance thresholds compare
            // against it.
            if (aSchicht.Bis != null)
            {
                UpdateDiaeten(aSchicht);
            }
        }
    }
}
