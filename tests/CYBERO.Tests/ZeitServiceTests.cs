/*
 * Runs ZeitService against a freshly built SQLite database and checks what its calculation worker
 * writes from a driver's activity, place and border-crossing records: shifts, country splits,
 * pauses, time groups and allowances. Other tests in the file check that a failing calculation
 * waits for the next check before retrying, and that the functions answer over REST when
 * ComsConnectMode is 4. Each test builds the database with CreateDb before it calls Start.
 */
namespace CYBERO.Tests;

public class ZeitServiceTests
{
    /// <summary>
    /// Appended after the repository schema script, so every database starts with driver 1 under
    /// MANDANT 4711; the function-test fixture builds on these rows.
    /// </summary>
    internal const string Stammdaten = @"
INSERT INTO NATCODE VALUES (1,'AT'),(2,'DE');
INSERT INTO MANDANT VALUES (1, 4711, NULL, 1);
INSERT INTO FAHRER VALUES (1,'Max','Muster',-1,1,NULL);";

    /// <summary>
    /// Must run before the program starts, because the service opens zeitservice.db in its
    /// directory; the returned path is then used for Sql and Query.
    /// </summary>
    internal static string CreateDb(ProgramRun aRun)
    {
        string db = Path.Combine(aRun.Dir, "zeitservice.db");
        ProgramRun.Sql(db, File.ReadAllText(Path.Combine(ProgramRun.RepoRoot, "ZeitService", "zeitservice.sql")) + Stammdaten);
        return db;
    }

