/*
 * Starts the relay, ZeitService and ReportServicePX as separate programs, then drives
 * ZeitService's Zeiterfassung functions from three app endpoints and checks the answers and the
 * notifications that reach the other endpoints. The fixture seeds the ZeitService database before
 * starting it, and all tests in the class share that one database and those running programs.
 * Because of that, data written by one test, such as a new shift or attachment, stays visible to
 * the tests that run after it.
 */
using System.Text;
using System.Text.Json;
using CYBERO.Zeiterfassung.Interface.Common;
using CYBERO.Zeiterfassung.Interface.Models;

namespace CYBERO.Tests;

/// <summary>
/// ComCloudService, ZeitService und der ReportServicePX-Stand-in, gestartet wie im README;
/// Fahrer 1 ist mit APP-1 und APP-2 gekoppelt (Zeiterfassung), APP-3 ohne Rechte.
/// </summary>
public sealed class ZeitServiceFixture : IDisposable
{
    public ProgramRun Relay { get; }
    public ProgramRun Zeit { get; }
    public ProgramRun Reports { get; }
    public Endpoint App1 { get; }
    public Endpoint App2 { get; }
    public Endpoint App3 { get; }

    public ZeitServiceFixture()
    {
        Relay = ComCloudServiceTests.StartService();
        // CheckDelay is set to 3600 here, while the calculation tests use 1 to make the worker run
        // quickly.
        Zeit = new ProgramRun("ZeitService", "ZeitService", new() { ["CheckDelay"] = 3600 });
        string db = ZeitServiceTests.CreateDb(Zeit);
        ProgramRun.Sql(db, @"
INSERT INTO ZE_CONFIG_PROFILE VALUES (1, 'Testprofil', 420, 15, 2400, 480, 480, 480, 480, 480, 0, 0, 2, 1, 180, NULL, 180);
INSERT INTO ZE_PROFILE_RULE VALUES (1, 1, NULL, 'Nacht', 1, NULL, 127, 1200, 300, NULL, NULL, 30), (2, 1, 1, 'Nacht 100%', 1, 20, 127, 1200, 300, NULL, NULL, 200);
UPDATE MANDANT SET ZE_CONFIG_PROFILE_ID = 1;
INSERT INTO COMS_SETTINGS VALUES (1, 'ZeitService', 'local-token');
INSERT INTO COMS_PAIRING VALUES (1, 'pair-1', 1, 1, 1, 0, 1), (2, 'pair-2', 1, 1, 0, 0, 0);
INSERT INTO COMS_PAIRING_DETAIL VALUES (1, 1, 'APP-1', 'tok-1'), (2, 1, 'APP-2', 'tok-2'), (3, 2, 'APP-3', 'tok-3');
INSERT INTO ZE_SCHICHT (ID, FAHRER_ID, VON, BIS, DAUER, SOURCE, FL_FIXIERT, NAECHTIGUNG, CREATED, ROW_VERSION) VALUES
 (1, 1, '2026-03-02 06:00:00', '2026-03-02 16:00:00', 600, 1, 0, 0, '2026-03-02 16:00:00', 1),
 (2, 1, '2026-03-10 06:00:00', '2026-03-10 16:00:00', 600, 20, 1, 0, '2026-03-10 16:00:00', 1);
INSERT INTO ZE_SCHICHT_ZGRP (SCHICHT_ID, ZGRP_ID, DAUER, CREATED) VALUES (1, 10, 480, '2026-03-02 16:00:00');
INSERT INTO FAHRER VALUES (2,'Eva','Extern',0,1,NULL);
INSERT INTO ZE_SCHICHT (ID, FAHRER_ID, VON, BIS, DAUER, SOURCE, FL_FIXIERT, NAECHTIGUNG, CREATED, ROW_VERSION) VALUES
 (3, 2, '2026-03-03 06:00:00', '2026-03-03 16:00:00', 600, 1, 0, 0, '2026-03-03 16:00:00', 1);
INSERT INTO ATTACHMENT VALUES (90, 'fremd.txt', 'fremd.txt', '2026-03-03 16:00:00');
INSERT INTO ZE_SCHICHT_ATTACHMENT VALUES (90, 3, 5, 90);");
        // Gives attachment row 90, which belongs to driver 2's shift 3, a real file on disk, so a
        // status of 0 when driver 1 asks for it can only come from the ownership check and not
        // from a missing file.
        File.WriteAllText(Path.Combine(Zeit.Dir, "fremd.txt"), "Beleg eines anderen Fahrers");
        Zeit.Start();
        Reports = new ProgramRun("stubs/ReportServicePX", "ReportServicePX", new());
        Reports.Start();
        App1 = new Endpoint("APP-1");
        App2 = new Endpoint("APP-2");
        App3 = new Endpoint("APP-3");
        // Blocks until the relay's endpoint table holds five rows, so no test calls through the
        // relay before it knows the endpoints; if the wait fails, the message shows the relay and
        // ZeitService output.
        Assert.True(ProgramRun.WaitFor(() => ComCloudServiceTests.Db(Relay, "select count(*) from endpoint")[0] == "5"), Relay.Output + Zeit.Output);
    }

    /// <summary>
    /// Wraps the parameters in the envelope the functions expect,
    /// {"Access":{"access_token":token},"params":...}; the local-token case in the access check
    /// builds its envelope by hand instead.
    /// </summary>
    public static string Request(string aToken, object aParams) =>
        JsonSerializer.Serialize(new Dictionary<string, object> { ["Access"] = new { access_token = aToken }, ["params"] = aParams });

    /// <summary>
    /// Tears down in the reverse order of start-up, so the app endpoints and the services
    /// disconnect before the relay stops.
    /// </summary>
    public void Dispose()
    {
        App1.Dispose();
        App2.Dispose();
        App3.Dispose();
        Reports.Dispose();
        Zeit.Dispose();
        Relay.Dispose();
    }
}

public class ZeitServiceFunctionTests : IClassFixture<ZeitServiceFixture>
{
    private readonly ZeitServiceFixture _f;

