using System.Threading;using System.Threading.Tasks;

namespace CYBERO.Zeiterfassung.Service;

/// <summary>
///     Interface für Hintergrundservice, der Kalkulation für aktuelle Schichte übernimmt
/// </summary>
public interface IZeitCalcService
{
    /// <summary>
    ///    Startet den Service
    /// </summary>
    Task StartWorker(CancellationToken token);
}