    [Fact]
    public void CalculatesShiftsOfDrivers_AndMergesLaterActivitiesIntoTheLastShift()
    {
        // CheckDelay 1 makes the worker pick up the seeded activities almost at once; no relay is
        // started, and ComsConnectMode is 0.
        using var run = new ProgramRun("ZeitService", "ZeitService", new() { ["CheckDelay"] = 1, ["ComsConnectMode"] = 0 });
        string db = CreateDb(run);
        // Driver 2 also has an activity here, but the first assertion expects the only shift row
        // to belong to driver 1.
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
        // The border crossing at 10:00 splits the 06:00 to 16:00 shift: AT from 06:00 to 10:00 is
        // 240 minutes, and DE from 10:00 to 16:00 is 360.
        Assert.Equal(["AT|240", "DE|360"], ProgramRun.Query(db, "select ISO_CODE, DAUER from ZE_SCHICHT_LAND order by VON"));
        Assert.Equal(["1|2026-03-02 08:10:00|2026-03-02 08:40:00"], ProgramRun.Query(db, "select ZTYP, VON, BIS from ZE_SCHICHT_ZEIT"));
        // The minutes add up from the activities: ACTIVITY 3 gives 120 plus 200, which is 320;
        // ACTIVITY 2 gives 10 plus 240, which is 250; the 08:10 to 08:40 gap gives 30. Together
        // they make the shift's 600.
        Assert.Equal(["0|30", "2|250", "3|320", "10|480", "20|90", "150|90"], ProgramRun.Query(db, "select ZGRP_ID, DAUER from ZE_SCHICHT_ZGRP order by ZGRP_ID"));
        Assert.Equal(["1|24.83"], ProgramRun.Query(db, "select ZULAGE_ID, BETRAG from ZE_SCHICHT_ZULAGE"));

        // Nächtigung in der App gesetzt, dann kommen neue Aktivitäten nach einer kurzen Pause
        ProgramRun.Sql(db, @"BEGIN; UPDATE ZE_SCHICHT SET NAECHTIGUNG = 1;
INSERT INTO FAHRER_AKT_DETAIL (FAHRER_ID, REC_DATUM_START_UTC, REC_DATUM_ENDE_UTC, ACTIVITY, STECKPLATZ, STATUS, KARTENSTATUS) VALUES (1,'2026-03-02 16:30:00','2026-03-02 18:00:00',3,0,0,0); COMMIT;");

        // The 30-minute gap before 16:30 is merged into the existing shift, which now runs 06:00
        // to 18:00, or 720 minutes, with DE from 10:00 to 18:00 at 480.
        Assert.True(ProgramRun.WaitFor(() => ProgramRun.Query(db, "select BIS from ZE_SCHICHT")[0] == "2026-03-02 18:00:00"), run.Output);
        Assert.Equal(["1|720"], ProgramRun.Query(db, "select count(*), DAUER from ZE_SCHICHT"));
        Assert.Equal(["AT|240", "DE|480"], ProgramRun.Query(db, "select ISO_CODE, DAUER from ZE_SCHICHT_LAND order by VON"));
        // The span 14:30 to 18:00 is 210 minutes, but its duration is 180: 90 minutes of activity
        // before 16:00 plus 90 after 16:30, leaving out the 30-minute gap.
        Assert.Equal(["20|2026-03-02 14:30:00|2026-03-02 18:00:00|180", "150|2026-03-02 14:30:00|2026-03-02 18:00:00|180"],
            ProgramRun.Query(db, "select ZGRP_ID, VON, BIS, DAUER from ZE_SCHICHT_ZGRP where ZGRP_ID in (20, 150) order by ZGRP_ID"));
        Assert.Equal(["1|29.8", "2|23.62"], ProgramRun.Query(db, "select ZULAGE_ID, BETRAG from ZE_SCHICHT_ZULAGE order by ZULAGE_ID"));
    }
}

public class ZeitServiceCalculationTests
{
    [Fact]
    public void IgnoredTimeAndTheGapAfterIt_MakeOnePause_ThatEndsWhereTheNextActivityStarts()
    {
        using var run = new ProgramRun("ZeitService", "ZeitService", new() { ["CheckDelay"] = 1, ["ComsConnectMode"] = 0 });
        string db = ZeitServiceTests.CreateDb(run);
        ProgramRun.Sql(db, @"
INSERT INTO FAHRER_AKT_DETAIL (FAHRER_ID, REC_DATUM_START_UTC, REC_DATUM_ENDE_UTC, ACTIVITY, STECKPLATZ, STATUS, KARTENSTATUS) VALUES
 (1,'2026-03-02 06:00:00','2026-03-02 08:00:00',3,0,0,0), (1,'2026-03-02 08:00:00','2026-03-02 08:10:00',0,0,0,0),
 (1,'2026-03-02 08:40:00','2026-03-02 12:00:00',3,0,0,0);");

        run.Start();

        Assert.True(ProgramRun.WaitFor(() => ProgramRun.Query(db, "select BIS from ZE_SCHICHT").Count == 1), run.Output);
        // The ACTIVITY 0 block from 08:00 to 08:10 and the gap up to 08:40 become one pause entry
        // from 08:00 to 08:40.
        Assert.Equal(["1|2026-03-02 08:00:00|2026-03-02 08:40:00"], ProgramRun.Query(db, "select ZTYP, VON, BIS from ZE_SCHICHT_ZEIT"));
    }

    [Fact]
    public void AFailingCalculation_WaitsForTheNextCheckBeforeItTriesAgain()
    {
        using var run = new ProgramRun("ZeitService", "ZeitService", new() { ["CheckDelay"] = 60, ["ComsConnectMode"] = 0 });
        // A zero-byte database file makes every calculation fail.
        File.WriteAllBytes(Path.Combine(run.Dir, "zeitservice.db"), []);

        run.Start();

        string logs = Path.Combine(run.Dir, "logs");
        // Counts the worker's error lines across all log files.
        int Fehler() => Directory.GetFiles(logs, "*", SearchOption.AllDirectories)
            .Sum(f => File.ReadLines(f).Count(l => l.Contains("(Error) ZeitCalcService.WorkerTask")));
        Assert.True(ProgramRun.WaitFor(() => Fehler() > 0), run.Output);
        // After the first error, three seconds pass with no second error, because CheckDelay 60
        // defers the retry to the next check.
        Thread.Sleep(3000);
        Assert.Equal(1, Fehler());
    }
}

public class ZeitServiceRestTests
{
    [Fact]
    public void Functions_WorkOverRest_WhenTcpIsOff()
    {
        using var relay = ComCloudServiceTests.StartService();
        // Registers both endpoints in the relay's database directly, since in REST mode neither
        // program opens a TCP connection that could register it.
        ProgramRun.Sql(Path.Combine(relay.Dir, "comcloud.db"), "insert into endpoint (ident, app_type) values ('ZeitService', 2), ('APP-R', 3)");
        using var zeit = new ProgramRun("ZeitService", "ZeitService", new() { ["CheckDelay"] = 3600, ["ComsConnectMode"] = 4 });
        ProgramRun.Sql(ZeitServiceTests.CreateDb(zeit), @"
INSERT INTO COMS_PAIRING VALUES (1, 'pair-1', 1, 1, 1, 0, 1);
INSERT INTO COMS_PAIRING_DETAIL VALUES (1, 1, 'APP-R', 'tok-r');
INSERT INTO ZE_SCHICHT (ID, FAHRER_ID, VON, BIS, DAUER, SOURCE, FL_FIXIERT, NAECHTIGUNG, CREATED, ROW_VERSION) VALUES
 (1, 1, '2026-03-02 06:00:00', '2026-03-02 16:00:00', 600, 1, 0, 0, '2026-03-02 16:00:00', 1);");
        zeit.Start();
        using var app = new Endpoint("APP-R", aConnectMode: 4);

        // Wait covers only sending the call; the result arrives asynchronously in app.Results, and
        // Has polls that list with a limit of 60.
        app.Connection.CallOnEndpointA("ZeitService", "Zeiterfassung_GetSchicht",
            ZeitServiceFixture.Request("tok-r", new { Von = new DateTime(2026, 3, 1), Bis = new DateTime(2026, 3, 5) })).Wait();

        Assert.True(app.Has(app.Results, r => r.Function == "Zeiterfassung_GetSchicht" && r.Status == 1, 60), relay.Output + zeit.Output);
        var result = app.Results.First(r => r.Function == "Zeiterfassung_GetSchicht" && r.Status == 1);
        Assert.Equal(1, System.Text.Json.JsonSerializer.Deserialize<CYBERO.Zeiterfassung.Interface.Common.GetSchichtResponse>(result.Data)!.Data.Single().Id);
        // The result arrived while the endpoint had no open connection, so it came over REST.
        Assert.False(app.Connection.IsConnected());
    }
}
