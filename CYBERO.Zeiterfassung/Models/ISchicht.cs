/*
 * Declares a shift with a start, an optional end and collections of times, Zeitgruppen,
 * allowances, countries and vehicles, plus methods that add or remove entries. SchichtExtensions
 * reads a null Bis as a shift still running.
 */
using System;
using System.Collections.Generic;
using CYBERO.Zeiterfassung.Common;

namespace CYBERO.Zeiterfassung.Models
{
    public interface ISchicht
    {
        DateTime Von { get; set; }
        DateTime? Bis { get; set; }
        int? Dauer { get; set; }
        string Orte { get; set; }
        string Notizen { get; set; }
        int Naechtigung { get; set; }
        int Source { get; set; }
        ICollection<ISchichtZeit> Zeiten { get; }
        ICollection<ISchichtZgrp> Zeitgruppen { get; }
        ICollection<ISchichtZulage> Zulagen { get; }
        ICollection<ISchichtLand> Laender { get; }
        ICollection<ISchichtFz> Fahrzeuge { get; }

        ISchichtZeit AddZeit(Zeittyp aTyp, DateTime aVon, DateTime? aBis);
        /// <summary>
        /// SchichtExtensions.GetZeitgruppe calls this when no group with the ID exists yet, and
        /// then sets the new group's Dauer to 0.
        /// </summary>
        ISchichtZgrp AddZeitgruppe(int aZgrpID);
        void DeleteZeitgruppe(int aZgrpID);
        ISchichtLand AddLand(string aIsoCode, DateTime aVon, DateTime aBis);
        ISchichtZulage SetZulage(ZulagenTyp aZulageId, decimal aBetrag);
        void DeleteZulage(ZulagenTyp aTyp);
    }
}
