/*
 * Declares a country stay in a shift, with ISO code, a required Von-Bis span, a duration and day
 * and night amounts.
 */
using System;

namespace CYBERO.Zeiterfassung.Models
{
    public interface ISchichtLand
    {
        string IsoCode { get; set; }
        DateTime Von { get; set; }
        DateTime Bis { get; set; }
        int Dauer { get; set; }
        double BetragTag { get; set; }
        double BetragNacht { get; set; }
        string Notizen { get; set; }
        int FlLeistung { get; set; }
    }
}
