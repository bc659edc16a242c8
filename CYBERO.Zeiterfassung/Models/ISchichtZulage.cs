/*
 * Declares one allowance on a shift: an ID, a decimal amount and two text fields, Notizen and
 * Beleg.
 */
namespace CYBERO.Zeiterfassung.Models
{
    public interface ISchichtZulage
    {
        int ZulageId { get; set; }
        decimal Betrag { get; set; }
        string Notizen { get; set; }
        string Beleg { get; set; }
    }
}
