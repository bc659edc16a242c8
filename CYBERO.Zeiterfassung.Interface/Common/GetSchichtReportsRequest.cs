using System.Text.Json.Serialization;
using CYBERO.ComCloud.Models;

namespace CYBERO.Zeiterfassung.Interface.Common
{
    /// <summary>Kommando zum Abrufen der Reports</summary>
    public class GetSchichtReportsRequest : BaseRequest
    {
        [JsonPropertyName("params")]
        public GetSchichtReportsRequestParams Params { get; set; } = new GetSchichtReportsRequestParams();
    }

    /// <summary>
    /// When the JSON omits SchichtIds, the list stays empty rather than becoming null.
    /// </summary>
    public class GetSchichtReportsRequestParams
    {
        // Eigenschaft: SchichtIds
        // Beschreibung: Liste von SchichtIds, für die die Reports geholt werden sollen
        public List<int> SchichtIds { get; set; } = new List<int>();
    }
}
