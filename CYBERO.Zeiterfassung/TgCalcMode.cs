/*
 * Lists the modes an IConfigProfile stores in TgCalcMode; None is 0.
 */
namespace CYBERO.Zeiterfassung
{
    public enum  TgCalcMode
    {
        None = 0,
        Aliquot12 = 1,
        Pauschal = 2,

    }
}
