using CYBERO.Zeiterfassung.Common;

namespace CYBERO.Zeiterfassung.Interface.Models
{
    /// <summary>Fahrerschicht im Zeiterfassungssystem</summary>
    public class ZeSchichtDto
    {
        // Eigenschaft: Id
        // Beschreibung: Primärschlüssel
        public int Id { get; set; }

        // Eigenschaft: FahrerId
        // Beschreibung: ID des Fahrers
        public int FahrerId { get; set; }

        // Eigenschaft: ErsatzzeitId
        // Beschreibung: ID der Ersatzzeit (falls zutreffend)
        public int? ErsatzzeitId { get; set; }

        // Eigenschaft: Created
        // Beschreibung: Datum/Uhrzeit der Erstellung der Schicht
        public DateTime Created { get; set; } = DateTime.Now;

        // Eigenschaft: Von
        // Beschreibung: Beginn der Schicht
        public DateTime Von { get; set; }

        // Eigenschaft: Bis
        // Beschreibung: Ende der Schicht
        public DateTime? Bis { get; set; }

        // Eigenschaft: Dauer
        // Beschreibung: Dauer der Schicht in Minuten
        public int? Dauer { get; set; }

        // Eigenschaft: Orte
        // Beschreibung: durch Kommata getrennte Reihenfolge der Orte
        public string? Orte { get; set; }

        // Eigenschaft: Notizen(string)
        // Beschreibung: Text- Notizen eines Eintrages
        public string? Notizen { get; set; }

        // Eigenschaft: Source (int)
        // Beschreibung: Quellort des Eintrages (0=Rpd, 1=App)
        public int Source { get; set; }

        // Eigenschaft: Unterschrift
        // Beschreibung: Unterschrift des Fahrers als Text
        public string? Unterschrift { get; set; }

        // Eigenschaft: FlFixiert (int)
        // Beschreibung: Flag, ob Zeiten aus GPS-Daten ermittelt wurden (Vorsicht gegen Überschreibung)
        public int FlFixiert { get; set; }

        // Eigenschaft: Naechtigung (int)
        // Beschreibung: Anzahl von Nächtigungen
        public int Naechtigung { get; set; }

        // Eigenschaft: Updated
        // Beschreibung: Datum/Uhrzeit des letzten Updates
        public DateTime? Updated { get; set; }

        // Eigenschaft: Deleted
        // Beschreibung: Datum/Uhrzeit der Löschung
        public DateTime? Deleted { get; set; }

        // Eigenschaft: EditUserId
        // Beschreibung: Primärschlüssel des users, welcher zuletzt editierte
        public int? EditUserId { get; set; }

        // Eigenschaft: EditFahrerId
        // Beschreibung: FahrerId des Users, welcher zuletzt editierte
        public int? EditFahrerId { get; set; }

        /// <summary>Zeiten der Schicht</summary>
        public ICollection<ZeSchichtZeitDto> Zeiten { get; set; } = new List<ZeSchichtZeitDto>();

        /// <summary>Zeit-Groupierung der Schicht</summary>
        public ICollection<ZeSchichtZgrpDto> Zeitgruppen { get; set; } = new List<ZeSchichtZgrpDto>();
        
        /// <summary>Zulagekosten pro Schicht</summary>
        public ICollection<ZeSchichtZulageDto> Zulagen { get; set; } = new List<ZeSchichtZulageDto>();

        /// <summary>Länder der Schicht (Diäten)</summary>
        public ICollection<ZeSchichtLandDto> Laender { get; set; } = new List<ZeSchichtLandDto>();

        /// <summary>Fahrzeuge der Schicht</summary>
        public ICollection<ZeSchichtFzDto> Fahrzeuge { get; set; } = new List<ZeSchichtFzDto>();
    }

    /// <summary>Fahrzeugeinträge einer Schicht</summary>
    public class ZeSchichtFzDto
    {
        // Eigenschaft: Id
        // Beschreibung: Primärschlüssel
        public int Id { get; set; }

        // Eigenschaft: SchichtId
        // Beschreibung: Referenz auf Schicht
        public int SchichtId { get; set; }

        // Eigenschaft: Created
        // Beschreibung: Zeitpunkt Erstellung
        public DateTime Created { get; set; } = DateTime.Now;

        // Eigenschaft: FahrzeugID
        // Beschreibung: Schlüssel auf Stammblatt eines Fahrzeuges
        public int? FahrzeugID { get; set; }

        // Eigenschaft: Von
        // Beschreibung: Beginn der Fahrzeugnutzung
        public DateTime Von { get; set; }

