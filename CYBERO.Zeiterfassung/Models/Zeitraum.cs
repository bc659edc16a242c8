/*
 * A plain start/end pair for shift spans, working times and rule windows.
 */
using System;

namespace CYBERO.Zeiterfassung.Models
{
    public class Zeitraum : IZeitraum
    {
        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }
    }
}
