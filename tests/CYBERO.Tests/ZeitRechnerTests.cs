using CYBERO.Zeiterfassung;
using CYBERO.Zeiterfassung.Common;
using CYBERO.Zeiterfassung.Extensions;
using CYBERO.Zeiterfassung.Service.Entities;
using CYBERO.Zeiterfassung_6.Common;

namespace CYBERO.Tests;

public class ZeitRechnerTests
{
    // Montag, 2.3.2026, 06:00-18:00 UTC mit 30 Minuten Ruhepause, Nächtigung in Deutschland
    private static ZeSchicht MontagsSchicht()
    {
        var schicht = new ZeSchicht { Von = new DateTime(2026, 3, 2, 6, 0, 0), Bis = new DateTime(2026, 3, 2, 18, 0, 0), Naechtigung = 1 };
        schicht.AddZeit(Zeittyp.Ruhepause, new DateTime(2026, 3, 2, 10, 0, 0), new DateTime(2026, 3, 2, 10, 30, 0));
        schicht.AddLand("DE", schicht.Von, schicht.Bis.Value);
        return schicht;
    }

    [Fact]
    public void BerechneSchicht_SplitsNormalTimeAndOvertime_AndSetsNachtgeld()
    {
        var schicht = MontagsSchicht();

        new ZeitRechner(CalculationProfileFactory.CreateDefaultProfile()).BerechneSchicht(schicht);

        Assert.Equal(720, schicht.Dauer);
        Assert.Equal(30, schicht.Zeiten.Single().Dauer);
        var normal = schicht.GetZeitgruppe((int)Zeitgruppen.Normalarbeitszeit, false);
        Assert.Equal(480, normal.Dauer);
        Assert.Equal(new DateTime(2026, 3, 2, 14, 30, 0), normal.Bis);
        Assert.Equal(210, schicht.GetZeitgruppenZeit((int)Zeitgruppen.UebstAllgemein));
        Assert.Equal(210, schicht.GetZeitgruppenZeit((int)Zeitgruppen.Zuschlag50));
        Assert.Null(schicht.GetZeitgruppe((int)Zeitgruppen.Nachtarbeit, false));
        Assert.Equal(23.62m, schicht.Zulagen.Single(z => z.ZulageId == (int)ZulagenTyp.Nachtgeld).Betrag);
    }
}
