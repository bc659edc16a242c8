namespace CYBERO.Zeiterfassung_6.Common
{
    public enum ZulagenTyp
    {
        Tagesgeld = 1,
        Nachtgeld = 2
    }
}