        // Eigenschaft: Bis
        // Beschreibung: Ende der Fahrzeugnutzung
        public DateTime? Bis { get; set; }

        // Eigenschaft: KmStart
        // Beschreibung: Km-Stand bei Aufnahme des Fahrzeuges
        public double KmStart { get; set; }

        // Eigenschaft: KmEnde
        // Beschreibung: Km-Stand bei Ende der Fahrzeugnutzung
        public double? KmEnde { get; set; }

        // Eigenschaft: Kennzeichen
        // Beschreibung: Kennzeichen des Fahrzeuges, welches hier hinterlegt wird
        public string Kennzeichen { get; set; } = "";

        // Eigenschaft: Notizen(string)
        // Beschreibung: Text- Notizen eines Eintrages
        public string Notizen { get; set; } = "";

        // Eigenschaft: Updated
        // Beschreibung: Datum/Uhrzeit des letzten Updates
        public DateTime? Updated { get; set; }

        // Eigenschaft: Deleted
        // Beschreibung: Datum/Uhrzeit der Löschung
        public DateTime? Deleted { get; set; }

        // Eigenschaft: EditUserId
        // Beschreibung: Primärschlüssel des users, welcher zuletzt editierte
        public int? EditUserId { get; set; }

        // Eigenschaft: EditFahrerId
        // Beschreibung: FahrerId des Users, welcher zuletzt editierte
        public int? EditFahrerId { get; set; }
    }

    /// <summary>Landeseinträge einer Schicht</summary>
    public class ZeSchichtLandDto
    {
        // Eigenschaft: Id
        // Beschreibung: Primärschlüssel
        public int Id { get; set; }

        // Eigenschaft: SchichtId
        // Beschreibung: Referenz auf Schicht
        public int SchichtId { get; set; }

        // Eigenschaft: Created
        // Beschreibung: Zeitpunkt Erstellung
        public DateTime Created { get; set; } = DateTime.Now;

        // Eigenschaft: Von
        // Beschreibung: Beginn des Zeitfensters im Land
        public DateTime Von { get; set; }

        // Eigenschaft: Bis
        // Beschreibung: Ende des Zeitfensters im Land
        public DateTime Bis { get; set; }

        // Eigenschaft: Dauer
        // Beschreibung: Gesamtanzahl Minuten im Land
        public int Dauer { get; set; }

        // Eigenschaft: IsoCode
        // Beschreibung: ISO3-Code des Landes
        public string IsoCode { get; set; } = "";

        // Eigenschaft: BetragTag
        // Beschreibung: Tagesgeldbetrag in Euro
        public double BetragTag { get; set; }

        // Eigenschaft: BetragNacht
        // Beschreibung: Nachtgeldbetrag in Euro
        public double BetragNacht { get; set; }

        // Eigenschaft: FlLeistung
        // Beschreibung: Flag, ob Land auf eine Leistung bezahlt wird (1=ja)
        public int FlLeistung { get; set; }

        // Eigenschaft: Notizen(string)
        // Beschreibung: Text- Notizen eines Eintrages
        public string Notizen { get; set; } = "";

        // Eigenschaft: Updated
        // Beschreibung: Datum/Uhrzeit des letzten Updates
        public DateTime? Updated { get; set; }

        // Eigenschaft: Deleted
        // Beschreibung: Datum/Uhrzeit der Löschung
        public DateTime? Deleted { get; set; }

        // Eigenschaft: EditUserId
        // Beschreibung: Primärschlüssel des users, welcher zuletzt editierte
        public int? EditUserId { get; set; }

        // Eigenschaft: EditFahrerId
        // Beschreibung: FahrerId des Users, welcher zuletzt editierte
        public int? EditFahrerId { get; set; }
    }

    /// <summary>Zeitenteinträge (Fahrt, Lenk, Ruf, etc)</summary>
    public class ZeSchichtZeitDto
    {
        // Eigenschaft: Id
        // Beschreibung: Primärschlüssel
        public int Id { get; set; }

        // Eigenschaft: SchichtId
        // Beschreibung: Referenz auf Schicht
        public int SchichtId { get; set; }

        // Eigenschaft: Created
        // Beschreibung: Zeitpunkt Erstellung
        public DateTime Created { get; set; } = DateTime.Now;

        // Eigenschaft: Typ
        // Beschreibung: Typ der Zeit
        public Zeittyp Typ { get; set; }

        // Eigenschaft: Von
        // Beschreibung: Beginn des Zeitfensters des Typs
        public DateTime Von { get; set; }

