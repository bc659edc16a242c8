using CYBERO.ComCloud.Models;

namespace CYBERO.Zeiterfassung.Interface.Common
{
    /// <summary>Antwort des Kommandos zum Hinzufügen eines Attachments zu einer Schicht oder Ersatzzeit</summary>
    public class AddAttachmentResponse
    {
        /// <summary>
        /// Carries the same identifiers as AddAttachmentRequestParams, with ZulageId nullable.
        /// </summary>
        public int SchichtId { get; set; }
        public int? ZulageId { get; set; }
     }
}
