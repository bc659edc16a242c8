/*
 * Holds the daily and night allowance rates for one country code within a profile.
 */
namespace CYBERO.Zeiterfassung.Models
{
    public class ProfileDiaeten : IProfileDiaeten
    {
        public int Id { get; set; }
        public int? ConfigProfileId { get; set; }

        /// <summary>
        /// An entry with a null IsoCode is the default used when no entry matches the shift's
        /// country.
        /// </summary>
        public string? IsoCode { get; set; }
        public decimal Tagesgeld { get; set; }
        public decimal Tagesgeld2 { get; set; }
        public decimal Nachtgeld { get; set; }
        public decimal Nachtgeld2 { get; set; }
    }
}
