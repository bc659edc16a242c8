namespace CYBERO.Zeiterfassung.Common
{
    public enum Zeittyp
    {
        Ruhepause = 1,
        Lenkzeitunterbrechung = 2,
        Bereitschaft = 10,
        Arbeit = 20,
        Lenkzeit = 30
    }
}
