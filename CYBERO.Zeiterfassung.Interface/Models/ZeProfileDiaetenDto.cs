namespace CYBERO.Zeiterfassung.Interface.Models
{

    /// <summary>Diätensätze pro ISO-Code</summary>
    public class ZeProfileDiaetenDto
    {
        // Eigenschaft: ID
        // Beschreibung: ID des Diätensatzes
        public int Id { get; set; }

        // Eigenschaft: ID
        // Beschreibung: ID des Stammprofils, für das die Diäten gelten
        public int? ConfigProfileId { get; set; }

        // Eigenschaft: Name
        // Beschreibung: Dreistelliger ISO-Codes wie HRV, AUT, DEU, etc.
        public string? IsoCode { get; set; }

        // Eigenschaft: Tagesgeld
        // Beschreibung: Tagesgeldbetrag in Eurocent (pro THD)
        public decimal Tagesgeld { get; set; }

        // Eigenschaft: Tagesgeld2
        // Beschreibung: Tagesgeldbetrag in Eurocent (pro Tag)
        public decimal Tagesgeld2 { get; set; }

        // Eigenschaft: Nachtgeld
        // Beschreibung: Nachtgeldbetrag in Euroacent (pro TND)
        public decimal Nachtgeld { get; set; }

        // Eigenschaft: Nachtgeld2
        // Beschreibung: Nachtgeldbetrag in Euroacent (pro Tag)
        public decimal Nachtgeld2 { get; set; }
    }
}
