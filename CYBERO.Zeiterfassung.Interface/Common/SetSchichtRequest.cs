using System.Text.Json.Serialization;
using CYBERO.ComCloud.Models;
using CYBERO.Zeiterfassung.Interface.Models;

namespace CYBERO.Zeiterfassung.Interface.Common
{
    /// <summary>Kommando zum Abrufen und setzen von Schichtdaten</summary>
    public class SetSchichtRequest : BaseRequest
    {
        [JsonPropertyName("params")]
        public SetSchichtRequestParams Params { get; set; } = new SetSchichtRequestParams();
    }

    public class SetSchichtRequestParams
    {
        /// <summary>Fahrer-ID des Fahrers, für den die Schicht gesetzt wird</summary>
        public int? FahrerId { get; set; }

        /// <summary>
        /// Defaults to a new ZeSchichtDto whose Created is DateTime.Now, so an omitted Schicht
        /// still carries a creation time.
        /// </summary>
        public ZeSchichtDto Schicht { get; set; } = new ZeSchichtDto();
    }
}
