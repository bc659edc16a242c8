/*
 * Declares a profile rule with a required ZeitgruppeDestId and optional ZeitgruppeSrcID, day, time
 * and fixed-date fields; rules nest through ParentId and Regeln.
 */
using System.Collections.Generic;

namespace CYBERO.Zeiterfassung.Models
{
    public interface IProfileRule
    {
        int Id { get; set; } 
        int? ConfigProfileId { get; set; }
        int? ParentId { get; set; } 
        string Bezeichnung { get; set; } 
        int Idx { get; set; } 
        int? ZeitgruppeSrcID { get; set; } 
        int? Tag { get; set; } 
        int? ZeitVon { get; set; } 
        int? ZeitBis { get; set; }
        int? FixTag { get; set; } 
        int? FixMonat { get; set; } 
        int ZeitgruppeDestId { get; set; }
        ICollection<IProfileRule> Regeln { get; }
    }
}
