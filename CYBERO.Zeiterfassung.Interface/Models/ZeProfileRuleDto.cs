namespace CYBERO.Zeiterfassung.Interface.Models
{
    /// <summary>Regeln für Ersatzzeiten</summary>
    public class ZeProfileRuleDto
    {
        // Eigenschaft: ID
        // Beschreibung: Primärschlüssel
        public int Id { get; set; }

        // Eigenschaft: ConfigProfileId
        // Beschreibung: Referenz auf Stammprofil
        public int ConfigProfileId { get; set; }

        // Eigenschaft: ParentId
        // Beschreibung: Refenrenz auf Parentregel
        public int ParentId { get; set; }

        // Eigenschaft: Idx
        // Beschreibung: Indexregel
        public int Idx { get; set; }

        // Eigenschaft: Bezeichnung
        // Beschreibung: Namensgebung einer Regel
        public string Bezeichnung { get; set; } = "";

        // Eigenschaft: ZeitgruppeSrcID
        // Beschreibung: Referenz auf Quellzeitruppe für Auswertung
        public int? ZeitgruppeSrcID { get; set; }

        // Eigenschaft: Tag
        // Beschreibung: Maske für Wochentage (0=So, 1=Mo, 2=Di, 4=Mi, 8=Do, 16=Fr, 32=Sa)
        public int? Tag { get; set; }

        // Eigenschaft: ZeitVon
        // Beschreibung: Regelzeitraum von (Minuten seit Tagesbeginn)
        public int? ZeitVon { get; set; }

        // Eigenschaft: ZeitBis
        // Beschreibung: Regelzeitraum bis (Minuten seit Tagesbeginn)
        public int? ZeitBis { get; set; }

        // Eigenschaft: FixTag
        // Beschreibung: Regel wird auf genanntem Tag angewendet (1-31)
        public int? FixTag { get; set; }

        // Eigenschaft: FixMonat
        // Beschreibung: Regel wird auf genanntem Monat angewendet (1-12, 13=Nein, 14=With)
        public int? FixMonat { get; set; }

        // Eigenschaft: ZeitgruppeDestId
        // Beschreibung: Zielzeitgruppe
        public int ZeitgruppeDestId { get; set; }

        // Eigenschaft: Regeln
        // Beschreibung: Unterregeln
        public ICollection<ZeProfileRuleDto> Regeln { get; set; } = new List<ZeProfileRuleDto>();
    }
}