    public ZeitServiceFunctionTests(ZeitServiceFixture aFixture)
    {
        _f = aFixture;
    }

    /// <summary>
    /// The null-forgiving operator turns a JSON literal null into a later NullReferenceException,
    /// and malformed JSON throws from the deserializer.
    /// </summary>
    private static T Parse<T>(string aJson) => JsonSerializer.Deserialize<T>(aJson)!;

    [Fact]
    public void GetSchicht_ReturnsTheShiftsOfTheCallingDriverBetweenVonAndBis()
    {
        // The range from 1 to 5 March contains shift 1 on 2 March, but not shift 2 on 10 March or
        // driver 2's shift 3, so exactly one shift is expected, with the 480-minute group seeded
        // for it.
        var res = _f.App1.Call("ZeitService", "Zeiterfassung_GetSchicht",
            ZeitServiceFixture.Request("tok-1", new { Von = new DateTime(2026, 3, 1), Bis = new DateTime(2026, 3, 5) }));

        Assert.Equal(1, res.Status);
        var schicht = Assert.Single(Parse<GetSchichtResponse>(res.Data).Data);
        Assert.Equal(1, schicht.Id);
        Assert.Equal(480, schicht.Zeitgruppen.Single().Dauer);
    }

    [Fact]
    public void SetSchicht_StoresTheShift_NotifiesTheOtherEndpoints_AndRequestsTheReportOfAFixedShift()
    {
        // Source 10 with no Id marks a new shift, and the time entry's Id of -1 is expected to
        // come back as a positive id once stored.
        var schicht = new ZeSchichtDto { Von = new DateTime(2026, 3, 20, 6, 0, 0), Bis = new DateTime(2026, 3, 20, 14, 0, 0), Source = 10, Notizen = "neu" };
        schicht.Zeiten.Add(new ZeSchichtZeitDto { Id = -1, Typ = CYBERO.Zeiterfassung.Common.Zeittyp.Ruhepause, Von = new DateTime(2026, 3, 20, 10, 0, 0), Bis = new DateTime(2026, 3, 20, 10, 30, 0) });

        var res = _f.App1.Call("ZeitService", "Zeiterfassung_SetSchicht", ZeitServiceFixture.Request("tok-1", new { Schicht = schicht }));

        Assert.Equal(1, res.Status);
        var stored = Parse<SetSchichtResponse>(res.Data).Schicht;
        Assert.True(stored.Id > 2);
        Assert.Equal(1, stored.FahrerId);
        Assert.Equal("neu", stored.Notizen);
        Assert.True(Assert.Single(stored.Zeiten).Id > 0);
        // The trailing comma in the match keeps an Id of 4 from also matching 40 or 41; only APP-2
        // is notified, never APP-1, which made the call.
        Assert.True(_f.App2.Has(_f.App2.Calls, c => c.Function == "Zeiterfassung_NotifySchichtChanged" && c.Data.Contains("\"Id\":" + stored.Id + ",")));
        Assert.DoesNotContain(_f.App1.Calls, c => c.Function == "Zeiterfassung_NotifySchichtChanged");

        // dieselbe Schicht als fixiertes Lenkprotokoll (Source 20): der Report wird angefordert
        stored.Source = 20;
        // Source 20 with FlFixiert 1 matches the seeded fixed shift 2, which is the kind of shift
        // for which a report is requested.
        stored.FlFixiert = 1;
        stored.Zeiten.Single().Bis = new DateTime(2026, 3, 20, 10, 45, 0);
        res = _f.App1.Call("ZeitService", "Zeiterfassung_SetSchicht", ZeitServiceFixture.Request("tok-1", new { Schicht = stored }));
        var updated = Parse<SetSchichtResponse>(res.Data).Schicht;
        Assert.Equal(stored.Id, updated.Id);
        Assert.Equal(new DateTime(2026, 3, 20, 10, 45, 0), updated.Zeiten.Single().Bis);
        Assert.True(_f.App2.Has(_f.App2.Calls, c => c.Function == "Zeiterfassung_NotifySchichtReportChanged" && c.Data.Contains("\"ze_schicht_id\":" + stored.Id)), _f.Zeit.Output + _f.Reports.Output);
        // The ReportServicePX output is expected to log the report request for report 6001 from
        // ZeitService.
        Assert.Contains("GenerateReport 6001 for ZeitService", _f.Reports.Output);
    }

