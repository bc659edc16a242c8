/*
 * Runs several ComCloudService processes against one shared local PostgreSQL database. The tests
 * check that the instances find each other and relay calls and data between endpoints attached to
 * different instances, and that hub mode forwards to a default gateway. CreatePgSchema empties the
 * shared tables before a test. StartInstance copies the program, seeds its own SQLite file and
 * waits for the listen line, and Scalar reads counts for the waits. The second instance of a test
 * gets its own ClientPort, RestSrvPort and CrossPort so that both can listen on one machine.
 */
using CYBERO.ComCloud;
using Npgsql;

namespace CYBERO.Tests;

public class ComCloudInstanceTests
{
    // PostgreSQL auf diesem Rechner (.ci/run legt Rolle und Datenbank an)
    private const string PgCnStr = Postgres.CnStr;

    private static void CreatePgSchema()
    {
        using var con = new NpgsqlConnection(PgCnStr);
        con.Open();
        // Dropping the four tables and then running the schema script in the same command lets
        // each run start without rows left from an earlier one.
        new NpgsqlCommand("DROP TABLE IF EXISTS endpoint, packet_queue, coms_settings, service_instance;" +
            File.ReadAllText(Path.Combine(ProgramRun.RepoRoot, "ComCloudService", "comcloud_postgres.sql")), con).ExecuteNonQuery();
    }

    private static ProgramRun StartInstance(Dictionary<string, object?> aSettings)
    {
        var run = new ProgramRun("ComCloudService", "ComCloudService", aSettings);
        // The SQLite file is filled before Start, so it exists with its tables when the process
        // comes up.
        ProgramRun.Sql(Path.Combine(run.Dir, "comcloud.db"), File.ReadAllText(Path.Combine(ProgramRun.RepoRoot, "ComCloudService", "comcloud.sql")));
        run.Start();
        Assert.True(ProgramRun.WaitFor(() => run.Output.Contains("Now listening on")), run.Output);
        return run;
    }

    [Fact]
    public void SeveralInstances_ShareTheRegistry_AndRelayBetweenTheirEndpoints()
    {
        CreatePgSchema();
        using var a = StartInstance(new() { ["CnType"] = 3, ["CnStr"] = PgCnStr, ["MultiInstance"] = true, ["GUID"] = "CC-A" });
        using var x = new Endpoint("EP-X", 7030);
        // Waiting here means EP-X is already in the shared table when B starts.
        Assert.True(ProgramRun.WaitFor(() => EndpointCount() == 1), a.Output);

        // B findet A in service_instance, verbindet sich, sagt Hallo und bekommt die Clients von A
        using var b = StartInstance(new()
        {
            ["CnType"] = 3, ["CnStr"] = PgCnStr, ["MultiInstance"] = true, ["GUID"] = "CC-B",
            ["ClientPort"] = 7040, ["RestSrvPort"] = 7042, ["CrossPort"] = 7043
        });
        Assert.True(ProgramRun.WaitFor(() => ServiceInstances() == 2), a.Output);
        using var y = new Endpoint("EP-Y", 7040);
        Assert.True(ProgramRun.WaitFor(() => EndpointCount() == 2), a.Output + b.Output);

        // The first status Y gets for a call to X is frTransmitted; the final echo comes later.
        Assert.Equal(CrossPacket.frTransmitted, FirstStatus(y, "EP-X"));
        Assert.Equal((1, "echo:ueber A"), y.Call("EP-X", "Echo", "ueber A"));
        Assert.Equal((1, "echo:ueber B"), x.Call("EP-Y", "Echo", "ueber B"));
        x.Connection.SendData("EP-Y", "daten fuer Y").Wait();
        Assert.True(y.Has(y.Data, d => d == "daten fuer Y"));

        // A leitet an Y über B weiter (5); meldet sich Y ab, erfährt A es und speichert selbst in der Queue (6)
        Assert.Equal(CrossPacket.frTransmitted, FirstStatus(x, "EP-Y"));
        // After Y disconnects, each poll issues a new Status call, so the wait ends only once A
        // answers with frQueued.
        y.Dispose();
        Assert.True(ProgramRun.WaitFor(() => FirstStatus(x, "EP-Y") == CrossPacket.frQueued), a.Output + b.Output);
    }

    // eigener Funktionsname: das spätere Endergebnis dieses Aufrufs zählt nicht als Ergebnis eines folgenden Call
    private static int FirstStatus(Endpoint aEndpoint, string aDest)
    {
        // Counting before the call lets Skip(count) see only entries added afterwards. The first
        // of those is returned, and it may be an intermediate status rather than the final echo.
        int count = aEndpoint.Results.Count;
        aEndpoint.Connection.CallOnEndpointA(aDest, "Status", "status").Wait();
        Assert.True(ProgramRun.WaitFor(() => aEndpoint.Results.Count > count, 10));
        return aEndpoint.Results.Skip(count).First().Status;
    }

    [Fact]
    public void HubMode_PassesPacketsForUnknownEndpointsToTheDefaultGateway()
    {
        using var gateway = StartInstance(new() { ["GUID"] = "CC-GW" });
        using var hub = StartInstance(new()
        {
            ["GUID"] = "CC-HUB", ["OperationMode"] = 2, ["DefaultGateway"] = "localhost", ["GatewayPort"] = 7030,
            ["ClientPort"] = 7040, ["RestSrvPort"] = 7042, ["CrossPort"] = 7043
        });
        using var x = new Endpoint("EP-X", 7030);
        using var h = new Endpoint("EP-H", 7040);
        // The hub shows up in the gateway's endpoint table as ident CC-HUB with app_type 2.
        Assert.True(ProgramRun.WaitFor(() => ComCloudServiceTests.Db(gateway, "select ident, app_type from endpoint order by ident").Contains("CC-HUB|2")), gateway.Output + hub.Output);
        // The hub's own table holds only EP-H, so EP-X is unknown there.
        Assert.True(ProgramRun.WaitFor(() => ComCloudServiceTests.Db(hub, "select count(*) from endpoint")[0] == "1"), hub.Output);

        var result = h.Call("EP-X", "Echo", "durch den Hub");

        Assert.Equal((1, "echo:durch den Hub"), result);
        Assert.Contains(h.Results, r => r.Status == CrossPacket.frRouted);
        // Exactly one recorded call on X shows that the packet arrived once.
        Assert.Equal([("Echo", "durch den Hub")], x.Calls);
    }

    private static long Scalar(string aSql)
    {
        using var con = new NpgsqlConnection(PgCnStr);
        con.Open();
        // Each query opens its own connection and returns the first column of the first row as a
        // long.
        return Convert.ToInt64(new NpgsqlCommand(aSql, con).ExecuteScalar());
    }

    private static long ServiceInstances() => Scalar("select count(*) from service_instance");
    private static long EndpointCount() => Scalar("select count(*) from endpoint");
}
