/*
 * Declares per-ISO-code amounts, two Tagesgeld and two Nachtgeld decimals, with an optional link
 * to a profile.
 */
namespace CYBERO.Zeiterfassung.Models
{
    public interface IProfileDiaeten
    {
        int Id { get; set; }
        int? ConfigProfileId { get; set; }
        string IsoCode { get; set; } 
        decimal Tagesgeld { get; set; } 
        decimal Tagesgeld2 { get; set; } 
        decimal Nachtgeld { get; set; } 
        decimal Nachtgeld2 { get; set; }
    }
}
