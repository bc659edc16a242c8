/*
 * Declares a vehicle use on a shift; Bis and KmEnde may stay null while it is open.
 */
using System;

namespace CYBERO.Zeiterfassung.Models
{
    public interface ISchichtFz
    {
        int? FahrzeugID { get; set; }
        string Kennzeichen { get; set; }
        DateTime Von { get; set; }
        DateTime? Bis { get; set; }
        double KmStart { get; set; }
        double? KmEnde { get; set; }
        string Notizen { get; set; }
    }
}
