/*
 * Declares a span with both ends required, as ZeitraumExtensions.Overlaps compares.
 */
using System;

namespace CYBERO.Zeiterfassung.Models
{
    public interface IZeitraum
    {
        DateTime Von { get; set; }
        DateTime Bis { get; set; }
    }
}
