using System.Text.Json;
using CYBERO.Zeiterfassung.Interface.Common;
using CYBERO.Zeiterfassung.Interface.Models;


namespace CYBERO.Zeiterfassung.Interface
{
    /// <summary>
    /// Values are plain strings matched by name, so any code that sends or compares them must
    /// change along with them. Constant names and values do not always agree:
    /// CmdAddSchichtAttachment holds "Zeiterfassung_AddAttachment". CmdGetReports belongs to
    /// GetSchichtReportsRequest. NotifySchichtAttachmentAddedRequest goes with
    /// NotifySchichtAttachmentAdded.
    /// </summary>
    public class ZeiterfassungFunctions
    {
        // Eigenschaft: Name
        // Beschreibung: Name des Kommandos zum Abrufen von Stammdaten
        public const string CmdGetProfile = "Zeiterfassung_GetProfile";

        // Eigenschaft: Name
        // Beschreibung: Kommando zum Abrufen von Schicht
        public const string CmdGetSchicht = "Zeiterfassung_GetSchicht";

        // Eigenschaft: Name
        // Beschreibung: Kommando zum Abrufen zum übertragen oder aktualisieren einer Schicht
        public const string CmdSetSchicht = "Zeiterfassung_SetSchicht";

        // Eigenschaft: Name
        // Beschreibung: Kommando zum Abrufen von Schicht-Reports
        public const string CmdGetReports = "Zeiterfassung_GetReports";

        // Eigenschaft: Name
        // Beschreibung: Kommando zum Hinzufügen eines Attachments zu einer Schicht oder Ersatzzeit
        public const string CmdAddSchichtAttachment = "Zeiterfassung_AddAttachment";

        // Eigenschaft: Name
        // Beschreibung: Kommando zum Abrufen eines Attachments einer Schicht oder Ersatzzeit
        public const string CmdGetSchichtAttachment = "Zeiterfassung_GetAttachment";

        // Eigenschaft: Event
        // Beschreibung: Event beim Ändern einer Schicht
        public const string NotifySchichtChanged = "Zeiterfassung_NotifySchichtChanged";

        // Eigenschaft: Event
        // Beschreibung: Event beim ändern eines Reports
        public const string NotifySchichtReportChanged = "Zeiterfassung_NotifySchichtReportChanged";

        // Eigenschaft: Event
        // Beschreibung: Event beim Hinzufügen eines Schicht Attachments
        public const string NotifySchichtAttachmentAdded = "Zeiterfassung_NotifySchichtAttachmentAdded";
    }
}
