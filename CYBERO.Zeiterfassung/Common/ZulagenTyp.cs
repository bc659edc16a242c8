/*
 * Lists the allowance kinds that ISchicht.SetZulage and DeleteZulage take.
 */
namespace CYBERO.Zeiterfassung.Common
{
    public enum ZulagenTyp
    {
        Tagesgeld = 1,
        Nachtgeld = 2
    }
}
