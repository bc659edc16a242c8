/*
 * Lists origin codes for recorded time: automatic, manual, or Lp entries.
 */
namespace CYBERO.Zeiterfassung
{
    public enum ZeiterfassungSources
    {
        Auto = 1,
        ManualFahrerApp = 10,
        ManualDesktop = 11,
        LpFahrerApp = 20

    }
}