        // Eigenschaft: Bis
        // Beschreibung: Ende des Zeitfensters des Typs
        public DateTime? Bis { get; set; }

        // Eigenschaft: Dauer
        // Beschreibung: Gesamtanzahl Minuten des Typs
        public int? Dauer { get; set; }

        // Eigenschaft: Updated
        // Beschreibung: Datum/Uhrzeit des letzten Updates
        public DateTime? Updated { get; set; }

        // Eigenschaft: Deleted
        // Beschreibung: Datum/Uhrzeit der Löschung
        public DateTime? Deleted { get; set; }

        // Eigenschaft: EditUserId
        // Beschreibung: Primärschlüssel des users, welcher zuletzt editierte
        public int? EditUserId { get; set; }

        // Eigenschaft: EditFahrerId
        // Beschreibung: FahrerId des Users, welcher zuletzt editierte
        public int? EditFahrerId { get; set; }
    }

    /// <summary>Zeiten-Gruppierungseinträge</summary>
    public class ZeSchichtZgrpDto
    {
        // Eigenschaft: Id
        // Beschreibung: Primärschlüssel
        public int Id { get; set; }

        // Eigenschaft: SchichtId
        // Beschreibung: Referenz auf Schicht
        public int SchichtId { get; set; }

        // Eigenschaft: Created
        // Beschreibung: Zeitpunkt Erstellung
        public DateTime? Created { get; set; } = DateTime.Now;

        // Eigenschaft: ZgrpId
        // Beschreibung: Referenz auf Zeitgruppe
        public int ZgrpId { get; set; }

        // Eigenschaft: Von
        // Beschreibung: Beginn des Zeitfensters des Typs
        public DateTime? Von { get; set; }

        // Eigenschaft: Bis
        // Beschreibung: Ende des Zeitfensters des Typs
        public DateTime? Bis { get; set; }

        // Eigenschaft: Dauer
        // Beschreibung: Gesamtanzahl aggregierte Minuten des Typs
        public int? Dauer { get; set; }

        // Eigenschaft: Notizen(string)
        // Beschreibung: Text- Notizen eines Eintrages
        public string? Notizen { get; set; }

        // Eigenschaft: Updated
        // Beschreibung: Datum/Uhrzeit des letzten Updates
        public DateTime? Updated { get; set; }

        // Eigenschaft: Deleted
        // Beschreibung: Datum/Uhrzeit der Löschung
        public DateTime? Deleted { get; set; }

        // Eigenschaft: EditUserId
        // Beschreibung: Primärschlüssel des users, welcher zuletzt editierte
        public int? EditUserId { get; set; }

        // Eigenschaft: EditFahrerId
        // Beschreibung: FahrerId des Users, welcher zuletzt editierte
        public int? EditFahrerId { get; set; }
    }

    /// <summary>Zulageeinträge/Belege in einer Schicht</summary>
    public class ZeSchichtZulageDto
    {

        // Eigenschaft: Id
        // Beschreibung: Primärschlüssel
        public int Id { get; set; }

        // Eigenschaft: SchichtId
        // Beschreibung: Referenz auf Schicht
        public int SchichtId { get; set; }

        // Eigenschaft: Created
        // Beschreibung: Zeitpunkt Erstellung
        public DateTime Created { get; set; } = DateTime.Now;

        // Eigenschaft: ZulageId
        // Beschreibung: Referenz auf Typ einer Zulage
        public int ZulageId { get; set; }

        // Eigenschaft: Betrag
        // Beschreibung: Betrag in Euro
        public decimal Betrag { get; set; }

        // Eigenschaft: Notizen
        // Beschreibung: Text- Notizen eines Eintrages
        public string? Notizen { get; set; }

        // Eigenschaft: Beleg
        // Beschreibung: Beleg als base64 content und im Format <FILENAME>$<BASE64 CONTENT>
        public string? Beleg { get; set; }

        // Eigenschaft: Updated
        // Beschreibung: Datum/Uhrzeit des letzten Updates
        public DateTime? Updated { get; set; }

        // Eigenschaft: Deleted
        // Beschreibung: Datum/Uhrzeit der Löschung
        public DateTime? Deleted { get; set; }

        // Eigenschaft: EditUserId
        // Beschreibung: Primärschlüssel des users, welcher zuletzt editierte
        public int? EditUserId { get; set; }

        // Eigenschaft: EditFahrerId
        // Beschreibung: FahrerId des Users, welcher zuletzt editierte
        public int? EditFahrerId { get; set; }
    }
}
