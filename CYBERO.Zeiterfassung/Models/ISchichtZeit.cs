/*
 * Declares one typed entry in a shift's timeline; SchichtExtensions skips Ruhepause entries whose
 * Bis is null.
 */
using System;
using CYBERO.Zeiterfassung.Common;

namespace CYBERO.Zeiterfassung.Models
{
    public interface ISchichtZeit
    {
        Zeittyp Typ { get; set; }
        DateTime Von { get; set; }
        DateTime? Bis { get; set; }
        int? Dauer { get; set; }
    }
}
