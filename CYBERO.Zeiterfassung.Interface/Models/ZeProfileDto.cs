namespace CYBERO.Zeiterfassung.Interface.Models
{
    /// <summary>Profileinstellungen für die Fahrerzeiterfassung</summary>
    public class ZeProfileDto
    {
        // Eigenschaft: ID
        // Beschreibung: Primärschlüssel
        public int Id { get; set; }

        // Eigenschaft: Bezeichnung
        // Beschreibung: Bezeichnung des Konfigprofils
        public string Bezeichnung { get; set; } = "";

        // Eigenschaft: Regeln
        // Beschreibung: Regelblock des Profiles
        public ICollection<ZeProfileRuleDto> Regeln { get; set; } = new List<ZeProfileRuleDto>();

        // Eigenschaft: Diaeten
        // Beschreibung: Liste der Diäten des Profils
        public ICollection<ZeProfileDiaetenDto> Diaeten { get; set; } = new List<ZeProfileDiaetenDto>();

        // Eigenschaft: SchichtTrennZeit
        // Beschreibung: Zeit ohne Aktivität, welche eine Schicht beendet [min]
        public int SchichtTrennZeit { get; set; }

        // Eigenschaft: MinPause
        // Beschreibung: Zeit ohne Aktivität, welche eine Pause darstellt [min]
        public int MinPause { get; set; }

        // Eigenschaft: NazWoche
        // Beschreibung: Wochennachtschwellenzeit [min]
        public int NazWoche { get; set; }

        // Eigenschaft: NazMo
        // Beschreibung: Montagsnachtschwellenzeit [min]
        public int NazMo { get; set; }

        // Eigenschaft: NazDi
        // Beschreibung: Dienstagsnachtschwellenzeit [min]
        public int NazDi { get; set; }

        // Eigenschaft: NazMi
        // Beschreibung: Mittwochsnachtschwellenzeit [min]
        public int NazMi { get; set; }

        // Eigenschaft: NazDo
        // Beschreibung: Donnerstagsnachtschwellenzeit [min]
        public int NazDo { get; set; }

        // Eigenschaft: NazFr
        // Beschreibung: Freitagsnachtschwellenzeit [min]
        public int NazFr { get; set; }

        // Eigenschaft: NazSa
        // Beschreibung: Samstagsnachtschwellenzeit [min]
        public int NazSa { get; set; }

        // Eigenschaft: NazSo
        // Beschreibung: Sonntagsnachtschwellenzeit [min]
        public int NazSo { get; set; }

        // Eigenschaft: TgZeitMode
        public int TgZeitMode { get; set; }

        // Eigenschaft: TgCalcMode
        // Beschreibung: Berechnungsart der Tagegeldschwellenzeiten: 0=Alle, 1=Ohne Pause, 2=Ohne Pause und Fahrtlücke
        public int TgCalcMode { get; set; }

        // Eigenschaft: TgSchwelle1
        // Beschreibung: Erste TG-Schwelle[min]
        public int TgSchwelle1 { get; set; }

        // Eigenschaft: TgSchwelle2
        // Beschreibung: Zweite TG-Schwelle[min]
        public int? TgSchwelle2 { get; set; }

        // Eigenschaft: TgSchwelleA
        // Beschreibung: Schwelle für Abrundungszeit[min]
        public int? TgSchwelleA { get; set; }   
    }
}
