/*
 * Declares a per-shift Zeitgruppe keyed by ZgrpId; GetZeitgruppenZeit reads a missing group or
 * null Dauer as 0.
 */
using System;

namespace CYBERO.Zeiterfassung.Models
{
    public interface ISchichtZgrp
    {
        int ZgrpId { get; set; }
        DateTime? Von { get; set; }
        DateTime? Bis { get; set; }
        int? Dauer { get; set; }
        string Notizen { get; set; }
    }
}
