using CYBERO.ComCloud.Models;
using CYBERO.Zeiterfassung.Interface.Models;

namespace CYBERO.Zeiterfassung.Interface.Common
{

    /// <summary>Antwort eines Kommandos zum Abrufen von Schichten</summary>
    public class GetSchichtResponse
    {
        /// <summary>Gefundene Schichten</summary>
        public List<ZeSchichtDto> Data { get; set; } = new List<ZeSchichtDto>();
    }
}
