namespace CYBERO.Zeiterfassung.Interface.Common
{
    /// <summary>Event beim Hinzufügen eines Attachments zu einer Schicht</summary>
    public class NotifySchichtAttachmentAddedRequest
    {
        // Eigenschaft: SchichtId
        // Beschreibung: Referenz auf Schicht
        public int SchichtId { get; set; }

        // Eigenschaft: ZulageId
        // Beschreibung: Referenz auf Zulage
        public int ZulageId { get; set; }

        // Eigenschaft: Filename
        // Beschreibung: Dateiname des Attachments
        public string Filename { get; set; } = "";

        // Eigenschaft: Content
        // Beschreibung: Inhalt des Attachments base64
        public string Content { get; set; } = "";
    }
}
