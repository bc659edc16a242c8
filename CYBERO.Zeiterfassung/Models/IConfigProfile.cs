/*
 * Declares a configuration profile: an ISO code, a label, integer settings, per-weekday Naz
 * values, the TgZeitMode and TgCalcMode modes, and child collections of IProfileRule and
 * IProfileDiaeten entries.
 */
using System.Collections.Generic;

namespace CYBERO.Zeiterfassung.Models
{
    public interface IConfigProfile
    {
        string IsoCode { get; set; } 
        string Bezeichnung { get; set; }
        int SchichtTrennZeit { get; set; } 
        int MinPause { get; set; }
        int NazWoche { get; set; } 
        int NazMo { get; set; } 
        int NazDi { get; set; } 
        int NazMi { get; set; } 
        int NazDo { get; set; } 
        int NazFr { get; set; } 
        int NazSa { get; set; } 
        int NazSo { get; set; }
        TgZeitMode TgZeitMode { get; set; }
        TgCalcMode TgCalcMode { get; set; }
        int TgSchwelle1 { get; set; }
        /// <summary>
        /// Unlike TgSchwelle1, this and TgSchwelleA may be null, so readers must handle an unset
        /// threshold.
        /// </summary>
        int? TgSchwelle2 { get; set; } 
        int? TgSchwelleA { get; set; }
        ICollection<IProfileRule> Regeln { get; }
        ICollection<IProfileDiaeten> Diaeten { get; }
    }
}
