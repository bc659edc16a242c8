using System.Text.Json.Serialization;
using CYBERO.ComCloud.Models;
using CYBERO.Zeiterfassung.Interface.Models;

namespace CYBERO.Zeiterfassung.Interface.Common
{

    /// <summary>Kommando zum Abrufen von Schichten</summary>
    public class GetSchichtRequest : BaseRequest
    {
        [JsonPropertyName("params")]
        public GetSchichtRequestParams Params { get; set; } = new GetSchichtRequestParams();
    }

    /// <summary>
    /// Von and Bis are not nullable, so a missing value arrives as DateTime.MinValue rather than
    /// null. Only FahrerId is optional.
    /// </summary>
    public class GetSchichtRequestParams
    {
        /// <summary>Fahrer-ID des Fahrers, für den die Schicht gesucht wird</summary>
        public int? FahrerId { get; set; }

        /// <summary>Startdatum des Suchzeitraumes</summary>
        public DateTime Von { get; set; } 

        /// <summary>Enddatum des Suchzeitraumes</summary>
        public DateTime Bis { get; set; }
    }
}
