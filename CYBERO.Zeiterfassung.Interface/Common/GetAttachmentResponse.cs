namespace CYBERO.Zeiterfassung.Interface.Common
{
    /// <summary>Antwort des Kommandos zum Abrufen eines Attachments einer Schicht oder Ersatzzeit</summary>
    public class GetAttachmentResponse
    {
        public int Status { get; set; }
        public int SchichtId { get; set; }
        /// <summary>
        /// Defaults to 0, not null, unlike the ZulageId in the request types.
        /// </summary>
        public int? ZulageId { get; set; } = 0;
        public string Filename { get; set; } = "";
        public string Content { get; set; } = "";
    }
}
