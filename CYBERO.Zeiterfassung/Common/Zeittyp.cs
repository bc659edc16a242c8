namespace CYBERO.Zeiterfassung.Common
{
    public enum Zeittyp
    {
        Ruhepause = 1,
        /// <summary>
        /// RZP_NACHT shares value 1, so it is the same value as Ruhepause in every comparison.
        /// </summary>
        RZP_NACHT = Ruhepause,   // Ruhezeit-Pause zwischen den Aktivitäten einer Schicht
        Lenkzeitunterbrechung = 2,
        Bereitschaft = 10,
        Arbeit = 20,
        Lenkzeit = 30
    }
}
