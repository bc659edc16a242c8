namespace CYBERO.Zeiterfassung
{
    /// <summary>
    /// Values must stay 1 and 2 to keep the legacy numbering.
    /// </summary>
    public enum TgZeitMode
    {
        /// <summary>
        /// 24-Stunden-Verteilung (Schicht24 aus Legacy = 1)
        /// </summary>
        Schicht24 = 1,

        /// <summary>
        /// Kalendertags-basierte Verteilung (Kalendertag aus Legacy = 2)
        /// </summary>
        Kalendertag = 2,
    }
}
