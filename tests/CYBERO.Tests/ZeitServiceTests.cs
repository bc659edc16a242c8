namespace CYBERO.Tests;

public class ZeitServiceTests
{
    internal const string Stammdaten = @"
INSERT INTO NATCODE VALUES (1,'AT'),(2,'DE');
INSERT INTO MANDANT VALUES (1, 4711, NULL, 1);
INSERT INTO FAHRER VALUES (1,'Max','Muster',-1,1,NULL);";

    internal static string CreateDb(ProgramRun aRun)
    {
        string db = Path.Combine(aRun.Dir, "zeitservice.db");
        ProgramRun.Sql(db, File.ReadAllText(Path.Combine(ProgramRun.RepoRoot, "009_ZeitService", "zeitservice.sql")) + Stammdaten);
        return db;
    }

    [Fact]
    public void CalculatesShiftsOfDrivers_AndMergesLaterActivitiesIntoTheLastShift()
    {
        using var run = new ProgramRun("009_ZeitService", "ZeitService", new() { ["CheckDelay"] = 1, ["ComsConnectMode"] = 0 });
        string db = CreateDb(run);
        ProgramRun.Sql(db, @"
INSERT INTO FAHRER VALUES (2,'Eva','Extern',0,1,NULL);
INSERT INTO FAHRER_AKT_DETAIL (FAHRER_ID, REC_DATUM_START_UTC, REC_DATUM_ENDE_UTC, ACTIVITY, STECKPLATZ, STATUS, KARTENSTATUS) VALUES
 (1,'2026-03-02 06:00:00','2026-03-02 08:00:00',3,0,0,0), (1,'2026-03-02 08:00:00','2026-03-02 08:10:00',2,0,0,0),
 (1,'2026-03-02 08:40:00','2026-03-02 12:00:00',3,0,0,0), (1,'2026-03-02 12:00:00','2026-03-02 16:00:00',2,0,0,0),
 (2,'2026-03-02 06:00:00','2026-03-02 08:00:00',3,0,0,0);
INSERT INTO FAHRER_PLACE_TAG (FAHRER_ID, REC_DATUM_UTC, WORKPERIOD, WORKCOUNTRY_ID) VALUES (1,'2026-03-02 06:00:00',1,1);
INSERT INTO FAHRER_BORDER_CROSSING (FAHRER_ID, ZEITPUNKT_UTC, COUNTRY_LEFT, COUNTRY_ENTERED) VALUES (1,'2026-03-02 10:00:00',1,2);");

        run.Start();

        Assert.True(ProgramRun.WaitFor(() => ProgramRun.Query(db, "select BIS from ZE_SCHICHT").Count == 1), run.Output);
        Assert.Equal(["1|2026-03-02 06:00:00|2026-03-02 16:00:00|600"], ProgramRun.Query(db, "select FAHRER_ID, VON, BIS, DAUER from ZE_SCHICHT"));
        Assert.Equal(["AT|240", "DE|360"], ProgramRun.Query(db, "select ISO_CODE, DAUER from ZE_SCHICHT_LAND order by VON"));
        Assert.Equal(["1|2026-03-02 08:10:00|2026-03-02 08:40:00"], ProgramRun.Query(db, "select ZTYP, VON, BIS from ZE_SCHICHT_ZEIT"));
        Assert.Equal(["0|30", "2|250", "3|320", "10|480", "20|90", "150|90"], ProgramRun.Query(db, "select ZGRP_ID, DAUER from ZE_SCHICHT_ZGRP order by ZGRP_ID"));

        // Nächtigung in der App gesetzt, dann kommen neue Aktivitäten nach einer kurzen Pause
        ProgramRun.Sql(db, @"BEGIN; UPDATE ZE_SCHICHT SET NAECHTIGUNG = 1;
INSERT INTO FAHRER_AKT_DETAIL (FAHRER_ID, REC_DATUM_START_UTC, REC_DATUM_ENDE_UTC, ACTIVITY, STECKPLATZ, STATUS, KARTENSTATUS) VALUES (1,'2026-03-02 16:30:00','2026-03-02 18:00:00',3,0,0,0); COMMIT;");

        Assert.True(ProgramRun.WaitFor(() => ProgramRun.Query(db, "select BIS from ZE_SCHICHT")[0] == "2026-03-02 18:00:00"), run.Output);
        Assert.Equal(["1|720"], ProgramRun.Query(db, "select count(*), DAUER from ZE_SCHICHT"));
        Assert.Equal(["AT|240", "DE|480"], ProgramRun.Query(db, "select ISO_CODE, DAUER from ZE_SCHICHT_LAND order by VON"));
        Assert.Equal(["20|2026-03-02 14:30:00|2026-03-02 18:00:00|180", "150|2026-03-02 14:30:00|2026-03-02 18:00:00|180"],
            ProgramRun.Query(db, "select ZGRP_ID, VON, BIS, DAUER from ZE_SCHICHT_ZGRP where ZGRP_ID in (20, 150) order by ZGRP_ID"));
        Assert.Equal(["2|23.62"], ProgramRun.Query(db, "select ZULAGE_ID, BETRAG from ZE_SCHICHT_ZULAGE"));
    }
}
