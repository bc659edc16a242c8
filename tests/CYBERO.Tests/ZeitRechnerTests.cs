/*
 * Checks the time calculation on single shifts with the default calculation profile. Each test
 * builds a ZeSchicht with times and countries, runs BerechneSchicht or AutoCorrection, and reads
 * back time groups, surcharges and allowances. The last test copies the profile into its DTO.
 * Shift times are given in UTC, and the country set with AddLand supplies the local time, as the
 * comments on the Vienna shifts show.
 */
using CYBERO.Zeiterfassung;
using CYBERO.Zeiterfassung.Common;
using CYBERO.Zeiterfassung.Extensions;
using CYBERO.Zeiterfassung.Service.Entities;
using CYBERO.Zeiterfassung.Interface.Extensions;
using CYBERO.Zeiterfassung.Interface.Models;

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

        // 06:00 to 18:00 is 720 minutes, and the 30-minute rest pause stays one separate time.
        Assert.Equal(720, schicht.Dauer);
        Assert.Equal(30, schicht.Zeiten.Single().Dauer);
        var normal = schicht.GetZeitgruppe((int)Zeitgruppen.Normalarbeitszeit, false);
        // 480 normal minutes plus the pause end the normal group at 14:30. The remaining 720 − 30
        // − 480 = 210 minutes are overtime, and all of them are in the 50 percent class.
        Assert.Equal(480, normal.Dauer);
        Assert.Equal(new DateTime(2026, 3, 2, 14, 30, 0), normal.Bis);
        Assert.Equal(210, schicht.GetZeitgruppenZeit((int)Zeitgruppen.UebstAllgemein));
        Assert.Equal(210, schicht.GetZeitgruppenZeit((int)Zeitgruppen.Zuschlag50));
        // No minute lies in the night group, yet the overnight stay set on the shift still adds
        // Nachtgeld.
        Assert.Null(schicht.GetZeitgruppe((int)Zeitgruppen.Nachtarbeit, false));
        Assert.Equal(23.62m, schicht.Zulagen.Single(z => z.ZulageId == (int)ZulagenTyp.Nachtgeld).Betrag);
    }

    [Fact]
    public void BerechneSchicht_OnASaturdayEvening_AllIsOvertime_WithNightHoursFromEightOClock_TheirHundredPercentClass_AndTheDaySurcharge()
    {
        // Samstag, 14.3.2026, 17:00-22:00 UTC = 18:00-23:00 in Wien
        var schicht = new ZeSchicht { Von = new DateTime(2026, 3, 14, 17, 0, 0), Bis = new DateTime(2026, 3, 14, 22, 0, 0) };
        schicht.AddLand("AT", schicht.Von, schicht.Bis.Value);

        new ZeitRechner(CalculationProfileFactory.CreateDefaultProfile()).BerechneSchicht(schicht);

        // With no normal time on Saturday, all 300 minutes are overtime.
        Assert.Equal(0, schicht.GetZeitgruppenZeit((int)Zeitgruppen.Normalarbeitszeit));
        Assert.Equal(300, schicht.GetZeitgruppenZeit((int)Zeitgruppen.UebstAllgemein));
        // 19:00 UTC is 20:00 in Vienna. From there to 22:00 UTC are 180 night minutes in the 100
        // percent class, leaving 300 − 180 = 120 minutes in the 50 percent class.
        Assert.Equal(new DateTime(2026, 3, 14, 19, 0, 0), schicht.GetZeitgruppe((int)Zeitgruppen.Nachtarbeit, false).Von);
        Assert.Equal(180, schicht.GetZeitgruppenZeit((int)Zeitgruppen.Nachtarbeit));
        Assert.Equal(180, schicht.GetZeitgruppenZeit((int)Zeitgruppen.Zuschlag100));
        Assert.Equal(120, schicht.GetZeitgruppenZeit((int)Zeitgruppen.Zuschlag50));
    }

    [Fact]
    public void BerechneSchicht_SetsTagesgeld_AliquotPerStartedHour_OrPauschal_ButNotBelowTheThreshold()
    {
        var profil = CalculationProfileFactory.CreateDefaultProfile();
        // Each call builds a new Monday shift of the given length against the same profile object,
        // so the mode change below affects the calls after it.
        decimal? Tagesgeld(int aMinuten)
        {
            var schicht = MontagsSchicht();
            schicht.Bis = schicht.Von.AddMinutes(aMinuten);
            new ZeitRechner(profil).BerechneSchicht(schicht);
            return schicht.Zulagen.SingleOrDefault(z => z.ZulageId == (int)ZulagenTyp.Tagesgeld)?.Betrag;
        }

        // 330 minutes are six started hours and give 14.90, half of the 29.80 that 900 minutes
        // give. 179 minutes give no Tagesgeld, and in Pauschal mode 330 minutes give the full
        // 29.80.
        Assert.Equal(14.90m, Tagesgeld(330));
        Assert.Equal(29.80m, Tagesgeld(900));
        Assert.Null(Tagesgeld(179));
        profil.TgCalcMode = TgCalcMode.Pauschal;
        Assert.Equal(29.80m, Tagesgeld(330));
    }

    [Fact]
    public void BerechneSchicht_OnASunday_TheLaterRulesOfTheSameGroupKeepTheSundayHours()
    {
        // Sonntag, 15.3.2026, 07:00-11:00 UTC = 08:00-12:00 in Wien
        var schicht = new ZeSchicht { Von = new DateTime(2026, 3, 15, 7, 0, 0), Bis = new DateTime(2026, 3, 15, 11, 0, 0) };
        schicht.AddLand("AT", schicht.Von, schicht.Bis.Value);

        new ZeitRechner(CalculationProfileFactory.CreateDefaultProfile()).BerechneSchicht(schicht);

        // All 240 Sunday minutes end up in the 100 percent class.
        Assert.Equal(240, schicht.GetZeitgruppenZeit((int)Zeitgruppen.Zuschlag100));
    }

    [Fact]
    public void AutoCorrection_FillsAMissingCountry_AndClosesTheGapsBetweenCountries()
    {
        var rechner = new ZeitRechner(CalculationProfileFactory.CreateDefaultProfile());
        var ohneLand = MontagsSchicht();
        ohneLand.Laender.Clear();
        // With no country at all, AutoCorrection adds AT for the whole shift.
        rechner.AutoCorrection(ohneLand);
        var at = ohneLand.Laender.Single();
        Assert.Equal(("AT", ohneLand.Von, ohneLand.Bis.Value), (at.IsoCode, at.Von, at.Bis));

        var schicht = MontagsSchicht();
        schicht.Laender.Clear();
        schicht.AddLand("IT", new DateTime(2026, 3, 2, 12, 0, 0), new DateTime(2026, 3, 2, 17, 0, 0));
        // The countries are added out of order, and the check sorts them by Von.
        schicht.AddLand("AT", new DateTime(2026, 3, 2, 7, 0, 0), new DateTime(2026, 3, 2, 11, 0, 0));
        rechner.AutoCorrection(schicht);
        var laender = schicht.Laender.OrderBy(l => l.Von).ToList();
        // The earlier country is stretched back to the shift start and up to where the later one
        // begins, and the later one reaches the shift end.
        Assert.Equal((schicht.Von, new DateTime(2026, 3, 2, 12, 0, 0)), (laender[0].Von, laender[0].Bis));
        Assert.Equal(schicht.Bis, laender[1].Bis);
    }

    [Fact]
    public void ProfileDto_CopyFrom_TakesTheTargetTimesAndTheRuleTree()
    {
        var dto = new ZeProfileDto();
        dto.CopyFrom(CalculationProfileFactory.CreateDefaultProfile());

        // 2400 weekly minutes are 5 × 480, and the Saturday target of 0 matches the Saturday shift
        // being all overtime.
        Assert.Equal((2400, 480, 0, 420), (dto.NazWoche, dto.NazMo, dto.NazSa, dto.SchichtTrennZeit));
        // Six top-level rules are copied, and the first of them carries one child rule.
        Assert.Equal(6, dto.Regeln.Count);
        var nacht = dto.Regeln.First();
        Assert.Equal((1200, 300, 30), (nacht.ZeitVon, nacht.ZeitBis, nacht.ZeitgruppeDestId));
        Assert.Equal(20, Assert.Single(nacht.Regeln).ZeitgruppeSrcID);
        Assert.Equal((12, 24), (dto.Regeln.ElementAt(4).FixMonat, dto.Regeln.ElementAt(4).FixTag));
    }
}
