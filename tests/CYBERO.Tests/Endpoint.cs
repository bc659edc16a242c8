using System.Collections.Concurrent;
using CYBERO.ComCloud;

namespace CYBERO.Tests;

/// <summary>
/// Ein Endpunkt über den Client der Bibliothek (ComCloudConnection): beantwortet "Echo" mit den Aufrufdaten
/// und sammelt empfangene Daten und Funktionsergebnisse.
/// </summary>
public sealed class Endpoint : IDisposable
{
    public ComCloudConnection Connection { get; }
    public ConcurrentQueue<string> Data { get; } = new();
    public ConcurrentQueue<(int Status, string Data)> Results { get; } = new();
    public ConcurrentQueue<string> Calls { get; } = new();

    public Endpoint(string aGuid, int aPort = 7030, int aConnectMode = 1, string aRestUrl = "https://localhost:7032/")
    {
        var settings = new ComCloudClientSettings
        {
            Host = "localhost", Port = aPort, UseSSL = false, GUID = aGuid, ConnectMode = aConnectMode, RestURL = aRestUrl,
            PacketPullIntervall = 1,
            FunctionRegisterPath = Path.Combine(Path.GetTempPath(), "cybero-" + aGuid + "-" + Guid.NewGuid() + ".json")
        };
        Connection = new ComCloudConnection(settings) { IsServer = false };
        Connection.OnDataReceived += (s, e) => Data.Enqueue(e.Data.GetDataString());
        Connection.RegisterFunction("Echo", d =>
        {
            Calls.Enqueue(d.GetDataString());
            d.SendData("echo:" + d.GetDataString());
        }, (r, f) => Results.Enqueue((r.StatusCode, r.GetDataString())));
        Connection.Init();
    }

    public bool Has<T>(ConcurrentQueue<T> aQueue, Func<T, bool> aMatch, int aSeconds = 20)
    {
        return ProgramRun.WaitFor(() => aQueue.Any(aMatch), aSeconds);
    }

    public void Dispose()
    {
        Connection.Stop().Wait();
    }
}