    [Fact]
    public void GetProfile_ReturnsTheProfileOfTheDriversMandant()
    {
        // The request has no parameters: the profile is found through the driver's mandant, whose
        // ZE_CONFIG_PROFILE_ID the fixture set to 1.
        var res = _f.App1.Call("ZeitService", "Zeiterfassung_GetProfile", ZeitServiceFixture.Request("tok-1", new { }));

        Assert.Equal(1, res.Status);
        var profile = Parse<GetProfileResponse>(res.Data).Profile;
        Assert.Equal("Testprofil", profile.Bezeichnung);
        var rule = Assert.Single(profile.Regeln);
        // The two seeded rules are expected as a tree: one top-level rule with a single child rule
        // named "Nacht 100%".
        Assert.Equal("Nacht 100%", Assert.Single(rule.Regeln).Bezeichnung);
    }

    [Fact]
    public void GetReports_SendsTheReportOfTheServiceAsNotification()
    {
        // The call returns only a status, and the report itself reaches the calling endpoint as a
        // separate notification.
        var res = _f.App1.Call("ZeitService", "Zeiterfassung_GetReports", ZeitServiceFixture.Request("tok-1", new { SchichtIds = new[] { 2 } }));

        Assert.Equal(1, res.Status);
        Assert.True(_f.App1.Has(_f.App1.Calls, c => c.Function == "Zeiterfassung_NotifySchichtReportChanged" && c.Data.Contains("\"ze_schicht_id\":2")), _f.Zeit.Output);
        var notification = JsonDocument.Parse(_f.App1.Calls.First(c => c.Function == "Zeiterfassung_NotifySchichtReportChanged" && c.Data.Contains("\"ze_schicht_id\":2")).Data).RootElement;
        Assert.Equal(6001, notification.GetProperty("report").GetInt32());
        // The report content arrives Base64-encoded; decoded as UTF-8, it should name report 6001
        // and carry the requested shift id 2 as a parameter value.
        string report = Encoding.UTF8.GetString(Convert.FromBase64String(notification.GetProperty("content").GetString()!));
        Assert.StartsWith("Report 6001", report);
        Assert.Contains("\"Value\": \"2\"", report);
    }

