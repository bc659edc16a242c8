/*
 * Request to attach a file. It carries the inherited Access block plus params holding the target
 * SchichtId, an optional ZulageId, the file name and the content as a string.
 */
using System.Text.Json.Serialization;
using CYBERO.ComCloud.Models;

namespace CYBERO.Zeiterfassung.Interface.Common
{
    /// <summary>Kommando zum Hinzufügen eines Attachments zu einer Schicht oder Ersatzzeit</summary>
    public class AddAttachmentRequest : BaseRequest
    {
        /// <summary>
        /// Serialized under the JSON key "params", not under the property name.
        /// </summary>
        [JsonPropertyName("params")]
        public AddAttachmentRequestParams Params { get; set; } = new AddAttachmentRequestParams();
    }

    public class AddAttachmentRequestParams
    {
        public int SchichtId { get; set; }
        public int? ZulageId { get; set; }
        public string FileName { get; set; } = "";
        public string Content { get; set; } = "";
     }
}
