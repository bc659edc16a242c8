using CYBERO.Zeiterfassung.Interface.Models;

namespace CYBERO.Zeiterfassung.Interface.Common
{
    /// <summary>Antwort des Kommandos zum Abrufen des Profils</summary>
    public class GetProfileResponse
    {
        /// <summary>
        /// Starts empty, so Regeln and Diaeten default to empty lists.
        /// </summary>
        public ZeProfileDto Profile { get; set; } = new ZeProfileDto();
    }
}
