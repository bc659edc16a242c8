/*
 * Request to fetch an attachment: the inherited Access plus params naming the SchichtId and an
 * optional ZulageId.
 */
using System.Text.Json.Serialization;
using CYBERO.ComCloud.Models;

namespace CYBERO.Zeiterfassung.Interface.Common
{
   /// <summary>Kommando zum Abrufen eines Attachments einer Schicht oder Ersatzzeit</summary>
    public class GetAttachmentRequest : BaseRequest
    {
        /// <summary>
        /// Serialized under the JSON key "params", like the other requests.
        /// </summary>
        [JsonPropertyName("params")]
        public GetAttachmentRequestParams Params { get; set; } = new GetAttachmentRequestParams();
    }

    public class GetAttachmentRequestParams
    {
        public int SchichtId { get; set; }
        public int? ZulageId { get; set; }
    }
    
}
