using CYBERO.ComCloud.Models;
using CYBERO.Zeiterfassung.Interface.Models;

namespace CYBERO.Zeiterfassung.Interface.Common
{
    /// <summary>Antwort des SetSchicht-Kommandos</summary>
    public class SetSchichtResponse
    {
        /// <summary>Schicht-ID im RPD des Fahrers</summary>
        public int SourceSchichtId { get; set; }

        /// <summary>Übertragene bzw. aktualisierte Schicht</summary>
        public ZeSchichtDto Schicht { get; set; } = new ZeSchichtDto();
    }
}
