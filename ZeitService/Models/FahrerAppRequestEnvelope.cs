using System.Text.Json.Serialization;

namespace VelvoDex.Models
{
    /// <summary>
    /// Umschlag für Aufrufe an die Fahrer-App (Aufbau wie die Requests der App: "params")
    /// </summary>
    public class FahrerAppRequestEnvelope<T>
    {
        /// <summary>
        /// The JSON key stays "params", as in the app's own requests, whatever the property name or
        /// naming policy.
        /// </summary>
        [JsonPropertyName("params")]
        public T Params { get; set; }

        /// <summary>
        /// The envelope is only as complete as aParams; nothing here checks it.
        /// </summary>
        public FahrerAppRequestEnvelope(T aParams)
        {
            Params = aParams;
        }
    }
}