    [Fact]
    public void AddAttachment_StoresTheFileUnderTheMandant_AndNotifies_GetAttachmentReturnsIt()
    {
        string content = Convert.ToBase64String(Encoding.UTF8.GetBytes("Tankbeleg"));
        var res = _f.App1.Call("ZeitService", "Zeiterfassung_AddAttachment",
            ZeitServiceFixture.Request("tok-1", new { SchichtId = 1, ZulageId = 2, FileName = "beleg.txt", Content = content }));

        Assert.Equal(1, res.Status);
        // The folder name 4711 is the value that Stammdaten writes into the MANDANT row.
        Assert.Equal("Tankbeleg", File.ReadAllText(Path.Combine(_f.Zeit.Dir, "attachments", "4711", "beleg.txt")));
        Assert.True(_f.App2.Has(_f.App2.Calls, c => c.Function == "Zeiterfassung_NotifySchichtAttachmentAdded" && c.Data.Contains("beleg.txt")));

        // APP-2 uses its own token, tok-2, which belongs to the same pairing and driver, so it can
        // read an attachment that APP-1 uploaded.
        res = _f.App2.Call("ZeitService", "Zeiterfassung_GetAttachment", ZeitServiceFixture.Request("tok-2", new { SchichtId = 1, ZulageId = 2 }));
        var attachment = Parse<GetAttachmentResponse>(res.Data);
        Assert.Equal((1, "beleg.txt", content), (attachment.Status, attachment.Filename, attachment.Content));

        res = _f.App2.Call("ZeitService", "Zeiterfassung_GetAttachment", ZeitServiceFixture.Request("tok-2", new { SchichtId = 1, ZulageId = 1 }));
        // Zulage 1 of shift 1 has no attachment, so the status is 0.
        Assert.Equal(0, Parse<GetAttachmentResponse>(res.Data).Status);

        // ein Dateiname mit Verzeichnis bleibt im Ordner des Mandanten; die Schicht eines anderen Fahrers gibt nichts heraus
        res = _f.App1.Call("ZeitService", "Zeiterfassung_AddAttachment",
            ZeitServiceFixture.Request("tok-1", new { SchichtId = 1, ZulageId = 3, FileName = "../beleg2.txt", Content = content }));
        Assert.Equal(1, res.Status);
        Assert.Equal("Tankbeleg", File.ReadAllText(Path.Combine(_f.Zeit.Dir, "attachments", "4711", "beleg2.txt")));
        res = _f.App1.Call("ZeitService", "Zeiterfassung_GetAttachment", ZeitServiceFixture.Request("tok-1", new { SchichtId = 3, ZulageId = 5 }));
        Assert.Equal(0, Parse<GetAttachmentResponse>(res.Data).Status);
    }

    [Fact]
    public void AccessCheck_AnswersUnknownTokensNoRightsAndBadArguments()
    {
        var request = new { Von = new DateTime(2026, 3, 1), Bis = new DateTime(2026, 3, 5) };

        Assert.Equal(24, _f.App1.Call("ZeitService", "Zeiterfassung_GetSchicht", ZeitServiceFixture.Request("unknown", request)).Status);
        // tok-1 is valid, but it is paired with APP-1 and not with APP-2, so the caller gets the
        // same 24 as for an unknown token.
        Assert.Equal(24, _f.App2.Call("ZeitService", "Zeiterfassung_GetSchicht", ZeitServiceFixture.Request("tok-1", request)).Status);
        // APP-3's own token is accepted, but its pairing 2 is seeded with different flags, and the
        // test expects 25 instead of 24.
        Assert.Equal(25, _f.App3.Call("ZeitService", "Zeiterfassung_GetSchicht", ZeitServiceFixture.Request("tok-3", request)).Status);
        // A body that is not JSON is answered with 21.
        Assert.Equal(21, _f.App1.Call("ZeitService", "Zeiterfassung_GetSchicht", "").Status);

        string local = JsonSerializer.Serialize(new Dictionary<string, object> { ["Access"] = new { local_access_token = "LOCAL-TOKEN" }, ["params"] = request });
        // With local access, APP-3 is expected to succeed on GetSchicht, even though it fails
        // under its own pairing; GetProfile with the same envelope is expected to return 21.
        Assert.Equal(1, _f.App3.Call("ZeitService", "Zeiterfassung_GetSchicht", local).Status);
        Assert.Equal(21, _f.App3.Call("ZeitService", "Zeiterfassung_GetProfile", local).Status);
    }
}
