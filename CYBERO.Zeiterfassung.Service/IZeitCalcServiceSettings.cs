namespace CYBERO.Zeiterfassung.Service;

/// <summary>
///     Einstellungen für Hintergrundservice, der Kalkulation für aktuelle Schichte übernimmt
/// </summary>
public interface IZeitCalcServiceSettings
{
    /// <summary>
    ///     Wartezeit zum Prüfen in Sekunden
    /// </summary>
    int CheckDelay { get; set; }
}
