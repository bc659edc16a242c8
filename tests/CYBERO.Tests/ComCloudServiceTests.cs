/*
 * Tests a single ComCloudService process end to end. StartService copies the program, seeds its
 * SQLite file from comcloud.sql and waits for the listen line. Endpoint instances connect through
 * the client library, and Db reads the service's tables back as rows of pipe-joined columns. The
 * tests cover the endpoint session, TLS by certificate name, identifier limits in packets,
 * relaying, offline queueing, the REST routes, push tokens, and pending calls that survive a
 * restart. PushDevice implements the push plugin interface with a token that Refresh changes.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using CYBERO.ComCloud;

namespace CYBERO.Tests;

public class ComCloudServiceTests
{
    internal static ProgramRun StartService(Dictionary<string, object?>? aSettings = null)
    {
        // Without settings, the shipped appsettings.json is used unchanged.
        var run = new ProgramRun("ComCloudService", "ComCloudService", aSettings ?? new());
        ProgramRun.Sql(Path.Combine(run.Dir, "comcloud.db"), File.ReadAllText(Path.Combine(ProgramRun.RepoRoot, "ComCloudService", "comcloud.sql")));
        run.Start();
        Assert.True(ProgramRun.WaitFor(() => run.Output.Contains("Now listening on")), run.Output);
        return run;
    }

    /// <summary>
    /// List.Contains compares whole rows, so Contains("EP-A|1") needs a row with exactly those two
    /// columns.
    /// </summary>
    internal static List<string> Db(ProgramRun aRun, string aSql) => ProgramRun.Query(Path.Combine(aRun.Dir, "comcloud.db"), aSql);

    [Fact]
    public void EndpointSession_HelloRegistersTheEndpoint_HeartbeatIsAnswered_ByeRecordsTheDisconnect()
    {
        using var run = StartService();
        // The endpoint is not in a using, because disposing it is part of the scenario below.
        var a = new Endpoint("EP-A");

        Assert.True(ProgramRun.WaitFor(() => Db(run, "select ident, active from endpoint").Contains("EP-A|1")), run.Output);

        // Reading the timestamp before the send lets the wait see that the heartbeat answer moved
        // it forward.
        DateTime before = a.Connection.GetLastHeartbeat();
        a.Connection.SendPacketAsync(CrossPacket.CreateHeartbeat()).Wait();
        Assert.True(ProgramRun.WaitFor(() => a.Connection.GetLastHeartbeat() > before), "no heartbeat response");

        a.Dispose();
        // After Stop, the row with a disconnect time must carry disconnect_code 1.
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select disconnect_code from endpoint where last_disconnect is not null").Contains("1")), run.Output);
    }

    [Fact]
    public void TlsEndpoint_IsAcceptedUnderTheNameOfTheCertificate_AndRefusedUnderAnother()
    {
        // The file name is unique in the temp folder. The dev certificate is exported with the
        // same password the service gets below, and waiting for exit lets the file exist before
        // the service reads it.
        string pfx = Path.Combine(Path.GetTempPath(), "cybero-" + Guid.NewGuid().ToString("N") + ".pfx");
        Process.Start(new ProcessStartInfo("dotnet", ["dev-certs", "https", "-ep", pfx, "-p", "cybero"]) { RedirectStandardOutput = true })!.WaitForExit();
        using var run = StartService(new() { ["SslListenAddr"] = "0.0.0.0", ["SslCertificate"] = pfx, ["SslCertificatePwd"] = "cybero" });

        // The endpoint connects as localhost, the name the dotnet dev certificate is issued for.
        using var a = new Endpoint("EP-TLS", 7029, aSsl: true);
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select ident from endpoint").Contains("EP-TLS")), run.Output);

        using var b = new Endpoint("EP-OTHER", 7029, aSsl: true, aHost: "127.0.0.2");
        Assert.False(ProgramRun.WaitFor(() => Db(run, "select ident from endpoint").Contains("EP-OTHER"), 5), run.Output);
    }

    [Fact]
    public void CrossPacket_CutsLongIdentifiersToWhatTheirLengthByteHolds()
    {
        // 300 characters exceed what one length byte holds, so each field is expected back as its
        // first 255.
        string lang = new('x', 300);
        // Parsing the Buffer again makes the fields come from the encoded bytes, not from the
        // built object.
        var call = new CrossPacket(CrossPacket.CreateCallOnEndpoint("A", lang, lang, [1, 2], lang).Buffer);
        Assert.Equal((lang[..255], lang[..255], lang[..255]), (call.DestIdentifier, call.FunctionName, call.ResultIdent));
        Assert.Equal([1, 2], call.GetData());
        var data = new CrossPacket(CrossPacket.CreateSendData(lang, "B", [3]).Buffer);
        Assert.Equal((lang[..255], "B"), (data.SrcIdentifier, data.DestIdentifier));
        Assert.Equal([3], data.GetData());
        var result = new CrossPacket(CrossPacket.CreateFunctionResult("A", "B", lang, 1, [4]).Buffer);
        Assert.Equal((lang[..255], 1), (result.ResultIdent, result.GetStatusCode()));
        Assert.Equal([4], result.GetData());
    }

    [Fact]
    public void Relay_SendsDataAndCallsFunctionsSyncAndAsync_BetweenConnectedEndpoints()
    {
        using var run = StartService();
        using var a = new Endpoint("EP-A");
        using var b = new Endpoint("EP-B");
        // Db returns strings, so a count is compared as "2".
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select count(*) from endpoint")[0] == "2"), run.Output);

        a.Connection.SendData("EP-B", "hallo B").Wait();
        // SendData only completes the send; Has then polls B's queue for up to 20 seconds.
        Assert.True(b.Has(b.Data, d => d == "hallo B"));

        a.Connection.CallOnEndpoint("EP-B", "Echo", "sync").Wait();
        Assert.True(a.Has(a.Results, r => r == ("Echo", 1, "echo:sync")));
        // Besides the echo, the synchronous call also recorded an frTransmitted status.
        Assert.Contains(a.Results, r => r.Status == CrossPacket.frTransmitted);

        b.Connection.CallOnEndpointA("EP-A", "Echo", "async").Wait();
        Assert.True(b.Has(b.Results, r => r == ("Echo", 1, "echo:async")));
        // Only B called A, so A recorded exactly this one call.
        Assert.Equal([("Echo", "async")], a.Calls);
    }

    [Fact]
    public void OfflineDelivery_QueuesForAKnownOfflineEndpoint_DeliversAtHello_DeletesOnConfirmation()
    {
        using var run = StartService();
        using var a = new Endpoint("EP-A");
        // EP-B is disposed right away, so the service knows it only as an offline endpoint.
        var b = new Endpoint("EP-B");
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select count(*) from endpoint")[0] == "2"), run.Output);
        b.Dispose();
        // The disconnect must be recorded before the sends below.
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select count(*) from endpoint where last_disconnect is not null")[0] == "1"), run.Output);

        a.Connection.SendData("EP-B", "offline data").Wait();
        a.Connection.CallOnEndpointA("EP-B", "Echo", "offline call").Wait();
        // EP-X was never registered, so nothing is queued for it.
        a.Connection.SendData("EP-X", "unknown").Wait();
        Assert.True(a.Has(a.Results, r => r.Status == CrossPacket.frQueued));
        // The data packet and the async call make two queue rows for EP-B.
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select count(*) from packet_queue where dest = 'EP-B'")[0] == "2"), run.Output);
        Assert.Empty(Db(run, "select * from packet_queue where dest = 'EP-X'"));

        // Same GUID as the disposed endpoint; its hello brings the queued packets.
        using var b2 = new Endpoint("EP-B");
        Assert.True(b2.Has(b2.Data, d => d == "offline data"));
        Assert.True(a.Has(a.Results, r => r == ("Echo", 1, "echo:offline call")));
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select count(*) from packet_queue")[0] == "0"), run.Output);
        // Single shows that the queued data arrived exactly once.
        Assert.Single(b2.Data);

        // was eine andere Instanz in die gemeinsame Queue schreibt, stellt der Queue-Timer zu, jedes Paket einmal,
        // auch wenn seine Bestätigung aussteht (hier passt res_ident nicht zur Bestätigung)
        void Enqueue(string aData, string aResIdent)
        {
            // Writes a row straight into the service's SQLite queue, beside the running service.
            var packet = CrossPacket.CreateSendData("EP-A", "EP-B", aData);
            using var con = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(run.Dir, "comcloud.db"));
            con.Open();
            var cmd = new Microsoft.Data.Sqlite.SqliteCommand("insert into packet_queue (src, dest, packet_typ, res_ident, raw_packet) values ('EP-A', 'EP-B', 50, @res, @raw)", con);
            cmd.Parameters.AddWithValue("@res", aResIdent);
            cmd.Parameters.AddWithValue("@raw", packet.Buffer);
            cmd.ExecuteNonQuery();
        }
        Enqueue("unconfirmed", "wartet");
        Assert.True(b2.Has(b2.Data, d => d == "unconfirmed"));
        Enqueue("from the queue", "");
        Assert.True(b2.Has(b2.Data, d => d == "from the queue"));
        // Of the two inserted rows, the one with an empty res_ident is removed after confirmation,
        // while the one with res_ident "wartet" stays, leaving a count of 1.
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select count(*) from packet_queue")[0] == "1"), run.Output);
        Assert.Single(b2.Data, d => d == "unconfirmed");
    }

    [Fact]
    public void RestApi_AnswersEveryRoute()
    {
        using var run = StartService();
        using var b = new Endpoint("EP-B");
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select count(*) from endpoint")[0] == "1"), run.Output);
        // The handler accepts any server certificate, so the client can reach the service's HTTPS
        // port on localhost.
        using var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true })
        {
            BaseAddress = new Uri("https://localhost:7032/")
        };

        Assert.Equal("alive", http.GetStringAsync("").Result);

        Assert.True(http.PostAsync("sendDataPlain/REST/EP-B?aData=plain", null).Result.IsSuccessStatusCode);
        // The sendData route takes Base64, and the endpoint receives it back as the text "bytes".
        Assert.True(http.PostAsync("sendData/REST/EP-B?aData=" + Convert.ToBase64String("bytes"u8.ToArray()), null).Result.IsSuccessStatusCode);
        Assert.True(b.Has(b.Data, d => d == "plain") && b.Has(b.Data, d => d == "bytes"));

        var call = new CallOnEndpointParams { Function = "Echo", RawData = "rest", ResultIdent = "R1" };
        // Both call routes answer with the body 5, and B's handler then records the raw data.
        Assert.Equal("5", http.PostAsJsonAsync("callOnEndpointPlain/REST/EP-B", call).Result.Content.ReadAsStringAsync().Result);
        Assert.True(b.Has(b.Calls, c => c.Data == "rest"));
        call.RawData = Convert.ToBase64String("rest2"u8.ToArray());
        Assert.Equal("5", http.PostAsJsonAsync("callOnEndpointAsync/REST/EP-B", call).Result.Content.ReadAsStringAsync().Result);
        Assert.True(b.Has(b.Calls, c => c.Data == "rest2"));

        // an das nicht verbundene REST-Gerät: Ergebnisse und Daten landen in der Queue
        Assert.True(http.PutAsJsonAsync("setPushInfo/REST?AppType=3", new PushData("")).Result.IsSuccessStatusCode);
        // The result goes to the REST device, which has no connection, and it is read back below
        // as the single queued envelope.
        var result = new FunctionResultParams { ResultIdent = "R9", ResultCode = 1, RawData = "ergebnis" };
        Assert.Equal("6", http.PostAsJsonAsync("sendFunctionResultAsyncPlain/EP-B/REST", result).Result.Content.ReadAsStringAsync().Result);
        var queued = http.GetFromJsonAsync<List<RestPacketEnvelopeHelper>>("getQueuedPackets/REST").Result!;
        var packet = Assert.Single(queued).GetPacket()!;
        Assert.Equal(CrossPacket.cmdFunctionResultQueued, packet.Command);
        Assert.Equal("ergebnis", System.Text.Encoding.UTF8.GetString(packet.GetData()));

        // Confirming with the packet's MessageID removes it, so the next fetch returns an empty
        // list.
        Assert.True(http.PostAsync("confirmReceipt/REST/EP-B/R9?aOriginalPacket=64&aMessageID=" + packet.MessageID, null).Result.IsSuccessStatusCode);
        Assert.Empty(http.GetFromJsonAsync<List<RestPacketEnvelopeHelper>>("getQueuedPackets/REST").Result!);
    }

    [Fact]
    public void Push_OfflineEndpointWithARefreshedPushToken_GetsThePacketThroughFcm()
    {
        using var run = StartService();
        using var a = new Endpoint("EP-A");
        var b = new Endpoint("EP-B");
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select count(*) from endpoint")[0] == "2"), run.Output);
        var device = new PushDevice { Token = "old-token-b" };
        // InitPush gives the device to the connection, and its token appears in the endpoint row.
        // Refresh raises TokenRefreshed, and the new token replaces the old one.
        b.Connection.InitPush(device).Wait();
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select firebase_token from endpoint where ident = 'EP-B'").Contains("old-token-b")), run.Output);
        device.Refresh("device-token-b");
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select firebase_token from endpoint where ident = 'EP-B'").Contains("device-token-b")), run.Output);
        b.Dispose();
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select count(*) from endpoint where last_disconnect is not null")[0] == "1"), run.Output);

        // B is offline with a known token, so sending to it makes the service log an FCM push
        // carrying the packet.
        a.Connection.SendData("EP-B", "wake up").Wait();

        Assert.True(ProgramRun.WaitFor(() => run.Output.Contains("FCM push to device-token-b: Type=packet, Content=")), run.Output);
        // The Base64 text after "Content=" up to the line end is the pushed packet, which is
        // decoded and parsed below.
        string content = run.Output.Split("Content=")[1].Split('\n')[0].Trim();
        var pushed = new CrossPacket(Convert.FromBase64String(content));
        Assert.Equal(CrossPacket.cmdSendDataQueued, pushed.Command);
        Assert.Equal("wake up", System.Text.Encoding.UTF8.GetString(pushed.GetData()));
    }

    [Fact]
    public void Push_ATokenThatCouldNotBeSent_IsSentAtTheNextHello()
    {
        // The endpoint and its token exist before the service is started, so the token is stored
        // only after a later hello.
        using var b = new Endpoint("EP-B");
        b.Connection.InitPush(new PushDevice { Token = "early-token" }).Wait();

        using var run = StartService();
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select firebase_token from endpoint where ident = 'EP-B'").Contains("early-token")), run.Output);
    }

    [Fact]
    public void RestEndpoint_AnswersACall_AndGetsNoResultOfItsOwnForTheAnswer()
    {
        using var run = StartService();
        // EP-R is in the endpoint table with app_type 3 before it connects with ConnectMode 4.
        ProgramRun.Sql(Path.Combine(run.Dir, "comcloud.db"), "insert into endpoint (ident, app_type) values ('EP-R', 3)");
        using var a = new Endpoint("EP-A");
        using var r = new Endpoint("EP-R", aConnectMode: 4);
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select count(*) from endpoint")[0] == "2"), run.Output);

        a.Connection.CallOnEndpointA("EP-R", "Echo", "rest").Wait();
        // A gets up to 60 seconds for the echo to come back.
        Assert.True(a.Has(a.Results, x => x == ("Echo", 1, "echo:rest"), 60), run.Output);
        // For three seconds R's result queue must stay empty.
        Assert.False(ProgramRun.WaitFor(() => !r.Results.IsEmpty, 3));
    }

    [Fact]
    public void PendingCalls_ArePersisted_AndEndWithATimeoutResultAfterARestart()
    {
        using var run = StartService();
        // The register lies in the run directory, so it is removed together with it.
        string register = Path.Combine(run.Dir, "a_functioncalls.json");
        var a = new Endpoint("EP-A", aFunctionRegister: register);
        var b = new Endpoint("EP-B");
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select count(*) from endpoint")[0] == "2"), run.Output);
        b.Dispose();
        Assert.True(ProgramRun.WaitFor(() => Db(run, "select count(*) from endpoint where last_disconnect is not null")[0] == "1"), run.Output);

        // B is offline, so the call gets frQueued, and the options with TagString go into the
        // register.
        a.Connection.CallOnEndpoint("EP-B", "Echo", "wartet", new FunctionCallOptions(2) { TagString = "tag" }).Wait();
        Assert.True(a.Has(a.Results, r => r.Status == CrossPacket.frQueued));
        a.Dispose();
        // Disposing A wrote the register; its indented JSON keeps the TagString.
        Assert.Contains("\"TagString\": \"tag\"", File.ReadAllText(register));

        using var restarted = new Endpoint("EP-A", aFunctionRegister: register);
        // The restarted A reads the same register and must get a result with status 11 within 30
        // seconds.
        Assert.True(restarted.Has(restarted.Results, r => r.Status == 11, 30));
    }
}

/// <summary>Das Push-Plugin des Geräts, wie es die App der Bibliothek übergibt</summary>
public class PushDevice : Plugin.FirebasePushNotifications.IFirebasePushNotification
{
    public string Token { get; set; } = "";
    public event EventHandler<Plugin.FirebasePushNotifications.FirebasePushNotificationTokenEventArgs>? TokenRefreshed;
    /// <summary>
    /// Handlers are discarded, so this event is never raised.
    /// </summary>
    public event EventHandler<Plugin.FirebasePushNotifications.FirebasePushNotificationDataEventArgs>? NotificationReceived { add { } remove { } }
    public Task RegisterForPushNotificationsAsync() => Task.CompletedTask;

    public void Refresh(string aToken)
    {
        // Token is set before the event fires, so a handler that reads Token sees the new value.
        Token = aToken;
        TokenRefreshed?.Invoke(this, new(aToken));
    }
}
