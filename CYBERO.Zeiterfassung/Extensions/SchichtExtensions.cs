using System;
using System.Collections.Generic;
using System.Linq;
using CYBERO.Zeiterfassung.Common;
using CYBERO.Zeiterfassung.Models;

namespace CYBERO.Zeiterfassung.Extensions
{
    public static class SchichtExtensions
    {

        /// <summary>
        /// Berechnet die Netto Schichtdauer aus Verlauf, 
        /// Pausen werden abgezogen
        /// Lenkzeitunterbrechungen NICHT
        /// </summary>
        public static int? GetNettoDauer(this ISchicht schicht)
        {
            int? result = null;
            if (schicht.Bis != null)
            {
                // Gross minutes minus Ruhepause entries only. Example: 08:00–17:00 with a
                // 45-minute pause gives 540 − 45 = 495. A pause whose Dauer is still null turns
                // the whole sum null.
                result = (int)(schicht.Bis - schicht.Von).Value.TotalMinutes;
                foreach (var zeit in schicht.Zeiten)
                {
                    if (zeit.Typ == Zeittyp.Ruhepause)
                    {
                        result -= zeit.Dauer;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Ermittelt den Soll-Zeitpunkt von aDauer Minuten nach Schichtbeginn, 
        /// berücksichtigt Pausen im Verlauf aber nicht Stand
        /// </summary>
        public static DateTime? GetZeitpunkt(this ISchicht schicht, int aDauer)
        {
            //Wenn eine Schicht noch läuft geben wir NULL zurück...
            if (schicht.Bis == null)
                return null;

            DateTime result;
            int dauer = aDauer;
            result = schicht.Von;
            int elapsed = 0;
            foreach (var zeit in schicht.Zeiten)
            {
                // Zeiten are walked in stored order and the cursor only jumps past closed pauses,
                // so entries are expected in ascending Von order.
                TimeSpan vergangeneZeit = zeit.Von - result;
                elapsed = (int)vergangeneZeit.TotalMinutes;
                if (zeit.Typ == Zeittyp.Ruhepause)
                {
                    // Open pauses (no Bis) do not move the cursor and are treated as working time.
                    if (zeit.Bis != null)
                    {
                        if (elapsed < dauer)
                        {
                            dauer -= elapsed;
                        }
                        else
                        {
                            // Target reached before this pause. Example: start 08:00, aDauer 300,
                            // pause 12:00–12:30: 240 < 300, so 60 minutes remain, the cursor moves
                            // to 12:30 and the result is 13:30.
                            return result.AddMinutes(dauer);
                        }
                        result = zeit.Bis.Value;
                    }
                }
            }
            //letzter Rest
            var restdauer = schicht.Bis.Value - result;
            elapsed = (int)restdauer.TotalMinutes;
            // Strict comparison: a target landing exactly on Bis returns Bis rather than null.
            if (elapsed < dauer)
            {
                // Null when the target lies past the end of the shift.
                return null;
            } else
            {
                return result.AddMinutes(dauer);
            }
        }

        /// <summary>
        /// Gibt die Arbeitszeiten-Quadranten einer Schicht als Zeitgrenzen zurück
        /// Der letzte Zeitraum wird nur zurückgebenen wenn die Schicht beendet ist.
        /// Die Liste enthält immer nur vollständig abgeschlossene Zeiträume
        /// </summary>
        public static List<Zeitraum> GetArbeitszeiten(this ISchicht schicht)
        {
            var result = new List<Zeitraum> { };
            DateTime Von = schicht.Von;
            foreach (var zeit in schicht.Zeiten)
            {
                if (zeit.Typ == Zeittyp.Ruhepause)
                {
                    if (zeit.Bis != null)
                    {
                        // Each closed pause ends one work segment and starts the next. Open pauses
                        // are ignored, so a running pause leaves no gap.
                        result.Add(new() { Von = Von, Bis = zeit.Von });
                        Von = zeit.Bis.Value;
                    }
                }
            }
            // The trailing segment exists only for a finished shift, so a running shift yields
            // only segments closed by pauses.
            if (schicht.Bis != null)
            {
                result.Add(new() { Von = Von, Bis = schicht.Bis ?? schicht.Von });
            }

            return result;

        }

        /// <summary>
        /// Gibt die Zeitgruppe mit der übergebenen ID zurück
        /// Erzeugt die Zeitgruppe wenn diese noch nicht existiert
        /// </summary>
        public static ISchichtZgrp GetZeitgruppe(this ISchicht schicht, int aZgrpID, bool aAdd = true)
        {
            var result = schicht.Zeitgruppen.FirstOrDefault(e => e.ZgrpId == aZgrpID);
            // With aAdd false a missing group returns null and nothing is created.
            if (result == null && aAdd)
            {
                result = schicht.AddZeitgruppe(aZgrpID);
                // New groups start at 0 so AddActivityZeit can add to them.
                result.Dauer = 0;
            }
            return result;
        }

        /// <summary>
        /// Setzt die Zeitgruppe mit der übergebenen ID neu
        /// Erzeugt die Zeitgruppe wenn diese noch nicht existiert
        /// </summary>
        public static void SetZeitgruppe(this ISchicht schicht, int aZgrpID, DateTime? aVon, DateTime? aBis, int aDauer)
        {
            // Always creates the group if missing, since aAdd defaults to true.
            var result = schicht.GetZeitgruppe(aZgrpID);
            if (result != null)
                result.Von = aVon;
            if (result != null)
                result.Bis = aBis;
            if (result != null)
                result.Dauer = aDauer;
            return;
        }

        public static void AddActivityZeit(this ISchicht schicht, int aActivity, int aDauer)
        {
            // Only activity IDs 0 to 3 are accepted. They are used directly as Zeitgruppe IDs, and
            // other values are ignored without notice.
            if (aActivity > 3) return;
            if (aActivity < 0) return;
            var zgrp = schicht.GetZeitgruppe(aActivity);
            if (zgrp == null) return;
            zgrp.Dauer = zgrp.Dauer + aDauer;
            return;
        }

        /// <summary>
        /// Same ID range as AddActivityZeit, but overwrites instead of adding.
        /// </summary>
        public static void SetActivityZeit(this ISchicht schicht, int aActivity, int aDauer)
        {
            if (aActivity > 3) return;
            if (aActivity < 0) return;
            var zgrp = schicht.GetZeitgruppe(aActivity);
            if (zgrp == null) return;
            zgrp.Dauer = aDauer;
            return;
        }


        public static int GetZeitgruppenZeit(this ISchicht schicht, int aZgrpID)
        {
            int result;
            // A missing group reads as 0 and is not created.
            var zgrp = schicht.GetZeitgruppe(aZgrpID, false);
            result = zgrp?.Dauer ?? 0;
            return result;
        }

    }
}
